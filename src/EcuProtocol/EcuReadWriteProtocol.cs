/*
 * Builds scripted read and write exchange sequences for an ECU memory layout made of a full image,
 * a calibration area and a boot area. OnECUConnected fills a table registry once with these areas.
 * Each Generate method then sets the registry's flags and calibration offset, lets the user pick
 * entries in a checklist dialog, marks the rest excluded and hands the registry to its Build
 * method. A Build method resolves the registry into address segments and entry records and, unless
 * both are empty, appends one new exchange storage to the caller's list. It writes a header,
 * chunked per-address scripts, per-entry scripts and a closing script into that storage. Both
 * Generate methods change the shared registry field, so OnECUConnected must have succeeded before
 * either runs.
 */
using BlockLib;
using CarExchangeStorageLib;
using ContextLib;
using DeviceLib;
using ECUConfiguratorLib;
using ExchangeModel;
using ML2Mini;
using ML2Mini.Properties;
using ScriptAPILib;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace EcuProtocol
{
	internal class EcuReadWriteProtocol : ECUHelper
	{
		/// <summary>
		/// One writer serves every WriteScriptedExchange call; it is created once in the
		/// constructor and reused for each new storage.
		/// </summary>
		private object scriptWriter;

		/// <summary>
		/// Held as object and cast to TableRegistry where needed. It stays null until
		/// OnECUConnected builds it, and the Generate methods call into it without a null check.
		/// </summary>
		private object registry;

		/// <summary>
		/// The layout values below are byte addresses and lengths set only in the constructor.
		/// OnECUConnected copies them into the registry, and GenerateWriteSequence compares file
		/// lengths against imageLength and calibrationLength.
		/// </summary>
		private uint imageLength;

		private uint imageStart;

		/// <summary>
		/// The boot area starts at the same address as the image and covers its first 0x8000 bytes
		/// (32768), so the two ranges overlap.
		/// </summary>
		private uint bootStart;

		private uint bootLength;

		private uint bootOffset;

		private uint calibrationStart;

		private uint calibrationLength;

		public EcuReadWriteProtocol(ECUType ecuType) : base(ecuType)
		{
			scriptWriter = new ExchangeScriptWriter();
			// A full image from imageStart, with the calibration from calibrationStart, and the
			// boot part.
			imageStart = 0x800000u;
			imageLength = 0x80000u;
			// calibrationStart lies 0x70000 bytes (458752) past imageStart. Its 0x10000 bytes end
			// at 0x880000, where the 0x80000-byte image also ends, so the calibration is the last
			// 64 KiB of the image.
			calibrationStart = 0x870000u;
			calibrationLength = 0x10000u;
			bootStart = 0x800000u;
			bootLength = 0x8000u;
			bootOffset = 0u;
		}

		public override ECUHelper.ECUFunctions[] ecuFunctions
		{
			get
			{
				// The array has two slots, but only the first is assigned (Write), so the second
				// keeps the enum's default value.
				ECUHelper.ECUFunctions[] functions = new ECUHelper.ECUFunctions[2];
				functions[0] = ECUHelper.ECUFunctions.Write;
				return functions;
			}
		}

		public override string GetProtocolData()
		{
			// The resource is cast to string, so a resource of any other type throws
			// InvalidCastException here.
			return (string)GetResourceData();
		}

		/// <summary>
		/// Builds the registry once, as EcuProtocolHandler does.
		/// </summary>
		public override bool OnECUConnected(out string errormessage)
		{
			errormessage = null;
			// Without an api the registry is not built, and false is returned with errormessage
			// still null.
			if (api == null)
			{
				return false;
			}
			// Repeat calls keep the existing registry, so flags, exclusions and offsets left by an
			// earlier Generate call persist.
			if (registry != null)
			{
				return true;
			}
			registry = new TableRegistry();
			// One table holds three entries, and each entry has a single sub-entry with the same
			// item name and a start, length and offset taken from the fields.
			AddTable(registry, StringResources.StringTable.GetString(64));
			AddEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(78), true, true, StringResources.StringTable.GetString(92));
			AddSubEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(104), imageStart, imageLength, 0u);
			AddEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(144), true, true, StringResources.StringTable.GetString(170));
			AddSubEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(104), calibrationStart, calibrationLength, 0u);
			// Unlike the image and calibration entries, the boot entry gets a null third argument
			// and false as its second flag, and its name doubles as its text.
			AddEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(4662), null, true, false, StringResources.StringTable.GetString(4662));
			AddSubEntry(registry, StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(4662), StringResources.StringTable.GetString(104), bootStart, bootLength, bootOffset);
			return true;
		}

		public override bool GenerateReadSequence(ref List<CarExchangeStorageLib.IExchangeStorage> storageList, object xmlFileName)
		{
			if (storageList == null)
			{
				return false;
			}
			// Resets the calibration item offset to 0, undoing the 0x70000 that
			// GenerateWriteSequence sets for a full-image file, so a read addresses the
			// calibration from its own start.
			SetItemOffset(registry, StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(104), 0u);
			// Sets both flags on every entry, then clears the second flag on the boot entry only.
			SetAllFlags(registry, true, true);
			SetEntryFlags(registry, StringResources.StringTable.GetString(4662), true, false);
			bool twoColumns = false;
			uint[] selection = null;
			// GetEntryNames fills twoColumns and selection through ref; the column widths add up
			// to 100 in both layouts.
			string[] items = ((TableRegistry)registry).GetEntryNames(ref twoColumns, ref selection);
			uint[] columnWidths = new uint[]
			{
				100u
			};
			if (twoColumns)
			{
				columnWidths = new uint[]
				{
					70u,
					30u
				};
			}
			ScriptAPILib.CoScriptUtilities coScriptUtilities = new ScriptAPILib.CoScriptUtilitiesClass();
			// The dialog result is treated as names separated by '|'. An empty or null result ends
			// the call with true and adds nothing to storageList.
			string text = (string)ShowCheckListDialog(coScriptUtilities, StringResources.StringTable.GetString(222), StringResources.StringTable.GetString(268), columnWidths, items, selection, true, StringResources.StringTable.GetString(348));
			if (IsEmptyString(text))
			{
				return true;
			}
			// String.Split keeps empty pieces, so "a||b" yields three names, one of them empty.
			SetExcludedEntries(registry, SplitString(text, new char[]
			{
				'|'
			}));
			// 4096 is the read chunk size, so a 0x10000-byte calibration segment becomes 16 read
			// scripts.
			return BuildReadSequence(ref storageList, (TableRegistry)registry, (string)xmlFileName, StringResources.StringTable.GetString(64), 4096u);
		}

		private bool BuildReadSequence(ref List<CarExchangeStorageLib.IExchangeStorage> storageList, TableRegistry tableRegistry, string fileName, string prefix, uint chunkSize)
		{
			SegmentList segmentList = null;
			List<EntryRegistry.EntryRecord> entries = null;
			// ResolveEntries fills both out values from the registry, the prefix and the file
			// name. Segments drive the chunked address scripts and entries drive the per-entry
			// scripts.
			tableRegistry.ResolveEntries(prefix, fileName, out segmentList, out entries);
			// An empty layout counts as success, and no storage is created. segmentList and
			// entries are dereferenced without a null check, so ResolveEntries must assign both.
			if (GetSegmentCount(segmentList.Segments) <= 0 && GetEntryCount(entries) <= 0)
			{
				return true;
			}
			CarExchangeStorageLib.IExchangeStorage storage = new CarExchangeStorageLib.CoExchangeStorageClass();
			storageList.Add(storage);
			// The header script goes first; if it fails, the empty storage stays in storageList.
			if (!WriteScriptedExchange(scriptWriter, storage, StringResources.StringTable.GetString(354)))
			{
				return false;
			}
			if (GetSegmentCount(segmentList.Segments) > 0)
			{
				if (!WriteScriptedExchange(scriptWriter, storage, ConcatThree(StringResources.StringTable.GetString(414), prefix, StringResources.StringTable.GetString(450))))
				{
					return false;
				}
				foreach (SegmentList.Segment segment in segmentList.Segments)
				{
					uint sent = 0u;
					// A segment of length zero emits no chunk. A chunkSize of zero would never
					// advance sent and would loop forever, so callers must pass a nonzero size.
					while (sent < segment.Length)
					{
						uint address = segment.Start + sent;
						// Example: Start 0x870000, Length 0x1800 and chunk 4096 give address
						// 0x870000 with length 0x1000, then 0x871000 with length 0x800. After that
						// sent equals Length and the loop stops.
						uint length = (segment.Length - sent >= chunkSize) ? chunkSize : (segment.Length - sent);
						if (!WriteScriptedExchange(scriptWriter, storage, FormatTwo(ConcatThree(StringResources.StringTable.GetString(476), prefix, StringResources.StringTable.GetString(508)), address, length)))
						{
							return false;
						}
						sent += length;
					}
				}
			}
			if (GetEntryCount(entries) > 0)
			{
				foreach (EntryRegistry.EntryRecord entry in entries)
				{
					string text = StringResources.StringTable.GetString(598);
					// index is the running index of each item within one entry. It restarts at 0
					// for every entry and fills placeholder {0} of the per-item format.
					int index = 0;
					foreach (EntryRegistry.ItemRecord item in entry.Items.Values)
					{
						// Each item appends one formatted line carrying index, start, length and
						// offset to the text begun above.
						text = (string)ConcatStrings(text, FormatWithArgs(StringResources.StringTable.GetString(4806), new object[]
						{
							index,
							item.Start,
							item.Length,
							item.Offset
						}));
						index++;
					}
					// One exchange carries the whole entry script: the item lines, a formatted
					// prefix part, the resolved path with one substring replaced, and a fixed
					// ending.
					if (!WriteScriptedExchange(scriptWriter, storage, ConcatFour(text, FormatWithArgs(ConcatThree(StringResources.StringTable.GetString(414), prefix, StringResources.StringTable.GetString(1182)), new object[0]), ReplaceText(entry.ResolvedPath, StringResources.StringTable.GetString(1512), StringResources.StringTable.GetString(1518)), StringResources.StringTable.GetString(1526))))
					{
						return false;
					}
				}
			}
			// The closing entry is stored only when every earlier WriteScriptedExchange succeeded. Any
			// failure returns false at once.
			return WriteScriptedExchange(scriptWriter, storage, StringResources.StringTable.GetString(1580));
		}

		public override bool GenerateWriteSequence(ref List<CarExchangeStorageLib.IExchangeStorage> storageList, byte[] arBytesToWrite, object xmlFileName)
		{
			if (storageList == null)
			{
				return false;
			}
			// The file length is the only thing that decides which branch runs. It must equal
			// imageLength or calibrationLength exactly, otherwise the message is shown and false
			// is returned before any dialog appears. FileInfo.Length throws if the file does not
			// exist.
			long fileLength = GetFileLength(new FileInfo((string)xmlFileName));
			// All flags are cleared first, so only the entries set in the chosen branch carry
			// flags.
			SetAllFlags(registry, false, false);
			if (fileLength == imageLength)
			{
				// A 0x80000-byte file (524288) is a full image: the image entry gets both flags
				// and the calibration entry gets the first only.
				SetEntryFlags(registry, StringResources.StringTable.GetString(64), true, true);
				SetEntryFlags(registry, StringResources.StringTable.GetString(116), true, false);
				// calibrationStart - imageStart is unsigned, so if imageStart is larger than
				// calibrationStart it wraps around to a very large value.
				SetItemOffset(registry, StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(104), calibrationStart - imageStart);
			}
			else if (fileLength == calibrationLength)
			{
				// A 0x10000-byte file (65536) holds the calibration alone, so its item offset is
				// 0.
				SetEntryFlags(registry, StringResources.StringTable.GetString(116), true, true);
				SetItemOffset(registry, StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(104), 0u);
			}
			else
			{
				// imageLength is passed as both the first and the third format argument.
				ShowMessage(FormatThree(StringResources.StringTable.GetString(17424), imageLength, calibrationLength, imageLength));
				return false;
			}
			bool twoColumns = false;
			uint[] selection = null;
			string[] items = ((TableRegistry)registry).GetEntryNames(ref twoColumns, ref selection);
			uint[] columnWidths = new uint[]
			{
				100u
			};
			if (twoColumns)
			{
				columnWidths = new uint[]
				{
					70u,
					30u
				};
			}
			ScriptAPILib.CoScriptUtilities coScriptUtilities = new ScriptAPILib.CoScriptUtilitiesClass();
			// Same dialog flow as the read path, with its own title and text.
			string text = (string)ShowCheckListDialog(coScriptUtilities, StringResources.StringTable.GetString(1832), StringResources.StringTable.GetString(1878), columnWidths, items, selection, true, StringResources.StringTable.GetString(348));
			if (IsEmptyString(text))
			{
				return true;
			}
			SetExcludedEntries(registry, SplitString(text, new char[]
			{
				'|'
			}));
			// 32768 is the first-loop chunk and 4096 the second. A 0x80000-byte segment therefore
			// gives 16 first-loop scripts and 128 second-loop scripts.
			return BuildWriteSequence(ref storageList, (TableRegistry)registry, (string)xmlFileName, StringResources.StringTable.GetString(64), 32768u, 4096u);
		}

		private bool BuildWriteSequence(ref List<CarExchangeStorageLib.IExchangeStorage> storageList, TableRegistry tableRegistry, string fileName, string prefix, uint primaryChunkSize, uint secondaryChunkSize)
		{
			SegmentList segmentList = null;
			List<EntryRegistry.EntryRecord> entries = null;
			// Same resolution as in BuildReadSequence; an empty result returns true without adding
			// a storage.
			tableRegistry.ResolveEntries(prefix, fileName, out segmentList, out entries);
			if (GetSegmentCount(segmentList.Segments) <= 0 && GetEntryCount(entries) <= 0)
			{
				return true;
			}
			// The storage is added to the list before anything is written to it. If a later
			// WriteScriptedExchange fails, the partly filled storage stays in storageList and false is
			// returned.
			CarExchangeStorageLib.IExchangeStorage storage = new CarExchangeStorageLib.CoExchangeStorageClass();
			storageList.Add(storage);
			if (!WriteScriptedExchange(scriptWriter, storage, StringResources.StringTable.GetString(354)))
			{
				return false;
			}
			// Entries are written before segments here, the reverse of the read order. The script
			// after the entry loop is written once, and only when at least one entry exists.
			if (GetEntryCount(entries) > 0)
			{
				if (!WriteScriptedExchange(scriptWriter, storage, ConcatThree(StringResources.StringTable.GetString(414), prefix, StringResources.StringTable.GetString(450))))
				{
					return false;
				}
				foreach (EntryRegistry.EntryRecord entry in entries)
				{
					foreach (EntryRegistry.ItemRecord item in entry.Items.Values)
					{
						// Each item script takes the entry key with one substring replaced, then
						// offset, length and start, in that order.
						if (!WriteScriptedExchange(scriptWriter, storage, FormatWithArgs(ConcatThree(StringResources.StringTable.GetString(414), prefix, StringResources.StringTable.GetString(1960)), new object[]
						{
							ReplaceText(entry.Key, StringResources.StringTable.GetString(1512), StringResources.StringTable.GetString(1518)),
							item.Offset,
							item.Length,
							item.Start
						})))
						{
							return false;
						}
					}
				}
				if (!WriteScriptedExchange(scriptWriter, storage, StringResources.StringTable.GetString(17648)))
				{
					return false;
				}
			}
			if (GetSegmentCount(segmentList.Segments) > 0)
			{
				foreach (SegmentList.Segment segment in segmentList.Segments)
				{
					// A primaryChunkSize of zero skips the first loop, but the second loop has no
					// such guard, so secondaryChunkSize must be nonzero.
					if (primaryChunkSize > 0u)
					{
						uint erased = 0u;
						while (erased < segment.Length)
						{
							uint address = segment.Start + erased;
							// Example: a 0x10000-byte segment with chunk 32768 gives two scripts
							// of 0x8000 bytes, at Start and at Start + 0x8000.
							uint length = (segment.Length - erased >= primaryChunkSize) ? primaryChunkSize : (segment.Length - erased);
							if (!WriteScriptedExchange(scriptWriter, storage, FormatTwo(ConcatThree(StringResources.StringTable.GetString(2300), prefix, StringResources.StringTable.GetString(508)), address, length)))
							{
								return false;
							}
							erased += length;
						}
					}
					uint programmed = 0u;
					while (programmed < segment.Length)
					{
						uint address2 = segment.Start + programmed;
						// The second loop covers the same segment again in secondaryChunkSize
						// pieces; with 4096, a 0x10000-byte segment yields 16 scripts after the
						// two from the first loop.
						uint length2 = (segment.Length - programmed >= secondaryChunkSize) ? secondaryChunkSize : (segment.Length - programmed);
						if (!WriteScriptedExchange(scriptWriter, storage, FormatTwo(ConcatThree(StringResources.StringTable.GetString(2334), prefix, StringResources.StringTable.GetString(508)), address2, length2)))
						{
							return false;
						}
						programmed += length2;
					}
				}
			}
			return WriteScriptedExchange(scriptWriter, storage, StringResources.StringTable.GetString(1580));
		}

		/// <summary>
		/// Both arguments are cast, so a wrong type throws InvalidCastException before FireOnError
		/// runs.
		/// </summary>
		internal static void RaiseError(object instance, object arg)
		{
			((ECUHelper)instance).FireOnError((ML2Mini.ErrorEventArgs)arg);
		}

		/// <summary>
		/// Static, so GetProtocolData reaches the resource without going through an instance.
		/// </summary>
		internal static object GetResourceData()
		{
			return Resources.LogReaderData;
		}

		/// <summary>
		/// GetProtocol, GetScript and GetScriptHost each read one property after an interface cast;
		/// a null instance throws NullReferenceException.
		/// </summary>
		internal static object GetProtocol(object instance)
		{
			return ((CarAPILib.IProtocolManager)instance).Protocol;
		}

		internal static object GetScript(object instance)
		{
			return ((ECUConfiguratorLib.IProtocol)instance).Script;
		}

		internal static object GetScriptHost(object instance)
		{
			return ((ECUConfiguratorLib.IScript)instance).ScriptHost;
		}

		internal static object EvaluateExpression(object instance, object arg1, double arg2)
		{
			// Passes the expression string and the number straight to IScriptHost.Evaluate and
			// returns its result unchanged.
			return ((ScriptAPILib.IScriptHost)instance).Evaluate((string)arg1, arg2);
		}

		internal static object ParseXml(object instance)
		{
			// XDocument.Parse throws XmlException on text that is not well-formed XML.
			return XDocument.Parse((string)instance);
		}

		internal static object GetRootElement(object instance)
		{
			return ((XDocument)instance).Root;
		}

		internal static object ToXName(object instance)
		{
			return (XName)((string)instance);
		}

		internal static object GetAttribute(object instance, object arg)
		{
			// Attribute returns null when the element has no attribute of that name, and
			// GetAttributeValue would then throw NullReferenceException.
			return ((XElement)instance).Attribute((XName)arg);
		}

		internal static object GetAttributeValue(object instance)
		{
			return ((XAttribute)instance).Value;
		}

		internal static uint ParseUInt32(object arg1, int arg2)
		{
			// arg2 is the numeric base, which Convert.ToUInt32 accepts only as 2, 8, 10 or 16;
			// with base 16, "1F" gives 31.
			return Convert.ToUInt32((string)arg1, arg2);
		}

		internal static bool StringEquals(object xlValue, object yrValue)
		{
			// The string == operator compares ordinally and case-sensitively, and two nulls count
			// as equal.
			return (string)xlValue == (string)yrValue;
		}

		internal static void AddTable(object registry, object table)
		{
			((TableRegistry)registry).AddTable((string)table);
		}

		/// <summary>
		/// Forwards the arguments in order; a null source, as the boot entry uses, reaches
		/// TableRegistry.AddEntry unchanged.
		/// </summary>
		internal static void AddEntry(object registry, object table, object entry, object source, bool isHidden, bool isExcluded, object text)
		{
			((TableRegistry)registry).AddEntry((string)table, (string)entry, (string)source, isHidden, isExcluded, (string)text);
		}

		internal static void AddSubEntry(object registry, object table, object entry, object item, uint start, uint length, uint offset)
		{
			((TableRegistry)registry).AddSubEntry((string)table, (string)entry, (string)item, start, length, offset);
		}

		internal static void SetItemOffset(object registry, object entry, object item, uint offset)
		{
			((TableRegistry)registry).SetItemOffset((string)entry, (string)item, offset);
		}

		internal static void SetAllFlags(object registry, bool isHidden, bool isExcluded)
		{
			((TableRegistry)registry).SetAllFlags(isHidden, isExcluded);
		}

		internal static void SetEntryFlags(object registry, object entry, bool isHidden, bool isExcluded)
		{
			((TableRegistry)registry).SetEntryFlags((string)entry, isHidden, isExcluded);
		}

		/// <summary>
		/// columnWidths, rows and checkedRows pass through as plain object, and the callers cast
		/// the result to string.
		/// </summary>
		internal static object ShowCheckListDialog(object utilities, object title, object text, object columnWidths, object rows, object checkedRows, bool multiSelect, object caption)
		{
			return ((ScriptAPILib.IScriptUtilities)utilities).ShowCheckList((string)title, (string)text, columnWidths, rows, checkedRows, multiSelect, (string)caption);
		}

		internal static bool IsEmptyString(object arg)
		{
			// Treats null and "" alike, so a null dialog result counts as empty.
			return string.IsNullOrEmpty((string)arg);
		}

		internal static object SplitString(object instance, object arg)
		{
			return ((string)instance).Split((char[])arg);
		}

		internal static void SetExcludedEntries(object registry, object names)
		{
			((TableRegistry)registry).SetExcludedEntries((string[])names);
		}

		internal static int GetSegmentCount(object instance)
		{
			// The cast requires Segments to be a List<SegmentList.Segment>; a null list throws
			// NullReferenceException on Count.
			return ((List<SegmentList.Segment>)instance).Count;
		}

		internal static int GetEntryCount(object instance)
		{
			return ((List<EntryRegistry.EntryRecord>)instance).Count;
		}

		internal static bool WriteScriptedExchange(object writer, object storage, object script)
		{
			// Returns the writer's result unchanged; every Build step stops at the first false.
			return ((ExchangeScriptWriter)writer).WriteScriptedExchange((CarExchangeStorageLib.IExchangeStorage)storage, (string)script);
		}

		internal static object ConcatThree(object arg1, object arg2, object arg3)
		{
			// Concatenation treats a null piece as empty, so a missing string yields a shorter
			// script rather than an exception.
			return (string)arg1 + (string)arg2 + (string)arg3;
		}

		internal static object FormatTwo(object arg1, object arg2, object arg3)
		{
			// string.Format throws FormatException when the format names an index above {1}.
			return string.Format((string)arg1, arg2, arg3);
		}

		internal static object FormatWithArgs(object format, object arg)
		{
			// arg must be an object[]. An empty array, as BuildReadSequence passes, works only
			// with a format that has no placeholders.
			return string.Format((string)format, (object[])arg);
		}

		internal static object ConcatStrings(object arg1, object arg2)
		{
			return (string)arg1 + (string)arg2;
		}

		internal static object ReplaceText(object instance, object arg1, object arg2)
		{
			return ((string)instance).Replace((string)arg1, (string)arg2);
		}

		internal static object ConcatFour(object arg1, object arg2, object arg3, object arg4)
		{
			return (string)arg1 + (string)arg2 + (string)arg3 + (string)arg4;
		}

		internal static long GetFileLength(object instance)
		{
			// Length is the file size in bytes as a long; the uint fields widen to long when
			// compared against it.
			return ((FileInfo)instance).Length;
		}

		internal static object FormatThree(object arg1, object arg2, object arg3, object arg4)
		{
			return string.Format((string)arg1, arg2, arg3, arg4);
		}

		internal static DialogResult ShowMessage(object text)
		{
			// Shows a modal box with only an OK button, and GenerateWriteSequence ignores the
			// returned DialogResult.
			return MessageBox.Show((string)text);
		}
	}
}
