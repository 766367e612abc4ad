// Stand-in (see PDFBox.csproj): namespaces of the Java libraries that 002_PDFA3 only names in `using` lines.
// An empty namespace exists only in the assembly that declares it, so lanrera.csproj compiles this file itself.
namespace org.apache.pdfbox { }
namespace org.apache.pdfbox.exceptions { }
namespace org.apache.pdfbox.pdfparser { }
namespace org.apache.pdfbox.util { }
namespace org.apache.pdfbox.pdmodel.font { }
namespace org.apache.pdfbox.pdmodel.interactive.form { }
namespace org.apache.pdfbox.pdmodel.interactive.annotation { }
namespace org.apache.pdfbox.pdmodel.documentinterchange.logicalstructure { }
namespace org.apache.pdfbox.pdmodel.graphics.optionalcontent { }
namespace javax.xml { }
namespace javax.xml.transform { }
namespace javax.xml.transform.dom { }
namespace javax.xml.transform.stream { }
namespace org.w3c.dom.ls { }
