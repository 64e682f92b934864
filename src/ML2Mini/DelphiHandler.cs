namespace ML2Mini
{
    /// <summary>
    /// Handler of the four Delphi types. Nothing says what it reads or writes or which protocol it
    /// loads: it offers no function and no protocol data.
    /// </summary>
    internal class DelphiHandler : ECUHelper
    {
        public DelphiHandler(ECUType ecuType) : base(ecuType)
        {
        }

        public override ECUFunctions[] ecuFunctions => new ECUFunctions[0];

        public override string GetProtocolData()
        {
            return null;
        }
    }
}
