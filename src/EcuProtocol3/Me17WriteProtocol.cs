/*
 * Builds the KWP2000 request list that writes an ME17 engine-control image. GenerateWriteSequence
 * picks a block layout by ecuType, and each layout calls WriteBlock once per memory region. For
 * its region, WriteBlock queues an erase routine and its result poll, then a download request, the
 * data in chunks and a transfer exit, and then a check through CheckBlock. Nothing is sent here:
 * requests are only appended to IExchangeStorage objects, and erase and download addresses are
 * checked against one window starting at 2684354560. TRACE is defined so the Trace.WriteLine call
 * in TraceMessage is compiled in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Diagnostics;
using CarExchangeStorageLib;
using ML2Mini;
using ML2Mini.Properties;

namespace EcuProtocol3;

internal partial class Me17WriteProtocol : ECUHelper
{
	/// <summary>
	/// Reports Write as the only function this helper offers, returning a new one-element array on
	/// each get.
	/// </summary>
	public override ECUHelper.ECUFunctions[] ecuFunctions
	{
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		get
		{
			return new ECUHelper.ECUFunctions[1] { ECUHelper.ECUFunctions.Write };
		}
	}

	/// <summary>
	/// Returns the protocol description from LoadProtocolResource cast to string; the cast throws
	/// if the resource is not a string.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public override string GetProtocolData()
	{
		return (string)LoadProtocolResource();
	}

	/// <summary>
	/// Appends the write sequence to exchanges and returns false on a null list, on an ecuType with
	/// no layout here, or on a failed block. Blocks queued before a failure stay in the list.
	/// ReceivedData is the whole image, and each block reads from it at the block's start address
	/// minus 2684354560.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public override bool GenerateWriteSequence(ref List<IExchangeStorage> exchanges, byte[] ReceivedData, object commandHandlerClass)
	{
		if (exchanges == null)
		{
			return false;
		}
		switch (ecuType)
		{
		case ECUType.ME17_9_7_UAZ_ME_E3:
			return WriteUazMeE3(ref exchanges, ReceivedData);
		case ECUType.ME17_9_7_UAZ_M_ME_E4:
			return WriteUazMMeE4(ref exchanges, ReceivedData);
		case ECUType.ME17_9_7_VAZ:
			return WriteVaz(ref exchanges, ReceivedData);
		case ECUType.ME17_9_7_UAZ_M_E3:
			return WriteUazME3(ref exchanges, ReceivedData);
		default:
			return false;
		}
	}

	/// <summary>
	/// Queues three blocks into one shared storage: 32768 bytes at image offset 0, then 786432
	/// bytes at offset 262144, then 131072 bytes at offset 131072. The storage is read back as
	/// exchanges[0], so the list must arrive empty for the new storage to be the one filled.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool WriteVaz(ref List<IExchangeStorage> exchanges, byte[] destination)
	{
		exchanges.Add(new CoExchangeStorageClass());
		IExchangeStorage iExchangeStorage = exchanges[0];
		if (!WriteBlock(iExchangeStorage, destination, 2684354560u, 2684387327u, 2684387327u, destination, 0u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 15000.0))
		{
			return false;
		}
		if (!WriteBlock(iExchangeStorage, destination, 2684616704u, 2685403135u, 2685403135u, destination, 262144u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 15000.0))
		{
			return false;
		}
		if (!WriteBlock(iExchangeStorage, destination, 2684485632u, 2684616703u, 2684616703u, destination, 131072u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 15000.0))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Uses the same three blocks, order and settings as WriteVaz.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool WriteUazME3(ref List<IExchangeStorage> exchanges, byte[] destination)
	{
		exchanges.Add(new CoExchangeStorageClass());
		IExchangeStorage iExchangeStorage = exchanges[0];
		if (!WriteBlock(iExchangeStorage, destination, 2684354560u, 2684387327u, 2684387327u, destination, 0u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 15000.0))
		{
			return false;
		}
		if (!WriteBlock(iExchangeStorage, destination, 2684616704u, 2685403135u, 2685403135u, destination, 262144u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 15000.0))
		{
			return false;
		}
		if (!WriteBlock(iExchangeStorage, destination, 2684485632u, 2684616703u, 2684616703u, destination, 131072u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 15000.0))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Queues four blocks into one storage with cycleRequired set on each, starting with the region
	/// at offset 32768. That region is erased up to 2684436479 (49152 bytes) but only written and
	/// checked up to 2684432383 (45056 bytes).
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool WriteUazMeE3(ref List<IExchangeStorage> exchanges, byte[] destination)
	{
		exchanges.Add(new CoExchangeStorageClass());
		IExchangeStorage iExchangeStorage = exchanges[0];
		if (!WriteBlock(iExchangeStorage, destination, 2684387328u, 2684436479u, 2684432383u, destination, 32768u, 240u, requestRequired: true, cycleRequired: true, 15000.0, 15000.0))
		{
			return false;
		}
		if (!WriteBlock(iExchangeStorage, destination, 2684616704u, 2685403135u, 2685403135u, destination, 262144u, 240u, requestRequired: true, cycleRequired: true, 15000.0, 15000.0))
		{
			return false;
		}
		if (!WriteBlock(iExchangeStorage, destination, 2684354560u, 2684387327u, 2684387327u, destination, 0u, 240u, requestRequired: true, cycleRequired: true, 15000.0, 15000.0))
		{
			return false;
		}
		if (!WriteBlock(iExchangeStorage, destination, 2684485632u, 2684616703u, 2684616703u, destination, 131072u, 240u, requestRequired: true, cycleRequired: true, 15000.0, 15000.0))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Gives each of the four blocks its own storage, appended just before use, so exchanges[0] to
	/// exchanges[3] match the blocks in order when the list starts empty. The check timeout here is
	/// 3000 instead of 15000, and the offset-32768 region is written in full, 49152 bytes.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool WriteUazMMeE4(ref List<IExchangeStorage> exchanges, byte[] destination)
	{
		exchanges.Add(new CoExchangeStorageClass());
		if (!WriteBlock(exchanges[0], destination, 2684387328u, 2684436479u, 2684436479u, destination, 32768u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 3000.0))
		{
			return false;
		}
		exchanges.Add(new CoExchangeStorageClass());
		if (!WriteBlock(exchanges[1], destination, 2684354560u, 2684387327u, 2684387327u, destination, 0u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 3000.0))
		{
			return false;
		}
		exchanges.Add(new CoExchangeStorageClass());
		if (!WriteBlock(exchanges[2], destination, 2684616704u, 2685403135u, 2685403135u, destination, 262144u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 3000.0))
		{
			return false;
		}
		exchanges.Add(new CoExchangeStorageClass());
		if (!WriteBlock(exchanges[3], destination, 2684485632u, 2684616703u, 2684616703u, destination, 131072u, 240u, requestRequired: true, cycleRequired: false, 15000.0, 3000.0))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Runs erase, download and, when requestRequired is set, the check for one region, stopping at
	/// the first false. endAddress bounds the erase while writeEndAddress bounds the bytes sent and
	/// checked, so the two may differ. requestTimeout reaches only the erase script and
	/// cycleTimeout only the check.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool WriteBlock(IExchangeStorage exchanges, byte[] ReceivedData, uint startAddress, uint endAddress, uint writeEndAddress, byte[] destination, uint destinationAddress, uint blockSize, bool requestRequired, bool cycleRequired, double requestTimeout, double cycleTimeout)
	{
		if (!EraseBlock(exchanges, startAddress, endAddress, requestTimeout))
		{
			return false;
		}
		if (!TransferData(exchanges, startAddress, writeEndAddress, ReceivedData, destinationAddress, blockSize))
		{
			return false;
		}
		if (requestRequired && !CheckBlock(exchanges, startAddress, writeEndAddress, ReceivedData, destinationAddress, cycleRequired, cycleTimeout))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Queues KWP2000 service 0x31 (start routine) with a leading 2 and the three-byte start and
	/// end addresses from GetByte, expecting 2 back. It then queues service 0x33 (routine results)
	/// for the same routine. Both requests pass requestRequired true, so the newest storage item is
	/// a scriptable wrapper and the casts after them hold.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool EraseBlock(IExchangeStorage exchanges, uint startAddress, uint endAddress, double requestTimeout)
	{
		if (!IsAddressRangeValid(startAddress, endAddress))
		{
			return false;
		}
		byte[] eraseData = new byte[7]
		{
			2,
			GetByte(startAddress, 2),
			GetByte(startAddress, 1),
			GetByte(startAddress, 0),
			GetByte(endAddress, 2),
			GetByte(endAddress, 1),
			GetByte(endAddress, 0)
		};
		if (!AddRequest(exchanges, 49, eraseData, new byte[1] { 2 }, requestRequired: true))
		{
			return false;
		}
		// Count minus one picks the item AddRequest just appended, so the count is at least one
		// here.
		IScriptableExchangeData val = (IScriptableExchangeData)GetItem(exchanges, GetItemCount(exchanges) - 1u);
		// The timeout is joined between two fixed strings to form the script text for the first
		// event.
		SetScriptEvent(val, StringResources.StringTable.GetString(4270), ConcatStrings(StringResources.StringTable.GetString(4298), requestTimeout, StringResources.StringTable.GetString(4392)));
		SetScriptEvent(val, StringResources.StringTable.GetString(6060), StringResources.StringTable.GetString(8760));
		if (!AddRequest(exchanges, 51, new byte[1] { 2 }, new byte[1] { 2 }, requestRequired: true))
		{
			return false;
		}
		val = (IScriptableExchangeData)GetItem(exchanges, GetItemCount(exchanges) - 1u);
		SetScriptEvent(val, StringResources.StringTable.GetString(4398), StringResources.StringTable.GetString(8794));
		return true;
	}

	/// <summary>
	/// Queues service 0x34 (request download) with the start address, a zero byte and the byte
	/// count. It follows with one 0x36 request per chunk and a closing 0x37. length counts both
	/// ends: 2684387327 - 2684354560 + 1 = 32768. None of these requests is scriptable, and only
	/// the 0x34 request carries a non-empty expected response.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool TransferData(IExchangeStorage exchanges, uint startAddress, uint endAddress, byte[] ReceivedData, uint destinationAddress, uint blockSize)
	{
		uint length = endAddress - startAddress + 1u;
		if (!IsAddressRangeValid(startAddress, startAddress + length))
		{
			return false;
		}
		// Chunks must be 1 to 254 bytes; 254 is also the byte the 0x34 response is expected to
		// carry.
		if (blockSize == 0u || blockSize > 254u)
		{
			return false;
		}
		byte[] data = new byte[7]
		{
			GetByte(startAddress, 2),
			GetByte(startAddress, 1),
			GetByte(startAddress, 0),
			0,
			GetByte(length, 2),
			GetByte(length, 1),
			GetByte(length, 0)
		};
		if (!AddRequest(exchanges, 52, data, new byte[1] { 254 }, requestRequired: false))
		{
			return false;
		}
		// With length 32768 and blockSize 240, the loop queues 136 chunks of 240 bytes and a final
		// chunk of 128 bytes, 137 requests in all.
		int offset = 0;
		while (offset < length)
		{
			uint chunkSize = (uint)(length - offset);
			if (blockSize < chunkSize)
			{
				chunkSize = blockSize;
			}
			byte[] array = new byte[chunkSize];
			// The source index is the chunk offset plus destinationAddress, so ReceivedData must
			// hold at least destinationAddress + length bytes or Array.Copy throws.
			CopyArray(ReceivedData, offset + destinationAddress, array, 0L, chunkSize);
			if (!AddRequest(exchanges, 54, array, new byte[0], requestRequired: false))
			{
				return false;
			}
			offset += (int)chunkSize;
		}
		return AddRequest(exchanges, 55, new byte[0], new byte[0], requestRequired: false);
	}

	/// <summary>
	/// Queues service 0x11 (ECU reset) with data byte 1, expecting 1 back. It then queues 0x82
	/// (stop communication) with no data and a null expected response, so that item gets a request
	/// but no response.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool ResetEcu(IExchangeStorage exchanges)
	{
		byte[] data = new byte[1] { 1 };
		if (!AddRequest(exchanges, 17, data, new byte[1] { 1 }, requestRequired: false))
		{
			return false;
		}
		if (!AddRequest(exchanges, 130, new byte[0], null, requestRequired: false))
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// Wraps the exchange in a scriptable item when requestRequired is set, so script events can be
	/// attached later; otherwise it adds the plain exchange. Returns true in every path, so false
	/// results in the callers come from the range and block-size checks.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool AddRequest(IExchangeStorage exchanges, byte SID, byte[] SendData, byte[] Expected, bool requestRequired)
	{
		if (requestRequired)
		{
			CoScriptableExchangeData coScriptableExchangeData = new CoScriptableExchangeDataClass();
			SetExchangeData(coScriptableExchangeData, CreateExchangeData(SID, SendData, Expected));
			AddExchangeItem(exchanges, coScriptableExchangeData);
		}
		else
		{
			AddExchangeItem(exchanges, CreateExchangeData(SID, SendData, Expected));
		}
		return true;
	}

	/// <summary>
	/// Builds a KWP2000 packet with the default packet type. A null SendData leaves the request
	/// unset, and a null Expected leaves the response unset. Otherwise the response is the packet's
	/// empty positive response with Expected as its data.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private IExchangeData CreateExchangeData(byte SID, byte[] SendData, byte[] Expected)
	{
		CoExchangeData coExchangeData = new CoExchangeDataClass();
		CoKWP2000Packet coKWP2000Packet = new CoKWP2000PacketClass();
		SetKwpPacketType(coKWP2000Packet, default(KWP2000Packet_PacketType));
		SetServiceId(coKWP2000Packet, SID);
		if (SendData != null)
		{
			SetPacketData(coKWP2000Packet, SendData);
			SetRequest(coExchangeData, coKWP2000Packet);
		}
		if (Expected == null)
		{
			return coExchangeData;
		}
		CoKWP2000Packet coKWP2000Packet2 = (CoKWP2000Packet)CreateEmptyPositiveResponse(coKWP2000Packet);
		SetPacketData(coKWP2000Packet2, Expected);
		SetResponse(coExchangeData, coKWP2000Packet2);
		return coExchangeData;
	}

	/// <summary>
	/// Both ends must lie between 2684354560 and 2701131775, a 16777216-byte window, with start not
	/// above end. A failure writes a trace line before returning false.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool IsAddressRangeValid(uint startAddress, uint endAddress)
	{
		if (startAddress > endAddress || startAddress < 2684354560u || endAddress < 2684354560u || startAddress > 2701131775u || endAddress > 2701131775u)
		{
			TraceMessage(StringResources.StringTable.GetString(4502));
			return false;
		}
		return true;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static object LoadProtocolResource()
	{
		return Resources.rw2o5PgMm();
	}

	/// <summary>
	/// This helper and the ones after it cast their object arguments to the storage, packet or
	/// exchange interfaces and forward one call; an argument of the wrong type throws
	/// InvalidCastException.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static uint GetItemCount(object storage)
	{
		return ((IExchangeStorage)storage).count;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static object GetItem(object storage, uint index)
	{
		return ((IExchangeStorage)storage).get_Items(index);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static object ConcatStrings(object first, object second, object third)
	{
		return string.Concat(first, second, third);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void SetScriptEvent(object exchangeData, object eventName, object script)
	{
		((IScriptableExchangeData)exchangeData).SetScriptEventByName((string)eventName, (string)script);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void CopyArray(object source, long sourceIndex, object target, long targetIndex, long length)
	{
		Array.Copy((Array)source, sourceIndex, (Array)target, targetIndex, length);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void AddExchangeItem(object storage, object exchangeData)
	{
		((IExchangeStorage)storage).AddItem((IExchangeData)exchangeData);
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void SetExchangeData(object scriptableData, object exchangeData)
	{
		((IScriptableExchangeData)scriptableData).exchangeData = (IExchangeData)exchangeData;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void SetKwpPacketType(object packet, KWP2000Packet_PacketType packetType)
	{
		((IKWP2000Packet)packet).KWP2000Type = packetType;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void SetServiceId(object packet, byte serviceId)
	{
		((IKWP2000Packet)packet).SID = serviceId;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void SetPacketData(object packet, object data)
	{
		((IKWP2000Packet)packet).data = data;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void SetRequest(object exchangeData, object packet)
	{
		((IGeneralExchangeData)exchangeData).Request = (IPacket)packet;
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static object CreateEmptyPositiveResponse(object packet)
	{
		return ((IKWP2000Packet)packet).CreateEmptyPositiveResponse();
	}

	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void SetResponse(object exchangeData, object packet)
	{
		((IGeneralExchangeData)exchangeData).Response = (IPacket)packet;
	}

	/// <summary>
	/// Writes through Trace.WriteLine, which is compiled in only because TRACE is defined at the
	/// top of the file.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	internal static void TraceMessage(object message)
	{
		Trace.WriteLine((string)message);
	}
}
