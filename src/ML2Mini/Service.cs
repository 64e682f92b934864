/*
 * Shows a two-tab service dialog: one tab reads a device's license-file state and applies an XML
 * update file, the other exports a log file. The constructor stores whether the device was already
 * open and an optional connection object, and the Load handler uses that flag to pick the tab and
 * decide whether to read the license status. Reading the status and applying an update follow the
 * same path. Each opens the device through CoDiscoAPI, takes its GUID bytes, releases the device,
 * and then opens a CoSenselockUtility with those bytes. After a successful update, the Load
 * handler runs again to refresh the labels. Logs go through CoLogHelper, which adds the
 * connection's exchange-storage XML when a connection is present.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

using MSXML2;
using DiscoAPILib;
using CarAPILib;
using CarExchangeStorageLib;
using ServiceAPILib;

namespace ML2Mini
{
  public class Service : System.Windows.Forms.Form
  {
    private System.ComponentModel.IContainer components;
    private System.Windows.Forms.OpenFileDialog openFileDialog;
    private System.Windows.Forms.SaveFileDialog saveFileDialog;
    private System.Windows.Forms.TabControl tab;
    private System.Windows.Forms.TabPage tabPage1;
    private System.Windows.Forms.TabPage tabPage2;
    private System.Windows.Forms.LinkLabel lnkLogFile;
    private System.Windows.Forms.Panel panelModify;
    private System.Windows.Forms.Label lblText2;
    private System.Windows.Forms.LinkLabel lnkPickFile;
    private System.Windows.Forms.Label lblModFile;
    private System.Windows.Forms.LinkLabel lnkApplyUpdate;
    private System.Windows.Forms.Label lblStatus;
    private System.Windows.Forms.Label lblSafeStatus;
    private System.Windows.Forms.StatusStrip statusStrip;
    
    /// <summary>
    /// Set once in the constructor and read only by InitHandler: true disables the update panel and
    /// selects the log tab.
    /// </summary>
    private bool isDeviceOpenedOnInitializing;
    /// <summary>
    /// May be null; SaveLogFile then writes a log without the exported device data.
    /// </summary>
    private IConnectionControl connectionControl;
   
    protected override void Dispose( bool disposing )
    {
      if( disposing )
      {
        if(components != null)
        {
          components.Dispose();
        }
      }
      
      base.Dispose( disposing );
    }
    
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "Needed for operation.")]
    private void InitializeComponent()
    {
      this.openFileDialog = new System.Windows.Forms.OpenFileDialog();
      this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
      this.tab = new System.Windows.Forms.TabControl();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.panelModify = new System.Windows.Forms.Panel();
      this.lblText2 = new System.Windows.Forms.Label();
      this.lnkPickFile = new System.Windows.Forms.LinkLabel();
      this.lblModFile = new System.Windows.Forms.Label();
      this.lnkApplyUpdate = new System.Windows.Forms.LinkLabel();
      this.lblStatus = new System.Windows.Forms.Label();
      this.lblSafeStatus = new System.Windows.Forms.Label();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.statusStrip = new System.Windows.Forms.StatusStrip();
      this.lnkLogFile = new System.Windows.Forms.LinkLabel();
      this.tab.SuspendLayout();
      this.tabPage1.SuspendLayout();
      this.panelModify.SuspendLayout();
      this.tabPage2.SuspendLayout();
      this.SuspendLayout();
      // 
      // tab
      // 
      this.tab.Controls.Add(this.tabPage1);
      this.tab.Controls.Add(this.tabPage2);
      this.tab.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tab.Location = new System.Drawing.Point(0, 0);
      this.tab.Name = "tab";
      this.tab.SelectedIndex = 0;
      this.tab.Size = new System.Drawing.Size(486, 126);
      this.tab.TabIndex = 7;
      // 
      // tabPage1
      // 
      this.tabPage1.Controls.Add(this.panelModify);
      this.tabPage1.Location = new System.Drawing.Point(4, 22);
      this.tabPage1.Name = "tabPage1";
      this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage1.Size = new System.Drawing.Size(478, 100);
      this.tabPage1.TabIndex = 0;
      this.tabPage1.Text = "License File Update";
      this.tabPage1.UseVisualStyleBackColor = true;
      // 
      // panelModify
      // 
      this.panelModify.Controls.Add(this.lblText2);
      this.panelModify.Controls.Add(this.lnkPickFile);
      this.panelModify.Controls.Add(this.lblModFile);
      this.panelModify.Controls.Add(this.lnkApplyUpdate);
      this.panelModify.Controls.Add(this.lblStatus);
      this.panelModify.Controls.Add(this.lblSafeStatus);
      this.panelModify.Dock = System.Windows.Forms.DockStyle.Fill;
      this.panelModify.Location = new System.Drawing.Point(3, 3);
      this.panelModify.Name = "panelModify";
      this.panelModify.Size = new System.Drawing.Size(472, 94);
      this.panelModify.TabIndex = 0;
      // 
      // lblText2
      // 
      this.lblText2.AutoSize = true;
      this.lblText2.Location = new System.Drawing.Point(5, 9);
      this.lblText2.Name = "lblText2";
      this.lblText2.Size = new System.Drawing.Size(150, 13);
      this.lblText2.TabIndex = 8;
      this.lblText2.Text = Properties.Resources.safeSerialCaption;
      // 
      // lnkPickFile
      // 
      this.lnkPickFile.AutoSize = true;
      this.lnkPickFile.Location = new System.Drawing.Point(166, 55);
      this.lnkPickFile.Name = "lnkPickFile";
      this.lnkPickFile.Size = new System.Drawing.Size(147, 13);
      this.lnkPickFile.TabIndex = 11;
      this.lnkPickFile.TabStop = true;
      this.lnkPickFile.Text = Properties.Resources.pickFileLink;
      this.lnkPickFile.LinkClicked += CallbackForUpdate;
      // 
      // lblModFile
      // 
      this.lblModFile.AutoSize = true;
      this.lblModFile.Location = new System.Drawing.Point(5, 31);
      this.lblModFile.Name = "lblModFile";
      this.lblModFile.Size = new System.Drawing.Size(150, 13);
      this.lblModFile.TabIndex = 6;
      this.lblModFile.Text = Properties.Resources.licenseStatusCaption;
      // 
      // lnkApplyUpdate
      // 
      this.lnkApplyUpdate.AutoSize = true;
      this.lnkApplyUpdate.Location = new System.Drawing.Point(5, 55);
      this.lnkApplyUpdate.Name = "lnkApplyUpdate";
      this.lnkApplyUpdate.Size = new System.Drawing.Size(148, 13);
      this.lnkApplyUpdate.TabIndex = 10;
      this.lnkApplyUpdate.TabStop = true;
      this.lnkApplyUpdate.Text = Properties.Resources.copySerialLink;
      this.lnkApplyUpdate.LinkClicked += CallbackForLinkSelection;
      // 
      // lblStatus
      // 
      this.lblStatus.AutoSize = true;
      this.lblStatus.Location = new System.Drawing.Point(161, 31);
      this.lblStatus.Name = "lblStatus";
      this.lblStatus.Size = new System.Drawing.Size(10, 13);
      this.lblStatus.TabIndex = 7;
      this.lblStatus.Text = Properties.Resources.noValue;
      // 
      // lblSafeStatus
      // 
      this.lblSafeStatus.AutoSize = true;
      this.lblSafeStatus.Location = new System.Drawing.Point(161, 9);
      this.lblSafeStatus.Name = "lblSafeStatus";
      this.lblSafeStatus.Size = new System.Drawing.Size(10, 13);
      this.lblSafeStatus.TabIndex = 9;
      this.lblSafeStatus.Text = Properties.Resources.noValue;
      // 
      // tabPage2
      // 
      this.tabPage2.Controls.Add(this.statusStrip);
      this.tabPage2.Controls.Add(this.lnkLogFile);
      this.tabPage2.Location = new System.Drawing.Point(4, 22);
      this.tabPage2.Name = "tabPage2";
      this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage2.Size = new System.Drawing.Size(478, 100);
      this.tabPage2.TabIndex = 1;
      this.tabPage2.Text = "License Key Service";
      this.tabPage2.UseVisualStyleBackColor = true;
      // 
      // statusStrip
      // 
      this.statusStrip.Location = new System.Drawing.Point(3, 75);
      this.statusStrip.Name = "statusStrip";
      this.statusStrip.Size = new System.Drawing.Size(472, 22);
      this.statusStrip.TabIndex = 8;
      this.statusStrip.Text = "statusStrip";
      this.statusStrip.ItemClicked += CallbackForStatusStrip;
      // 
      // lnkLogFile
      // 
      this.lnkLogFile.AutoSize = true;
      this.lnkLogFile.Location = new System.Drawing.Point(170, 35);
      this.lnkLogFile.Name = "lnkLogFile";
      this.lnkLogFile.Size = new System.Drawing.Size(120, 13);
      this.lnkLogFile.TabIndex = 7;
      this.lnkLogFile.TabStop = true;
      this.lnkLogFile.Text = "logfile";
      this.lnkLogFile.LinkClicked += CallbackForLogging;
      // 
      // saveFileDialog
      // 
      this.saveFileDialog.DefaultExt = "log";
      this.saveFileDialog.Filter = "*.log|*.*";
      // 
      // Service
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(486, 126);
      this.Controls.Add(this.tab);
      this.Name = "Service";
      this.Text = "ML2Mini Universal Service Tool";
      this.tab.ResumeLayout(false);
      this.tabPage1.ResumeLayout(false);
      this.panelModify.ResumeLayout(false);
      this.panelModify.PerformLayout();
      this.tabPage2.ResumeLayout(false);
      this.tabPage2.PerformLayout();
      this.ResumeLayout(false);
    }
    
    
    
    // constructor
    public Service(bool openedDeviceMode, IConnectionControl connectionControl)
    {
      // Must run first, because it creates openFileDialog, which the next lines configure.
      InitializeComponent();
      openFileDialog.Filter = "*.xml|*.*";
      openFileDialog.FileName = "logfile.log";
      isDeviceOpenedOnInitializing = openedDeviceMode;
      this.connectionControl = connectionControl;	  
      
      // The license status is read on Load, not in the constructor, so the device is queried only
      // when the form is shown.
      this.Load += InitHandler;
    }
    
    void InitHandler(object Object, EventArgs Args)
    {
      // With the device already open, ReadLicenseStatus is skipped, so both status labels keep
      // their designer value of noValue.
      if (isDeviceOpenedOnInitializing)
      {
        panelModify.Enabled = false;
        // The page is looked up by the Name key set in InitializeComponent; renaming the page
        // changes what this lookup finds.
        tab.SelectedTab = tab.TabPages["tabPage2"];
      }
      else
      {
        // ReadLicenseStatus may return early after showing an error, but the panel is still
        // enabled afterwards.
        ReadLicenseStatus();
        panelModify.Enabled = true;
        tab.SelectedTab = tab.TabPages["tabPage1"];
      }
    }
    
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1809:AvoidExcessiveLocals", Justification = "Needed for operation.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Needed for operation.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "Needed for operation.")]
    private void ReadLicenseStatus()
    {
      // The device is opened only to read its GUID. serial and pos are passed by ref, and the
      // serial as it stands after InitEx goes into the error text.
      IDevice device = new CoDiscoAPI();
      string serial = Properties.Resources.deviceSerialDefault;
      string pos = Properties.Resources.devicePosDefault;
      if (!device.InitEx(ref serial, ref pos, DeviceOpenMode.DIOM_NOPROCESS, DeviceUpdateMode.DIUM_DISCLOSED))
      {
        MessageBox.Show(Properties.Resources.errorPrefix + serial + Properties.Resources.installationCheck, Properties.Resources.errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return;
      }

      // The GUID has to be read before Uninit releases the device; the cast requires the COM value
      // to be a byte array.
      byte[] deviceSerial = (byte[])device.GUID;

      device.Uninit();

      string license;
      CoSenselockUtility senseLockUtil = new CoSenselockUtility();
      // Open can report failure either by returning false or by throwing, and either way the
      // method stops with a message.
      try
      {
        if (!senseLockUtil.Open(deviceSerial))
        {
          ShowMessage(Properties.Resources.licensePathError);
          return;
        }
      }
      catch (System.Exception)
      {
        ShowMessage(Properties.Resources.licensePathException);
        return;
      }

      license = string.Empty;
      bool enabled = false;
      // Four states (OK, file error, no license file, no update file) leave the serial showable.
      // Size, structure and index errors, plus any unknown state, fall to the default branch,
      // which hides it. Only the OK state appends the update index; for example, index 3 gives
      // licenseIndex followed by "3".
      switch (senseLockUtil.LicenseFileState)
      {
        case LicenseFileStateInfo.LFS_LicenseCheckOK:
          lblStatus.Text = Properties.Resources.licenseCheckOK;
          ushort updateIndex = senseLockUtil.LicenseFileUpdateIndex;
          license = Properties.Resources.licenseIndex + updateIndex;
          enabled = true;
          break;
        case LicenseFileStateInfo.LFS_LicenseFileError:
          lblStatus.Text = Properties.Resources.licenseFileError;
          enabled = true;
          break;
        case LicenseFileStateInfo.LFS_NoLicenseFile:
          lblStatus.Text = Properties.Resources.licenseFileEmpty;
          enabled = true;
          break;
        case LicenseFileStateInfo.LFS_NoUpdateFile:
          lblStatus.Text = Properties.Resources.updateFileEmpty;
          enabled = true;
          break;
        case LicenseFileStateInfo.LFS_FileSizeError:
        case LicenseFileStateInfo.LFS_FileStructureError:
        case LicenseFileStateInfo.LFS_UpdateIndexError:
        default:
          lblStatus.Text = Properties.Resources.updateFileCorrupt;
          enabled = false;
          break;
      }

      if (enabled)
      {
        // Each byte becomes two uppercase hex digits, concatenated with no separator, so bytes
        // {0x0A, 0xFF} give "0AFF" before the license suffix. The bytes come from the utility's
        // deviceSerial, not from the local GUID copy.
        lblSafeStatus.Text = string.Join("", System.Array.ConvertAll((byte[])senseLockUtil.deviceSerial, delegate(byte current) { return current.ToString("X2"); })) + license;
      }
      else
      {
        // noValue is the sentinel that CallbackForLinkSelection checks before it will copy
        // anything.
        lblSafeStatus.Text = Properties.Resources.noValue;
      }
      senseLockUtil.Close();
    }

    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1809:AvoidExcessiveLocals", Justification = "Needed for operation.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Needed for operation.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "Needed for operation.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Needed for operation.")]
    private void CallbackForUpdate(object Object, LinkLabelLinkClickedEventArgs Args)
    {
      // A cancelled dialog returns before the device is touched.
      if (DialogResult.OK != openFileDialog.ShowDialog())
      {
        return;
      }

      IDevice device = new CoDiscoAPI();
      string serial = Properties.Resources.deviceSerialDefault;
      string pos = Properties.Resources.devicePosDefault;
      if (!device.InitEx(ref serial, ref pos, DeviceOpenMode.DIOM_NOPROCESS, DeviceUpdateMode.DIUM_DISCLOSED))
      {
        MessageBox.Show(Properties.Resources.errorPrefix + serial + Properties.Resources.installationCheck, Properties.Resources.errorCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return;
      }

      byte[] deviceSerial = (byte[])device.GUID;

      device.Uninit();

      CoSenselockUtility senseLockUtil = new CoSenselockUtility();
      try
      {
        if (!senseLockUtil.Open(deviceSerial))
        {
          ShowMessage(Properties.Resources.licensePathError);
          return;
        }
      }
      catch (System.Exception)
      {
        ShowMessage(Properties.Resources.licensePathException);
        return;
      }

      // With resolveExternals off, loading the chosen file does not resolve external references it
      // declares.
      MSXML2.IXMLDOMDocument xmlDoc = new MSXML2.DOMDocumentClass();
      xmlDoc.resolveExternals = false;
      try
      {
        xmlDoc.load(openFileDialog.FileName);
      }
      catch (System.Exception)
      {
        ShowMessage(Properties.Resources.loadError);
        senseLockUtil.Close();
        return;
      }

      // The document's first child is cast across to the ServiceAPILib node interface, because the
      // utility expects that type.
      LicenseFileStateInfo licenseFileState = senseLockUtil.CheckUpdateFile((ServiceAPILib.IXMLDOMNode)xmlDoc.firstChild);
      switch (licenseFileState)
      {
        case LicenseFileStateInfo.LFS_NoLicenseFile:
          ShowMessage(Properties.Resources.licenseFileMissingError);
          break;
        case LicenseFileStateInfo.LFS_NoUpdateFile:
          ShowMessage(Properties.Resources.notSameDongleFileError);
          break;
        case LicenseFileStateInfo.LFS_UpdateIndexError:
          ShowMessage(Properties.Resources.invalidUpdateFileError);
          break;
        // This is the only state that uploads. The utility is closed before InitHandler, because
        // InitHandler reopens the device through ReadLicenseStatus. The return skips the final
        // Close so the utility is not closed twice.
        case LicenseFileStateInfo.LFS_LicenseCheckOK:
          senseLockUtil.UploadUpdate((ServiceAPILib.IXMLDOMNode)xmlDoc.firstChild);
          senseLockUtil.Close();
          InitHandler(null, null);
          ShowMessage(Properties.Resources.updateSuccess);
          return;
        // Every other state, including size and structure errors, ends here with a generic
        // message.
        default:
          ShowMessage(Properties.Resources.loadFileError);
          break;
      }

      senseLockUtil.Close();
    }
    
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Needed for operation.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Globalization", "CA1300:SpecifyMessageBoxOptions", Justification = "Needed for operation.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Performance", "CA1809:AvoidExcessiveLocals", Justification = "Needed for operation.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "Needed for operation.")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage( "Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Needed for operation.")]
    private void CallbackForLogging(object Object, System.Windows.Forms.LinkLabelLinkClickedEventArgs Args)
    {
      // A right click writes the log to a temporary location and opens it, with no prompt; any
      // other button asks for a target file.
      if (MouseButtons.Right == Args.Button)
      { 
        SaveAndOpenLogFile();
        return;
      }

      if (DialogResult.OK != saveFileDialog.ShowDialog())
        return;

      string output = (string)saveFileDialog.FileName;
      SaveLogFile(output);
      ShowMessageWithCaption(Properties.Resources.logfilesaved + output, Properties.Resources.logFileSavedTitle);
    }
    
    public void SaveAndOpenLogFile()
    {
      // If the environment variable is unset, the null result concatenates to just the file-name
      // resource. The resource strings must supply any path separator themselves.
      string path = Environment.GetEnvironmentVariable(Properties.Resources.temparypath);
      path += Properties.Resources.logfile;
      
      SaveLogFile(path);      
      // The path is handed to the shell, which opens the file with whatever application is
      // associated with its type.
      Process.Start(path);
    }
    
    private void SaveLogFile(string filepath)
    {
      // The helper gathers posted data and writes all of it at once in ExportToFile.
      ILogHelper logMacro = new CoLogHelper();
      if (null != connectionControl)
      {
        // The connection's exchange storage is exported as XML. Its text, prefixed with the
        // root-node resource, is encoded as UTF-8 and posted under the resource key.
        CarExchangeStorageLib.IXMLDOMNode node = (CarExchangeStorageLib.IXMLDOMNode)((CarExchangeStorageLib.IExchangeStorage)connectionControl.Exchange.exchangeStorage).ExportToXML();
        UTF8Encoding encoding = new UTF8Encoding(true);
        logMacro.PostData(Properties.Resources.addDeviceDataRootNode, encoding.GetBytes(Properties.Resources.deviceDataRootNodePrefix + node.xml));
      }
      logMacro.ExportToFile(filepath);
    }

    private void CallbackForLinkSelection(object Object, LinkLabelLinkClickedEventArgs Args)
    {
      // The label stays at noValue when the device was already open or the license state was an
      // error, so in those cases nothing is copied.
      if (Properties.Resources.noValue == lblSafeStatus.Text)
      {
        ShowMessage(Properties.Resources.noSerialToCopy);
        return;
      }

      // The hex serial is wrapped in the prefix and suffix resources; the same wrapped text is
      // shown back to the user after copying.
      string serialText = Properties.Resources.serialPrefix + lblSafeStatus.Text + Properties.Resources.serialSuffix;
      Clipboard.SetText(serialText);
      ShowMessage(Properties.Resources.serialCopied + serialText);
    }

    private void CallbackForStatusStrip(object Object, ToolStripItemClickedEventArgs Args)
    {
    }

    /// <summary>
    /// Shows a plain OK box with no caption and returns its result.
    /// </summary>
    internal static DialogResult ShowMessage(string text)
    {
      return MessageBox.Show(text);
    }

    /// <summary>
    /// Same as ShowMessage, but with a caption.
    /// </summary>
    internal static DialogResult ShowMessageWithCaption(string text, string caption)
    {
      return MessageBox.Show(text, caption);
    }
  }
}
