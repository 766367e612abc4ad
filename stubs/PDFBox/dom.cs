// Stand-in for the W3C DOM (org.w3c.dom), JAXP's javax.xml.parsers and org.xml.sax as 002_PDFA3 calls them:
// thin wrappers around System.Xml's XmlDocument.
using System;
using System.IO;
using System.Xml;

namespace org.w3c.dom
{
    public class Node
    {
        internal readonly XmlNode node;

        internal Node(XmlNode node) { this.node = node; }

        internal static Node wrap(XmlNode n) =>
            n == null ? null : n is XmlElement e ? new Element(e) : n is XmlDocument d ? new Document(d) : new Node(n);

        public NodeList getChildNodes() => new NodeList(node.ChildNodes);

        /// <summary>The name without prefix for elements and attributes; null for every other kind of node.</summary>
        public string getLocalName() => node is XmlElement || node is XmlAttribute ? node.LocalName : null;

        public string getTextContent() => node.InnerText;

        public Node appendChild(Node child) => wrap(node.AppendChild(child.node));

        public Document getOwnerDocument() => new Document(node.OwnerDocument);

        /// <summary>The namespace a prefix of a qualified name stands for, declared anywhere in the document.</summary>
        internal string namespaceOf(string qualifiedName)
        {
            int i = qualifiedName.IndexOf(':');
            if (i < 0) return "";
            string prefix = qualifiedName.Substring(0, i);
            XmlDocument d = node as XmlDocument ?? node.OwnerDocument;
            foreach (XmlElement e in d.GetElementsByTagName("*"))
            {
                string uri = e.GetNamespaceOfPrefix(prefix);
                if (uri.Length > 0) return uri;
            }
            return "";
        }
    }

    public class Element : Node
    {
        internal Element(XmlElement e) : base(e) { }

        XmlElement el => (XmlElement)node;

        public NodeList getElementsByTagNameNS(string namespaceURI, string localName) =>
            new NodeList(el.GetElementsByTagName(localName, namespaceURI));

        /// <summary>
        /// W3C DOM's setAttribute takes the name literally, with no namespace; here a prefix such
        /// as rdf in rdf:about is resolved through namespaceOf, which uses the first element in
        /// document order that has that prefix in scope.
        /// </summary>
        public void setAttribute(string name, string value)
        {
            XmlAttribute a = node.OwnerDocument.CreateAttribute(name, namespaceOf(name));
            a.Value = value;
            el.SetAttributeNode(a);
        }

        public void setAttributeNS(string namespaceURI, string qualifiedName, string value)
        {
            XmlAttribute a = node.OwnerDocument.CreateAttribute(qualifiedName, namespaceURI);
            a.Value = value;
            el.SetAttributeNode(a);
        }

        public void removeAttributeNS(string namespaceURI, string localName) => el.RemoveAttribute(localName, namespaceURI);

        public string getAttribute(string name) => el.GetAttribute(name);
    }

    public class Document : Node
    {
        internal Document(XmlDocument d) : base(d) { }

        XmlDocument doc => (XmlDocument)node;

        public NodeList getElementsByTagNameNS(string namespaceURI, string localName) =>
            new NodeList(doc.GetElementsByTagName(localName, namespaceURI));

        public Element getDocumentElement() => doc.DocumentElement == null ? null : new Element(doc.DocumentElement);

        /// <summary>A prefixed name gets the namespace its prefix is declared with in this document.</summary>
        public Element createElement(string tagName) => new Element(doc.CreateElement(tagName, namespaceOf(tagName)));
    }

    public class NodeList
    {
        readonly XmlNodeList list;

        internal NodeList(XmlNodeList list) { this.list = list; }

        public int getLength() => list.Count;

        public Node item(int index) => Node.wrap(list[index]);
    }
}

namespace org.xml.sax
{
    public class SAXException : java.lang.Exception
    {
        public SAXException(string message, System.Exception inner = null) : base(message, inner) { }
    }
}

namespace javax.xml.parsers
{
    public class ParserConfigurationException : java.lang.Exception
    {
        public ParserConfigurationException(string message) : base(message) { }
    }

    public class DocumentBuilderFactory
    {
        internal DtdProcessing dtd = DtdProcessing.Ignore;

        public static DocumentBuilderFactory newInstance() => new DocumentBuilderFactory();

        /// <summary>System.Xml always resolves namespaces, so local names are there either way.</summary>
        public void setNamespaceAware(bool awareness) { }

        /// <summary>External entities and DTDs are never fetched (no resolver); a DOCTYPE can be refused outright.</summary>
        public void setFeature(string name, bool value)
        {
            // Only this one feature is honoured and any other name is ignored silently, whereas
            // JAXP's setFeature throws ParserConfigurationException for a feature the factory does
            // not support.
            if (name == "http://apache.org/xml/features/disallow-doctype-decl")
                dtd = value ? DtdProcessing.Prohibit : DtdProcessing.Ignore;
        }

        /// <summary>System.Xml does no XInclude processing.</summary>
        public void setXIncludeAware(bool state) { }

        /// <summary>Without a DTD read there are no entities to expand.</summary>
        public void setExpandEntityReferences(bool expand) { }

        public DocumentBuilder newDocumentBuilder() => new DocumentBuilder(this);
    }

    public class DocumentBuilder
    {
        readonly DocumentBuilderFactory factory;

        internal DocumentBuilder(DocumentBuilderFactory factory) { this.factory = factory; }

        public org.w3c.dom.Document parse(java.io.InputStream input)
        {
            var settings = new XmlReaderSettings { DtdProcessing = factory.dtd, XmlResolver = null };
            var d = new XmlDocument { XmlResolver = null, PreserveWhitespace = true };
            try
            {
                using (XmlReader r = XmlReader.Create(input.stream, settings)) d.Load(r);
            }
            catch (XmlException e) { throw new org.xml.sax.SAXException(e.Message, e); }
            catch (IOException e) { throw new java.io.IOException(e.Message, e); }
            return (org.w3c.dom.Document)org.w3c.dom.Node.wrap(d);
        }
    }
}
