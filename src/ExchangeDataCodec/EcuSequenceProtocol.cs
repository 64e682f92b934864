using ML2Mini;

namespace ExchangeDataCodec
{
    /// <summary>
    /// Handler of the EMS3132 type. Nothing says what it reads or writes or which protocol it
    /// loads: it offers no function and no protocol data.
    /// </summary>
    internal class EcuSequenceProtocol : ECUHelper
    {
        public EcuSequenceProtocol(ECUType ecuType) : base(ecuType)
        {
        }

        public override ECUFunctions[] ecuFunctions => new ECUFunctions[0];

        public override string GetProtocolData()
        {
            return null;
        }
    }
}
