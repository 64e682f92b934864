/*
 * Checks the KWP2000 write sequences that Me17WriteProtocol and EcuWriteHelper build, by reading
 * back each exchange's service ID, request data, expected response and attached scripts.
 * Scriptable items are evaluated before they are read, and scripts are found by exporting the
 * storage to XML. Images hold each offset's low byte, so a chunk's bytes show where in the image
 * it came from, and every chunk count is a block length divided by the chunk size, rounded up.
 * IsAddressRangeValid, TransferData, EraseBlock and GetBlockId are called directly through Private
 * for the range and refusal cases.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using CarExchangeStorageLib;
using EcuFlashing;
using EcuProtocol3;
using Xunit;
using ECUType = ML2Mini.ECUHelper.ECUType;

namespace ML2Mini.Tests
{
    /// <summary>
    /// The KWP2000 writers turn an image into request/expected-response exchanges.
    /// </summary>
    public class KwpWriterTests
    {
        /// <summary>
        /// Returns the exchange at index: a scriptable item is evaluated first and its result used,
        /// and any other item is taken as general exchange data as it is.
        /// </summary>
        static IGeneralExchangeData Exchange(IExchangeStorage storage, int index)
        {
            IExchangeData item = (IExchangeData)storage.get_Items((uint)index);
            return (IGeneralExchangeData)((item as IScriptableExchangeData)?.Evaluate() ?? item);
        }

        static byte Sid(IExchangeStorage storage, int index)
        {
            return ((IKWP2000Packet)Exchange(storage, index).Request).SID;
        }

        static byte[] Data(IExchangeStorage storage, int index)
        {
            return (byte[])((IKWP2000Packet)Exchange(storage, index).Request).data;
        }

        static byte[] Expected(IExchangeStorage storage, int index)
        {
            IKWP2000Packet response = (IKWP2000Packet)Exchange(storage, index).Response;
            // A positive KWP2000 response carries the request's service ID plus 0x40, for example
            // 0x71 for a 0x31 start routine. Every call of Expected checks this.
            Assert.Equal(Sid(storage, index) + 0x40, response.SID);
            return (byte[])response.data;
        }

        static string Script(IExchangeStorage storage, int index, string scriptEvent)
        {
            // Takes the index-th child of the exported root, so the order of items in the storage
            // and the order of XML elements must match.
            XElement item = XDocument.Parse(((IXMLDOMNode)storage.ExportToXML()).xml).Root.Elements().ElementAt(index);
            // Returns null when the item has no script for the event; SingleOrDefault throws if it
            // has two.
            return item.Elements("Script").Where(s => (string)s.Attribute("event") == scriptEvent).Select(s => s.Value).SingleOrDefault();
        }

        static byte[] Image(int length)
        {
            byte[] image = new byte[length];
            // Byte i holds i mod 256, so image[257] is 1, and a chunk's contents can be traced
            // back to their offsets.
            for (int i = 0; i < length; i++)
                image[i] = (byte)i;
            return image;
        }

        [Fact]
        public void Me17VazErasesDownloadsAndChecksEachBlockInOrder()
        {
            List<IExchangeStorage> sequence = new List<IExchangeStorage>();
            Assert.True(new Me17WriteProtocol(ECUType.ME17_9_7_VAZ).GenerateWriteSequence(ref sequence, Image(0x100000), null));
            IExchangeStorage storage = Assert.Single(sequence);

            // Each block: erase and its result, download request, 240-byte chunks, exit, check and its result.
            int[] chunks = { 137, 3277, 547 };
            // Each block adds six fixed items plus its chunks: 32768 / 240 rounds up to 137,
            // 786432 / 240 to 3277 and 131072 / 240 to 547. That gives 3961 + 3 × 6 = 3979 items.
            Assert.Equal((uint)chunks.Sum(n => n + 6), storage.count);
            byte[] sids = Enumerable.Range(0, chunks[0] + 6).Select(i => Sid(storage, i)).ToArray();
            // The first block's service IDs in decimal: 0x31 start routine, 0x33 routine results,
            // 0x34 download request, 137 × 0x36 transfer data, 0x37 transfer exit, then 0x31 and
            // 0x33 for the check.
            Assert.Equal(new byte[] { 49, 51, 52 }.Concat(Enumerable.Repeat((byte)54, 137)).Concat(new byte[] { 55, 49, 51 }), sids);

            // The erase is routine 2 over 0x000000 to 0x007FFF, with each address in three bytes,
            // high byte first. Its positive answer echoes the routine number 2.
            Assert.Equal(new byte[] { 2, 0x00, 0x00, 0x00, 0x00, 0x7F, 0xFF }, Data(storage, 0));
            Assert.Equal(new byte[] { 2 }, Expected(storage, 0));
            Assert.Equal("#429815000#4392", Script(storage, 0, "#4270"));
            // The download request is address 0x000000, a zero byte, then length 0x008000, which
            // is 32768.
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0, 0x00, 0x80, 0x00 }, Data(storage, 2));
            Assert.Equal(new byte[] { 254 }, Expected(storage, 2));
            Assert.Equal(Enumerable.Range(0, 240).Select(i => (byte)i), Data(storage, 3));
            // The last chunk, item 3 + 136, holds the rest: 32768 − 136 × 240 = 128 bytes. The
            // exit after it carries no data.
            Assert.Equal(128, Data(storage, 139).Length);
            Assert.Empty(Data(storage, 140));

            // The check: routine 1 over the block with the 16-bit sum of its bytes, high byte first.
            Assert.Equal(new byte[] { 1, 0x00, 0x00, 0x00, 0x00, 0x7F, 0xFF, 0xC0, 0x00 }, Data(storage, 141));
            // The 0xC000 above comes from this image: bytes 0 to 32767 sum to 128 × 32640 =
            // 4177920, and 4177920 mod 65536 = 49152 = 0xC000.
            Assert.Equal(new byte[] { 1 }, Expected(storage, 141));
            Assert.Null(Script(storage, 141, "#4270"));
            // The results request for the check names routine 1.
            Assert.Equal(new byte[] { 1 }, Data(storage, 142));

            // The second block starts at 0xA0040000 and is taken from the image at 262144.
            Assert.Equal(new byte[] { 2, 0x04, 0x00, 0x00, 0x0F, 0xFF, 0xFF }, Data(storage, 143));
        }

        [Fact]
        public void Me17VariantsQueueTheirOwnOrderStoragesAndWaits()
        {
            List<IExchangeStorage> sequence = new List<IExchangeStorage>();
            Assert.True(new Me17WriteProtocol(ECUType.ME17_9_7_UAZ_ME_E3).GenerateWriteSequence(ref sequence, Image(0x100000), null));
            IExchangeStorage storage = Assert.Single(sequence);
            // The first block ends its download 4096 bytes before its erase end: 45056 bytes, 188 chunks.
            Assert.Equal(new byte[] { 2, 0x00, 0x80, 0x00, 0x01, 0x3F, 0xFF }, Data(storage, 0));
            Assert.Equal(new byte[] { 0x00, 0x80, 0x00, 0, 0x00, 0xB0, 0x00 }, Data(storage, 2));
            // Item 3 + 188 + 1 = 192 follows the exit and is the check's start routine. For this
            // variant it carries the same event script as the erase, unlike the VAZ check.
            Assert.Equal(49, Sid(storage, 3 + 188 + 1));
            Assert.Equal("#429815000#4392", Script(storage, 3 + 188 + 1, "#4270"));

            sequence = new List<IExchangeStorage>();
            Assert.True(new Me17WriteProtocol(ECUType.ME17_9_7_UAZ_M_ME_E4).GenerateWriteSequence(ref sequence, Image(0x100000), null));
            // E4 splits the write into four storages, one per block. The first block takes 205
            // chunks, and the other three match the VAZ blocks.
            Assert.Equal(new uint[] { 205 + 6, 137 + 6, 3277 + 6, 547 + 6 }, sequence.Select(s => s.count));

            sequence = new List<IExchangeStorage>();
            Assert.True(new Me17WriteProtocol(ECUType.ME17_9_7_UAZ_M_E3).GenerateWriteSequence(ref sequence, Image(0x100000), null));
            // M E3 keeps a single storage of 3979 items, the same count as the VAZ layout.
            Assert.Equal(3979u, Assert.Single(sequence).count);
        }

        [Fact]
        public void Me17RefusesShortImagesUnknownVariantsAndRangesOutsideTheFlash()
        {
            List<IExchangeStorage> sequence = new List<IExchangeStorage>();
            // A 0x8000-byte image throws instead of returning false. ME17_9_71 is not a writer
            // variant, and a null list is refused; both of these return false.
            Assert.ThrowsAny<ArgumentException>(() => new Me17WriteProtocol(ECUType.ME17_9_7_VAZ).GenerateWriteSequence(ref sequence, new byte[0x8000], null));
            Assert.False(new Me17WriteProtocol(ECUType.ME17_9_71).GenerateWriteSequence(ref sequence, Image(0x100000), null));
            sequence = null;
            Assert.False(new Me17WriteProtocol(ECUType.ME17_9_7_VAZ).GenerateWriteSequence(ref sequence, Image(0x100000), null));

            Me17WriteProtocol writer = new Me17WriteProtocol(ECUType.ME17_9_7_VAZ);
            // Accepted ranges lie within 0xA0000000 to 0xA0FFFFFF inclusive, with the start not
            // after the end. A range that starts one below, ends one past, or runs backwards is
            // refused.
            Assert.True((bool)Private.Call(writer, "IsAddressRangeValid", 0xA0000000u, 0xA0FFFFFFu));
            Assert.False((bool)Private.Call(writer, "IsAddressRangeValid", 0x9FFFFFFFu, 0xA0000000u));
            Assert.False((bool)Private.Call(writer, "IsAddressRangeValid", 0xA0000000u, 0xA1000000u));
            Assert.False((bool)Private.Call(writer, "IsAddressRangeValid", 0xA0000010u, 0xA0000000u));

            // A block that ends on the top address fails its download before anything of it is queued
            // past the erase.
            IExchangeStorage storage = new CoExchangeStorageClass();
            Assert.False((bool)Private.Call(writer, "TransferData", storage, 0xA0FFFF00u, 0xA0FFFFFFu, Image(0x100), 0u, 240u));
            // A chunk size of 255 is refused as well, and neither refusal leaves any item in the
            // storage.
            Assert.False((bool)Private.Call(writer, "TransferData", storage, 0xA0000000u, 0xA00000FFu, Image(0x100), 0u, 255u));
            Assert.Equal(0u, storage.count);
        }

        [Fact]
        public void M798WithErasedBootWritesOnlyTheMiddleRegionThenResets()
        {
            // 851968 bytes (0xD0000) with the first 32768 set to 0xFF, so the boot area reads as
            // erased.
            byte[] image = Image(851968);
            for (int i = 0; i < 32768; i++)
                image[i] = 255;
            List<IExchangeStorage> sequence = new List<IExchangeStorage>();
            Assert.True(new EcuWriteHelper(ECUType.M7_9_8).GenerateWriteSequence(ref sequence, image, null));
            IExchangeStorage storage = Assert.Single(sequence);

            // The items are erase, download request, 517 chunks, exit and reset. The region 655360
            // to 786431 is 131072 bytes, and 131072 / 254 rounds up to 517, with the last chunk
            // holding 131072 − 516 × 254 = 8 bytes.
            Assert.Equal(1u + 1 + 517 + 1 + 1, storage.count);
            // The erase names block 256 as two bytes, high byte first, which is the id GetBlockId
            // gives this region; the expected answer data is 0x01.
            Assert.Equal(new byte[] { 0x01, 0x00 }, Data(storage, 0));
            Assert.Equal(new byte[] { 0x01 }, Expected(storage, 0));
            Assert.Equal("#429810000#4392", Script(storage, 0, "#4270"));
            // The download goes to 0x0A0000 = 655360 with length 0x020000, and the first chunk is
            // the image's 254 bytes starting at 655360.
            Assert.Equal(new byte[] { 0x0A, 0x00, 0x00, 0, 0x02, 0x00, 0x00 }, Data(storage, 1));
            Assert.Equal(image.Skip(655360).Take(254), Data(storage, 2));
            Assert.Equal(8, Data(storage, 518).Length);
            // 0x37 transfer exit, then 0x11 ECU reset with data 1.
            Assert.Equal(55, Sid(storage, 519));
            Assert.Equal(17, Sid(storage, 520));
            Assert.Equal(new byte[] { 1 }, Data(storage, 520));
            // M7_9_7 refuses the same image.
            Assert.False(new EcuWriteHelper(ECUType.M7_9_7).GenerateWriteSequence(ref sequence, image, null));
        }

        [Fact]
        public void M798RegionsOfTheFullWrite()
        {
            EcuWriteHelper writer = new EcuWriteHelper(ECUType.M7_9_8);
            object[] args;
            // Start, end and expected block id for each region; 256 is the middle region that the
            // test above writes.
            foreach (var region in new[] { (0u, 32767u, 0), (98304u, 655359u, 1), (786432u, 851967u, 2), (655360u, 786431u, 256) })
            {
                // GetBlockId returns the id through its third parameter, so the arguments go in an
                // array and args[2] is read after the call. The 99 is overwritten by each
                // successful call.
                args = new object[] { region.Item1, region.Item2, (ushort)99 };
                Assert.True((bool)Private.Call(writer, "GetBlockId", args));
                Assert.Equal((ushort)region.Item3, args[2]);
            }
            // A range one byte longer than the boot region matches no region.
            Assert.False((bool)Private.Call(writer, "GetBlockId", new object[] { 0u, 32768u, (ushort)0 }));

            // The boot area, written last in a full write: block 0, 129 chunks of 254 and one of 2.
            IExchangeStorage storage = new CoExchangeStorageClass();
            Assert.True((bool)Private.Call(writer, "EraseBlock", storage, 0u, 32767u, 10000d));
            Assert.True((bool)Private.Call(writer, "TransferData", storage, 0u, 32767u, Image(851968), 0u, 254u));
            // Erase, download request, 130 chunks and exit, because 32768 = 129 × 254 + 2.
            Assert.Equal(1u + 1 + 130 + 1, storage.count);
            Assert.Equal(new byte[] { 0, 0 }, Data(storage, 0));
            Assert.Equal(new byte[] { 0x00, 0x00, 0x00, 0, 0x00, 0x80, 0x00 }, Data(storage, 1));
            Assert.Equal(2, Data(storage, 131).Length);

            // A start of 1 and a chunk size of 255 are both refused, and the storage stays at 133
            // items.
            Assert.False((bool)Private.Call(writer, "TransferData", storage, 1u, 32767u, Image(851968), 0u, 254u));
            Assert.False((bool)Private.Call(writer, "TransferData", storage, 0u, 32767u, Image(851968), 0u, 255u));
            Assert.Equal(133u, storage.count);
        }
    }
}
