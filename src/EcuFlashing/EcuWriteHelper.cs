/*
 * Builds the queued request sequence that writes an 851968-byte image to an ECU of type M7_9_8.
 * GenerateWriteSequence checks the type and hands off to WriteImage, which validates the image,
 * asks the user how much to write, and then queues an erase and a transfer for each flash range
 * before a final reset. EraseBlock and TransferData both map their address range to a block number
 * through GetBlockId and add requests through SendProtocolCommand on the one ProtocolChannel
 * created in the constructor. Any failed add stops the sequence with false.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using CarExchangeStorageLib;
using ML2Mini;
using System.Runtime.CompilerServices;

namespace EcuFlashing
{
    class EcuWriteHelper : ECUHelper
    {
        /// <summary>
        /// Created once per helper and shared by every queued request; it is held as object and
        /// cast back in SendProtocolCommand.
        /// </summary>
        private object channel;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EcuWriteHelper(ECUType ecuType) : base(ecuType)
        {
            channel = new ProtocolChannel();
        }

        public override ECUFunctions[] ecuFunctions
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // A new one-element array on each read, so the helper offers only the Write
                // function.
                return new ECUFunctions[] { ECUFunctions.Write };
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string GetProtocolData()
        {
            // A resource that is not a string throws InvalidCastException here.
            return (string)LoadProtocolResource();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RaiseErrorEvent(object helper, object args)
        {
            ((ECUHelper)helper).FireOnError((ErrorEventArgs)args);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object LoadProtocolResource()
        {
            return ML2Mini.Properties.Resources.riAZJ5l9p();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowMessage(Object text, Object caption)
        {
            return MessageBox.Show((string)text, (string)caption);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowMessageWithButtons(Object text, Object caption, MessageBoxButtons buttons)
        {
            return MessageBox.Show((string)text, (string)caption, buttons);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool SendProtocolCommand(Object protocolChannel, Object storage, Byte command, Object request, Object response, Boolean flag)
        {
            // Wrong argument types throw InvalidCastException rather than returning false; the
            // boolean from AddRequest is what every caller below checks before continuing.
            return ((ProtocolChannel)protocolChannel).AddRequest((IExchangeStorage)storage, command, (byte[])request, (byte[])response, flag);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static UInt32 GetItemCount(Object storage)
        {
            return ((IExchangeStorage)storage).count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetItem(Object storage, UInt32 index)
        {
            return ((IExchangeStorage)storage).get_Items(index);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static Object ConcatText(Object first, Object second, Object third)
        {
            return string.Concat(first, second, third);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetScriptEvent(Object data, Object eventName, Object script)
        {
            ((IScriptableExchangeData)data).SetScriptEventByName((string)eventName, (string)script);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyArray(Object source, Int64 sourceIndex, Object destination, Int64 destinationIndex, Int64 length)
        {
            // Long indices let TransferData pass offset + dataOffset without narrowing, for
            // example 0 + 655360 for the first chunk of block 256.
            Array.Copy((Array)source, sourceIndex, (Array)destination, destinationIndex, length);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool GenerateWriteSequence(ref List<IExchangeStorage> storages, byte[] data, Object parameters)
        {
            if (storages == null)
            {
                return false;
            }
            // Any other ECU type yields false with nothing added to storages.
            if (ecuType != ECUType.M7_9_8)
            {
                return false;
            }
            return WriteImage(ref storages, data);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool WriteImage(ref List<IExchangeStorage> storages, byte[] data)
        {
            bool bootHasData;
            int index;
            bool fullWrite;
            IExchangeStorage storage;
            if (storages == null)
            {
                return false;
            }
            // The image must be exactly 851968 bytes, which is one past 851967, the top of the
            // highest range in GetBlockId. A null array throws here, and on a size mismatch the
            // user sees a message and nothing is queued.
            if (data.Length != 851968)
            {
                ShowMessage(StringResources.StringTable.GetString(4044), StringResources.StringTable.GetString(4172));
                return false;
            }
            bootHasData = false;
            index = 0;
            // Scans bytes 0 through 32767, the block 0 range, stopping at the first byte that is
            // not 0xFF; an all-0xFF region leaves bootHasData false and skips the question.
            while (index <= 32767)
            {
                if (255 != data[index])
                {
                    bootHasData = true;
                    break;
                }
                index++;
            }
            fullWrite = false;
            if (bootHasData)
            {
                // Only an explicit Yes keeps the short write; any other result sets fullWrite,
                // which adds blocks 0, 1 and 2 around the range 655360..786431 that is written in
                // every case.
                if (ShowMessageWithButtons(StringResources.StringTable.GetString(4188), StringResources.StringTable.GetString(4246), MessageBoxButtons.YesNo) != DialogResult.Yes)
                {
                    fullWrite = true;
                }
            }
            // The new storage is appended, but every request goes to storages[0]; with an empty
            // list these are the same object.
            storages.Add(new CoExchangeStorageClass());
            storage = storages[0];
            // In a full write the order is block 1, then block 2, then block 256, with block 0
            // last, and each range is erased before its transfer. Image bytes 32768..98303 are
            // never sent.
            if (fullWrite)
            {
                if (!this.EraseBlock(storage, 98304u, 655359u, 10000d))
                {
                    return false;
                }
                if (!this.TransferData(storage, 98304u, 655359u, data, 98304u, 254u))
                {
                    return false;
                }
                if (!this.EraseBlock(storage, 786432u, 851967u, 10000d))
                {
                    return false;
                }
                if (!this.TransferData(storage, 786432u, 851967u, data, 786432u, 254u))
                {
                    return false;
                }
            }
            if (!this.EraseBlock(storage, 655360u, 786431u, 10000d))
            {
                return false;
            }
            if (!this.TransferData(storage, 655360u, 786431u, data, 655360u, 254u))
            {
                return false;
            }
            if (fullWrite)
            {
                if (!this.EraseBlock(storage, 0u, 32767u, 10000d))
                {
                    return false;
                }
                if (!this.TransferData(storage, 0u, 32767u, data, 0u, 254u))
                {
                    return false;
                }
            }
            // The reset is queued last, after every erase and transfer has been added
            // successfully.
            if (!this.ResetEcu(storage))
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool TransferData(IExchangeStorage storage, uint startAddress, uint endAddress, Byte[] data, uint dataOffset, uint blockSize)
        {
            // The range is inclusive, hence the +1: 655360..786431 gives 131072 bytes.
            UInt32 length = endAddress - startAddress + 1u;
            UInt16 blockId = 0;
            // Only the four address pairs known to GetBlockId are accepted. Any other
            // range fails before a command is queued.
            if (!this.GetBlockId(startAddress, endAddress, ref blockId))
            {
                return false;
            }
            // Chunks of 0 bytes or of more than 254 bytes are rejected; every caller passes
            // exactly 254.
            if (blockSize == 0u || blockSize > 254u)
            {
                return false;
            }
            // The header carries the start address and the length, each as three bytes taken by
            // GetByte at positions 2, 1 and 0, with a zero byte between them. The expected
            // response is the single byte 254.
            if (!SendProtocolCommand(channel, storage, 52, new byte[]
				{
					GetByte(startAddress, 2),
					GetByte(startAddress, 1),
					GetByte(startAddress, 0),
					0,
					GetByte(length, 2),
					GetByte(length, 1),
					GetByte(length, 0)
				}, new byte[]
				{
					254
				}, false))
            {
                return false;
            }
            Int32 offset = 0;
            UInt32 chunkLength;
            Byte[] buffer;
            // Walks the range in blockSize pieces with a shorter last piece: 131072 bytes at 254
            // give 516 full chunks and one chunk of 8.
            while (offset < length)
            {
                chunkLength = (UInt32)(length - offset);
                if (blockSize < chunkLength)
                {
                    chunkLength = blockSize;
                }
                buffer = new byte[chunkLength];
                // The source index is offset + dataOffset, so each image byte is read from the
                // same address it is written to.
                CopyArray(data, offset + dataOffset, buffer, 0L, chunkLength);
                if (!SendProtocolCommand(channel, storage, 54, buffer, new byte[0], false))
                {
                    return false;
                }
                offset += (Int32)chunkLength;
            }
            // A closing request with an empty payload follows the last chunk.
            if (!SendProtocolCommand(channel, storage, 55, new byte[0], new byte[0], false))
            {
                return false;
            }
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool EraseBlock(IExchangeStorage storage, uint startAddress, uint endAddress, double waitTime)
        {
            UInt16 blockId = 0;
            IScriptableExchangeData scriptableExchangeData;
            if (!this.GetBlockId(startAddress, endAddress, ref blockId))
            {
                return false;
            }
            // The erase request carries the block number as two bytes (GetByte positions 1 and 0)
            // and expects a response starting with its high byte. It is the only request here
            // queued with the flag set to true.
            if (SendProtocolCommand(channel, storage, 49, new byte[]
			{
				GetByte(blockId, 1),
				GetByte(blockId, 0)
			}, new byte[]
			{
				GetByte(blockId, 1)
			}, true))
            {
                // Takes the item at count − 1 as the request just added and attaches a named
                // script event whose text embeds waitTime; every caller passes 10000.
                scriptableExchangeData = (IScriptableExchangeData)GetItem(storage, GetItemCount(storage) - 1u);
                SetScriptEvent(scriptableExchangeData, StringResources.StringTable.GetString(4270), ConcatText(StringResources.StringTable.GetString(4298), waitTime, StringResources.StringTable.GetString(4392)));
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ResetEcu(IExchangeStorage storage)
        {
            // A single request with payload byte 1 and an empty expected response; its result
            // becomes the result of WriteImage.
            if (SendProtocolCommand(channel, storage, 17, new byte[]
			{
				1
			}, new byte[0], false))
            {
                return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool GetBlockId(uint startAddress, uint endAddress, ref UInt16 blockId)
        {
			// Only exact start and end pairs match; a range that merely overlaps a block returns
			// false and leaves blockId unchanged. The mapping is 0..32767 to 0, 98304..655359 to
			// 1, 786432..851967 to 2 and 655360..786431 to 256.
			if (0 == startAddress)
			{
				if (32767 == endAddress)
				{
					blockId = 0;
					return true;
				}
			}
			if (98304 == startAddress)
			{
				if (655359 == endAddress)
				{
					blockId = 1;
					return true;
				}
			}
			if (786432 == startAddress)
			{
				if (851967 == endAddress)
				{
					blockId = 2;
					return true;
				}
			}
			if (655360 == startAddress)
			{
				if (786431 == endAddress)
				{
					blockId = 256;
					return true;
				}
			}

			return false;
		}
    }
}
