namespace ExchangeModel
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using BlockLib;

    /// <summary>
    /// One table of the registry: its entries (memory areas of the ECU) and their items (address
    /// ranges, with the place of their bytes in the file).
    /// </summary>
    class EntryRegistry
    {
        public struct ItemRecord
        {
            public uint Start;
            public uint Length;
            public uint Offset;
            public bool IsEnabled;
        }

        public struct EntryRecord
        {
            public string Name;
            public string Source;
            public string Text;
            public bool IsHidden;
            public bool IsExcluded;
            public Dictionary<string, ItemRecord> Items;
            public string Key;
            public string ResolvedPath;
        }

        private Dictionary<string, EntryRecord> records = new Dictionary<string, EntryRecord>();

        public Dictionary<string, EntryRecord> GetEntries()
        {
            return records;
        }

        public void AddEntry(string entryName, string source, bool isHidden, bool isExcluded, string text)
        {
            EntryRecord entry = new EntryRecord();
            entry.Name = entryName;
            entry.Source = source;
            entry.Text = text;
            entry.IsHidden = isHidden;
            entry.IsExcluded = isExcluded;
            entry.Items = new Dictionary<string, ItemRecord>();
            records.Add(entryName, entry);
        }

        public bool AddSubEntry(string entryName, string itemName, uint start, uint length, uint offset, bool isEnabled)
        {
            if (!records.ContainsKey(entryName))
            {
                return false;
            }

            ItemRecord item = new ItemRecord();
            item.Start = start;
            item.Length = length;
            item.Offset = offset;
            item.IsEnabled = isEnabled;
            records[entryName].Items[itemName] = item;
            return true;
        }

        /// <summary>
        /// Takes every entry that is listed and ticked, with its enabled items of nonzero length:
        /// their ranges, joined where they touch or overlap, go into segments, and a copy of the
        /// entry holding just those items goes into entries. Key is the file the data is taken from
        /// when writing, ResolvedPath the file the entry is saved to when reading.
        /// </summary>
        public void ResolveEntries(string fileName, out SegmentList segments, out List<EntryRecord> entries)
        {
            segments = new SegmentList();
            entries = new List<EntryRecord>();
            foreach (EntryRecord entry in records.Values)
            {
                if (!entry.IsHidden || !entry.IsExcluded)
                {
                    continue;
                }

                EntryRecord copy = entry;
                copy.Items = entry.Items.Where(item => item.Value.IsEnabled && item.Value.Length > 0u).ToDictionary(item => item.Key, item => item.Value);
                if (copy.Items.Count == 0)
                {
                    continue;
                }

                copy.Key = fileName;
                copy.ResolvedPath = fileName + entry.Text;
                entries.Add(copy);
            }

            foreach (ItemRecord item in entries.SelectMany(entry => entry.Items.Values).OrderBy(item => item.Start))
            {
                int last = segments.Segments.Count - 1;
                if (last >= 0 && item.Start <= segments.Segments[last].Start + segments.Segments[last].Length)
                {
                    SegmentList.Segment joined = segments.Segments[last];
                    joined.Length = Math.Max(joined.Start + joined.Length, item.Start + item.Length) - joined.Start;
                    segments.Segments[last] = joined;
                }
                else
                {
                    segments.Segments.Add(new SegmentList.Segment { Start = item.Start, Length = item.Length });
                }
            }
        }
    }
}
