// Stand-in for the vendor's CarAPIUtilities and CarAPILib COM libraries: the diagnostic adapter
// and the link to the ECU. No device is behind it: opening the adapter succeeds, the link walks
// through its states on a timer, and a queued storage is "sent" on a thread of its own that
// reports every item as a step and then the whole storage as complete, each time handing back
// the data object that came with the request.
using System.Threading;
using CarAPILib;

namespace CarAPIUtilities
{
    public class CarAPIUtilities
    {
        bool opened;

        public IProtocolManager protocolManager { get; } = new CoProtocolManager();

        public bool IsConnected
        {
            get
            {
                IProtocol protocol = protocolManager.GetProtocol();
                if (protocol == null)
                    return false;
                ConnectionState state = protocol.GetConnectionControl().GetConnectionState();
                return state != ConnectionState.CS_DISCONNECTED && state != ConnectionState.CS_NOCONNECTION;
            }
        }

        // The adapter's name and port are taken as given: there is nothing to look them up on.
        public bool OpenDevice(DeviceType deviceType, string name, string port)
        {
            opened = true;
            return true;
        }

        public bool DeviceOpened()
        {
            return opened;
        }

        public void CloseDevice()
        {
            opened = false;
        }

        public object GetLastErrorDescription()
        {
            return "";
        }

        public object CheckPowerSupply()
        {
            return 12.0;
        }
    }
}

namespace CarAPILib
{
    public enum DeviceType
    {
        DE_DISCO
    }

    public enum ConnectionState
    {
        CS_NOCONNECTION,
        CS_CONNECTING,
        CS_HANDLEECU,
        CS_PERFEVENTS,
        CS_DISCONNECTION,
        CS_DISCONNECTED,
        CS_ERROR
    }

    public enum ProtocolType
    {
        PROTO_KWP2000,
        PROTO_ISOTP,
        PROTO_SCRIPT
    }

    public interface IExchangeStorage
    {
    }

    public delegate void _IConnectionControlEvents_OnChangeConnectionStateEventHandler(ConnectionState connectionState, double progress);

    public delegate void _ISequenceExecutorEvents_OnSequenceStepEventHandler(IExchangeStorage storage, object data, uint sequenceIndex, uint sequenceSize);

    public delegate void _ISequenceExecutorEvents_OnSequenceCompleteEventHandler(IExchangeStorage storage, object data, bool validated);

    public interface _IConnectionControlEvents_Event
    {
        event _IConnectionControlEvents_OnChangeConnectionStateEventHandler OnChangeConnectionState;
    }

    public interface _ISequenceExecutorEvents_Event
    {
        event _ISequenceExecutorEvents_OnSequenceStepEventHandler OnSequenceStep;
        event _ISequenceExecutorEvents_OnSequenceCompleteEventHandler OnSequenceComplete;
    }

    public interface IProtocolManager
    {
        IProtocol GetProtocol();
        object Protocol { get; }
        IPrioritySender PrioritySender { get; }
        bool LoadProtocol(string protocolData);
    }

    public interface IPrioritySender
    {
        IConnectionControl ConnectionControl { get; }
    }

    public interface IProtocol
    {
        IConnectionControl GetConnectionControl();
        object GetSequenceExecutor();
    }

    public interface IConnectionControl
    {
        ConnectionState ConnectionState { get; }
        ProtocolType ProtocolType { get; }
        IExchange Exchange { get; }
        bool Connect();
        bool Disconnect();
        ConnectionState GetConnectionState();
        IProtocol GetProtocol();
    }

    public interface IKWP2000
    {
        byte FunctionalAddressing { get; }
        byte PhysicalAddressing { get; }
        byte ecuID { get; }
        byte TesterID { get; }
    }

    public interface IISO15765
    {
        ushort FunctionalAddressing { get; }
        ushort PhysicalAddressing { get; }
        ushort ecuID { get; }
        ushort TesterID { get; }
    }

    public interface IScript
    {
    }

    public interface IExchange
    {
        CoSequenceExecutor SequenceExecutor { get; }
        object exchangeStorage { get; }
    }

    public interface IKWP2000Exchange
    {
        bool ProcessExchangeKWP2000Request(IExchangeStorage storage, object data, bool flag, byte functionalAddressing, byte physicalAddressing);
        bool ProcessSequence(IExchangeStorage storage, object listener, bool flag, byte ecuId, byte testerId);
    }

    public interface IISOTP
    {
        bool ProcessExchangeISOTPRequest(IExchangeStorage storage, object data, bool flag, ushort functionalAddressing, ushort physicalAddressing);
        bool ProcessSequence(IExchangeStorage storage, object listener, bool flag, ushort ecuId, ushort testerId);
    }

    public interface IScriptExchange
    {
        bool ProcessExchangeScript(IExchangeStorage storage, object data, bool flag);
        bool ProcessSequence(IExchangeStorage storage, object listener, bool flag);
    }

    public class CoProtocolManager : IProtocolManager, IPrioritySender
    {
        ECUConfiguratorLib.CoProtocol protocol;

        public IProtocol GetProtocol()
        {
            return protocol;
        }

        public object Protocol
        {
            get { return protocol; }
        }

        public IPrioritySender PrioritySender
        {
            get { return this; }
        }

        public IConnectionControl ConnectionControl
        {
            get { return protocol?.GetConnectionControl(); }
        }

        // Protocol data that is missing cannot be loaded.
        public bool LoadProtocol(string protocolData)
        {
            if (string.IsNullOrEmpty(protocolData))
                return false;
            protocol = new ECUConfiguratorLib.CoProtocol(protocolData);
            return true;
        }
    }

    public class CoSequenceExecutor : _ISequenceExecutorEvents_Event
    {
        public event _ISequenceExecutorEvents_OnSequenceStepEventHandler OnSequenceStep;
        public event _ISequenceExecutorEvents_OnSequenceCompleteEventHandler OnSequenceComplete;

        // Runs on its own thread: one step per item of the storage, then the completion.
        internal bool Run(IExchangeStorage storage, object data)
        {
            CarExchangeStorageLib.IExchangeStorage items = (CarExchangeStorageLib.IExchangeStorage)storage;
            new Thread(delegate ()
            {
                for (uint i = 0; i < items.count; i++)
                    OnSequenceStep?.Invoke(storage, data, i, items.count);
                OnSequenceComplete?.Invoke(storage, data, true);
            }) { IsBackground = true }.Start();
            return true;
        }
    }

    public class CoConnectionControl : IConnectionControl, _IConnectionControlEvents_Event, IKWP2000, IISO15765, IScript, IExchange, IKWP2000Exchange, IISOTP, IScriptExchange
    {
        readonly IProtocol protocol;
        readonly CoSequenceExecutor executor = new CoSequenceExecutor();
        System.Windows.Forms.Timer timer;

        public CoConnectionControl(IProtocol protocol)
        {
            this.protocol = protocol;
            exchangeStorage = new CarExchangeStorageLib.CoExchangeStorageClass();
        }

        public event _IConnectionControlEvents_OnChangeConnectionStateEventHandler OnChangeConnectionState;

        public ConnectionState ConnectionState { get; private set; } = ConnectionState.CS_DISCONNECTED;

        public ProtocolType ProtocolType
        {
            get { return ProtocolType.PROTO_SCRIPT; }
        }

        public IExchange Exchange
        {
            get { return this; }
        }

        public CoSequenceExecutor SequenceExecutor
        {
            get { return executor; }
        }

        public object exchangeStorage { get; private set; }

        byte IKWP2000.FunctionalAddressing => 0x33;
        byte IKWP2000.PhysicalAddressing => 0x10;
        byte IKWP2000.ecuID => 0x10;
        byte IKWP2000.TesterID => 0xF1;
        ushort IISO15765.FunctionalAddressing => 0x7DF;
        ushort IISO15765.PhysicalAddressing => 0x7E0;
        ushort IISO15765.ecuID => 0x7E8;
        ushort IISO15765.TesterID => 0x7E0;

        public ConnectionState GetConnectionState()
        {
            return ConnectionState;
        }

        public IProtocol GetProtocol()
        {
            return protocol;
        }

        // The link is up at once; while it stays up the timer reports it ready, which is what
        // lets the program send its next queued storage.
        public bool Connect()
        {
            SetState(ConnectionState.CS_CONNECTING, 0);
            timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate { SetState(ConnectionState.CS_HANDLEECU, 100); };
            timer.Start();
            return true;
        }

        public bool Disconnect()
        {
            if (timer != null)
                timer.Dispose();
            timer = null;
            SetState(ConnectionState.CS_DISCONNECTION, 0);
            SetState(ConnectionState.CS_DISCONNECTED, 0);
            return true;
        }

        void SetState(ConnectionState state, double progress)
        {
            ConnectionState = state;
            OnChangeConnectionState?.Invoke(state, progress);
        }

        bool Send(IExchangeStorage storage, object data)
        {
            exchangeStorage = storage;
            return executor.Run(storage, data);
        }

        public bool ProcessExchangeKWP2000Request(IExchangeStorage storage, object data, bool flag, byte functionalAddressing, byte physicalAddressing) => Send(storage, data);
        public bool ProcessSequence(IExchangeStorage storage, object listener, bool flag, byte ecuId, byte testerId) => Send(storage, null);
        public bool ProcessExchangeISOTPRequest(IExchangeStorage storage, object data, bool flag, ushort functionalAddressing, ushort physicalAddressing) => Send(storage, data);
        public bool ProcessSequence(IExchangeStorage storage, object listener, bool flag, ushort ecuId, ushort testerId) => Send(storage, null);
        public bool ProcessExchangeScript(IExchangeStorage storage, object data, bool flag) => Send(storage, data);
        public bool ProcessSequence(IExchangeStorage storage, object listener, bool flag) => Send(storage, null);
    }
}
