#pragma warning disable 1591

namespace DeviceLib
{
    using System;
    using System.Linq;
    using ExchangeModel;
    using BlockLib;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;

    class TableRegistry
    {
        /// <summary>
        /// Maps a table name to its registry; keys are unique, and AddTable refuses to replace an
        /// existing one.
        /// </summary>
        private Dictionary<string, EntryRegistry> tables;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public TableRegistry()
        {
            tables = new Dictionary<string, EntryRegistry>();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddTable(string tableName)
        {
            // Adding a name that already exists throws rather than discarding the entries of the
            // existing registry.
            if (tables.Keys.Contains(tableName))
            {
                throw new System.Exception();
            }

            tables[tableName] = new EntryRegistry();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool ContainsTable(string tableName)
        {
            return tables.ContainsKey(tableName);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddEntry(string tableName, string entryName, string source, bool isHidden, bool isExcluded, string text)
        {
            // An entry can only be added to a table created earlier with AddTable.
            if (!tables.Keys.Contains(tableName))
            {
                throw new System.Exception();
            }

            tables[tableName].AddEntry(entryName, source, isHidden, isExcluded, text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddSubEntry(string tableName, string entryName, string itemName, uint start, uint length, uint offset, bool isEnabled)
        {
            if (!tables.Keys.Contains(tableName))
            {
                throw new System.Exception();
            }

            // The registry signals a rejected sub-entry by returning false, which is turned into
            // an exception here.
            if (!tables[tableName].AddSubEntry(entryName, itemName, start, length, offset, isEnabled))
            {
                throw new System.Exception();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddSubEntry(string tableName, string entryName, string itemName, uint start, uint length, uint offset)
        {
            if (!tables.Keys.Contains(tableName))
            {
                throw new System.Exception();
            }

            // Same as the overload above with the item enabled by default.
            if (!tables[tableName].AddSubEntry(entryName, itemName, start, length, offset, true))
            {
                throw new System.Exception();
            }
        }

        /// <summary>
        /// Computes the smallest byte span covering every item of the named entry across all
        /// tables, with start and length returned as out values.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void GetRange(string entryName, out uint start, out uint length)
        {
            start = 0u;
            length = 0u;
            // Starts first at the maximum and last at zero so any real item lowers first and
            // raises last; if both stay put, no item was seen.
            uint first = uint.MaxValue;
            uint last = 0u;

            foreach (EntryRegistry registry in tables.Values)
            {
                if (!registry.GetEntries().ContainsKey(entryName))
                {
                    continue;
                }

                EntryRegistry.EntryRecord entry = registry.GetEntries()[entryName];
                foreach (EntryRegistry.ItemRecord item in entry.Items.Values)
                {
                    // Zero-length items are skipped: Start + Length - 1 would point one before
                    // Start and could wrongly pull last down or wrap below zero.
                    if (0u >= item.Length)
                    {
                        continue;
                    }

                    if (item.Start < first)
                    {
                        first = item.Start;
                    }

                    // last is the inclusive end. Example: items at start 4 length 3 (4..6) and
                    // start 10 length 2 (10..11) give first 4, last 11.
                    if (item.Start + item.Length - 1u > last)
                    {
                        last = item.Start + item.Length - 1u;
                    }
                }
            }

            // Reached when the entry is missing or all its items have length zero, since first is
            // then still uint.MaxValue and last is 0.
            if (last < first)
            {
                throw new System.Exception();
            }

            start = first;
            // Inclusive bounds, so one is added: the 4..11 example yields length 8.
            length = last - first + 1u;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public uint GetLength(string entryName)
        {
            uint start;
            uint length;
            GetRange(entryName, out start, out length);
            return length;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string[] GetEntryNames(ref bool hasSources, ref uint[] excludedIndexes)
        {
            // This first pass checks all entries, hidden or not, and stops at the first non-empty
            // Source it finds.
            bool found = false;
            foreach (EntryRegistry registry in tables.Values)
            {
                EntryRegistry.EntryRecord[] entries = registry.GetEntries().Values.ToArray();
                for (int i = 0; i < entries.Length; i++)
                {
                    if (!string.IsNullOrEmpty(entries[i].Source))
                    {
                        found = true;
                        break;
                    }
                }

                if (found)
                {
                    break;
                }
            }

            List<string> names = new List<string>();
            List<uint> excluded = new List<uint>();
            uint index = 0u;
            foreach (EntryRegistry registry in tables.Values)
            {
                EntryRegistry.EntryRecord[] entries = registry.GetEntries().Values.ToArray();
                for (int i = 0; i < entries.Length; i++)
                {
                    EntryRegistry.EntryRecord entry = entries[i];
                    // Entries with IsHidden false are left out of the result and do not advance
                    // index.
                    if (!entry.IsHidden)
                    {
                        continue;
                    }

                    names.Add(entry.Name);
                    if (string.IsNullOrEmpty(entry.Source))
                    {
                        // A null or empty source is stored as an empty string, so every name is
                        // followed by exactly one source slot.
                        names.Add("");
                    }
                    else
                    {
                        names.Add(entry.Source);
                    }

                    if (entry.IsExcluded)
                    {
                        excluded.Add(index);
                    }

                    // index counts emitted pairs, not array slots. Example: hidden A (excluded),
                    // non-hidden B, hidden C gives names [A, srcA, C, ""] and excluded [0].
                    index++;
                }
            }

            hasSources = found;
            excludedIndexes = excluded.ToArray();
            return names.ToArray();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetAllFlags(bool isHidden, bool isExcluded)
        {
            if (isExcluded && !isHidden)
            {
                throw new System.Exception();
            }

            foreach (EntryRegistry registry in tables.Values)
            {
                for (int i = 0; i < registry.GetEntries().Count; i++)
                {
                    // Keys are copied to an array on each pass so the loop indexes a snapshot
                    // instead of enumerating the dictionary while assigning into it.
                    string key = registry.GetEntries().Keys.ToArray()[i];
                    EntryRegistry.EntryRecord entry = registry.GetEntries()[key];
                    entry.IsHidden = isHidden;
                    entry.IsExcluded = isExcluded;
                    // The modified record is stored back under its key so the new flags are what
                    // later reads return.
                    registry.GetEntries()[key] = entry;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetEntryFlags(string entryName, bool isHidden, bool isExcluded)
        {
            if (isExcluded && !isHidden)
            {
                throw new System.Exception();
            }

            bool found = false;
            foreach (EntryRegistry registry in tables.Values)
            {
                if (!registry.GetEntries().ContainsKey(entryName))
                {
                    continue;
                }

                EntryRegistry.EntryRecord entry = registry.GetEntries()[entryName];
                entry.IsHidden = isHidden;
                entry.IsExcluded = isExcluded;
                registry.GetEntries()[entryName] = entry;
                found = true;
            }

            if (!found)
            {
                throw new System.Exception();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetItemOffset(string entryName, string itemName, uint offset)
        {
            bool found = false;
            foreach (EntryRegistry registry in tables.Values)
            {
                if (!registry.GetEntries().ContainsKey(entryName))
                {
                    continue;
                }

                EntryRegistry.EntryRecord entry = registry.GetEntries()[entryName];
                if (!entry.Items.ContainsKey(itemName))
                {
                    continue;
                }

                EntryRegistry.ItemRecord item = entry.Items[itemName];
                item.Offset = offset;
                // The item record is stored back into the entry's item dictionary so the new
                // offset is what later reads return.
                entry.Items[itemName] = item;
                found = true;
            }

            if (!found)
            {
                throw new System.Exception();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetItemEnabled(string entryName, string itemName, bool isEnabled)
        {
            bool found = false;
            foreach (EntryRegistry registry in tables.Values)
            {
                if (!registry.GetEntries().ContainsKey(entryName))
                {
                    continue;
                }

                EntryRegistry.EntryRecord entry = registry.GetEntries()[entryName];
                if (!entry.Items.ContainsKey(itemName))
                {
                    continue;
                }

                EntryRegistry.ItemRecord item = entry.Items[itemName];
                item.IsEnabled = isEnabled;
                entry.Items[itemName] = item;
                found = true;
            }

            if (!found)
            {
                throw new System.Exception();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SetExcludedEntries(string[] entryNames)
        {
            foreach (EntryRegistry registry in tables.Values)
            {
                for (int i = 0; i < registry.GetEntries().Count; i++)
                {
                    string key = registry.GetEntries().Keys.ToArray()[i];
                    EntryRegistry.EntryRecord entry = registry.GetEntries()[key];
                    bool isExcluded = System.Linq.Enumerable.Contains(entryNames, key);
                    // An entry can only be excluded when it is hidden. Entries already visited
                    // keep their new flag when this throws partway through.
                    if (isExcluded && !entry.IsHidden)
                    {
                        throw new System.Exception();
                    }

                    entry.IsExcluded = isExcluded;
                    registry.GetEntries()[key] = entry;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ResolveEntries(string tableName, string entryName, out SegmentList segments, out List<EntryRegistry.EntryRecord> entries)
        {
            if (!tables.Keys.Contains(tableName))
            {
                segments = new SegmentList();
                entries = new List<EntryRegistry.EntryRecord>();
                return;
            }

            tables[tableName].ResolveEntries(entryName, out segments, out entries);
        }
    }
}
#pragma warning restore 1591
