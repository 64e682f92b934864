// Stand-in for the MSXML2 COM library (XML DOM): hands every call on to System.Xml.
using System.Xml;

namespace MSXML2
{
    public interface IXMLDOMNode
    {
        string xml { get; }
        IXMLDOMNode appendChild(IXMLDOMNode newChild);
    }

    public interface IXMLDOMDocument : IXMLDOMNode
    {
        bool resolveExternals { get; set; }
        IXMLDOMNode firstChild { get; }
        IXMLDOMNode documentElement { get; }
        bool loadXML(string text);
        bool load(object source);
        void save(object destination);
    }

    /// <summary>One node wrapper serves the DOM of every library that hands XML around.</summary>
    public class XMLDOMNode : IXMLDOMNode, CarExchangeStorageLib.IXMLDOMNode, ServiceAPILib.IXMLDOMNode
    {
        internal readonly XmlNode node;

        internal XMLDOMNode(XmlNode node)
        {
            this.node = node;
        }

        internal static XMLDOMNode Wrap(XmlNode node)
        {
            return node == null ? null : new XMLDOMNode(node);
        }

        public string xml
        {
            get { return node.OuterXml; }
        }

        public IXMLDOMNode appendChild(IXMLDOMNode newChild)
        {
            XmlNode child = ((XMLDOMNode)newChild).node;
            XmlDocument owner = node as XmlDocument ?? node.OwnerDocument;
            if (child.OwnerDocument != owner)
                child = owner.ImportNode(child, true);
            return Wrap(node.AppendChild(child));
        }
    }

    public class DOMDocument : XMLDOMNode, IXMLDOMDocument
    {
        public DOMDocument() : this(new XmlDocument())
        {
        }

        internal DOMDocument(XmlDocument document) : base(document)
        {
            document.XmlResolver = null;
        }

        XmlDocument Document
        {
            get { return (XmlDocument)node; }
        }

        /// <summary>
        /// Only stored: the constructor's null XmlResolver keeps external resources unresolved
        /// whatever this is set to, while MSXML resolves them when it is true.
        /// </summary>
        public bool resolveExternals { get; set; }

        public IXMLDOMNode firstChild
        {
            get { return Wrap(Document.FirstChild); }
        }

        public IXMLDOMNode documentElement
        {
            get { return Wrap(Document.DocumentElement); }
        }

        // Like MSXML, a parse error is reported through the result.
        public bool loadXML(string text)
        {
            try
            {
                Document.LoadXml(text);
                return true;
            }
            catch (XmlException)
            {
                return false;
            }
        }

        // A file that cannot be read or parsed throws, as System.Xml does.
        public bool load(object source)
        {
            // MSXML reports a failed load by returning false; this stub throws instead, and it
            // accepts only a path string as the source.
            Document.Load((string)source);
            return true;
        }

        public void save(object destination)
        {
            Document.Save((string)destination);
        }
    }

    public class DOMDocumentClass : DOMDocument
    {
    }
}
