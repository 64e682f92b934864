using CarExchangeStorageLib;

namespace EcuFlashing
{
    /// <summary>
    /// Queues KWP2000 requests with the response they expect.
    /// </summary>
    internal class ProtocolChannel
    {
        /// <summary>
        /// Adds one request/expected-response exchange to the storage, wrapped in a scriptable
        /// exchange when scriptable is set so that script events can be attached to it. A null
        /// request or expected response leaves that packet unset.
        /// </summary>
        public bool AddRequest(IExchangeStorage storage, byte sid, byte[] request, byte[] expected, bool scriptable)
        {
            IGeneralExchangeData exchange = new CoExchangeDataClass();
            IKWP2000Packet packet = new CoKWP2000PacketClass();
            packet.KWP2000Type = default(KWP2000Packet_PacketType);
            packet.SID = sid;
            if (request != null)
            {
                packet.data = request;
                exchange.Request = packet;
            }
            if (expected != null)
            {
                IKWP2000Packet response = (IKWP2000Packet)packet.CreateEmptyPositiveResponse();
                response.data = expected;
                exchange.Response = response;
            }
            if (!scriptable)
            {
                storage.AddItem(exchange);
                return true;
            }
            IScriptableExchangeData wrapper = new CoScriptableExchangeDataClass();
            wrapper.exchangeData = exchange;
            storage.AddItem(wrapper);
            return true;
        }
    }
}
