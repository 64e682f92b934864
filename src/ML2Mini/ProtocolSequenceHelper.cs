/*
 * Builds scripted exchange sequences that read or write the memory image of several ECU types and
 * stores them in IExchangeStorage objects. OnECUConnected fills a TableRegistry once with one
 * table and three entries whose items are placed using the constructor's offsets and sizes. The
 * read and write generators then set item enablement, offsets and flags, show a check list so the
 * user can tick entries, and pass the resolved segments and entries to a per-file generator. Each
 * per-file generator adds one storage to the result list and writes script lines through the
 * shared ExchangeScriptWriter, cutting each segment into bounded blocks. OnECUConnected must run
 * first, because both generators cast and use the registry it creates. The static helpers at the
 * end are thin casting wrappers over registry, string, XML, dialog, file and script calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using CarExchangeStorageLib;
using ScriptAPILib;
using ML2Mini.Properties;
using DeviceLib;
using StringTable = StringResources.StringTable;

namespace ML2Mini
{
    using BlockLib;
    using ContextLib;
    using ExchangeModel;

    /// <summary>
    /// Both generators change flags, enablement and offsets on the registry and leave them in
    /// place. Each generator therefore sets every value it relies on again rather than assuming a
    /// fresh state.
    /// </summary>
    internal class ProtocolSequenceHelper : ECUHelper
    {
        #region internal

        /// <summary>
        /// Holds the ExchangeScriptWriter that WriteScriptedExchange casts back, so it must stay of
        /// that type.
        /// </summary>
        private object host;
        /// <summary>
        /// Stays null until OnECUConnected succeeds. That null check is what makes the registry
        /// build happen only once.
        /// </summary>
        private object registry;
        private object config;
        private uint originalSize;
        private uint eraseSize;
        private uint repairSize;
        private uint originalOffset;
        private uint eraseOffset;
        private uint downloadOffset;
        private uint downloadSize2;
        private uint downloadedSize;
        private uint downloadSize;

        public ProtocolSequenceHelper(ECUType ecuType) : base(ecuType)
        {
            host = new ExchangeScriptWriter();
            // A full image holds the boot part (written only by repair types) from
            // originalOffset, the program from downloadOffset and the calibration from
            // eraseOffset; a program file holds the first two, a calibration file the last.
            originalOffset = 0x0;
            // The boot item is 0x8000 (32768) bytes long and starts at 0, so the program item that
            // follows begins at downloadOffset.
            repairSize = 0x8000;
            downloadOffset = 0x8000;
            // The program item therefore spans 0x70000 - 0x8000 = 0x68000 (425984) bytes.
            eraseOffset = 0x70000;
            // A file of exactly this length (65536 bytes) is treated as a calibration-only file on
            // write.
            downloadSize = 0x10000;
            // Added to downloadSize this gives 0x18000 (98304), a file length the write path
            // clamps down to downloadSize.
            downloadSize2 = 0x8000;
            eraseSize = 0x10000;
            // On write, downloadedSize - eraseSize = 0x80000 - 0x10000 = 0x70000, which is where
            // the calibration item sits inside a full file.
            downloadedSize = 0x80000;
            originalSize = 0x80000;
        }

        /// <summary>
        /// A new array is returned on each get, so callers may change it without touching the
        /// helper.
        /// </summary>
        public override ECUFunctions[] ecuFunctions
        {
            get
            {
                return new ECUFunctions[] { ECUFunctions.Read, ECUFunctions.Write };
            }
        }

        /// <summary>
        /// Plain M74_5, M75 and Mikas12 get the standard data, M74_5_CAN and M86_Protect get the
        /// CAN data, and each _Repair type gets the repair data. Any other type yields null.
        /// </summary>
        public override string GetProtocolData()
        {
            switch (ecuType)
            {
                case ECUType.M74_5:
                    return (string)GetStandardProtocolData();
                case ECUType.M74_5_CAN:
                    return (string)GetCanProtocolData();
                case ECUType.M74_5_Repair:
                    return (string)GetRepairProtocolData();
                case ECUType.M75:
                    return (string)GetStandardProtocolData();
                case ECUType.M75_Repair:
                    return (string)GetRepairProtocolData();
                case ECUType.Mikas12:
                    return (string)GetStandardProtocolData();
                case ECUType.Mikas12_Repair:
                    return (string)GetRepairProtocolData();
                case ECUType.M86_Protect:
                    return (string)GetCanProtocolData();
                case ECUType.M86_Protect_Repair:
                    return (string)GetRepairProtocolData();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Builds the registry once, as EcuProtocolHandler does.
        /// </summary>
        public override bool OnECUConnected(out string errormessage)
        {
            // Every return path leaves the error message null, including the false one.
            errormessage = null;
            // Without an api the call fails before the registry exists, so a later call can still
            // build it.
            if (api == null)
                return false;
            // A repeated call keeps the registry, including any flags or offsets a previous
            // generator left on it.
            if (registry != null)
                return true;
            registry = new TableRegistry();

            // The table and the first entry share the name in string 64. The per-file generators
            // also use that string as the memory name.
            AddTable(registry, StringTable.GetString(64));
            AddEntry(registry, StringTable.GetString(64), StringTable.GetString(64), StringTable.GetString(78), true, true, StringTable.GetString(92));
            // The boot item covers 0 to 0x8000 and keeps file offset 0.
            AddSubEntry(registry, StringTable.GetString(64), StringTable.GetString(64), StringTable.GetString(9594), originalOffset, repairSize, originalOffset);
            // The program item starts at 0x8000 and is 0x68000 long. Its file offset equals its
            // start, so it sits at the same place in a full image.
            AddSubEntry(registry, StringTable.GetString(64), StringTable.GetString(64), StringTable.GetString(104), downloadOffset, eraseOffset - downloadOffset, downloadOffset);
            AddEntry(registry, StringTable.GetString(64), StringTable.GetString(116), StringTable.GetString(144), true, true, StringTable.GetString(170));
            // The calibration item covers 0x70000 to 0x80000. Its offset is set to 0 here, and the
            // write path sets it to 0x70000 when the file is a full image.
            AddSubEntry(registry, StringTable.GetString(64), StringTable.GetString(116), StringTable.GetString(104), eraseOffset, downloadSize, 0);
            // The third entry has a null source and only the boot item, at file offset 0.
            AddEntry(registry, StringTable.GetString(64), StringTable.GetString(4662), null, true, false, StringTable.GetString(4662));
            AddSubEntry(registry, StringTable.GetString(64), StringTable.GetString(4662), StringTable.GetString(9594), originalOffset, repairSize, 0);
            return true;
        }

        #region read

        /// <summary>
        /// Sets the registry's flags and asks the user to confirm the check list. It then builds one
        /// storage with read blocks of at most 4096 bytes.
        /// </summary>
        public override bool GenerateReadSequence(ref List<IExchangeStorage> res, object fileName)
        {
            CoScriptUtilities scriptUtilities;
            uint[] columnWidths, checkedRows;
            string[] entryNames;
            string result;
            bool hasSources;

            // A null list fails before the registry is changed.
            if (res == null)
                return false;

            // On read, the boot item is enabled in both entries for every ECU type, repair or not.
            SetItemEnabled(registry, StringTable.GetString(64), StringTable.GetString(9594), true);
            SetItemEnabled(registry, StringTable.GetString(4662), StringTable.GetString(9594), true);
            // Resets the calibration offset to 0, undoing the 0x70000 a previous full-image write
            // may have set.
            SetItemOffset(registry, StringTable.GetString(116), StringTable.GetString(104), 0);
            SetAllFlags(registry, true, true);
            // Runs after SetAllFlags so that only the third entry ends up with the second flag
            // false.
            SetEntryFlags(registry, StringTable.GetString(4662), true, false);

            hasSources = false;
            checkedRows = null;
            // Fills hasSources and checkedRows as well as returning the names shown in the dialog.
            entryNames = ((TableRegistry)registry).GetEntryNames(ref hasSources, ref checkedRows);

            // One column at width 100, or two columns at 70 and 30 when any entry has a source.
            columnWidths = new uint[] { 100 };
            if (hasSources)
                columnWidths = new uint[] { 70, 30 };

            scriptUtilities = new CoScriptUtilitiesClass();
            result = (string)ShowCheckListDialog(scriptUtilities, StringTable.GetString(222), StringTable.GetString(268), columnWidths, entryNames, checkedRows, true, StringTable.GetString(348));
            // The dialog's result is split on '|', and the pieces are the entries the registry
            // marks as ticked.
            SetExcludedEntries(registry, SplitString(result, new char[] { '|' }));

            // Read blocks are capped at 4096 bytes.
            return GenerateReadSequencePerFile(ref res, (TableRegistry)registry, (string)fileName, StringTable.GetString(64), 4096);
        }

        /// <summary>
        /// The storage is written in this order: opening line, segment header and block lines, one
        /// line per entry, closing line. The first failed write returns false with the partly
        /// written storage already in res.
        /// </summary>
        private bool GenerateReadSequencePerFile(ref List<IExchangeStorage> res, TableRegistry registry, string fileName, string memoryName, uint maxReadBlock)
        {
            SegmentList segments;
            List<EntryRegistry.EntryRecord> entries;
            IExchangeStorage storage;
            uint RAMBlock, blockSize, currentAddress;
            string s;
            int count;

            segments = null;
            entries = null;

            // Resolve the ticked entries
            registry.ResolveEntries(memoryName, fileName, out segments, out entries);

            // When the memory yields neither segments nor entries, nothing is added to res
            // and the call still counts as success.
            if (GetSegmentCount(segments.Segments) <= 0 && GetEntryCount(entries) <= 0)
                return true;

            // Create blocks
            storage = new CoExchangeStorageClass();
            // The storage is added before any script is written, so a later failure still leaves
            // it in the list.
            res.Add(storage);
            if (!WriteScriptedExchange(host, storage, StringTable.GetString(354)))
                return false;

            if (GetSegmentCount(segments.Segments) > 0)
            {
                if (!WriteScriptedExchange(host, storage, JoinPathParts(StringTable.GetString(414), memoryName, StringTable.GetString(450))))
                    return false;

                foreach (SegmentList.Segment bank in segments.Segments)
                {
                    // Offset within the current segment. The block address is the segment start
                    // plus this value.
                    currentAddress = 0;

                    while (currentAddress < bank.Length)
                    {
                        RAMBlock = bank.Start + currentAddress;

                        // For example, a 10000-byte segment with maxReadBlock 4096 yields blocks
                        // of 4096, 4096 and 1808 bytes.
                        blockSize = (bank.Length - currentAddress) < maxReadBlock ? (bank.Length - currentAddress) : maxReadBlock;

                        // The template is filled with the block's absolute address and its size.
                        if (!WriteScriptedExchange(host, storage, FormatMessage(JoinPathParts(StringTable.GetString(476), memoryName, StringTable.GetString(508)), RAMBlock, blockSize)))
                            return false;

                        currentAddress += blockSize;
                    }
                }
            }

            if (GetEntryCount(entries) > 0)
            {
                foreach (EntryRegistry.EntryRecord entry in entries)
                {
                    s = StringTable.GetString(598);
                    // The item index restarts at 0 for every entry. Each entry's text
                    // starts again from the same prefix.
                    count = 0;

                    foreach (EntryRegistry.ItemRecord item in entry.Items.Values)
                    {
                        // Each item adds its running index, start, length and offset, in that
                        // order.
                        s = (string)AppendText(s, FormatMessageArgs(StringTable.GetString(4806), new object[] { count, item.Start, item.Length, item.Offset }));
                        count++;
                    }
                    // Concatenates the items' text, the entry header, the entry's resolved path
                    // with string 1512 replaced by string 1518, and the suffix in string 1526.
                    if (!WriteScriptedExchange(host, storage, BuildMessageText(s, FormatMessageArgs(JoinPathParts(StringTable.GetString(414), memoryName, StringTable.GetString(1182)), new object[0]), ReplaceText(entry.ResolvedPath, StringTable.GetString(1512), StringTable.GetString(1518)), StringTable.GetString(1526))))
                        return false;
                }
            }

            if (!WriteScriptedExchange(host, storage, StringTable.GetString(1580)))
                return false;

            return true;
        }
        #endregion
        #region write

        /// <summary>
        /// Enables or disables the boot items by ECU type and classifies the file by its length to
        /// choose which entries to write. It then shows the check list and hands off to the
        /// per-file generator with 32768-byte flash blocks and 4096-byte RAM blocks. A file length
        /// that matches no layout returns false after a message.
        /// </summary>
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> res, byte[] buffer, object fileName)
        {
            string result;
            long fileSize;
            uint blockSize;
            CoScriptUtilities scriptUtilities;
            uint[] columnWidths, checkedRows;
            string[] entryNames;
            bool hasSources;

            // A null list fails before any flag or size check.
            if (res == null)
                return false;

            // Repair types enable the two boot items, the others disable them. An unknown type
            // returns false before the file is touched.
            switch (ecuType)
            {
                case ECUType.M74_5:
                case ECUType.M74_5_CAN:
                case ECUType.M75:
                case ECUType.Mikas12:
                case ECUType.M86_Protect:
                    SetItemEnabled(registry, StringTable.GetString(64), StringTable.GetString(9594), false);
                    SetItemEnabled(registry, StringTable.GetString(4662), StringTable.GetString(9594), false);
                    break;

                case ECUType.M74_5_Repair:
                case ECUType.M75_Repair:
                case ECUType.Mikas12_Repair:
                case ECUType.M86_Protect_Repair:
                    SetItemEnabled(registry, StringTable.GetString(64), StringTable.GetString(9594), true);
                    SetItemEnabled(registry, StringTable.GetString(4662), StringTable.GetString(9594), true);
                    break;

                default:
                    return false;
            }

            // FileInfo.Length throws FileNotFoundException when the file does not exist.
            fileSize = GetFileLength(new FileInfo((string)fileName));

            // Only the M74_5 family clamps the file length. Other types go straight to the length
            // match below.
            switch (ecuType)
            {
                case ECUType.M74_5:
                case ECUType.M74_5_CAN:
                case ECUType.M74_5_Repair:
                    // For example, a 600000-byte file is reported and then treated as a full
                    // 0x80000-byte image.
                    if (fileSize > originalSize)
                    {
                        ShowMessageBox(FormatMessage(StringTable.GetString(9652), fileSize, originalSize));
                        fileSize = originalSize;
                    }
                    // A 98304-byte file is reported and then treated as a 65536-byte calibration
                    // file.
                    if (fileSize == downloadSize + downloadSize2)
                    {
                        ShowMessageBox(FormatMessage(StringTable.GetString(9652), fileSize, downloadSize));
                        fileSize = downloadSize;
                    }
                    break;
            }

            // Clears every flag so that only the branch below decides which entries are active.
            SetAllFlags(registry, false, false);
            // The registry's length for the first entry is the third file length accepted below.
            blockSize = GetLength(registry, StringTable.GetString(64));

            // A full image writes the first entry and the calibration entry. The calibration data
            // is read from file offset 0x70000.
            if (fileSize == originalSize)
            {
                SetEntryFlags(registry, StringTable.GetString(64), true, true);
                SetEntryFlags(registry, StringTable.GetString(116), true, false);
                SetItemOffset(registry, StringTable.GetString(116), StringTable.GetString(104), downloadedSize - eraseSize);
            }
            else if (fileSize == blockSize)
            {
                // A file matching the first entry's length writes only that entry.
                SetEntryFlags(registry, StringTable.GetString(64), true, true);
            }
            else if (fileSize == downloadSize)
            {
                // A calibration-only file writes only the calibration entry, read from file offset
                // 0.
                SetEntryFlags(registry, StringTable.GetString(116), true, true);
                SetItemOffset(registry, StringTable.GetString(116), StringTable.GetString(104), 0);
            }
            else
            {
                // Shows the three accepted lengths and fails. The boot items have already been
                // switched by the first switch.
                ShowMessageBox(FormatTemplate(StringTable.GetString(9746), originalSize, blockSize, downloadSize));
                return false;
            }

            hasSources = false;
            checkedRows = null;
            entryNames = ((TableRegistry)registry).GetEntryNames(ref hasSources, ref checkedRows);

            columnWidths = new uint[] { 100 };
            if (hasSources)
                columnWidths = new uint[] { 70, 30 };

            scriptUtilities = new CoScriptUtilitiesClass();
            result = (string)ShowCheckListDialog(scriptUtilities, StringTable.GetString(1832), StringTable.GetString(1878), columnWidths, entryNames, checkedRows, true, StringTable.GetString(348));
            SetExcludedEntries(registry, SplitString(result, new char[] { '|' }));

            // Flash blocks are capped at 32768 bytes and RAM blocks at 4096 bytes.
            return GenerateWriteSequencePerFile(ref res, (TableRegistry)registry, (string)fileName, StringTable.GetString(64), 32768, 4096);
        }

        /// <summary>
        /// Writes the opening line, then one line per item of each entry, then for each segment a
        /// flash pass and a RAM pass, and finally the closing line. Like the read generator, it
        /// returns true without adding a storage when nothing resolves.
        /// </summary>
        private bool GenerateWriteSequencePerFile(ref List<IExchangeStorage> res, TableRegistry registry, string fileName, string memoryName, uint maxWriteBlock, uint maxRAMWriteBlock)
        {
            SegmentList segments;
            List<EntryRegistry.EntryRecord> entries;
            IExchangeStorage storage;
            uint RAMBlock, flashBlock, blockSize, currentAddress;

            segments = null;
            entries = null;

            // Resolve the ticked entries
            registry.ResolveEntries(memoryName, fileName, out segments, out entries);

            if (GetSegmentCount(segments.Segments) <= 0 && GetEntryCount(entries) <= 0)
                return true;

            // Create blocks
            storage = new CoExchangeStorageClass();
            res.Add(storage);
            if (!WriteScriptedExchange(host, storage, StringTable.GetString(354)))
                return false;

            // On write, entries are emitted before the segment blocks. The read sequence
            // does it the other way round, segments first.
            if (GetEntryCount(entries) > 0)
            {
                if (!WriteScriptedExchange(host, storage, JoinPathParts(StringTable.GetString(414), memoryName, StringTable.GetString(450))))
                    return false;

                foreach (EntryRegistry.EntryRecord entry in entries)
                {
                    foreach (EntryRegistry.ItemRecord item in entry.Items.Values)
                    {
                        // The argument order is entry key, offset, length, start, which differs
                        // from the read path's index, start, length, offset.
                        if (!WriteScriptedExchange(host, storage, FormatMessageArgs(JoinPathParts(StringTable.GetString(414), memoryName, StringTable.GetString(1960)), new object[] { ReplaceText(entry.Key, StringTable.GetString(1512), StringTable.GetString(1518)), item.Offset, item.Length, item.Start })))
                            return false;
                    }
                }
            }

            if (GetSegmentCount(segments.Segments) > 0)
            {
                // Emitted once per storage before any segment, with a fixed address and length
                // taken straight from the code.
                if (!WriteScriptedExchange(host, storage, FormatMessage(JoinPathParts(StringTable.GetString(2300), memoryName, StringTable.GetString(508)), 12586752, 128)))
                    return false;

                foreach (SegmentList.Segment bank in segments.Segments)
                {
                    // The guard is needed because a zero block size would never advance
                    // currentAddress, and the loop would not end.
                    if (maxWriteBlock > 0)
                    {
                        currentAddress = 0;

                        while (currentAddress < bank.Length)
                        {
                            flashBlock = bank.Start + currentAddress;

                            // For example, the 0x68000-byte program item splits into 13 blocks of
                            // 32768 bytes.
                            blockSize = (bank.Length - currentAddress) < maxWriteBlock ? (bank.Length - currentAddress) : maxWriteBlock;

                            if (!WriteScriptedExchange(host, storage, FormatMessage(JoinPathParts(StringTable.GetString(2300), memoryName, StringTable.GetString(508)), flashBlock, blockSize)))
                                return false;

                            currentAddress += blockSize;
                        }
                    }

                    // The same segment is walked a second time in RAM-sized blocks, so the
                    // 0x68000-byte item gives 104 blocks of 4096 bytes.
                    currentAddress = 0;

                    while (currentAddress < bank.Length)
                    {
                        RAMBlock = bank.Start + currentAddress;

                        blockSize = (bank.Length - currentAddress) < maxRAMWriteBlock ? (bank.Length - currentAddress) : maxRAMWriteBlock;

                        if (!WriteScriptedExchange(host, storage, FormatMessage(JoinPathParts(StringTable.GetString(2334), memoryName, StringTable.GetString(508)), RAMBlock, blockSize)))
                            return false;

                        currentAddress += blockSize;
                    }
                }
            }

            if (!WriteScriptedExchange(host, storage, StringTable.GetString(1580)))
                return false;

            return true;
        }
        #endregion
        #endregion

        /// <summary>
        /// Throws InvalidCastException unless sender is an ECUHelper and args is an ErrorEventArgs.
        /// </summary>
        internal static void HandleErrorEvent(object sender, object args)
        {
            ((ECUHelper)sender).FireOnError((ErrorEventArgs)args);
        }

        /// <summary>
        /// Each of these three accessors returns one resource. GetProtocolData casts the result to
        /// string.
        /// </summary>
        internal static object GetStandardProtocolData()
        {
            return Resources.Te5dbA1o9();
        }

        internal static object GetCanProtocolData()
        {
            return Resources.UV32lrots();
        }

        internal static object GetRepairProtocolData()
        {
            return Resources.RicYGHMax();
        }

        /// <summary>
        /// This accessor and the two after it go from manager to protocol to script to script host,
        /// each casting its argument to the matching interface.
        /// </summary>
        internal static object GetManagerProtocol(object manager)
        {
            return ((CarAPILib.IProtocolManager)manager).Protocol;
        }

        internal static object GetProtocolScript(object protocolObject)
        {
            return ((ECUConfiguratorLib.IProtocol)protocolObject).Script;
        }

        internal static object GetScriptHost(object script)
        {
            return ((ECUConfiguratorLib.IScript)script).ScriptHost;
        }

        /// <summary>
        /// string.Concat treats a null part as empty, so a missing piece does not throw here.
        /// </summary>
        internal static object JoinPathParts(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }

        /// <summary>
        /// The timeout is passed unchanged to IScriptHost.Evaluate.
        /// </summary>
        internal static object EvaluateScript(object scriptHost, object expression, double timeout)
        {
            return ((ScriptAPILib.IScriptHost)scriptHost).Evaluate((string)expression, timeout);
        }

        internal static object ParseXmlDocument(object text)
        {
            return System.Xml.Linq.XDocument.Parse((string)text);
        }

        internal static object GetXmlRoot(object document)
        {
            return ((System.Xml.Linq.XDocument)document).Root;
        }

        internal static object ToXName(object name)
        {
            return (System.Xml.Linq.XName)(string)name;
        }

        internal static object GetXmlAttribute(object element, object name)
        {
            // XElement.Attribute returns null when the attribute is absent, and GetAttributeValue
            // then throws on that null.
            return ((System.Xml.Linq.XElement)element).Attribute((System.Xml.Linq.XName)name);
        }

        internal static object GetAttributeValue(object attribute)
        {
            return ((System.Xml.Linq.XAttribute)attribute).Value;
        }

        /// <summary>
        /// Convert.ToUInt32 accepts only bases 2, 8, 10 and 16. In base 16 a leading "0x" is
        /// allowed.
        /// </summary>
        internal static uint ParseHexUInt(object text, int fromBase)
        {
            return Convert.ToUInt32((string)text, fromBase);
        }

        /// <summary>
        /// Uses string equality by value, so two nulls compare equal.
        /// </summary>
        internal static bool AreStringsEqual(object first, object second)
        {
            return (string)first == (string)second;
        }

        /// <summary>
        /// This wrapper and the registry wrappers after it cast to TableRegistry, so a null
        /// registry throws before anything changes.
        /// </summary>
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

        internal static void SetItemEnabled(object registry, object entry, object item, bool isEnabled)
        {
            ((TableRegistry)registry).SetItemEnabled((string)entry, (string)item, isEnabled);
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
        /// The column widths, names and checked rows are passed through as objects. The returned
        /// object is cast to string by both generators.
        /// </summary>
        internal static object ShowCheckListDialog(object utilities, object title, object text, object columnWidths, object entryNames, object checkedRows, bool flag, object extra)
        {
            return ((IScriptUtilities)utilities).ShowCheckList((string)title, (string)text, columnWidths, entryNames, checkedRows, flag, (string)extra);
        }

        /// <summary>
        /// A null text throws here. An empty text yields an array holding one empty string.
        /// </summary>
        internal static object SplitString(object text, object separators)
        {
            return ((string)text).Split((char[])separators);
        }

        internal static void SetExcludedEntries(object registry, object names)
        {
            ((TableRegistry)registry).SetExcludedEntries((string[])names);
        }

        /// <summary>
        /// The cast requires Segments to be a List of SegmentList.Segment.
        /// </summary>
        internal static int GetSegmentCount(object segments)
        {
            return ((List<SegmentList.Segment>)segments).Count;
        }

        /// <summary>
        /// A null list throws NullReferenceException here. This means the per-file generators
        /// require ResolveEntries to set entries.
        /// </summary>
        internal static int GetEntryCount(object entries)
        {
            return ((List<EntryRegistry.EntryRecord>)entries).Count;
        }

        /// <summary>
        /// The writer must be the ExchangeScriptWriter held in host. The bool result is what every
        /// generator step checks.
        /// </summary>
        internal static bool WriteScriptedExchange(object writer, object storage, object script)
        {
            return ((ExchangeScriptWriter)writer).WriteScriptedExchange((IExchangeStorage)storage, (string)script);
        }

        /// <summary>
        /// string.Format throws FormatException if the template refers to an argument index above
        /// 1.
        /// </summary>
        internal static object FormatMessage(object format, object first, object second)
        {
            return string.Format((string)format, first, second);
        }

        /// <summary>
        /// The args array supplies every placeholder, so an empty array suits templates with none.
        /// </summary>
        internal static object FormatMessageArgs(object format, object args)
        {
            return string.Format((string)format, (object[])args);
        }

        internal static object AppendText(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static object ReplaceText(object text, object oldValue, object newValue)
        {
            return ((string)text).Replace((string)oldValue, (string)newValue);
        }

        /// <summary>
        /// Joins the item text, header, path and suffix in that order, treating nulls as empty.
        /// </summary>
        internal static object BuildMessageText(object first, object second, object third, object fourth)
        {
            return string.Concat((string)first, (string)second, (string)third, (string)fourth);
        }

        internal static long GetFileLength(object file)
        {
            return ((FileInfo)file).Length;
        }

        /// <summary>
        /// The dialog result is returned, but the write path ignores it and goes on.
        /// </summary>
        internal static DialogResult ShowMessageBox(object text)
        {
            return MessageBox.Show((string)text);
        }

        /// <summary>
        /// The write path compares this length against the file length to accept a first-entry-only
        /// file.
        /// </summary>
        internal static uint GetLength(object registry, object entry)
        {
            return ((TableRegistry)registry).GetLength((string)entry);
        }

        /// <summary>
        /// Used for the rejection message, which names the full-image, first-entry and calibration
        /// lengths.
        /// </summary>
        internal static object FormatTemplate(object format, object first, object second, object third)
        {
            return string.Format((string)format, first, second, third);
        }
    }
}
