/*
 * Builds the read and write exchange scripts for one ECU type, whose memory is described as a
 * whole flash image and a calibration file made of two blocks. OnECUConnected fills a
 * TableRegistry with those entries and their address ranges. Each sequence then shows a checklist
 * of entries, applies the user's selection to the registry, and resolves it against the map file.
 * The resulting segments and items become script lines, appended one at a time to a new exchange
 * storage block. OnECUConnected has to run first, because both sequences cast and use the registry
 * it creates.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using BlockLib;
using CarExchangeStorageLib;
using ContextLib;
using DeviceLib;
using ExchangeModel;
using ML2Mini;
using ScriptAPILib;

namespace EcuProtocol2
{
	/// <summary>
	/// Works with api and FireOnError, which are not declared here; the static helpers at the end
	/// cast their object arguments and forward to the registry, dialog, string and file APIs.
	/// </summary>
	internal class EcuProtocolHandler : ECUHelper
	{

		/// <summary>
		/// scriptWriter is cast to ExchangeScriptWriter and registry to TableRegistry in the
		/// helpers. registry stays null until OnECUConnected builds it.
		/// </summary>
		private object scriptWriter, registry;
		/// <summary>
		/// Start addresses and byte sizes. The write sequence compares the map file length with
		/// primarySize (1572864 bytes) or secondarySize + tertiarySize (32768 + 131072 = 163840
		/// bytes).
		/// </summary>
		private uint primaryStart, primarySize, secondaryStart, secondarySize, tertiaryStart, tertiarySize;

		public EcuProtocolHandler(ECUType ecuType) : base(ecuType)
		{
			scriptWriter = new ExchangeScriptWriter();
			// The whole flash, and the two calibration blocks that make up a calibration file.
			primaryStart = 0xA0000000u;
			// 0x180000 bytes from 0xA0000000 covers 0xA0000000 to 0xA017FFFF; both calibration
			// blocks below fall inside that range.
			primarySize = 0x180000u;
			// Covers 0xA0008000 to 0xA000FFFF.
			secondaryStart = 0xA0008000u;
			secondarySize = 0x8000u;
			// Covers 0xA0020000 to 0xA003FFFF.
			tertiaryStart = 0xA0020000u;
			tertiarySize = 0x20000u;
		}

		/// <summary>
		/// Only reading and writing are offered for this ECU type.
		/// </summary>
		public override ECUFunctions[] ecuFunctions => new[] { ECUFunctions.Read, ECUFunctions.Write };

		public override string GetProtocolData()
		{
			return (string)GetProtocolResource();
		}

		public override bool OnECUConnected(out string errormessage)
		{
			errormessage = null;
			// With no api the connection fails, but errormessage is still null.
			if (api == null)
			{
				return false;
			}
			// The registry is built once; a later connect reuses it together with whatever flags
			// earlier sequences left on its entries.
			if (registry != null)
			{
				return true;
			}
			registry = new TableRegistry();

			// One table, whose name is reused as the name of the first entry. That entry gets one
			// item covering the whole flash; the second entry gets two items, one for each
			// calibration block.
			AddTable(registry, StringResources.StringTable.GetString(64));
			AddEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(78), true, true, StringResources.StringTable.GetString(92));
			// The last argument is the item's offset within the file, so the whole flash maps onto
			// a file from byte 0.
			AddSubEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(104), primaryStart, primarySize, 0u);
			AddEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(144), true, true, StringResources.StringTable.GetString(170));
			AddSubEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(194), secondaryStart, secondarySize, 0u);
			// Unlike the two items before it, this one sits at offset 32768 of its file, after the
			// first calibration block.
			AddSubEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(208), tertiaryStart, tertiarySize, 32768u);
			return true;
		}

		/// <summary>
		/// Returns false only for a null list or a failed script line. A cancelled or empty
		/// selection returns true and adds no block.
		/// </summary>
		public override bool GenerateReadSequence(ref List<IExchangeStorage> storageBlocks, object mapPath)
		{
			if (storageBlocks == null)
			{
				return false;
			}
			// Sets both flags to true on every entry, so all entries start from the same state
			// before GetEntryNames builds the checklist rows.
			SetAllFlags(registry, true, true);
			bool hasSources = false;
			uint[] checkedRows = null;
			// GetEntryNames fills hasSources and checkedRows through its ref parameters.
			string[] entryNames = ((TableRegistry)registry).GetEntryNames(ref hasSources, ref checkedRows);
			// The column widths given to the dialog are a single 100 by default, or 70 and 30 when an
			// entry has a source to show in the second column.
			uint[] columnWidths = new uint[] { 100u };
			if (hasSources)
			{
				columnWidths = new uint[] { 70u, 30u };
			}
			CoScriptUtilities scriptUtilities = new CoScriptUtilitiesClass();
			string selection = (string)ShowCheckListDialog(scriptUtilities, StringResources.StringTable.GetString(222), StringResources.StringTable.GetString(268), columnWidths, entryNames,
						checkedRows, true, StringResources.StringTable.GetString(348));
			// A null or empty result from the dialog counts as success with nothing to read.
			if (IsNullOrEmptyText(selection))
			{
				return true;
			}
			// The chosen entries come back joined by '|'. The registry marks them as ticked before
			// the map is loaded.
			SetExcludedEntries(registry, SplitText(selection, new char[] { '|' }));
			// Reads ask for at most 4096 bytes per exchange.
			if (ReadMap(ref storageBlocks, (TableRegistry)registry, (string)mapPath, StringResources.StringTable.GetString(64), 4096u))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes into one storage block: a fixed opening line, then chunked reads of each segment,
		/// then one line per entry, then a fixed closing line. The first failed line stops the
		/// method with false.
		/// </summary>
		private bool ReadMap(ref List<IExchangeStorage> storageBlocks, TableRegistry registry, string fileName, string table, uint maxRequest)
		{
			SegmentList segments;
			List<EntryRegistry.EntryRecord> entries;
			IExchangeStorage storageBlock;
			uint pos, requestLength;
			registry.ResolveEntries(table, fileName, out segments, out entries);
			// If nothing resolved, the method returns true without creating a block.
			if (GetSegmentCount(segments.Segments) <= 0 && GetEntryCount(entries) <= 0)
			{
				return true;
			}
			storageBlock = new CoExchangeStorageClass();
			// The block is added to the list before any line is written, so a false return leaves
			// a partly filled block in the list.
			storageBlocks.Add(storageBlock);
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(354)))
			{
				return false;
			}
			if (GetSegmentCount(segments.Segments) > 0)
			{
				// The table name, wrapped in two fixed strings, is written once before all segment
				// reads.
				if (!WriteScriptedExchange(scriptWriter, storageBlock, ConcatThree(StringResources.StringTable.GetString(414), table, StringResources.StringTable.GetString(450))))
				{
					return false;
				}
				foreach (SegmentList.Segment segment in segments.Segments)
				{
					uint sentsofar = 0;
					// Splits each segment into requests of at most maxRequest bytes. For example,
					// 32768 bytes at 4096 gives eight requests, at Start through Start+28672. A
					// 5000-byte segment gives 4096 and then 904. A zero-length segment writes
					// nothing.
					while (sentsofar < segment.Length)
					{
						pos = segment.Start + sentsofar;
						if (segment.Length - sentsofar >= maxRequest)
						{
							requestLength = maxRequest;
						}
						else
						{
							requestLength = segment.Length - sentsofar;
						}
						// pos and requestLength are passed as format arguments 0 and 1.
						if (!WriteScriptedExchange(scriptWriter, storageBlock, FormatTwo(ConcatThree(StringResources.StringTable.GetString(476), table, StringResources.StringTable.GetString(508)), pos, requestLength)))
						{
							return false;
						}
						sentsofar += requestLength;
					}
				}
			}
			if (GetEntryCount(entries) > 0)
			{
				foreach (EntryRegistry.EntryRecord entry in entries)
				{
					// Each entry's text starts from a fixed prefix. index counts from 0 within
					// each entry, in the order of entry.Items.Values, and goes in as argument 0,
					// followed by start, length and offset.
					string items = StringResources.StringTable.GetString(598);
					int index = 0;
					foreach (EntryRegistry.ItemRecord item in entry.Items.Values)
					{
						items = (string)ConcatTwo(items, FormatArray(StringResources.StringTable.GetString(976), new object[] { index, item.Start, item.Length, item.Offset }));
						index++;
					}
					// One line per entry: the item text, a table string formatted with no
					// arguments, ResolvedPath with one substring replaced, and a closing string.
					if (!WriteScriptedExchange(scriptWriter, storageBlock, ConcatFour(items, FormatArray(ConcatThree(StringResources.StringTable.GetString(414), table, StringResources.StringTable.GetString(1182)), new object[0]), ReplaceText(entry.ResolvedPath, StringResources.StringTable.GetString(1512), StringResources.StringTable.GetString(1518)), StringResources.StringTable.GetString(1526))))
					{
						return false;
					}
				}
			}
			// The closing line decides the final result.
			if (WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(1580)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The file length alone chooses the entry to write. A 1572864-byte file selects the
		/// whole-flash entry and a 163840-byte file selects the calibration entry; any other length
		/// shows both expected sizes and returns false with no block.
		/// </summary>
		public override bool GenerateWriteSequence(ref List<IExchangeStorage> storageBlocks, byte[] mapDataFromROM, object mapPath)
		{
			if (storageBlocks == null)
			{
				return false;
			}
			// FileInfo.Length throws if the file does not exist.
			long fileLength = GetFileLength(new FileInfo((string)mapPath));
			// Clears both flags on every entry, then sets them only on the entry that matches the
			// file length.
			SetAllFlags(registry, false, false);
			if (fileLength == primarySize)
			{
				SetEntryFlags(registry, StringResources.StringTable.GetString(64), true, true);
			}
			else if (fileLength == secondarySize + tertiarySize)
			{
				SetEntryFlags(registry, StringResources.StringTable.GetString(116), true, true);
			}
			else
			{
				ShowMessage(FormatTwo(StringResources.StringTable.GetString(1664), primarySize, secondarySize + tertiarySize));
				return false;
			}
			bool hasSources = false;
			uint[] checkedRows = null;
			string[] entryNames = ((TableRegistry)registry).GetEntryNames(ref hasSources, ref checkedRows);
			// The column widths given to the dialog are a single 100 by default, or 70 and 30 when an
			// entry has a source to show in the second column.
			uint[] columnWidths = new uint[] { 100u };
			if (hasSources)
			{
				columnWidths = new uint[] { 70u, 30u };
			}
			CoScriptUtilities scriptUtilities = new CoScriptUtilitiesClass();
			string selection = (string)ShowCheckListDialog(scriptUtilities, StringResources.StringTable.GetString(1832), StringResources.StringTable.GetString(1878), columnWidths, entryNames, checkedRows,
							true, StringResources.StringTable.GetString(348));
			if (IsNullOrEmptyText(selection))
			{
				return true;
			}
			// The chosen entries come back joined by '|'. The registry marks them as ticked before
			// the map is loaded.
			SetExcludedEntries(registry, SplitText(selection, new char[] { '|' }));
			// Erases in 32768-byte blocks and programs in 4096-byte requests.
			if (WriteMap(ref storageBlocks, (TableRegistry)registry, (string)mapPath, StringResources.StringTable.GetString(64), 32768u, 4096u))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Line order within the block: an opening line, one line per entry item, a fixed line,
		/// then for each segment its erase lines followed by its program lines, and finally a
		/// closing line. Entry items are therefore written before any segment.
		/// </summary>
		private bool WriteMap(ref List<IExchangeStorage> storageBlocks, TableRegistry registry, string fileName, string table, uint eraseBlockSize, uint maxRequest)
		{
			SegmentList segments;
			List<EntryRegistry.EntryRecord> entries;
			IExchangeStorage storageBlock;
			uint pos, requestLength, sentsofar;
			registry.ResolveEntries(table, fileName, out segments, out entries);
			if (GetSegmentCount(segments.Segments) <= 0 && GetEntryCount(entries) <= 0)
			{
				return true;
			}
			storageBlock = new CoExchangeStorageClass();
			storageBlocks.Add(storageBlock);
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(354)))
			{
				return false;
			}
			if (GetEntryCount(entries) > 0)
			{
				// The table line is written once, and only when there are entries.
				if (!WriteScriptedExchange(scriptWriter, storageBlock, ConcatThree(StringResources.StringTable.GetString(414), table, StringResources.StringTable.GetString(450))))
				{
					return false;
				}
				foreach (EntryRegistry.EntryRecord entry in entries)
				{
					foreach (EntryRegistry.ItemRecord item in entry.Items.Values)
					{
						// Arguments are the entry key with one substring replaced, then offset,
						// length and start. This differs from ReadMap, which passes index, start,
						// length and offset.
						if (!WriteScriptedExchange(scriptWriter, storageBlock, FormatArray(ConcatThree(StringResources.StringTable.GetString(414), table, StringResources.StringTable.GetString(1960)), new object[] { ReplaceText(entry.Key, StringResources.StringTable.GetString(1512), StringResources.StringTable.GetString(1518)), item.Offset, item.Length,
								item.Start })))
						{
							return false;
						}
					}
				}
			}
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(2136)))
			{
				return false;
			}
			if (GetSegmentCount(segments.Segments) > 0)
			{
				foreach (SegmentList.Segment segment in segments.Segments)
				{
					// The whole flash (primaryStart, primarySize) gets the fixed sequence from
					// AddSpecialSegmentEntries instead of the chunked erase loop. It is still
					// programmed by the loop below like any other segment.
					if (segment.Start == primaryStart && segment.Length == primarySize)
					{
						if (!AddSpecialSegmentEntries(storageBlock))
						{
							return false;
						}
					}
					else if (eraseBlockSize > 0)
					{
						uint erased = 0;
						while (erased < segment.Length)
						{
							pos = segment.Start + erased;
							if (segment.Length - erased >= eraseBlockSize)
							{
								requestLength = eraseBlockSize;
							}
							else
							{
								requestLength = segment.Length - erased;
							}
							if (!WriteScriptedExchange(scriptWriter, storageBlock, FormatTwo(ConcatThree(StringResources.StringTable.GetString(2300), table, StringResources.StringTable.GetString(508)), pos, requestLength)))
							{
								return false;
							}
							erased += requestLength;
						}
					}
					// Programming is chunked the same way as in ReadMap, so a 32768-byte segment
					// gets eight 4096-byte program lines after its erase.
					sentsofar = 0;
					while (sentsofar < segment.Length)
					{
						pos = segment.Start + sentsofar;
						if (segment.Length - sentsofar >= maxRequest)
						{
							requestLength = maxRequest;
						}
						else
						{
							requestLength = segment.Length - sentsofar;
						}
						if (!WriteScriptedExchange(scriptWriter, storageBlock, FormatTwo(ConcatThree(StringResources.StringTable.GetString(2334), table, StringResources.StringTable.GetString(508)), pos, requestLength)))
						{
							return false;
						}
						sentsofar += requestLength;
					}
				}
			}
			if (WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(1580)))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Writes eight fixed lines in a fixed order. The first failure returns false and leaves
		/// the earlier lines in the block.
		/// </summary>
		private bool AddSpecialSegmentEntries(IExchangeStorage storageBlock)
		{
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(2368)))
			{
				return false;
			}
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(2506)))
			{
				return false;
			}
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(2644)))
			{
				return false;
			}
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(2782)))
			{
				return false;
			}
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(2920)))
			{
				return false;
			}
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(3058)))
			{
				return false;
			}
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(3196)))
			{
				return false;
			}
			if (!WriteScriptedExchange(scriptWriter, storageBlock, StringResources.StringTable.GetString(3334)))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// args must be an ML2Mini.ErrorEventArgs and helper an ECUHelper, or the casts throw
		/// InvalidCastException.
		/// </summary>
		internal static void RaiseError(object helper, object args)
		{
			((ECUHelper)helper).FireOnError((ML2Mini.ErrorEventArgs)args);
		}

		internal static object GetProtocolResource()
		{
			// Returned as object; GetProtocolData casts it to string.
			return ML2Mini.Properties.Resources.ProtocolData();
		}

		internal static void AddTable(object registry, object table)
		{
			((TableRegistry)registry).AddTable((string)table);
		}

		internal static void AddEntry(object registry, object table, object entry, object source, bool isHidden, bool isExcluded, object text)
		{
			((TableRegistry)registry).AddEntry((string)table, (string)entry, (string)source, isHidden, isExcluded, (string)text);
		}

		internal static void AddSubEntry(object registry, object table, object entry, object item, uint start, uint length, uint offset)
		{
			((TableRegistry)registry).AddSubEntry((string)table, (string)entry, (string)item, start, length, offset);
		}

		internal static void SetAllFlags(object registry, bool isHidden, bool isExcluded)
		{
			((TableRegistry)registry).SetAllFlags(isHidden, isExcluded);
		}

		internal static object ShowCheckListDialog(object utilities, object title, object caption, object columnWidths, object rows, object checkedRows, bool multiSelect, object scriptCaption)
		{
			// The dialog returns an object, which callers cast to string as the comma-free,
			// '|'-joined selection.
			return ((IScriptUtilities)utilities).ShowCheckList((string)title, (string)caption, columnWidths, rows, checkedRows, multiSelect, (string)scriptCaption);
		}

		internal static bool IsNullOrEmptyText(object text)
		{
			// A null text gives true; a value that is not a string throws on the cast.
			return string.IsNullOrEmpty((string)text);
		}

		internal static object SplitText(object text, object separators)
		{
			// Empty pieces are kept, so "a||b" splits into three names with an empty one in the
			// middle.
			return ((string)text).Split((char[])separators);
		}

		internal static void SetExcludedEntries(object registry, object names)
		{
			((TableRegistry)registry).SetExcludedEntries((string[])names);
		}

		internal static int GetSegmentCount(object segments)
		{
			// Counts the list returned in segments.Segments.
			return ((List<SegmentList.Segment>)segments).Count;
		}

		internal static int GetEntryCount(object entries)
		{
			return ((List<EntryRegistry.EntryRecord>)entries).Count;
		}

		internal static bool WriteScriptedExchange(object writer, object storage, object script)
		{
			return ((ExchangeScriptWriter)writer).WriteScriptedExchange((IExchangeStorage)storage, (string)script);
		}

		internal static object ConcatThree(object first, object second, object third)
		{
			return string.Concat((string)first, (string)second, (string)third);
		}

		internal static object FormatTwo(object format, object first, object second)
		{
			// The uint values are boxed and formatted as arguments 0 and 1.
			return string.Format((string)format, first, second);
		}

		internal static object FormatArray(object format, object args)
		{
			return string.Format((string)format, (object[])args);
		}

		internal static object ConcatTwo(object first, object second)
		{
			return string.Concat((string)first, (string)second);
		}

		internal static object ReplaceText(object text, object oldValue, object newValue)
		{
			return ((string)text).Replace((string)oldValue, (string)newValue);
		}

		internal static object ConcatFour(object first, object second, object third, object fourth)
		{
			return string.Concat((string)first, (string)second, (string)third, (string)fourth);
		}

		internal static long GetFileLength(object file)
		{
			return ((FileInfo)file).Length;
		}

		internal static void SetEntryFlags(object registry, object entry, bool isHidden, bool isExcluded)
		{
			((TableRegistry)registry).SetEntryFlags((string)entry, isHidden, isExcluded);
		}

		internal static DialogResult ShowMessage(object text)
		{
			// Shows a plain message box with no owner or caption; the write sequence ignores the
			// result.
			return MessageBox.Show((string)text);
		}
	}
}
