/*
 * Handles the main form's events: it exports exchanges to XML, toggles always-on-top, opens the
 * service dialog, owner-draws and reacts to the ECU type combo box, handles keyboard shortcuts,
 * shows or hides the preview browser and updates the elapsed-time label. Changing the selection
 * sets the Connect, Read and Write buttons, refreshes the preview and stores the chosen type in
 * Settings.Default.LastECUType, which RebuildComboItems later reads back. UpdatePreview does
 * nothing while PreviewBrowser is hidden, so SetBrowserVisible makes it visible before loading the
 * preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CarAPILib;
using CarExchangeStorageLib;
using ECUConfiguratorLib;
using ML2Mini.Properties;
using MSXML2;
using StringResources;
using IExchangeStorage = CarExchangeStorageLib.IExchangeStorage;

namespace ML2Mini
{
	public partial class ML2Mini : Form
	{
		/// <summary>
		/// Loads a root template from the string table and appends each exchange's document element
		/// under the template's first node. It then saves the result to path. If the template fails
		/// to parse, it returns without writing any file.
		/// </summary>
		private void SaveExchangesToXml(ref List<IExchangeStorage> exchanges, string path)
		{
			MSXML2.IXMLDOMDocument document = new DOMDocumentClass();
			if (!document.loadXML(StringTable.GetString(13620)))
			{
				return;
			}
			MSXML2.IXMLDOMNode root = document.firstChild;
			foreach (IExchangeStorage exchange in exchanges)
			{
				CarExchangeStorageLib.IXMLDOMNode node = (CarExchangeStorageLib.IXMLDOMNode)exchange.UnderlyingDocument.documentElement;
				// The node comes from the CarExchangeStorageLib interop types and is cast through
				// object to the MSXML2 node interface.
				root.appendChild((MSXML2.IXMLDOMNode)(object)node);
			}
			document.save(path);
		}

		private void CheckBoxCheckedChanged(object sender, EventArgs e)
		{
			TopMost = ((CheckBox)sender).Checked;
		}

		/// <summary>
		/// A right-click opens a non-modal Service window with true as the first argument. Any
		/// other click opens it modally with the current connection state. If the device was not
		/// connected beforehand, the ECU list is refilled and the device reopened after the dialog
		/// closes.
		/// </summary>
		private void ServiceLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				Service service = new Service(true, connectionControl);
				service.Show();
				return;
			}
			bool connected = carApi.IsConnected;
			Service dialog = new Service(connected, connectionControl);
			dialog.ShowDialog();
			dialog.Dispose();
			if (!connected)
			{
				PopulateEcuList();
				OpenDevice();
			}
		}

		/// <summary>
		/// Negative indexes are skipped because there is no item to draw. The text is indented 15
		/// pixels per ancestor: an item with a parent and a grandparent starts 30 pixels in, and
		/// its width is reduced by 30.
		/// </summary>
		private void ComboBoxDrawItem(object sender, DrawItemEventArgs e)
		{
			if (e.Index < 0)
			{
				return;
			}
			ComboBox comboBox = (ComboBox)sender;
			ComboBoxItem item = (ComboBoxItem)comboBox.Items[e.Index];
			Font baseFont = comboBox.Font;
			Font font;
			Brush brush;
			if (item.IsSelectable)
			{
				brush = SystemBrushes.WindowText;
				font = new Font(baseFont, FontStyle.Regular);
			}
			else if (item.GroupItem)
			{
				brush = SystemBrushes.WindowText;
				font = new Font(baseFont, FontStyle.Bold);
			}
			else
			{
				brush = SystemBrushes.GrayText;
				font = new Font(baseFont, FontStyle.Regular);
			}
			e.DrawBackground();
			float indent = 0f;
			for (ComboBoxItem parent = item.Parent; parent != null; parent = parent.Parent)
			{
				indent += 15f;
			}
			e.Graphics.DrawString(item.ToString(), font, brush, new RectangleF(e.Bounds.X + indent, e.Bounds.Y, e.Bounds.Width - indent, e.Bounds.Height));
			// A new Font is created for every draw, so it is disposed here.
			font.Dispose();
			e.DrawFocusRectangle();
		}

		/// <summary>
		/// Connect is enabled for any selectable item. Read and Write are cleared first and then
		/// enabled only for the functions listed by the ECU helper. If the helper is null, Read and
		/// Write keep their earlier state.
		/// </summary>
		private void RefreshFunctionButtons(object sender, EventArgs e)
		{
			ComboBoxItem item = (ComboBoxItem)((ComboBox)sender).SelectedItem;
			if (item != null && item.IsSelectable)
			{
				ConnectButton.Enabled = true;
				ECUHelper ecuHelper = CreateEcuHandler((ECUHelper.ECUType)item.Value);
				if (ecuHelper != null)
				{
					WriteButton.Enabled = false;
					ReadButton.Enabled = false;
					ECUHelper.ECUFunctions[] functions = ecuHelper.ecuFunctions;
					for (int i = 0; i < functions.Length; i++)
					{
						switch (functions[i])
						{
						case ECUHelper.ECUFunctions.Read:
							ReadButton.Enabled = true;
							break;
						case ECUHelper.ECUFunctions.Write:
							WriteButton.Enabled = true;
							break;
						}
					}
				}
			}
			else
			{
				ConnectButton.Enabled = false;
				WriteButton.Enabled = false;
				ReadButton.Enabled = false;
			}
			// Both read the item, so they are skipped when nothing is selected.
			if (item != null)
			{
				UpdatePreview(item);
				SelectItemType(item);
			}
		}

		/// <summary>
		/// Runs ResetComboSelection on the form's thread through Invoke, which waits until it
		/// finishes. The handler object carries the sender.
		/// </summary>
		private void InvokeOnFormThread(object sender, EventArgs e)
		{
			ComboSelectionHandler handler = new ComboSelectionHandler();
			handler.sender = sender;
			Invoke(new Action(handler.ResetComboSelection));
		}

		private void ComboBoxKeyPress(object sender, KeyPressEventArgs e)
		{
			if (EcuTypeComboBox.SelectedItem == null)
			{
				return;
			}
			char keyChar = e.KeyChar;
			// Enter connects if needed and Escape disconnects; both then move focus to the
			// connect button.
			if (keyChar == '\r')
			{
				if (!carApi.IsConnected)
				{
					TryConnectDevice((ECUHelper.ECUType)((ComboBoxItem)EcuTypeComboBox.SelectedItem).Value);
				}
				ConnectButton.Focus();
			}
			else if (keyChar == (char)Keys.Escape)
			{
				if (carApi.IsConnected)
				{
					Disconnect();
				}
				ConnectButton.Focus();
			}
		}

		private void BrowserLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			SetBrowserVisible(!PreviewBrowser.Visible);
		}

		/// <summary>
		/// Visible is set before UpdatePreview because that method returns early while the browser
		/// is hidden. Expanding resizes the form to 700×800 and collapsing resizes it to 300×165.
		/// </summary>
		private void SetBrowserVisible(bool visible)
		{
			if (visible)
			{
				PreviewBrowser.Visible = true;
				Size = new Size(700, 800);
				if (EcuTypeComboBox.SelectedItem != null)
				{
					ComboBoxItem item = (ComboBoxItem)EcuTypeComboBox.SelectedItem;
					UpdatePreview(item);
				}
				BuildPageReport();
				BrowserLinkLabel.Text = StringTable.GetString(13640);
			}
			else
			{
				PreviewBrowser.Visible = false;
				Size = new Size(300, 165);
				BrowserLinkLabel.Text = StringTable.GetString(13678);
			}
		}

		/// <summary>
		/// Navigates only when the built address differs from the current URL. It then pumps
		/// messages until loading completes, so the browser's Document is ready when this returns.
		/// </summary>
		private void UpdatePreview(ComboBoxItem item)
		{
			if (!PreviewBrowser.Visible)
			{
				return;
			}
			string address = string.Format(StringTable.GetString(13702), Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), StringTable.GetString(13734)), item.HelpPath);
			if (PreviewBrowser.Url == null || PreviewBrowser.Url.ToString() != address)
			{
				PreviewBrowser.Navigate(address);
				while (PreviewBrowser.ReadyState != WebBrowserReadyState.Complete)
				{
					Application.DoEvents();
				}
			}
		}

		/// <summary>
		/// Does nothing when no page is loaded or the element is not found.
		/// </summary>
		private void SetHtmlElementValue(string value)
		{
			if (PreviewBrowser.Document == null)
			{
				return;
			}
			HtmlElement element = PreviewBrowser.Document.GetElementById(StringTable.GetString(13832));
			if (element != null)
			{
				element.InnerText = value;
			}
		}

		private void SelectItemType(object item)
		{
			Settings.Default.LastECUType = (int)((ComboBoxItem)item).Value;
			Settings.Default.Save();
		}

		/// <summary>
		/// Selects the first item whose value matches the stored type. If none matches, the
		/// selection is left unchanged.
		/// </summary>
		private void RebuildComboItems()
		{
			int lastType = Settings.Default.LastECUType;
			foreach (object item in EcuTypeComboBox.Items)
			{
				if ((int)((ComboBoxItem)item).Value == lastType)
				{
					EcuTypeComboBox.SelectedItem = item;
					break;
				}
			}
		}

		/// <summary>
		/// Shows only the Hours, Minutes and Seconds components, so days are dropped: 25h 3m
		/// appears as 1 hour and 3 minutes.
		/// </summary>
		private void TimerTick(object sender, EventArgs e)
		{
			TimeSpan elapsed = stopwatch.Elapsed;
			ElapsedTimeLabel.Text = string.Format(StringTable.GetString(13846), elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
