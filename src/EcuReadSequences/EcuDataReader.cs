/*
 * Turns a fixed layout of memory tables into scripted exchange sequences for reading and writing
 * an ECU. OnECUConnected builds one TableRegistry and caches it in a field. The read and write
 * generators then reset its offsets and flags, let the user pick entries through ChooseEntries,
 * and pass it to AddTableSequence or AddSplitTableSequence. Those two resolve the chosen entries
 * into address segments and item records, append one new exchange storage to the caller's list,
 * and fill it line by line through the single ExchangeScriptWriter made in the constructor.
 * OnECUConnected has to succeed before either generator runs, because both cast the cached
 * registry without a null check.
 */
using BlockLib;
using CarExchangeStorageLib;
using ContextLib;
using DeviceLib;
using ExchangeModel;
using ML2Mini;
using ML2Mini.Properties;
using ScriptAPILib;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

namespace EcuReadSequences
{
    internal class EcuDataReader : ECUHelper
    {
        /// <summary>
        /// Kept as object and cast to ExchangeScriptWriter where it is used; one writer instance
        /// serves every storage this reader fills.
        /// </summary>
        private object scriptWriter;
        /// <summary>
        /// Null until OnECUConnected succeeds. After that it also marks the layout as built, and
        /// the same registry is reused with whatever flags and offsets the last generator left.
        /// </summary>
        private object tableRegistry;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EcuDataReader(ECUType ecuType) : base(ecuType)
        {
            // Created once here, so read and write sequences share the same writer.
            scriptWriter = new ExchangeScriptWriter();
        }

        public override ECUHelper.ECUFunctions[] ecuFunctions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A new two-element array is built on every read, holding the Write function and
                // the enum's default value.
                return new ECUHelper.ECUFunctions[]
                {
                     ECUFunctions.Write,
                     default(ECUHelper.ECUFunctions)
                };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetProtocolData()
        {
            // The resource result is cast to string, so a non-string value would throw
            // InvalidCastException.
            return (string)Resources.GetProtocolScript();
        }

        /// <summary>
        /// Builds the registry once, as EcuProtocolHandler does: table 64 with the full image, the
        /// calibration and the boot part, and table 4730 with the EEPROM.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool OnECUConnected(out string errormessage)
        {
            errormessage = null;
            // Without an api the connection is refused, errormessage stays null and no registry is
            // built, so the generators cannot run yet.
            if (api == null)
            {
                return false;
            }
            // A later connect keeps the existing registry rather than rebuilding it, so its state
            // carries over; the generators reset offsets and flags themselves.
            if (tableRegistry != null)
            {
                return true;
            }
            TableRegistry registry = new TableRegistry();
            registry.AddTable(StringResources.StringTable.GetString(64));
            registry.AddEntry(StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(78), true, true, StringResources.StringTable.GetString(92));
            // Sub-entry ranges are start and length: this one covers 0x0 to 0x7FFFF (512 KiB), and
            // the next covers 0x70000 to 0x7FFFF, the last 64 KiB of that same range.
            registry.AddSubEntry(StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(104), 0x0u, 0x80000u, 0u);
            registry.AddEntry(StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(144), true, true, StringResources.StringTable.GetString(170));
            registry.AddSubEntry(StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(104), 0x70000u, 0x10000u, 0u);
            registry.AddEntry(StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(4662), null, true, false, StringResources.StringTable.GetString(4662));
            // This entry is registered with its second flag false, and GenerateReadSequence
            // reapplies exactly that pair after setting all flags.
            registry.AddSubEntry(StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(4662), StringResources.StringTable.GetString(104), 0x0u, 0x8000u, 0u);
            registry.AddTable(StringResources.StringTable.GetString(4730));
            registry.AddEntry(StringResources.StringTable.GetString(4730), StringResources.StringTable.GetString(4748), null, true, true, StringResources.StringTable.GetString(4748));
            // This entry spans 0x800 bytes, which the read path splits into 8 blocks of 256 bytes.
            registry.AddSubEntry(StringResources.StringTable.GetString(4730), StringResources.StringTable.GetString(4748), StringResources.StringTable.GetString(104), 0x0u, 0x800u, 0u);
            // Stored only after every table is added, so if a call above throws the field stays
            // null and the next connect starts over.
            tableRegistry = registry;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GenerateReadSequence(ref List<IExchangeStorage> exchanges, object fileName)
        {
            if (exchanges == null)
            {
                return false;
            }
            TableRegistry registry = (TableRegistry)tableRegistry;
            // Offsets are reset to zero on every call because the registry lives as long as this
            // reader and a previous run may have changed them.
            registry.SetItemOffset(StringResources.StringTable.GetString(64), StringResources.StringTable.GetString(104), 0u);
            registry.SetItemOffset(StringResources.StringTable.GetString(116), StringResources.StringTable.GetString(104), 0u);
            registry.SetItemOffset(StringResources.StringTable.GetString(4662), StringResources.StringTable.GetString(104), 0u);
            if (registry.ContainsTable(StringResources.StringTable.GetString(4730)))
            {
                registry.SetItemOffset(StringResources.StringTable.GetString(4748), StringResources.StringTable.GetString(104), 0u);
            }
            // Every entry gets both flags set. The entry named by string 4662 then has its second
            // flag cleared again, matching how it was registered.
            registry.SetAllFlags(true, true);
            registry.SetEntryFlags(StringResources.StringTable.GetString(4662), true, false);

            if (!ChooseEntries(registry, StringResources.StringTable.GetString(222), StringResources.StringTable.GetString(268)))
            {
                return true;
            }

            // Table 64 is read in 4096-byte blocks and table 4730 in 256-byte blocks. The second
            // table is only added when the first succeeded, and each table that resolves to
            // something gets its own storage in exchanges.
            if (!AddTableSequence(ref exchanges, registry, (string)fileName, StringResources.StringTable.GetString(64), 4096u))
            {
                return false;
            }
            return AddTableSequence(ref exchanges, registry, (string)fileName, StringResources.StringTable.GetString(4730), 256u);
        }

        /// <summary>
        /// Ticks the entry of table 64 whose length is the file's, shows the checklist and builds
        /// the split write sequence with 32768-byte and 4096-byte steps. A file of another length
        /// shows the expected lengths and returns false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> exchanges, byte[] data, object fileName)
        {
            if (exchanges == null)
            {
                return false;
            }
            TableRegistry registry = (TableRegistry)tableRegistry;
            // FileInfo.Length throws FileNotFoundException when the file does not exist, so
            // fileName must name an existing file.
            long fileLength = new FileInfo((string)fileName).Length;
            uint imageLength = registry.GetLength(StringResources.StringTable.GetString(64));
            uint calibrationLength = registry.GetLength(StringResources.StringTable.GetString(116));
            // Clearing every flag first means at most one entry is ticked when the checklist
            // opens. The image length is tested first, so if both lengths were equal the image
            // entry would win.
            registry.SetAllFlags(false, false);
            if (fileLength == imageLength)
            {
                registry.SetEntryFlags(StringResources.StringTable.GetString(64), true, true);
            }
            else if (fileLength == calibrationLength)
            {
                registry.SetEntryFlags(StringResources.StringTable.GetString(116), true, true);
            }
            else
            {
                // Format arguments 0 and 1 are the image and calibration lengths; returning false
                // here adds nothing to exchanges.
                MessageBox.Show(string.Format(StringResources.StringTable.GetString(1664), imageLength, calibrationLength));
                return false;
            }

            if (!ChooseEntries(registry, StringResources.StringTable.GetString(1832), StringResources.StringTable.GetString(1878)))
            {
                return true;
            }
            // Only table 64 is written. Each segment is sent once in 32768-byte blocks and again
            // in 4096-byte blocks, so a 0x80000-byte segment yields 16 steps and then 128.
            return AddSplitTableSequence(ref exchanges, registry, (string)fileName, StringResources.StringTable.GetString(64), 32768u, 4096u);
        }

        /// <summary>
        /// Shows the registry's entries as a checklist and hands the chosen ones back to it.
        /// Returns false when nothing was chosen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ChooseEntries(TableRegistry registry, string title, string prompt)
        {
            bool splitColumns = false;
            uint[] checkedItems = null;
            // Besides the names, GetEntryNames reports through its ref arguments whether two
            // columns are needed and which rows start checked.
            string[] entryNames = registry.GetEntryNames(ref splitColumns, ref checkedItems);
            uint[] columnWidths;
            // The widths add up to 100 either way: 70 and 30 for two columns, or 100 for one.
            if (splitColumns)
            {
                columnWidths = new uint[2];
                columnWidths[0] = 70u;
                columnWidths[1] = 30u;
            }
            else
            {
                columnWidths = new uint[1];
                columnWidths[0] = 100u;
            }

            CoScriptUtilities coScriptUtilities = new CoScriptUtilitiesClass();
            string text = (string)((IScriptUtilities)coScriptUtilities).ShowCheckList(
                title,
                prompt,
                columnWidths,
                entryNames,
                checkedItems,
                true,
                StringResources.StringTable.GetString(348));
            // An empty or null selection means nothing was chosen. The generators count this as
            // success with no sequences added, so exchanges stays unchanged.
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            // The checklist result is a '|' separated list that is handed back to the registry
            // before any lookup, so ResolveEntries only sees the chosen entries.
            registry.SetExcludedEntries(text.Split(new char[] { '|' }));
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddTableSequence(ref List<IExchangeStorage> sequences, TableRegistry registry, string source, string tableName, uint blockSize)
        {
            SegmentList segmentList = null;
            List<EntryRegistry.EntryRecord> entries = null;
            // ResolveEntries fills both out values from the chosen entries of tableName and the
            // source file. When both come back empty the method returns true without adding a
            // storage.
            registry.ResolveEntries(tableName, source, out segmentList, out entries);
            if (segmentList.Segments.Count <= 0 && entries.Count <= 0)
            {
                return true;
            }

            // The storage joins the list before anything is written into it. If a later write
            // fails, it stays in the list partly filled while false is returned.
            IExchangeStorage storage = new CoExchangeStorageClass();
            sequences.Add(storage);
            ExchangeScriptWriter writer = (ExchangeScriptWriter)scriptWriter;
            // Every storage opens with the line from string 354 and closes with the one from
            // string 1580.
            if (!writer.WriteScriptedExchange(storage, StringResources.StringTable.GetString(354)))
            {
                return false;
            }

            // Here segments come first, under a header line for the table, and entries follow.
            if (segmentList.Segments.Count > 0)
            {
                if (!writer.WriteScriptedExchange(storage, StringResources.StringTable.GetString(414) + tableName + StringResources.StringTable.GetString(450)))
                {
                    return false;
                }
                foreach (SegmentList.Segment segment in segmentList.Segments)
                {
                    uint position = 0u;
                    // Each segment is cut into blockSize pieces with a shorter last piece: Length
                    // 10000 with blockSize 4096 gives steps of 4096, 4096 and 1808 at Start,
                    // Start+4096 and Start+8192. blockSize must be above zero, else size stays 0
                    // and position never advances.
                    while (position < segment.Length)
                    {
                        uint address = segment.Start + position;
                        uint size = (segment.Length - position >= blockSize) ? blockSize : (segment.Length - position);
                        if (!writer.WriteScriptedExchange(storage, string.Format(StringResources.StringTable.GetString(476) + tableName + StringResources.StringTable.GetString(508), (object)address, (object)size)))
                        {
                            return false;
                        }
                        position += size;
                    }
                }
            }

            if (entries.Count > 0)
            {
                foreach (EntryRegistry.EntryRecord entry in entries)
                {
                    // One line per entry: it starts from string 598 and adds one formatted part
                    // per item with its running index, start, length and offset.
                    string items = StringResources.StringTable.GetString(598);
                    int index = 0;
                    foreach (EntryRegistry.ItemRecord item in entry.Items.Values)
                    {
                        items = items + string.Format(StringResources.StringTable.GetString(4806), new object[] { index, item.Start, item.Length, item.Offset });
                        index++;
                    }
                    // The table part and the entry's resolved path follow the item parts. In the
                    // path, each occurrence of string 1512 is replaced by string 1518 before it is
                    // appended.
                    string line = items
                        + string.Format(StringResources.StringTable.GetString(414) + tableName + StringResources.StringTable.GetString(1182), new object[0])
                        + entry.ResolvedPath.Replace(StringResources.StringTable.GetString(1512), StringResources.StringTable.GetString(1518))
                        + StringResources.StringTable.GetString(1526);
                    if (!writer.WriteScriptedExchange(storage, line))
                    {
                        return false;
                    }
                }
            }

            // The result of the closing line is the method's result.
            return writer.WriteScriptedExchange(storage, StringResources.StringTable.GetString(1580));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool AddSplitTableSequence(ref List<IExchangeStorage> sequences, TableRegistry registry, string source, string tableName, uint firstBlockSize, uint secondBlockSize)
        {
            SegmentList segmentList = null;
            List<EntryRegistry.EntryRecord> entries = null;
            registry.ResolveEntries(tableName, source, out segmentList, out entries);
            if (segmentList.Segments.Count <= 0 && entries.Count <= 0)
            {
                return true;
            }

            IExchangeStorage storage = new CoExchangeStorageClass();
            sequences.Add(storage);
            ExchangeScriptWriter writer = (ExchangeScriptWriter)scriptWriter;
            if (!writer.WriteScriptedExchange(storage, StringResources.StringTable.GetString(354)))
            {
                return false;
            }

            // Unlike AddTableSequence, the table header and the item lines come before the
            // segments, and the header is written only when there are entries.
            if (entries.Count > 0)
            {
                if (!writer.WriteScriptedExchange(storage, StringResources.StringTable.GetString(414) + tableName + StringResources.StringTable.GetString(450)))
                {
                    return false;
                }
                foreach (EntryRegistry.EntryRecord entry in entries)
                {
                    // Each item gets its own line with the entry key, offset, length and start, in
                    // that argument order.
                    foreach (EntryRegistry.ItemRecord item in entry.Items.Values)
                    {
                        string line = string.Format(
                            StringResources.StringTable.GetString(414) + tableName + StringResources.StringTable.GetString(1960),
                            new object[]
                            {
                                entry.Key.Replace(StringResources.StringTable.GetString(1512), StringResources.StringTable.GetString(1518)),
                                item.Offset,
                                item.Length,
                                item.Start
                            });
                        if (!writer.WriteScriptedExchange(storage, line))
                        {
                            return false;
                        }
                    }
                }
            }

            if (segmentList.Segments.Count > 0)
            {
                // Each segment is covered twice over the same address range: first in
                // firstBlockSize pieces under the string-2300 prefix, then in secondBlockSize
                // pieces under the string-2334 prefix.
                foreach (SegmentList.Segment segment in segmentList.Segments)
                {
                    // A zero firstBlockSize skips the first pass. The second pass has no such
                    // check, so secondBlockSize must be above zero or its loop never advances.
                    if (0u < firstBlockSize)
                    {
                        uint position = 0u;
                        while (position < segment.Length)
                        {
                            uint address = segment.Start + position;
                            uint size = (segment.Length - position >= firstBlockSize) ? firstBlockSize : (segment.Length - position);
                            if (!writer.WriteScriptedExchange(storage, string.Format(StringResources.StringTable.GetString(2300) + tableName + StringResources.StringTable.GetString(508), (object)address, (object)size)))
                            {
                                return false;
                            }
                            position += size;
                        }
                    }

                    uint secondPosition = 0u;
                    while (secondPosition < segment.Length)
                    {
                        uint address = segment.Start + secondPosition;
                        uint size = (segment.Length - secondPosition >= secondBlockSize) ? secondBlockSize : (segment.Length - secondPosition);
                        if (!writer.WriteScriptedExchange(storage, string.Format(StringResources.StringTable.GetString(2334) + tableName + StringResources.StringTable.GetString(508), (object)address, (object)size)))
                        {
                            return false;
                        }
                        secondPosition += size;
                    }
                }
            }

            // As in AddTableSequence, success depends on writing the closing line.
            return writer.WriteScriptedExchange(storage, StringResources.StringTable.GetString(1580));
        }
    }
}
