// Stand-in for Apache jempbox (org.apache.jempbox.*) as 002_PDFA3 calls it: an XMP packet built as a DOM
// (see dom.cs), one rdf:Description per schema, written out as the bytes of the PDF's /Metadata stream.
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using org.w3c.dom;

namespace org.apache.jempbox.impl
{
    public class XMLUtil
    {
        /// <summary>Replaces the element's content with the text.</summary>
        public static void setStringValue(Element node, string value) => node.node.InnerText = value;
    }
}

namespace org.apache.jempbox.xmp
{
    public class XMPMetadata
    {
        internal const string RDF = "http://www.w3.org/1999/02/22-rdf-syntax-ns#";
        internal readonly XmlDocument xmp = new XmlDocument();
        internal readonly XmlElement rdf;

        public XMPMetadata()
        {
            xmp.AppendChild(xmp.CreateProcessingInstruction("xpacket", "begin=\"\uFEFF\" id=\"W5M0MpCehiHzreSzNTczkc9d\""));
            XmlElement meta = xmp.CreateElement("x", "xmpmeta", "adobe:ns:meta/");
            xmp.AppendChild(meta);
            rdf = xmp.CreateElement("rdf", "RDF", RDF);
            meta.AppendChild(rdf);
            xmp.AppendChild(xmp.CreateProcessingInstruction("xpacket", "end=\"w\""));
        }

        public void addSchema(XMPSchema schema) => rdf.AppendChild(schema.schema.node);

        public XMPSchemaDublinCore addDublinCoreSchema() => add(new XMPSchemaDublinCore(this));

        public XMPSchemaBasic addBasicSchema() => add(new XMPSchemaBasic(this));

        public XMPSchemaPDF addPDFSchema() => add(new XMPSchemaPDF(this));

        T add<T>(T schema) where T : XMPSchema
        {
            addSchema(schema);
            return schema;
        }

        /// <summary>The packet as UTF-8 without byte order mark.</summary>
        internal byte[] asByteArray()
        {
            var m = new MemoryStream();
            using (XmlWriter w = XmlWriter.Create(m, new XmlWriterSettings { Encoding = new UTF8Encoding(false), OmitXmlDeclaration = true, Indent = true }))
                xmp.Save(w);
            return m.ToArray();
        }
    }

    /// <summary>One rdf:Description declaring its prefix. It sits in the packet from the start, so prefixes
    /// declared on it hold for elements created for it.</summary>
    public class XMPSchema
    {
        protected internal Element schema;

        public XMPSchema(XMPMetadata parent, string namespaceName, string namespaceURI)
        {
            XmlElement d = parent.xmp.CreateElement("rdf", "Description", XMPMetadata.RDF);
            XmlAttribute ns = parent.xmp.CreateAttribute("xmlns:" + namespaceName, "http://www.w3.org/2000/xmlns/");
            ns.Value = namespaceURI;
            d.SetAttributeNode(ns);
            // Unlike jempbox, where a schema joins the packet only through addSchema, the stub
            // appends it here. A schema that is built but never added therefore still appears in
            // the output, and addSchema then only moves it to the end of rdf:RDF.
            parent.rdf.AppendChild(d);
            schema = (Element)Node.wrap(d);
        }

        public void setAbout(string about) => schema.setAttribute("rdf:about", about);

        /// <summary>Sets prefix:name to the text, replacing an earlier value.</summary>
        internal void setText(string name, string value) => impl.XMLUtil.setStringValue(property(name), value);

        internal Element property(string name)
        {
            XmlElement d = (XmlElement)schema.node;
            XmlNodeList old = d.GetElementsByTagName(name);
            return old.Count > 0 ? (Element)Node.wrap(old[0]) : (Element)schema.appendChild(schema.getOwnerDocument().createElement(name));
        }

        internal static string date(java.util.Calendar c) => c.time.ToString("yyyy-MM-dd'T'HH:mm:sszzz", CultureInfo.InvariantCulture);
    }

    public class XMPSchemaBasic : XMPSchema
    {
        public XMPSchemaBasic(XMPMetadata parent) : base(parent, "xmp", "http://ns.adobe.com/xap/1.0/") { }

        public void setCreatorTool(string tool) => setText("xmp:CreatorTool", tool);

        public void setCreateDate(java.util.Calendar date) => setText("xmp:CreateDate", XMPSchema.date(date));
    }

    public class XMPSchemaDublinCore : XMPSchema
    {
        public XMPSchemaDublinCore(XMPMetadata parent) : base(parent, "dc", "http://purl.org/dc/elements/1.1/") { }

        /// <summary>Appends a creator to the dc:creator sequence.</summary>
        public void addCreator(string creator)
        {
            Element creators = property("dc:creator");
            NodeList seq = creators.getElementsByTagNameNS(XMPMetadata.RDF, "Seq");
            Node list = seq.getLength() > 0 ? seq.item(0) : creators.appendChild(schema.getOwnerDocument().createElement("rdf:Seq"));
            Element li = schema.getOwnerDocument().createElement("rdf:li");
            impl.XMLUtil.setStringValue(li, creator);
            list.appendChild(li);
        }
    }

    public class XMPSchemaPDF : XMPSchema
    {
        public XMPSchemaPDF(XMPMetadata parent) : base(parent, "pdf", "http://ns.adobe.com/pdf/1.3/") { }

        public void setProducer(string producer) => setText("pdf:Producer", producer);
    }
}

namespace org.apache.jempbox.xmp.pdfa
{
    public class XMPSchemaPDFAId : XMPSchema
    {
        public XMPSchemaPDFAId(XMPMetadata parent) : base(parent, "pdfaid", "http://www.aiim.org/pdfa/ns/id/") { }

        public void setPart(java.lang.Integer part) => setText("pdfaid:part", part.ToString());

        public void setConformance(string conformance) => setText("pdfaid:conformance", conformance);
    }
}
