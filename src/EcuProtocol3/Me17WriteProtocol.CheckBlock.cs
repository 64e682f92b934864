using CarExchangeStorageLib;
using ML2Mini;

namespace EcuProtocol3;

internal partial class Me17WriteProtocol : ECUHelper
{
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	public Me17WriteProtocol(ECUType ecuType) : base(ecuType)
	{
	}

	/// <summary>
	/// Queues the check of a downloaded block: the check routine (SID 49, routine 1) over the
	/// block's range with the 16-bit sum of its image bytes, high byte first, then the result query
	/// (SID 51). With cycleRequired the wait script gets cycleTimeout, as EraseBlock does.
	/// </summary>
	[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
	private bool CheckBlock(IExchangeStorage exchanges, uint startAddress, uint endAddress, byte[] ReceivedData, uint destinationAddress, bool cycleRequired, double cycleTimeout)
	{
		if (!IsAddressRangeValid(startAddress, endAddress))
		{
			return false;
		}
		uint checksum = 0u;
		for (uint i = 0u; i <= endAddress - startAddress; i++)
		{
			checksum += ReceivedData[destinationAddress + i];
		}
		byte[] checkData = new byte[9]
		{
			1,
			GetByte(startAddress, 2),
			GetByte(startAddress, 1),
			GetByte(startAddress, 0),
			GetByte(endAddress, 2),
			GetByte(endAddress, 1),
			GetByte(endAddress, 0),
			GetByte(checksum, 1),
			GetByte(checksum, 0)
		};
		if (!AddRequest(exchanges, 49, checkData, new byte[1] { 1 }, requestRequired: true))
		{
			return false;
		}
		if (cycleRequired)
		{
			IScriptableExchangeData val = (IScriptableExchangeData)GetItem(exchanges, GetItemCount(exchanges) - 1u);
			SetScriptEvent(val, StringResources.StringTable.GetString(4270), ConcatStrings(StringResources.StringTable.GetString(4298), cycleTimeout, StringResources.StringTable.GetString(4392)));
		}
		return AddRequest(exchanges, 51, new byte[1] { 1 }, new byte[1] { 1 }, requestRequired: true);
	}
}
