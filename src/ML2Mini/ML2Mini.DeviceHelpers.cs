/*
 * Wraps single calls into the diagnostic libraries, WinForms controls and a few BCL types as
 * static methods that take loosely typed object arguments and cast them back to the expected
 * interface or class. The static fields hold one shared car API instance, plus the connection
 * control and sequence executor slots, for every instance of the form. The getters chain from
 * protocol manager to priority sender, connection control, exchange and sequence executor, and
 * from protocol to parameters, groups, units and response parameters. Every wrapper throws
 * InvalidCastException when given the wrong type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Linq;
using CarAPIUtilities;
using ServiceAPILib;
using DiscoAPILib;
using Microsoft.Win32;
using System.Text;
using ECUConfiguratorLib;
using CarAPILib;
using CarExchangeStorageLib;
using System.Runtime.CompilerServices;

namespace ML2Mini;

public partial class ML2Mini : Form
{
	/// <summary>
	/// Static, so it is shared by every ML2Mini instance; the static constructor starts it at
	/// false.
	/// </summary>
	private static bool isInitialized;

	/// <summary>
	/// The one car API object that all device open, close, power-supply and protocol-configuration
	/// wrappers are expected to receive, created once per application domain.
	/// </summary>
	private static CarAPIUtilities.CarAPIUtilities carApi;

	/// <summary>
	/// Starts null and is not assigned in this file; until something stores a connection control
	/// here, any wrapper given this field would fail on a null reference.
	/// </summary>
	private static IConnectionControl connectionControl;

	/// <summary>
	/// Like connectionControl, this is null until set elsewhere; GetSequenceExecutor returns an
	/// executor of the kind that could be stored here.
	/// </summary>
	private static CarAPILib.CoSequenceExecutor sequenceExecutor;

	/// <summary>
	/// NoInlining keeps this method and every wrapper below as a separate call frame, so the JIT
	/// never folds their bodies into the caller.
	/// </summary>
	[MethodImpl(MethodImplOptions.NoInlining)]
	static ML2Mini()
	{
		// The explicit assignments repeat the CLR defaults for the flag and the two null slots;
		// only carApi gets a real object.
		isInitialized = false;
		// Built before any static member is used, so wrappers handed carApi never see null.
		carApi = new CarAPIUtilities.CarAPIUtilities();
		connectionControl = null;
		sequenceExecutor = null;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetComboItems(object comboBox)
	{
		// Returns the live ObjectCollection rather than a copy, so ClearComboItems and
		// AddComboItem called on the result change the combo box directly.
		return ((ComboBox)comboBox).Items;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ClearComboItems(object items)
	{
		((ComboBox.ObjectCollection)items).Clear();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetGroupItem(object item, bool value)
	{
		((ComboBoxItem)item).GroupItem = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int AddComboItem(object items, object item)
	{
		// Returns the index the new item received; in a sorted combo box this need not be the last
		// position.
		return ((ComboBox.ObjectCollection)items).Add(item);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetComboItem(object items, int index)
	{
		// Throws ArgumentOutOfRangeException for an index below 0 or at least GetComboItemCount.
		return ((ComboBox.ObjectCollection)items)[index];
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetItemAvailable(object item, bool value)
	{
		((ComboBoxItem)item).Available = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetComboItemCount(object items)
	{
		return ((ComboBox.ObjectCollection)items).Count;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetDeviceGuid(object device)
	{
		// Goes through the IDevice interface, so any object not implementing it fails the cast
		// before GUID is read.
		return ((IDevice)device).GUID;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void UninitDevice(object device)
	{
		((IDevice)device).Uninit();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool OpenLicenseService(object licenseUtility, object argument)
	{
		// The argument is passed through as object, with no cast in this wrapper, so its expected
		// type is decided entirely by the license utility's Open.
		return ((CoSenselockUtilityClass)licenseUtility).Open(argument);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowMessage(object text)
	{
		// Modal: it blocks the calling thread until the user closes the box and returns the button
		// pressed.
		return MessageBox.Show((string)text);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsPermanentlyAvailable(object item)
	{
		return ((ComboBoxItem)item).PermanentlyAvailable;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsGroupItem(object item)
	{
		return ((ComboBoxItem)item).GroupItem;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static ushort GetLicenseIndex(object item)
	{
		// The license index is a ushort, so it is always in 0..65535; ValidateLicense takes the
		// license as object, not this index.
		return ((ComboBoxItem)item).LicenseIndex;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool ValidateLicense(object licenseUtility, object license)
	{
		// Expects a license utility already opened through OpenLicenseService and not yet passed
		// to CloseLicenseService.
		return ((CoSenselockUtilityClass)licenseUtility).CheckLicense(license);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void CloseLicenseService(object licenseUtility)
	{
		((CoSenselockUtilityClass)licenseUtility).Close();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlText(object control, object text)
	{
		((Control)control).Text = (string)text;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetSelectedComboItem(object comboBox)
	{
		// Returns null when nothing is selected, so a following cast through GetItemValue or
		// IsGroupItem then throws NullReferenceException.
		return ((ComboBox)comboBox).SelectedItem;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsDeviceOpened(object api)
	{
		// Lets a caller test the device state before OpenCarDevice or CloseCarDevice.
		return ((CarAPIUtilities.CarAPIUtilities)api).DeviceOpened();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetItemValue(object item)
	{
		return ((ComboBoxItem)item).Value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool OpenCarDevice(object api, DeviceType deviceType, object first, object second)
	{
		// Both string arguments are cast with (string), so a null object passes as a null string
		// rather than failing the cast.
		return ((CarAPIUtilities.CarAPIUtilities)api).OpenDevice(deviceType, (string)first, (string)second);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool LoadEcuProtocol(object helper, object api)
	{
		// The ECU helper configures the given car API; the bool result is the library's own
		// success report.
		return ((ECUHelper)helper).configureAPI((CarAPIUtilities.CarAPIUtilities)api);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void CloseCarDevice(object api)
	{
		((CarAPIUtilities.CarAPIUtilities)api).CloseDevice();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetPrioritySender(object protocolManager)
	{
		// The first link in the chain PrioritySender, ConnectionControl, Exchange,
		// SequenceExecutor; each later getter expects the result of the previous one.
		return ((IProtocolManager)protocolManager).PrioritySender;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetConnectionControl(object prioritySender)
	{
		return ((IPrioritySender)prioritySender).ConnectionControl;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetExchange(object control)
	{
		return ((IConnectionControl)control).Exchange;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetSequenceExecutor(object exchange)
	{
		return ((IExchange)exchange).SequenceExecutor;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool ConnectDevice(object control)
	{
		// Connect and Disconnect report success as bool; connection changes are also raised
		// through the OnChangeConnectionState event subscribed below.
		return ((IConnectionControl)control).Connect();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool DisconnectDevice(object control)
	{
		return ((IConnectionControl)control).Disconnect();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void Pause(int milliseconds)
	{
		// Blocks the calling thread; on the UI thread the form does not repaint or handle input
		// for the whole pause, e.g. Pause(500) freezes it for half a second.
		Thread.Sleep(milliseconds);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static ConnectionState GetConnectionState(object control)
	{
		return ((IConnectionControl)control).ConnectionState;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetProtocol(object protocolManager)
	{
		// Starts the second chain Protocol, Parameters, GroupsList, FindGroup, UnitsList, units
		// and their child items.
		return ((IProtocolManager)protocolManager).Protocol;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetParameters(object protocol)
	{
		return ((ECUConfiguratorLib.IProtocol)protocol).Parameters;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetGroupsList(object parameters)
	{
		return ((IParameters)parameters).GroupsList;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object FindGroup(object groupsList, object name)
	{
		// The group name is cast to string; whether an unknown name yields null or an error is up
		// to the groups list.
		return ((IExchangeGroupsList)groupsList).GetGroupByName((string)name);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetUnitsList(object group)
	{
		return ((IExchangeGroup)group).UnitsList;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetUnitFromList(object unitsList, uint index)
	{
		// Indexes are uint, so negative values cannot be passed; GetUnitsListCount gives the count
		// for bounding a loop over this list.
		return ((IExchangeUnitsList)unitsList).get_Items(index);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetChildItem(object unit, uint index)
	{
		// Reads a child of a unit; GetUnitCount gives the matching bound.
		return ((IExchangeUnit)unit).get_Items(index);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetParameterCount(object entries)
	{
		// Counts entries of a Dictionary<int, PageEntry>; any other dictionary type fails the
		// cast.
		return ((Dictionary<int, PageEntry>)entries).Count;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetResponseTag(object parameter, int tag)
	{
		((IResponseParameter)parameter).tag = tag;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetResponseTag(object parameter)
	{
		return ((IResponseParameter)parameter).tag;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SubscribeValueChanged(object parameter, object handler)
	{
		((_IResponseParameterEvents_Event)parameter).OnChangeValue += (_IResponseParameterEvents_OnChangeValueEventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static uint GetUnitCount(object unit)
	{
		return ((IExchangeUnit)unit).count;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static uint GetUnitsListCount(object unitsList)
	{
		return ((IExchangeUnitsList)unitsList).count;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void UnsubscribeValueChanged(object parameter, object handler)
	{
		((_IResponseParameterEvents_Event)parameter).OnChangeValue -= (_IResponseParameterEvents_OnChangeValueEventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void RemoveResponseListener(object parameter, object listener)
	{
		((IResponseParameter)parameter).RemoveListener(listener);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void AddResponseListener(object parameter, object listener)
	{
		((IResponseParameter)parameter).AddListener(listener);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsListened(object parameter)
	{
		return ((IResponseParameter)parameter).Listened;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int IndexOfText(object text, object value)
	{
		// Returns -1 when value is absent; passing that straight to SubstringFrom throws
		// ArgumentOutOfRangeException.
		return ((string)text).IndexOf((string)value);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object SubstringFrom(object text, int startIndex)
	{
		// Keeps the characters from startIndex to the end, e.g. "ID=1F" with startIndex 3 gives
		// "1F".
		return ((string)text).Substring(startIndex);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int ParseIntWithBase(object text, int fromBase)
	{
		// Convert.ToInt32 accepts only bases 2, 8, 10 and 16; e.g. "1F" with base 16 gives 1*16+15
		// = 31, and any other base throws ArgumentException.
		return Convert.ToInt32((string)text, fromBase);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatObjects(object values)
	{
		// Null elements of the array become empty text, and non-string elements are turned into
		// text with ToString.
		return string.Concat((object[])values);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetAbbreviation(object parameter)
	{
		return ((IResponseParameter)parameter).Abbreviation;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatStrings(object values)
	{
		return string.Concat((string[])values);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatPair(object first, object second)
	{
		// String concatenation treats a null operand as empty, so ConcatPair(null, "x") gives "x".
		return (string)first + (string)second;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object BeginInvokeOnControl(object control, object method)
	{
		// Queues the delegate to run on the control's UI thread and returns an IAsyncResult at
		// once; the control's handle must already exist.
		return ((Control)control).BeginInvoke((Delegate)method);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static CarAPILib.ProtocolType GetProtocolType(object control)
	{
		// Lets a caller pick the matching ProcessKwpSequence, ProcessIsotpSequence or
		// ProcessScriptSequence wrapper.
		return ((IConnectionControl)control).ProtocolType;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SubscribeConnectionStateChanged(object control, object handler)
	{
		((_IConnectionControlEvents_Event)control).OnChangeConnectionState += (_IConnectionControlEvents_OnChangeConnectionStateEventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SubscribeSequenceStep(object executor, object handler)
	{
		((_ISequenceExecutorEvents_Event)executor).OnSequenceStep += (_ISequenceExecutorEvents_OnSequenceStepEventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SubscribeSequenceComplete(object executor, object handler)
	{
		((_ISequenceExecutorEvents_Event)executor).OnSequenceComplete += (_ISequenceExecutorEvents_OnSequenceCompleteEventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void UnsubscribeConnectionStateChanged(object control, object handler)
	{
		((_IConnectionControlEvents_Event)control).OnChangeConnectionState -= (_IConnectionControlEvents_OnChangeConnectionStateEventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void UnsubscribeSequenceStep(object executor, object handler)
	{
		((_ISequenceExecutorEvents_Event)executor).OnSequenceStep -= (_ISequenceExecutorEvents_OnSequenceStepEventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void UnsubscribeSequenceComplete(object executor, object handler)
	{
		((_ISequenceExecutorEvents_Event)executor).OnSequenceComplete -= (_ISequenceExecutorEvents_OnSequenceCompleteEventHandler)handler;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetControlEnabled(object control, bool enabled)
	{
		((Control)control).Enabled = enabled;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool IsEmptyString(object text)
	{
		return string.IsNullOrEmpty((string)text);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetProgressValue(object progressBar, int value)
	{
		((ProgressBar)progressBar).Value = value;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static int GetStorageCount(object storages)
	{
		// Counts the storages in a List of IExchangeStorage; GetStorageItemCount counts items
		// within one storage.
		return ((List<CarExchangeStorageLib.IExchangeStorage>)storages).Count;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static uint GetStorageItemCount(object storage)
	{
		return ((CarExchangeStorageLib.IExchangeStorage)storage).count;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void ResetTimer(object stopwatch)
	{
		((Stopwatch)stopwatch).Reset();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void StartTimer(object stopwatch)
	{
		((Stopwatch)stopwatch).Start();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetTimerEnabled(object timer, bool enabled)
	{
		((System.Windows.Forms.Timer)timer).Enabled = enabled;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetStorageItem(object storage, uint index)
	{
		return ((CarExchangeStorageLib.IExchangeStorage)storage).get_Items(index);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static CarExchangeStorageLib.Packet_PacketType GetPacketType(object data)
	{
		// Reads the packet type from the plain exchange data; for scripted items GetExchangeData
		// first unwraps the inner exchangeData.
		return ((CarExchangeStorageLib.IExchangeData)data).Type;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetExchangeData(object scriptableData)
	{
		return ((CarExchangeStorageLib.IScriptableExchangeData)scriptableData).exchangeData;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object QueryPowerSupply(object api)
	{
		// The result is returned as object, so the caller must cast it to whatever
		// CheckPowerSupply produces.
		return ((CarAPIUtilities.CarAPIUtilities)api).CheckPowerSupply();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool AreStringsEqual(object first, object second)
	{
		// Compares text by value, ordinally; two nulls are equal and null never equals an empty
		// string.
		return (string)first == (string)second;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatThreeObjects(object first, object second, object third)
	{
		// Uses the object overload, so null parts add nothing and other values are turned into
		// text with ToString.
		return string.Concat(first, second, third);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte GetEcuId(object kwp)
	{
		// KWP2000 addresses are bytes, matching the byte ECU and tester parameters of
		// ProcessKwpSequence.
		return ((IKWP2000)kwp).ecuID;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static byte GetTesterId(object kwp)
	{
		return ((IKWP2000)kwp).TesterID;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool ProcessKwpSequence(object exchange, object storage, object listener, bool flag, byte ecuId, byte testerId)
	{
		// The storage is cast to the CarAPILib IExchangeStorage, a different interface from the
		// CarExchangeStorageLib one used by the storage wrappers above.
		return ((IKWP2000Exchange)exchange).ProcessSequence((CarAPILib.IExchangeStorage)storage, listener, flag, ecuId, testerId);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static ushort GetIsoEcuId(object iso)
	{
		// ISO 15765 addresses are ushort, wider than the byte KWP2000 addresses, and feed
		// ProcessIsotpSequence.
		return ((IISO15765)iso).ecuID;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static ushort GetIsoTesterId(object iso)
	{
		return ((IISO15765)iso).TesterID;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool ProcessIsotpSequence(object exchange, object storage, object listener, bool flag, ushort ecuId, ushort testerId)
	{
		return ((IISOTP)exchange).ProcessSequence((CarAPILib.IExchangeStorage)storage, listener, flag, ecuId, testerId);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool ProcessScriptSequence(object exchange, object storage, object listener, bool flag)
	{
		// Script exchanges take no ECU or tester address, only the storage, listener and flag.
		return ((IScriptExchange)exchange).ProcessSequence((CarAPILib.IExchangeStorage)storage, listener, flag);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static bool AreStringsDifferent(object first, object second)
	{
		return (string)first != (string)second;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowMessageWithButtons(object text, object caption, MessageBoxButtons buttons)
	{
		// Like ShowMessage, but with a caption and a chosen button set, so the returned
		// DialogResult can be Yes, No, OK or Cancel.
		return MessageBox.Show((string)text, (string)caption, buttons);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowFormDialog(object form)
	{
		// Modal: returns only after the form closes and yields its DialogResult.
		return ((Form)form).ShowDialog();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void StopTimer(object stopwatch)
	{
		((Stopwatch)stopwatch).Stop();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowMessageWithCaption(object text, object caption)
	{
		return MessageBox.Show((string)text, (string)caption);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetControlText(object control)
	{
		return ((Control)control).Text;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DateTime GetCurrentTime()
	{
		// Local time, not UTC.
		return DateTime.Now;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ConcatThreeStrings(object first, object second, object third)
	{
		// Each part is cast to string, so a non-string argument throws InvalidCastException,
		// unlike ConcatThreeObjects.
		return (string)first + (string)second + (string)third;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static void SetFileName(object dialog, object fileName)
	{
		((FileDialog)dialog).FileName = (string)fileName;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static DialogResult ShowFileDialog(object dialog)
	{
		// Returns OK only when the user confirms a file; GetFileName is meaningful after that.
		return ((CommonDialog)dialog).ShowDialog();
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetFileName(object dialog)
	{
		return ((FileDialog)dialog).FileName;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object OpenFileStream(object path)
	{
		// Opens the file read-only; the caller owns the returned FileStream and must dispose it to
		// release the file.
		return File.OpenRead((string)path);
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetDefaultEncoding()
	{
		// The runtime's default text encoding; text read with it can differ between machines
		// configured differently.
		return Encoding.Default;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object GetBaseStream(object reader)
	{
		return ((BinaryReader)reader).BaseStream;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static long GetStreamLength(object stream)
	{
		// Length needs a seekable stream, or it throws NotSupportedException; file streams from
		// OpenFileStream are seekable.
		return ((Stream)stream).Length;
	}

	[MethodImpl(MethodImplOptions.NoInlining)]
	internal static object ReadBytesFromReader(object reader, int count)
	{
		// Returns fewer than count bytes when the stream ends first, and an empty array at the
		// end.
		return ((BinaryReader)reader).ReadBytes(count);
	}
}
