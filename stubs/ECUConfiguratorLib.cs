// Stand-in for the vendor's ECUConfiguratorLib COM library: the protocol loaded for an ECU type.
// It keeps the protocol data it was given; its script host evaluates nothing and it holds no
// parameter groups, so no live values are offered.
namespace ECUConfiguratorLib
{
    public delegate void _IResponseParameterEvents_OnChangeValueEventHandler(int tag, object value, double progress);

    public interface _IResponseParameterEvents_Event
    {
        event _IResponseParameterEvents_OnChangeValueEventHandler OnChangeValue;
    }

    public interface IResponseParameter
    {
        int tag { get; set; }
        string Abbreviation { get; }
        bool Listened { get; }
        void AddListener(object listener);
        void RemoveListener(object listener);
    }

    public interface IExchangeUnit
    {
        uint count { get; }
        object get_Items(uint index);
    }

    public interface IExchangeUnitsList
    {
        uint count { get; }
        object get_Items(uint index);
    }

    public interface IExchangeGroup
    {
        IExchangeUnitsList UnitsList { get; }
    }

    public interface IExchangeGroupsList
    {
        IExchangeGroup GetGroupByName(string name);
    }

    public interface IParameters
    {
        IExchangeGroupsList GroupsList { get; }
    }

    public interface IScript
    {
        object ScriptHost { get; }
    }

    public interface IProtocol
    {
        IParameters Parameters { get; }
        IScript Script { get; }
    }

    public class CoProtocol : IProtocol, IParameters, IExchangeGroupsList, IScript, ScriptAPILib.IScriptHost, CarAPILib.IProtocol
    {
        readonly CarAPILib.CoConnectionControl connectionControl;

        public CoProtocol(string protocolData)
        {
            ProtocolData = protocolData;
            connectionControl = new CarAPILib.CoConnectionControl(this);
        }

        public string ProtocolData { get; }

        public IParameters Parameters => this;
        public IScript Script => this;
        public IExchangeGroupsList GroupsList => this;
        public object ScriptHost => this;

        public IExchangeGroup GetGroupByName(string name)
        {
            return null;
        }

        public object Evaluate(string expression, double timeout)
        {
            return null;
        }

        public CarAPILib.IConnectionControl GetConnectionControl()
        {
            return connectionControl;
        }

        public object GetSequenceExecutor()
        {
            return connectionControl.SequenceExecutor;
        }
    }
}
