// Stand-in for the vendor's CarExchangeStorageLib COM library: the containers that hold the
// request/response exchanges sent to an ECU. Only the members the program calls are here.
using System;
using System.Collections.Generic;
using System.Xml;

namespace CarExchangeStorageLib
{
    public enum Packet_PacketType
    {
        PACKET_TYPE_KWP2000,
        PACKET_TYPE_ISO15765,
        PACKET_TYPE_SCRIPT,
        PACKET_TYPE_END_OF_SEQUENCE
    }

    public enum KWP2000Packet_PacketType
    {
        KWP2000_PACKET_TYPE_NORMAL
    }

    public interface IXMLDOMNode
    {
        string xml { get; }
    }

    public interface IPacket
    {
        Packet_PacketType Type { get; }
    }

    public interface IKWP2000Packet : IPacket
    {
        KWP2000Packet_PacketType KWP2000Type { get; set; }
        byte SID { get; set; }
        object data { get; set; }
        object CreateEmptyPositiveResponse();
    }

    public interface IExchangeData
    {
        Packet_PacketType Type { get; }
    }

    public interface IGeneralExchangeData : IExchangeData
    {
        IPacket Request { get; set; }
        IPacket Response { get; set; }
    }

    public interface IScriptableExchangeData : IExchangeData
    {
        IExchangeData exchangeData { get; set; }
        void SetScriptEventByName(string eventName, string script);
        object Evaluate();
    }

    public interface IExchangeStorage
    {
        uint count { get; }
        object get_Items(uint index);
        void AddItem(IExchangeData item);
        object ExportToXML();
        MSXML2.IXMLDOMDocument UnderlyingDocument { get; }
    }

    /// <summary>Each stored item writes itself into the exported document.</summary>
    interface IXmlExport
    {
        XmlElement ToXml(XmlDocument document);
    }

    public class CoKWP2000Packet : IKWP2000Packet
    {
        public KWP2000Packet_PacketType KWP2000Type { get; set; }
        public byte SID { get; set; }
        public object data { get; set; }

        public Packet_PacketType Type
        {
            get { return Packet_PacketType.PACKET_TYPE_KWP2000; }
        }

        // A positive KWP2000 response carries the request's service id plus 0x40.
        public object CreateEmptyPositiveResponse()
        {
            CoKWP2000Packet response = new CoKWP2000PacketClass();
            response.KWP2000Type = KWP2000Type;
            response.SID = (byte)(SID + 0x40);
            response.data = new byte[0];
            return response;
        }

        internal XmlElement ToXml(XmlDocument document, string name)
        {
            XmlElement element = document.CreateElement(name);
            element.SetAttribute("sid", SID.ToString("X2"));
            element.SetAttribute("data", BitConverter.ToString((byte[])data ?? new byte[0]).Replace("-", ""));
            return element;
        }
    }

    public class CoKWP2000PacketClass : CoKWP2000Packet
    {
    }

    public class CoExchangeData : IGeneralExchangeData, IXmlExport
    {
        public IPacket Request { get; set; }
        public IPacket Response { get; set; }

        public Packet_PacketType Type
        {
            get { return (Request ?? Response)?.Type ?? Packet_PacketType.PACKET_TYPE_KWP2000; }
        }

        public XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = document.CreateElement("Exchange");
            element.SetAttribute("type", Type.ToString());
            if (Request is CoKWP2000Packet request)
                element.AppendChild(request.ToXml(document, "Request"));
            if (Response is CoKWP2000Packet response)
                element.AppendChild(response.ToXml(document, "Response"));
            return element;
        }
    }

    public class CoExchangeDataClass : CoExchangeData
    {
    }

    public class CoScriptableExchangeData : IScriptableExchangeData, IXmlExport
    {
        readonly Dictionary<string, string> scriptEvents = new Dictionary<string, string>();

        public IExchangeData exchangeData { get; set; }

        public Packet_PacketType Type
        {
            get { return Packet_PacketType.PACKET_TYPE_SCRIPT; }
        }

        public void SetScriptEventByName(string eventName, string script)
        {
            scriptEvents[eventName] = script;
        }

        // The wrapped exchange, or null when the item holds only scripts.
        public object Evaluate()
        {
            return exchangeData;
        }

        public XmlElement ToXml(XmlDocument document)
        {
            XmlElement element = document.CreateElement("ScriptableExchange");
            foreach (KeyValuePair<string, string> scriptEvent in scriptEvents)
            {
                XmlElement script = document.CreateElement("Script");
                script.SetAttribute("event", scriptEvent.Key);
                script.InnerText = scriptEvent.Value;
                element.AppendChild(script);
            }
            if (exchangeData is IXmlExport wrapped)
                element.AppendChild(wrapped.ToXml(document));
            return element;
        }
    }

    public class CoScriptableExchangeDataClass : CoScriptableExchangeData
    {
    }

    public class CoExchangeStorage : IExchangeStorage, CarAPILib.IExchangeStorage
    {
        readonly List<IExchangeData> items = new List<IExchangeData>();

        public uint count
        {
            get { return (uint)items.Count; }
        }

        public object get_Items(uint index)
        {
            return items[(int)index];
        }

        public void AddItem(IExchangeData item)
        {
            items.Add(item);
        }

        /// <summary>The storage as a new XML document, one element per item in order.</summary>
        public MSXML2.IXMLDOMDocument UnderlyingDocument
        {
            get
            {
                XmlDocument document = new XmlDocument();
                XmlElement root = document.CreateElement("ExchangeStorage");
                document.AppendChild(root);
                foreach (IExchangeData item in items)
                    root.AppendChild(((IXmlExport)item).ToXml(document));
                return new MSXML2.DOMDocument(document);
            }
        }

        public object ExportToXML()
        {
            return UnderlyingDocument.documentElement;
        }
    }

    public class CoExchangeStorageClass : CoExchangeStorage
    {
    }
}
