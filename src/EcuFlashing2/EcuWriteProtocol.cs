using ML2Mini;

namespace EcuFlashing2
{
    /// <summary>
    /// Handler of the M7.9.7 type. Nothing says what it reads or writes or which protocol it
    /// loads: it offers no function and no protocol data.
    /// </summary>
    internal class EcuWriteProtocol : ECUHelper
    {
        public EcuWriteProtocol(ECUType ecuType) : base(ecuType)
        {
        }

        public override ECUFunctions[] ecuFunctions => new ECUFunctions[0];

        public override string GetProtocolData()
        {
            return null;
        }
    }
}
