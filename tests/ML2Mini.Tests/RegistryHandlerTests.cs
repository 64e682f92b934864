/*
 * Tests the registry handlers' read and write sequences as lists of script lines, and the
 * EntryRegistry and TableRegistry beneath them. Each handler is passed through Support.Connected
 * and then asked for a sequence. Scripts gives one line per item, and these are compared with
 * lines built by ReadLine, WriteHeader and repeats of a single erase or program line. Write
 * sequences come from a file of a chosen length together with an empty image, so the file's length
 * selects what is written. The last two tests call the registries directly to pin down which
 * entries are taken, how ranges are joined and how wrong names are refused.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BlockLib;
using CarExchangeStorageLib;
using DeviceLib;
using EcuProtocol;
using EcuProtocol2;
using EcuReadSequences;
using ExchangeModel;
using Xunit;
using static ML2Mini.Tests.Support;
using ECUType = ML2Mini.ECUHelper.ECUType;

namespace ML2Mini.Tests
{
    /// <summary>
    /// Read and write sequences of the four table-registry handlers, through OnECUConnected and
    /// Generate*Sequence as the form calls them. Every line is a scripted exchange; the numbers are
    /// the layout's sizes divided by the block sizes.
    /// </summary>
    public class RegistryHandlerTests
    {
        /// <summary>
        /// The read target for every read sequence; the name also appears inside the expected read
        /// lines.
        /// </summary>
        const string File = "dump";

        static IEnumerable<string> Lines(string line, int count)
        {
            return Enumerable.Repeat(line, count);
        }

        /// <summary>
        /// Builds one expected read-to-file line: item repeated items times between fixed parts,
        /// then the file name and text. EcuProtocolHandler's lines pass their own item.
        /// </summary>
        static string ReadLine(string file, string text, int items, string item = "#4806")
        {
            return "#598" + string.Concat(Lines(item, items)) + "#414#64#1182" + file + text + "#1526";
        }

        static IExchangeStorage Read(ECUHelper handler, int storages = 1)
        {
            List<IExchangeStorage> sequence = new List<IExchangeStorage>();
            // Asserts how many storages the handler returns, and hands back only the first.
            Assert.True(handler.GenerateReadSequence(ref sequence, File));
            Assert.Equal(storages, sequence.Count);
            return sequence[0];
        }

        static IExchangeStorage Write(ECUHelper handler, long fileLength)
        {
            string file;
            return Write(handler, fileLength, out file);
        }

        /// <summary>
        /// Creates a file of the given length and passes its path with an empty image, so the
        /// handler works from the file; exactly one storage is expected.
        /// </summary>
        static IExchangeStorage Write(ECUHelper handler, long fileLength, out string file)
        {
            List<IExchangeStorage> sequence = new List<IExchangeStorage>();
            file = FileOfLength(fileLength);
            Assert.True(handler.GenerateWriteSequence(ref sequence, new byte[0], file));
            Assert.Single(sequence);
            return sequence[0];
        }

        /// <summary>
        /// The expected opening lines of a write: two fixed lines, then one line per entry, items
        /// of them.
        /// </summary>
        static List<string> WriteHeader(string file, int items)
        {
            return new[] { "#354", "#414#64#450" }.Concat(Lines("#414#64#1960", items)).ToList();
        }

        [Fact]
        public void ProtocolSequenceHelperReadsProgramAndCalibrationAsOneRange()
        {
            // Boot part, program and calibration touch: one range of 0x80000 in 4096-byte reads.
            var expected = new[] { "#354", "#414#64#450" }.Concat(Lines("#476#64#508", 128))
                .Concat(new[] { ReadLine(File, "#92", 2), ReadLine(File, "#170", 1), "#1580" });
            // 128 reads of 4096 bytes cover 0x80000.
            Assert.Equal(expected, Scripts(Read(Connected(new ProtocolSequenceHelper(ECUType.M74_5)))));
        }

        [Fact]
        public void ProtocolSequenceHelperWritesTheFileThatMatchesItsSize()
        {
            // A calibration file: 0x10000 bytes erased in 32768-byte and programmed in 4096-byte steps.
            string file;
            IExchangeStorage storage = Write(Connected(new ProtocolSequenceHelper(ECUType.M75)), 0x10000, out file);
            // 16 program lines of 4096 bytes cover the 0x10000 file.
            var expected = WriteHeader(file, 1).Concat(Lines("#2300#64#508", 3)).Concat(Lines("#2334#64#508", 16)).Concat(new[] { "#1580" });
            Assert.Equal(expected, Scripts(storage));

            // A full image: only repair types write the boot part with the program.
            Assert.Equal(1u + 1 + 1 + 1 + 13 + 104 + 1, Write(Connected(new ProtocolSequenceHelper(ECUType.M74_5)), 0x80000).count);
            Assert.Equal(1u + 1 + 2 + 1 + 14 + 112 + 1, Write(Connected(new ProtocolSequenceHelper(ECUType.M74_5_Repair)), 0x80000).count);
            // A program file, as long as the program entry.
            Assert.Equal(1u + 1 + 2 + 1 + 14 + 112 + 1, Write(Connected(new ProtocolSequenceHelper(ECUType.Mikas12_Repair)), 0x70000).count);
        }

        [Fact]
        public void EcuReadWriteProtocolReadsImageAndCalibration()
        {
            var expected = new[] { "#354", "#414#64#450" }.Concat(Lines("#476#64#508", 128))
                .Concat(new[] { ReadLine(File, "#92", 1), ReadLine(File, "#170", 1), "#1580" });
            // M86_NoProtect reads the same 128 blocks, but its first file line repeats the item
            // once where ProtocolSequenceHelper repeats it twice.
            Assert.Equal(expected, Scripts(Read(Connected(new EcuReadWriteProtocol(ECUType.M86_NoProtect)))));
        }

        [Fact]
        public void EcuReadWriteProtocolWritesCalibrationFile()
        {
            string file;
            IExchangeStorage storage = Write(Connected(new EcuReadWriteProtocol(ECUType.M86_NoProtect)), 0x10000, out file);
            // This handler adds one line before the erase lines, and a calibration file takes two
            // erase lines.
            var expected = WriteHeader(file, 1).Concat(new[] { "#17648" }).Concat(Lines("#2300#64#508", 2)).Concat(Lines("#2334#64#508", 16)).Concat(new[] { "#1580" });
            Assert.Equal(expected, Scripts(storage));
            // A full 0x80000 file takes 16 erase lines and 128 program lines.
            Assert.Equal(1u + 1 + 1 + 1 + 16 + 128 + 1, Write(Connected(new EcuReadWriteProtocol(ECUType.M86_NoProtect)), 0x80000).count);
        }

        [Fact]
        public void EcuProtocolHandlerReadsTheWholeFlash()
        {
            // 0x180000 / 4096 = 384 reads; the file lines use this handler's own item, once for
            // the first and twice for the second.
            var expected = new[] { "#354", "#414#64#450" }.Concat(Lines("#476#64#508", 384))
                .Concat(new[] { ReadLine(File, "#92", 1, "#976"), ReadLine(File, "#170", 2, "#976"), "#1580" });
            Assert.Equal(expected, Scripts(Read(Connected(new EcuProtocolHandler(ECUType.ME17_9_71)))));
        }

        [Fact]
        public void EcuProtocolHandlerWritesCalibrationBlocksAndFullFlash()
        {
            // The two calibration blocks are apart: each is erased and programmed on its own.
            string file;
            IExchangeStorage storage = Write(Connected(new EcuProtocolHandler(ECUType.ME17_9_71)), 0x28000, out file);
            // The two blocks are 32768 and 131072 bytes, which is 8 and 32 program lines of 4096,
            // together the 0x28000 file. The line before the first erase is not repeated before
            // the second.
            var expected = WriteHeader(file, 2).Concat(new[] { "#2136", "#2300#64#508" }).Concat(Lines("#2334#64#508", 8))
                .Concat(Lines("#2300#64#508", 4)).Concat(Lines("#2334#64#508", 32)).Concat(new[] { "#1580" });
            Assert.Equal(expected, Scripts(storage));

            // The full flash gets the eight fixed lines instead of chunked erases.
            List<string> full = Scripts(Write(Connected(new EcuProtocolHandler(ECUType.ME17_9_71)), 0x180000));
            // After the three header lines come that same line and the eight fixed lines.
            Assert.Equal(new[] { "#2136", "#2368", "#2506", "#2644", "#2782", "#2920", "#3058", "#3196", "#3334" }, full.Skip(3).Take(9));
            // Three header lines, the line before the fixed ones, eight fixed lines, 384 program
            // lines and the closing line make 397.
            Assert.Equal(1 + 1 + 1 + 1 + 8 + 384 + 1, full.Count);
        }

        [Fact]
        public void EcuDataReaderReadsFlashAndEepromTables()
        {
            List<IExchangeStorage> sequence = new List<IExchangeStorage>();
            Assert.True(Connected(new EcuDataReader(ECUType.M74_orCAN)).GenerateReadSequence(ref sequence, File));
            Assert.Equal(2, sequence.Count);
            // The first storage is the flash read: two header lines, 128 reads, two file lines and
            // the closing line.
            Assert.Equal(1u + 1 + 128 + 2 + 1, sequence[0].count);
            // The second storage is the EEPROM table, with its own table name in each line, 8
            // reads and one file line.
            var eeprom = new[] { "#354", "#414#4730#450" }.Concat(Lines("#476#4730#508", 8))
                .Concat(new[] { "#598#4806#414#4730#1182" + File + "#4748#1526", "#1580" });
            Assert.Equal(eeprom, Scripts(sequence[1]));
        }

        [Fact]
        public void EcuDataReaderWritesTheEntryOfTheFilesLength()
        {
            string file;
            IExchangeStorage storage = Write(Connected(new EcuDataReader(ECUType.M74_orCAN)), 0x10000, out file);
            var expected = WriteHeader(file, 1).Concat(Lines("#2300#64#508", 2)).Concat(Lines("#2334#64#508", 16)).Concat(new[] { "#1580" });
            Assert.Equal(expected, Scripts(storage));
            // A 0x80000 file takes 16 erase lines and 128 program lines after the three header
            // lines, 149 lines in all.
            Assert.Equal(1u + 1 + 1 + 16 + 128 + 1, Write(Connected(new EcuDataReader(ECUType.M74_orCAN)), 0x80000).count);
        }

        [Fact]
        public void MissingFileIsTheExceptionTheFormCatches()
        {
            List<IExchangeStorage> sequence = new List<IExchangeStorage>();
            // A missing path throws FileNotFoundException out of GenerateWriteSequence for both
            // handlers, and the list is left empty.
            Assert.Throws<FileNotFoundException>(() => Connected(new EcuDataReader(ECUType.M74_orCAN)).GenerateWriteSequence(ref sequence, new byte[0], "missing.bin"));
            Assert.Throws<FileNotFoundException>(() => Connected(new ProtocolSequenceHelper(ECUType.M75)).GenerateWriteSequence(ref sequence, new byte[0], "missing.bin"));
            Assert.Empty(sequence);
        }

        [Fact]
        public void ResolveEntriesTakesListedTickedEnabledItemsAndJoinsRanges()
        {
            EntryRegistry registry = new EntryRegistry();
            // Entries with either boolean flag false are left out of the result, as are items of
            // zero length and disabled items.
            registry.AddEntry("a", null, true, true, ".a");
            registry.AddSubEntry("a", "low", 0x100, 0x100, 0, true);
            registry.AddSubEntry("a", "touching", 0x200, 0x80, 0x100, true);
            registry.AddSubEntry("a", "empty", 0x900, 0, 0, true);
            registry.AddSubEntry("a", "disabled", 0x1000, 0x10, 0, false);
            registry.AddEntry("b", null, true, true, ".b");
            registry.AddSubEntry("b", "inside", 0x180, 0x10, 0, true);
            registry.AddSubEntry("b", "apart", 0x400, 0x10, 0x20, true);
            registry.AddEntry("unticked", null, true, false, ".u");
            registry.AddSubEntry("unticked", "x", 0x5000, 0x10, 0, true);
            registry.AddEntry("unlisted", null, false, true, ".n");
            registry.AddSubEntry("unlisted", "x", 0x6000, 0x10, 0, true);
            // A sub entry for an unknown entry is refused with false, not an exception.
            Assert.False(registry.AddSubEntry("unknown", "x", 0, 1, 0, true));

            SegmentList segments;
            List<EntryRegistry.EntryRecord> entries;
            registry.ResolveEntries("f", out segments, out entries);

            // low covers 0x100 to 0x200 and touching covers 0x200 to 0x280, so they join, and
            // inside adds nothing. The result is 0x100 with length 0x180, while apart stays a
            // segment of its own.
            Assert.Equal(new[] { (0x100u, 0x180u), (0x400u, 0x10u) }, segments.Segments.Select(s => (s.Start, s.Length)));
            Assert.Equal(new[] { "a", "b" }, entries.Select(e => e.Name));
            Assert.Equal(new[] { "low", "touching" }, entries[0].Items.Keys);
            Assert.Equal(new[] { "f", "f" }, entries.Select(e => e.Key));
            // Each entry's key is the name passed in, and its path is that name followed by the
            // entry's suffix.
            Assert.Equal(new[] { "f.a", "f.b" }, entries.Select(e => e.ResolvedPath));
            // Resolving removes nothing from the registry, so entry a still holds all four items.
            Assert.Equal(4, registry.GetEntries()["a"].Items.Count);
        }

        [Fact]
        public void TableRegistryRefusesWhatTheHandlersMustNotDo()
        {
            TableRegistry registry = new TableRegistry();
            registry.AddTable("t");
            registry.AddEntry("t", "e", null, true, false, ".e");
            registry.AddSubEntry("t", "e", "i", 0x10, 4, 0);
            registry.AddSubEntry("t", "e", "j", 0x20, 2, 0, false);

            // A duplicate table, an unknown table, entry or item, and ticking an unlisted entry
            // each throw.
            Assert.ThrowsAny<System.Exception>(() => registry.AddTable("t"));
            Assert.ThrowsAny<System.Exception>(() => registry.AddEntry("none", "e", null, true, true, ""));
            Assert.ThrowsAny<System.Exception>(() => registry.AddSubEntry("t", "none", "i", 0, 1, 0));
            Assert.ThrowsAny<System.Exception>(() => registry.SetEntryFlags("none", true, true));
            Assert.ThrowsAny<System.Exception>(() => registry.SetEntryFlags("e", false, true));
            Assert.ThrowsAny<System.Exception>(() => registry.SetItemOffset("e", "none", 0));
            Assert.ThrowsAny<System.Exception>(() => registry.SetItemEnabled("none", "i", true));
            Assert.ThrowsAny<System.Exception>(() => registry.GetLength("none"));

            // Disabled items still count for the length; a name must be listed to be ticked.
            Assert.Equal(0x12u, registry.GetLength("e"));
            // The 0x12 above spans from i's start at 0x10 to j's end at 0x20 + 2 = 0x22. Once
            // every entry is unlisted and unticked, excluding e throws.
            registry.SetAllFlags(false, false);
            Assert.ThrowsAny<System.Exception>(() => registry.SetExcludedEntries(new[] { "e" }));

            SegmentList segments;
            List<EntryRegistry.EntryRecord> entries;
            // Resolving against an unknown table gives empty results instead of throwing.
            registry.ResolveEntries("none", "f", out segments, out entries);
            Assert.Empty(segments.Segments);
            Assert.Empty(entries);
        }
    }
}
