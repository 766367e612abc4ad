using System;

namespace PDFA3
{
    /// <summary>
    /// The XMP schema of the embedded invoice: document type, file name, version and conformance
    /// level, under the prefix and namespace that pdftoa3.XMPSchemaPDFAExtensions declares for
    /// them (fx for format "211", zf for the others).
    /// </summary>
    class XMPSchemaZugferd : org.apache.jempbox.xmp.XMPSchema
    {
        public XMPSchemaZugferd(org.apache.jempbox.xmp.XMPMetadata parent, string conformanceLevel)
            : base(parent, fuktionen.format.Equals("211") ? "fx" : "zf", fuktionen.format.Equals("211")
                  ? "urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#" : "urn:ferd:pdfa:CrossIndustryDocument:invoice:1p0#")
        {
            string prefix = fuktionen.format.Equals("211") ? "fx:" : "zf:";
            // The file name is the one PDFattachZugferdFile embeds the XML under.
            string filnam;
            if (fuktionen.format.Equals("2"))
            {
                filnam = "zugferd-invoice.xml";
            }
            else if (fuktionen.format.Equals("1"))
            {
                filnam = "ZUGFeRD-invoice.xml";
            }
            else if (fuktionen.profil.ToUpper().StartsWith("ZUGFERD"))
            {
                filnam = "factur-x.xml";
            }
            else
            {
                filnam = "xrechnung.xml";
            }
            addProperty(prefix + "DocumentType", "INVOICE");
            addProperty(prefix + "DocumentFileName", filnam);
            addProperty(prefix + "Version", "1.0");
            // The generators write the EXTENDED profile.
            addProperty(prefix + "ConformanceLevel", conformanceLevel ?? "EXTENDED");
        }

        private void addProperty(string name, string value)
        {
            org.w3c.dom.Element p = schema.getOwnerDocument().createElement(name);
            org.apache.jempbox.impl.XMLUtil.setStringValue(p, value);
            schema.appendChild(p);
        }
    }
}
