/*
 * A Windows form lets the user choose an engine control unit type and then connect to it or
 * disconnect from it. The constructor builds the type list first. It then marks which entries are
 * usable by reading a serial number from an attached device and asking a licensing helper about
 * each entry. Only after that does it hide the preview browser and call RebuildComboItems. The
 * Connect button either ends the current connection or starts a new one for the selected type,
 * depending on carApi.IsConnected.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;

using CarAPIUtilities;
using ECUConfiguratorLib;

using CarAPILib;
using DiscoAPILib;
using ServiceAPILib;
using StringResources;


namespace ML2Mini
{
    public partial class ML2Mini : Form
    {
        CoLogHelper logHelper;

        System.Diagnostics.Stopwatch stopwatch;

        ECUHelper ecuHelper;


        /// <summary>
        /// Keyed by int and created empty in the constructor, so it never starts null.
        /// </summary>
        Dictionary<int, PageEntry> pageEntries;

        private List<CarExchangeStorageLib.IExchangeStorage> exchangeStorages;

        private int currentIndex;
        private bool stepInFlight;
        bool bGoReadProtection;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Button ConnectButton;
        private System.Windows.Forms.Label statusLabel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.Button WriteButton;
        private System.Windows.Forms.OpenFileDialog openFileDialog;
        private System.Windows.Forms.ComboBox EcuTypeComboBox;
        private System.Windows.Forms.Label ElapsedTimeLabel;
        private System.Windows.Forms.Label stepLabel;
        private System.Windows.Forms.CheckBox TopMostCheckBox;
        private System.Windows.Forms.LinkLabel ServiceLinkLabel;
        private System.Windows.Forms.WebBrowser PreviewBrowser;
        private System.Windows.Forms.LinkLabel BrowserLinkLabel;
        private System.Windows.Forms.Button ReadButton;
        private System.Windows.Forms.SaveFileDialog saveFileDialog;
        private System.Windows.Forms.Label messageLabel;
        private System.Windows.Forms.Timer RefreshTimer;

        /// <summary>
        /// The order of steps matters. InitializeComponent must create EcuTypeComboBox before
        /// PopulateEcuList fills it. OpenDevice must run after the list exists because it walks
        /// every entry to set Available. RebuildComboItems runs last, so it sees the final
        /// Available flags.
        /// </summary>
        public ML2Mini()
        {
            logHelper = new CoLogHelperClass();
            stopwatch = new System.Diagnostics.Stopwatch();
            pageEntries = new Dictionary<int, PageEntry>();

            InitializeComponent();
            PopulateEcuList();
            OpenDevice();
            SetBrowserVisible(false);
            RebuildComboItems();
        }

        // Fills the ECU type list; group entries precede the types they hold.
        private void PopulateEcuList()
        {
            ComboBox.ObjectCollection items = EcuTypeComboBox.Items;
            // Clearing first means a second call replaces the list instead of appending duplicate
            // entries.
            items.Clear();

            // Group headers pass 65535 as the numeric argument, where member types pass 0 to 7.
            // OpenDevice never queries a license for a group entry; it enables group entries
            // unconditionally.
            ComboBoxItem group = new ComboBoxItem(StringTable.GetString(9970), ECUHelper.ECUType.GROUP_M_opE_17_9_7_op1, 65535, false, StringTable.GetString(10000), null);
            group.GroupItem = true;
            items.Add(group);
            // Every entry passes false as the fourth argument. Each member passes its group header
            // as the last argument, so the header and its members stay adjacent in list order.
            items.Add(new ComboBoxItem(StringTable.GetString(10048), ECUHelper.ECUType.ME17_9_7_VAZ, 0, false, StringTable.GetString(10076), group));
            items.Add(new ComboBoxItem(StringTable.GetString(10158), ECUHelper.ECUType.ME17_9_7_UAZ_M_E3, 0, false, StringTable.GetString(10076), group));
            items.Add(new ComboBoxItem(StringTable.GetString(10190), ECUHelper.ECUType.ME17_9_7_UAZ_ME_E3, 0, false, StringTable.GetString(10076), group));
            items.Add(new ComboBoxItem(StringTable.GetString(10224), ECUHelper.ECUType.ME17_9_7_UAZ_M_ME_E4, 0, false, StringTable.GetString(10076), group));
            items.Add(new ComboBoxItem(StringTable.GetString(10262), ECUHelper.ECUType.ME17_9_71, 4, false, StringTable.GetString(10284), group));

            // A null parent places these three types at top level, outside any group, between the
            // first and second group blocks.
            items.Add(new ComboBoxItem(StringTable.GetString(10342), ECUHelper.ECUType.M7_9_7, 1, false, StringTable.GetString(10360), null));
            items.Add(new ComboBoxItem(StringTable.GetString(10440), ECUHelper.ECUType.EMS3132, 2, false, StringTable.GetString(10458), null));
            items.Add(new ComboBoxItem(StringTable.GetString(10518), ECUHelper.ECUType.M7_9_8, 3, false, StringTable.GetString(10540), null));

            group = new ComboBoxItem(StringTable.GetString(10600), ECUHelper.ECUType.GROUP_M74_op5_opCAN, 65535, false, StringTable.GetString(10000), null);
            group.GroupItem = true;
            items.Add(group);
            // All four members of this group pass 5 as the numeric argument, so they share
            // whatever that value selects. For example, they get the same licensing answer in
            // OpenDevice.
            items.Add(new ComboBoxItem(StringTable.GetString(10644), ECUHelper.ECUType.M74_orCAN, 5, false, StringTable.GetString(10664), group));
            items.Add(new ComboBoxItem(StringTable.GetString(10720), ECUHelper.ECUType.M74_5, 5, false, StringTable.GetString(10734), group));
            items.Add(new ComboBoxItem(StringTable.GetString(10798), ECUHelper.ECUType.M74_5_CAN, 5, false, StringTable.GetString(10734), group));
            items.Add(new ComboBoxItem(StringTable.GetString(10820), ECUHelper.ECUType.M74_5_Repair, 5, false, StringTable.GetString(10868), group));

            group = new ComboBoxItem(StringTable.GetString(9254), ECUHelper.ECUType.GROUP_M75, 65535, false, StringTable.GetString(10000), null);
            group.GroupItem = true;
            items.Add(group);
            // The group header and its first member use the same display string, and they are told
            // apart only by the GroupItem flag.
            items.Add(new ComboBoxItem(StringTable.GetString(9254), ECUHelper.ECUType.M75, 6, false, StringTable.GetString(10946), group));
            items.Add(new ComboBoxItem(StringTable.GetString(10996), ECUHelper.ECUType.M75_Repair, 6, false, StringTable.GetString(11040), group));

            // As with the previous group, the header and its first member share string 11098 and
            // differ only in the GroupItem flag. The M75 and M86 groups likewise pass 6 for every
            // member.
            group = new ComboBoxItem(StringTable.GetString(11098), ECUHelper.ECUType.GROUP_Mikas12, 65535, false, StringTable.GetString(10000), null);
            group.GroupItem = true;
            items.Add(group);
            items.Add(new ComboBoxItem(StringTable.GetString(11098), ECUHelper.ECUType.Mikas12, 6, false, StringTable.GetString(11118), group));
            items.Add(new ComboBoxItem(StringTable.GetString(11170), ECUHelper.ECUType.Mikas12_Repair, 6, false, StringTable.GetString(11224), group));

            group = new ComboBoxItem(StringTable.GetString(9282), ECUHelper.ECUType.GROUP_M86, 65535, false, StringTable.GetString(10000), null);
            group.GroupItem = true;
            items.Add(group);
            items.Add(new ComboBoxItem(StringTable.GetString(11290), ECUHelper.ECUType.M86_NoProtect, 6, false, StringTable.GetString(11322), group));
            items.Add(new ComboBoxItem(StringTable.GetString(11366), ECUHelper.ECUType.M86_Protect, 6, false, StringTable.GetString(11322), group));
            items.Add(new ComboBoxItem(StringTable.GetString(11398), ECUHelper.ECUType.M86_Protect_Repair, 6, false, StringTable.GetString(11442), group));

            group = new ComboBoxItem(StringTable.GetString(11500), ECUHelper.ECUType.GROUP_Delphi, 65535, false, StringTable.GetString(10000), null);
            group.GroupItem = true;
            items.Add(group);
            items.Add(new ComboBoxItem(StringTable.GetString(11516), ECUHelper.ECUType.Delphi_MR140, 7, false, StringTable.GetString(11530), group));
            items.Add(new ComboBoxItem(StringTable.GetString(11578), ECUHelper.ECUType.Delphi_HV240, 7, false, StringTable.GetString(11592), group));
            items.Add(new ComboBoxItem(StringTable.GetString(11640), ECUHelper.ECUType.Delphi_MR140_Repair, 7, false, StringTable.GetString(11688), group));
            items.Add(new ComboBoxItem(StringTable.GetString(11750), ECUHelper.ECUType.Delphi_HV240_Repair, 7, false, StringTable.GetString(11798), group));
        }

        // Enables only the ECU types licensed on the attached dongle.
        private void OpenDevice()
        {
            // Every entry, groups included, starts disabled. Each early return below therefore
            // leaves the whole list unavailable: a failed device init, a license open that returns
            // false, or one that throws.
            for (int i = 0; i < EcuTypeComboBox.Items.Count; i++)
            {
                ComboBoxItem oItem = (ComboBoxItem)EcuTypeComboBox.Items[i];
                oItem.Available = false;
            }

            DiscoAPILib.IDevice device = new CoDiscoAPIClass();
            string pVID = StringTable.GetString(11860);
            string pPID = StringTable.GetString(11874);
            // The strings are passed by ref as the call requires. On failure the method returns
            // without any message, unlike the licensing failures below.
            if (!device.InitEx(ref pVID, ref pPID, DiscoAPILib.DeviceOpenMode.DOM_VENDORSERIAL, DiscoAPILib.DeviceUpdateMode.DUM_NONE))
                return;

            // The serial number must be read before Close. The cast throws if SerialNumber does
            // not hold a byte array.
            byte[] serial = (byte[])device.SerialNumber;
            device.Close();

            CoSenselockUtilityClass senselock = new CoSenselockUtilityClass();
            try
            {
                // A false result and a thrown exception show different messages, but both leave
                // every entry disabled.
                if (!senselock.Open(serial))
                {
                    MessageBox.Show(StringTable.GetString(11880));
                    return;
                }
            }
            catch (Exception)
            {
                MessageBox.Show(StringTable.GetString(12102));
                return;
            }

            for (int i = 0; i < EcuTypeComboBox.Items.Count; i++)
            {
                ComboBoxItem oItem = (ComboBoxItem)EcuTypeComboBox.Items[i];
                // Group headers are enabled here whatever the license says, so a header can stay
                // visible even when none of its members is licensed.
                if (oItem.GroupItem)
                {
                    oItem.Available = true;
                    continue;
                }
                if (oItem.PermanentlyAvailable)
                    continue;

                // Each remaining entry asks the licensing helper about its own LicenseIndex.
                // Entries that share an index always get the same answer; for example, every M74
                // entry passing 5 is enabled or disabled together.
                oItem.Available = senselock.IsFeatureEnabled(oItem.LicenseIndex);
            }

            senselock.Close();
        }

        /// <summary>
        /// The handler toggles the connection, and any exception is reported in a message box so
        /// the form stays open.
        /// </summary>
        private void ConnectButtonClick(object sender, EventArgs e)
        {
            try
            {
                // The message label is cleared before each attempt, so text from an earlier
                // connect or disconnect is not shown.
                messageLabel.Text = "";

                ComboBoxItem selected = (ComboBoxItem)EcuTypeComboBox.SelectedItem;
                // This check runs before the connection state is read. A selection is therefore
                // required even when the click will only disconnect.
                if (selected == null)
                {
                    MessageBox.Show(StringTable.GetString(12300));
                    return;
                }

                // When already connected, the selected type is ignored and only Disconnect runs.
                // When not connected, the selected entry's Value is cast to ECUHelper.ECUType and
                // passed to TryConnectDevice.
                if (carApi.IsConnected)
                    Disconnect();
                else
                    TryConnectDevice((ECUHelper.ECUType)selected.Value);
            }
            catch (Exception ex)
            {
                // Only the exception message is shown; the exception type and stack trace are not.
                MessageBox.Show(ex.Message);
            }
        }
    }
}
