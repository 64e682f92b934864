/*
 * Gives the ML2Mini form static helpers that each perform a single call, property read or property
 * write on one object, and return the result either as object or as a value type. Most helpers
 * take loosely typed object arguments and cast them to one concrete type first. Casting to the
 * wrong type throws InvalidCastException, and no helper guards against null. The helpers cover
 * logging, MSXML loading and saving, owner-drawn combo box items, building paths from the
 * executable's folder, web browser navigation and HTML updates, user settings, enumeration, and
 * the property and event setup of the form's controls. Every helper is marked NoInlining, so the
 * JIT keeps it as a separate call. The nested ComboBoxItem stores per-entry data such as text,
 * value, help path, license index and availability.
 */
namespace ML2Mini
{
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Runtime.CompilerServices;
	using System.Windows.Forms;
	using MSXML2;
	using CarExchangeStorageLib;
	using CarAPILib;
	using ECUConfiguratorLib;
	using DiscoAPILib;
	using ScriptAPILib;
	using ServiceAPILib;
	using IExchangeStorage = CarExchangeStorageLib.IExchangeStorage;
	using IXMLDOMNode = MSXML2.IXMLDOMNode;

	public partial class ML2Mini : Form
	{
		/// <summary>
		/// Returns only Message, so the stack trace and any inner exception are not passed on.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetExceptionMessage(object exception)
		{
			return ((Exception)exception).Message;
		}

		/// <summary>
		/// The text is cast to string, so null passes through to PostString, but a non-string value
		/// throws instead of being converted with ToString.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void PostLogString(object logHelper, LogStringType type, object text)
		{
			((ILogHelper)logHelper).PostString(type, (string)text);
		}

		/// <summary>
		/// Unlike PostLogString, data is forwarded as object without a cast, so a payload of any
		/// type reaches PostData.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void PostLogData(object logHelper, object name, object data)
		{
			((ILogHelper)logHelper).PostData((string)name, data);
		}

		/// <summary>
		/// MSXML's loadXML signals a parse failure by returning false rather than throwing, so
		/// check the result before reading the document with GetFirstChild.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool LoadXml(object document, object xml)
		{
			return ((IXMLDOMDocument)document).loadXML((string)xml);
		}

		/// <summary>
		/// Returns null when the document has no nodes, for example after LoadXml has failed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFirstChild(object document)
		{
			return ((IXMLDOMDocument)document).firstChild;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ExportToXml(object storage)
		{
			return ((IExchangeStorage)storage).ExportToXML();
		}

		/// <summary>
		/// The child must be an MSXML node, and appendChild returns the node that was added.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object AppendChild(object node, object child)
		{
			return ((IXMLDOMNode)node).appendChild((IXMLDOMNode)child);
		}

		/// <summary>
		/// destination is passed on untyped because MSXML's save accepts either a file name string
		/// or another output object.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SaveXmlDocument(object document, object destination)
		{
			((IXMLDOMDocument)document).save(destination);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsChecked(object checkBox)
		{
			return ((CheckBox)checkBox).Checked;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTopMost(object form, bool value)
		{
			((Form)form).TopMost = value;
		}

		/// <summary>
		/// Lets a LinkClicked handler tell which mouse button made the click, for example
		/// MouseButtons.Left versus MouseButtons.Right.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static MouseButtons GetLinkClickButton(object args)
		{
			return ((LinkLabelLinkClickedEventArgs)args).Button;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SaveAndOpenLogFile(object service)
		{
			((Service)service).SaveAndOpenLogFile();
		}

		/// <summary>
		/// Index is -1 when the combo box raises DrawItem with no item to draw, so check it before
		/// using it as an index into Items.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetDrawItemIndex(object args)
		{
			return ((DrawItemEventArgs)args).Index;
		}

		/// <summary>
		/// Font is an ambient property: if the control has none of its own, it returns the parent's
		/// font.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetControlFont(object control)
		{
			return ((Control)control).Font;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBlackBrush()
		{
			return Brushes.Black;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsItemAvailable(object item)
		{
			return ((ComboBoxItem)item).Available;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetBlackColor()
		{
			return Color.Black;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetGrayColor()
		{
			return Color.Gray;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetGrayBrush()
		{
			return Brushes.Gray;
		}

		/// <summary>
		/// Owner drawing paints the background first, then the text through DrawText, then the
		/// focus rectangle through DrawItemFocusRectangle, so later steps are not painted over.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawItemBackground(object args)
		{
			((DrawItemEventArgs)args).DrawBackground();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetItemParent(object item)
		{
			return ((ComboBoxItem)item).Parent;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDrawItemGraphics(object args)
		{
			return ((DrawItemEventArgs)args).Graphics;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Rectangle GetDrawItemBounds(object args)
		{
			return ((DrawItemEventArgs)args).Bounds;
		}

		/// <summary>
		/// With a RectangleF layout box, DrawString wraps text inside that box and clips it there,
		/// so long text does not spill into the next item.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawText(object graphics, object text, object font, object brush, RectangleF layout)
		{
			((Graphics)graphics).DrawString((string)text, (Font)font, (Brush)brush, layout);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DrawItemFocusRectangle(object args)
		{
			((DrawItemEventArgs)args).DrawFocusRectangle();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetEcuFunctions(object helper)
		{
			return ((ECUHelper)helper).ecuFunctions;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static char GetKeyPressChar(object args)
		{
			return ((KeyPressEventArgs)args).KeyChar;
		}

		/// <summary>
		/// Focus returns false when the control cannot take focus, for instance while it is hidden
		/// or disabled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool FocusControl(object control)
		{
			return ((Control)control).Focus();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsControlVisible(object control)
		{
			return ((Control)control).Visible;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlVisible(object control, bool value)
		{
			((Control)control).Visible = value;
		}

		/// <summary>
		/// Size includes the borders and title bar, whereas SetClientSize sets only the inner area.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFormSize(object form, Size value)
		{
			((Form)form).Size = value;
		}

		/// <summary>
		/// The path includes the executable's file name; GetDirectoryName removes it so that
		/// CombinePath can build paths next to the program.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetExecutablePath()
		{
			return Application.ExecutablePath;
		}

		/// <summary>
		/// Returns null for a root path, and passing that null on to CombinePath throws
		/// ArgumentNullException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDirectoryName(object path)
		{
			return Path.GetDirectoryName((string)path);
		}

		/// <summary>
		/// If second is rooted, Path.Combine returns it unchanged; otherwise "app" and
		/// "help\\x.htm" give "app\\help\\x.htm".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CombinePath(object first, object second)
		{
			return Path.Combine((string)first, (string)second);
		}

		/// <summary>
		/// Resolves the path against the current directory and collapses "..", so "a\\b\\..\\c"
		/// becomes the absolute form of "a\\c".
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFullPath(object path)
		{
			return Path.GetFullPath((string)path);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetItemHelpPath(object item)
		{
			return ((ComboBoxItem)item).HelpPath;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBrowserUrl(object browser)
		{
			return ((WebBrowser)browser).Url;
		}

		/// <summary>
		/// Uses Uri's overloaded == instead of reference identity, so two separate Uri objects for
		/// the same address compare equal, and two nulls compare equal too.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AreUrisEqual(object left, object right)
		{
			return ((Uri)left) == (Uri)right;
		}

		/// <summary>
		/// Navigate returns before the page loads, so Document and ReadyState still describe the
		/// previous page for a while.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void NavigateBrowser(object browser, object url)
		{
			((WebBrowser)browser).Navigate((string)url);
		}

		/// <summary>
		/// DoEvents runs queued window messages, including other event handlers, before it returns.
		/// A WebBrowser on the UI thread advances its ReadyState only while messages are pumped, so
		/// a loop that waits on GetBrowserReadyState needs this call between checks.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ProcessPendingEvents()
		{
			Application.DoEvents();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static WebBrowserReadyState GetBrowserReadyState(object browser)
		{
			return ((WebBrowser)browser).ReadyState;
		}

		/// <summary>
		/// Null until a document has been loaded.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBrowserDocument(object browser)
		{
			return ((WebBrowser)browser).Document;
		}

		/// <summary>
		/// HtmlDocument and HtmlElement (used by AreElementsEqual) define their own == that
		/// compares the underlying DOM objects, so wrappers obtained separately for the same node
		/// compare equal.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AreDocumentsEqual(object left, object right)
		{
			return ((HtmlDocument)left) == (HtmlDocument)right;
		}

		/// <summary>
		/// Returns null when no element carries that id.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetElementById(object document, object id)
		{
			return ((HtmlDocument)document).GetElementById((string)id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AreElementsEqual(object left, object right)
		{
			return ((HtmlElement)left) == (HtmlElement)right;
		}

		/// <summary>
		/// The markup is parsed to replace the element's children; it is not escaped, so any tags
		/// in it become elements.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetInnerHtml(object element, object html)
		{
			((HtmlElement)element).InnerHtml = (string)html;
		}

		/// <summary>
		/// Settings.Default is one shared instance, so SetLastEcuType, GetLastEcuType and
		/// SaveSettings all act on the same object.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSettingsDefault()
		{
			return Properties.Settings.Default;
		}

		/// <summary>
		/// Changes only the value held in memory; it is persisted only when SaveSettings runs.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetLastEcuType(object settings, int value)
		{
			((Properties.Settings)settings).LastECUType = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SaveSettings(object settings)
		{
			((System.Configuration.SettingsBase)settings).Save();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int GetLastEcuType(object settings)
		{
			return ((Properties.Settings)settings).LastECUType;
		}

		/// <summary>
		/// The enumerator is advanced by MoveNextItem and read by GetEnumeratorCurrent. MoveNext
		/// must return true before Current is read, because Current is not valid before the first
		/// step or after the last.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetItemsEnumerator(object items)
		{
			return ((ComboBox.ObjectCollection)items).GetEnumerator();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetEnumeratorCurrent(object enumerator)
		{
			return ((System.Collections.IEnumerator)enumerator).Current;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetSelectedItem(object comboBox, object item)
		{
			((ComboBox)comboBox).SelectedItem = item;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool MoveNextItem(object enumerator)
		{
			return ((System.Collections.IEnumerator)enumerator).MoveNext();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DisposeObject(object disposable)
		{
			((IDisposable)disposable).Dispose();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static TimeSpan GetElapsedTime(object stopwatch)
		{
			return ((Stopwatch)stopwatch).Elapsed;
		}

		/// <summary>
		/// Only three arguments are supplied, so the format may use {0} to {2}; a {3} throws
		/// FormatException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object FormatString(object format, object arg0, object arg1, object arg2)
		{
			return string.Format((string)format, arg0, arg1, arg2);
		}

		/// <summary>
		/// Calls the form's Dispose(bool); under the dispose pattern, true releases managed
		/// components as well as unmanaged resources.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void DisposeForm(object form, bool disposing)
		{
			((ML2Mini)form).Dispose(disposing);
		}

		/// <summary>
		/// Layout stays suspended until ResumeControlLayout, so a batch of location and size
		/// changes does not trigger a relayout after each one.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SuspendControlLayout(object control)
		{
			((Control)control).SuspendLayout();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlLocation(object control, Point value)
		{
			((Control)control).Location = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlName(object control, object name)
		{
			((Control)control).Name = (string)name;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlSize(object control, Size value)
		{
			((Control)control).Size = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlTabIndex(object control, int value)
		{
			((Control)control).TabIndex = value;
		}

		/// <summary>
		/// ButtonBase covers buttons, check boxes and radio buttons, so this helper accepts any of
		/// them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetUseVisualStyleBackColor(object button, bool value)
		{
			((ButtonBase)button).UseVisualStyleBackColor = value;
		}

		/// <summary>
		/// Each event helper casts handler to one exact delegate type; a delegate with a matching
		/// signature but a different type, such as an EventHandler given to AddDrawItemHandler,
		/// throws InvalidCastException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddClickHandler(object control, object handler)
		{
			((Control)control).Click += (EventHandler)handler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetAutoSize(object control, bool value)
		{
			((Control)control).AutoSize = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetDefaultExt(object dialog, object extension)
		{
			((FileDialog)dialog).DefaultExt = (string)extension;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFilter(object dialog, object filter)
		{
			((FileDialog)dialog).Filter = (string)filter;
		}

		/// <summary>
		/// SystemColors.Window follows the current Windows colour scheme rather than being a fixed
		/// colour.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetWindowColor()
		{
			return SystemColors.Window;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetBackColor(object control, Color value)
		{
			((Control)control).BackColor = value;
		}

		/// <summary>
		/// A ComboBox raises DrawItem only in OwnerDrawFixed or OwnerDrawVariable mode, so handlers
		/// added with AddDrawItemHandler run only once one of those modes is set.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetDrawMode(object comboBox, DrawMode value)
		{
			((ComboBox)comboBox).DrawMode = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static Color GetWindowTextColor()
		{
			return SystemColors.WindowText;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetForeColor(object control, Color value)
		{
			((Control)control).ForeColor = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFormattingEnabled(object listControl, bool value)
		{
			((ListControl)listControl).FormattingEnabled = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetItemHeight(object comboBox, int value)
		{
			((ComboBox)comboBox).ItemHeight = value;
		}

		/// <summary>
		/// Array covariance lets a typed array such as ComboBoxItem[] pass the object[] cast, while
		/// a list or other collection throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddItemsRange(object items, object range)
		{
			((ComboBox.ObjectCollection)items).AddRange((object[])range);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddDrawItemHandler(object comboBox, object handler)
		{
			((ComboBox)comboBox).DrawItem += (DrawItemEventHandler)handler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddSelectedIndexChangedHandler(object comboBox, object handler)
		{
			((ComboBox)comboBox).SelectedIndexChanged += (EventHandler)handler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddKeyPressHandler(object control, object handler)
		{
			((Control)control).KeyPress += (KeyPressEventHandler)handler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddDropDownClosedHandler(object comboBox, object handler)
		{
			((ComboBox)comboBox).DropDownClosed += (EventHandler)handler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddCheckedChangedHandler(object checkBox, object handler)
		{
			((CheckBox)checkBox).CheckedChanged += (EventHandler)handler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTabStop(object label, bool value)
		{
			((Label)label).TabStop = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddLinkClickedHandler(object linkLabel, object handler)
		{
			((LinkLabel)linkLabel).LinkClicked += (LinkLabelLinkClickedEventHandler)handler;
		}

		/// <summary>
		/// Anchored edges keep a fixed distance from the matching edges of the parent when the
		/// parent resizes.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetAnchor(object control, AnchorStyles value)
		{
			((Control)control).Anchor = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetMinimumSize(object control, Size value)
		{
			((Control)control).MinimumSize = value;
		}

		/// <summary>
		/// Timer here is System.Windows.Forms.Timer: Interval is in milliseconds, values below 1
		/// throw ArgumentOutOfRangeException, and Tick runs on the UI thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTimerInterval(object timer, int value)
		{
			((Timer)timer).Interval = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddTimerTickHandler(object timer, object handler)
		{
			((Timer)timer).Tick += (EventHandler)handler;
		}

		/// <summary>
		/// Auto-scaling compares these design-time dimensions with the current ones, so they are
		/// set before AutoScaleMode, in the same order as designer-generated setup.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetAutoScaleDimensions(object container, SizeF value)
		{
			((ContainerControl)container).AutoScaleDimensions = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetAutoScaleMode(object container, AutoScaleMode value)
		{
			((ContainerControl)container).AutoScaleMode = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetClientSize(object form, Size value)
		{
			((Form)form).ClientSize = value;
		}

		/// <summary>
		/// Returns the live collection, so AddControl changes the control's children directly.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetControls(object control)
		{
			return ((Control)control).Controls;
		}

		/// <summary>
		/// A control has only one parent at a time, so adding it here removes it from any container
		/// it was in before.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddControl(object controls, object control)
		{
			((Control.ControlCollection)controls).Add((Control)control);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFormBorderStyle(object form, FormBorderStyle value)
		{
			((Form)form).FormBorderStyle = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetMaximizeBox(object form, bool value)
		{
			((Form)form).MaximizeBox = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetMinimizeBox(object form, bool value)
		{
			((Form)form).MinimizeBox = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetControlNameText(object control, object name)
		{
			((Control)control).Name = (string)name;
		}

		/// <summary>
		/// With performLayout false, pending layout waits for PerformControlLayout, which then lays
		/// out the container in one pass.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ResumeControlLayout(object control, bool performLayout)
		{
			((Control)control).ResumeLayout(performLayout);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void PerformControlLayout(object control)
		{
			((Control)control).PerformLayout();
		}

		public partial class ComboBoxItem
		{
			private string text;

			/// <summary>
			/// Typed as object, so callers must cast it back to whatever type they stored.
			/// </summary>
			private object value;

			/// <summary>
			/// Backs HelpPath, which GetItemHelpPath reads.
			/// </summary>
			private string helpPath;

			/// <summary>
			/// A ushort, so the index ranges from 0 to 65535.
			/// </summary>
			private ushort licenseIndex;

			/// <summary>
			/// Backs Available, which IsItemAvailable reads; the setter stores any value without
			/// checks.
			/// </summary>
			private bool available;

			private bool permanentlyAvailable;

			private ComboBoxItem parent;

			private bool groupItem;

			/// <summary>
			/// The setter stores the value as given, including null, and raises no change
			/// notification.
			/// </summary>
			public string Text
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return this.text;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					this.text = value;
				}
			}

			public object Value
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return this.value;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					this.value = value;
				}
			}

			public string HelpPath
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return this.helpPath;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					this.helpPath = value;
				}
			}

			public ushort LicenseIndex
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return this.licenseIndex;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					this.licenseIndex = value;
				}
			}

			public bool Available
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get
				{
					return this.available;
				}
				[MethodImpl(MethodImplOptions.NoInlining)]
				set
				{
					this.available = value;
				}
			}
		}
	}
}
