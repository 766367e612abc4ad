/*
 * Builds the PDF/A extension schema block that an XMP packet uses to declare custom properties, as
 * a DOM subtree under the schema element inherited from jempbox's XMPSchemaBasic. The nested
 * class's constructor declares three pdfa namespace prefixes and removes two inherited ones. It
 * then nests a bag holding one schema description with four text properties. The static
 * fuktionen.format, read during construction, decides between Factur-X and ZUGFeRD wording,
 * namespace URI and prefix, so it must be set before an instance is created.
 */
using System;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Microsoft.Win32;
using System.Security.Principal;
using System.Drawing.Text;
using java.io;
using java.util;
using System.Windows.Forms;
using PDFA3;
using org.w3c.dom;
using Encoding = System.Text.Encoding;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.pdmodel.font;

namespace PDFA3
{
    /// <summary>
    /// In this code the class is only a container for the nested schema class and has no members of
    /// its own.
    /// </summary>
    class pdftoa3
    {
        /// <summary>
        /// Reuses the base class's schema element and its owner document. All extension content is
        /// added in the constructor, so one instance yields one complete description.
        /// </summary>
        public class XMPSchemaPDFAExtensions : org.apache.jempbox.xmp.XMPSchemaBasic
        {
            /// <summary>
            /// Appends the four description fields of one property as sibling elements, in the
            /// order name, valueType, category, description. Each element is created from the
            /// schema's owner document, because DOM only lets a node be appended into the document
            /// that created it. listNode is an rdf:li with parseType Resource, so the four children
            /// read as fields of one resource.
            /// </summary>
            private void addProperty(org.w3c.dom.Element listNode, string name, string type, string category, string description)
            {
                org.w3c.dom.Element p1 = base.schema.getOwnerDocument().createElement("pdfaProperty:name");
                org.apache.jempbox.impl.XMLUtil.setStringValue(p1, name);
                listNode.appendChild(p1);

                org.w3c.dom.Element p2 = base.schema.getOwnerDocument().createElement("pdfaProperty:valueType");
                org.apache.jempbox.impl.XMLUtil.setStringValue(p2, type);
                listNode.appendChild(p2);

                org.w3c.dom.Element p3 = base.schema.getOwnerDocument().createElement("pdfaProperty:category");
                org.apache.jempbox.impl.XMLUtil.setStringValue(p3, category);
                listNode.appendChild(p3);

                org.w3c.dom.Element p4 = base.schema.getOwnerDocument().createElement("pdfaProperty:description");
                org.apache.jempbox.impl.XMLUtil.setStringValue(p4, description);
                listNode.appendChild(p4);
            }

            public XMPSchemaPDFAExtensions(org.apache.jempbox.xmp.XMPMetadata parent) : base(parent)
            {
                // The prefixed names created below with createElement are plain tag names. These
                // xmlns declarations on the schema element are what bind pdfaExtension, pdfaSchema
                // and pdfaProperty when the tree is serialized.
                schema.setAttributeNS("http://www.w3.org/2000/xmlns/", "xmlns:pdfaExtension", "http://www.aiim.org/pdfa/ns/extension/");
                schema.setAttributeNS("http://www.w3.org/2000/xmlns/", "xmlns:pdfaSchema", "http://www.aiim.org/pdfa/ns/schema#");
                schema.setAttributeNS("http://www.w3.org/2000/xmlns/", "xmlns:pdfaProperty", "http://www.aiim.org/pdfa/ns/property#"); 
                schema.removeAttributeNS( "http://www.w3.org/2000/xmlns/", "xapGImg"); // existiert nicht bei fx und zf
                schema.removeAttributeNS("http://www.w3.org/2000/xmlns/", "xmp"); // existiert nicht bei fx und zf

                // Target shape: pdfaExtension:schemas > rdf:Bag > rdf:li, with the li holding
                // schema, namespaceURI, prefix, property and valueType in that order.
                org.w3c.dom.Element e1 = base.schema.getOwnerDocument().createElement("pdfaExtension:schemas");
                org.w3c.dom.Element e2 = base.schema.getOwnerDocument().createElement("rdf:Bag");

                org.w3c.dom.Element e5 = base.schema.getOwnerDocument().createElement("rdf:li");
                e5.setAttribute("rdf:parseType", "Resource");

                org.w3c.dom.Element e6 = base.schema.getOwnerDocument().createElement("pdfaSchema:schema");
                // Only the exact string "211" selects the Factur-X texts, and any other value,
                // including an empty one, selects ZUGFeRD. If format is null, this Equals call
                // throws a NullReferenceException.
                if(fuktionen.format.Equals("211"))
                {
                    org.apache.jempbox.impl.XMLUtil.setStringValue(e6, "Factur-x PDFA Extension Schema");
                    e5.appendChild(e6);
                }
                else
                {
                    org.apache.jempbox.impl.XMLUtil.setStringValue(e6, "ZUGFeRD PDFA Extension Schema");
                    e5.appendChild(e6);
                }

                org.w3c.dom.Element e7 = base.schema.getOwnerDocument().createElement("pdfaSchema:namespaceURI");
                if (fuktionen.format.Equals("211"))
                {
                    org.apache.jempbox.impl.XMLUtil.setStringValue(e7, "urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#");
                }
                else
                {
                    org.apache.jempbox.impl.XMLUtil.setStringValue(e7, "urn:ferd:pdfa:CrossIndustryDocument:invoice:1p0#");
                }
                e5.appendChild(e7);

                org.w3c.dom.Element e8 = base.schema.getOwnerDocument().createElement("pdfaSchema:prefix");
                // Under PDF/A, the properties this schema declares must appear in the metadata
                // under this same prefix.
                if (fuktionen.format.Equals("211"))
                {
                    org.apache.jempbox.impl.XMLUtil.setStringValue(e8, "fx");
                }
                else
                {
                    org.apache.jempbox.impl.XMLUtil.setStringValue(e8,"zf");
                }
                e5.appendChild(e8);

                org.w3c.dom.Element e9 = base.schema.getOwnerDocument().createElement("pdfaSchema:property");

                org.w3c.dom.Element e10 = base.schema.getOwnerDocument().createElement("pdfaSchema:valueType");
                // e11 stays empty and ends up under pdfaSchema:valueType, so no custom value types
                // are declared. e12 collects the property entries.
                org.w3c.dom.Element e11 = base.schema.getOwnerDocument().createElement("rdf:Seq");
                org.w3c.dom.Element e12 = base.schema.getOwnerDocument().createElement("rdf:Seq");

                // Each property gets its own rdf:li in e12, four in total: DocumentFileName,
                // DocumentType, Version and ConformanceLevel, all of type Text and category
                // external.
                org.w3c.dom.Element p1 = base.schema.getOwnerDocument().createElement("rdf:li");
                p1.setAttribute("rdf:parseType", "Resource");
                if (fuktionen.format.Equals("211"))
                {
                    this.addProperty(p1, "DocumentFileName", "Text", "external", "Name of the embedded XML invoice file");
                }
                else
                {
                    this.addProperty(p1, "DocumentFileName", "Text", "external", "The name of the embedded Zugferd XML invoice file");
                }
                e12.appendChild(p1);

                org.w3c.dom.Element p2 = base.schema.getOwnerDocument().createElement("rdf:li");
                p2.setAttribute("rdf:parseType", "Resource");
                this.addProperty(p2, "DocumentType", "Text", "external", "INVOICE");
                e12.appendChild(p2);

                org.w3c.dom.Element p3 = base.schema.getOwnerDocument().createElement("rdf:li");
                p3.setAttribute("rdf:parseType", "Resource");
                if (fuktionen.format.Equals("211"))
                {
                    this.addProperty(p3, "Version", "Text", "external", "The actual version of the Factur-X data");
                    e12.appendChild(p3);
                }
                else
                {
                    this.addProperty(p3, "Version", "Text", "external", "The version of the ZUGFeRD data");
                    e12.appendChild(p3);
                }

                org.w3c.dom.Element p4 = base.schema.getOwnerDocument().createElement("rdf:li");
                p4.setAttribute("rdf:parseType", "Resource");
                if (fuktionen.format.Equals("211"))
                {
                    this.addProperty(p4, "ConformanceLevel", "Text", "external", "The actual version of the Factur-X data");
                    e12.appendChild(p4);
                }
                else
                {
                    this.addProperty(p4, "ConformanceLevel", "Text", "external", "The conformance level of the ZUGFeRD data, i.e. BASIC or EXTENDED");
                    e12.appendChild(p4);
                }

                // Assembly runs from the inside out: the filled Seq goes into property, the pieces
                // into the li, the li into the Bag and the Bag into schemas. Only the finished
                // subtree is then attached to the schema element.
                e9.appendChild(e12);

                e5.appendChild(e9);
                e10.appendChild(e11);
                e5.appendChild(e10);
                e2.appendChild(e5);
                e1.appendChild(e2);
                schema.appendChild(e1);
            }
        }
    }
}
