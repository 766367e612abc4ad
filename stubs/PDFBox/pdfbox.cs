// Stand-in for Apache PDFBox 1.8 (org.apache.pdfbox.*) as 002_PDFA3 calls it: load, change and save a PDF,
// its /Info and /Metadata, and embedded files (/Names /EmbeddedFiles, file specifications, /AF) with PDFsharp.
// Load errors come out as java.io.IOException, as the callers expect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;
using org.apache.pdfbox.cos;
using org.apache.pdfbox.pdmodel.common.filespecification;

namespace org.apache.pdfbox.cos
{
    public interface COSObjectable
    {
        COSBase getCOSObject();
    }

    /// <summary>Any PDF object; references are followed to the object they point at.</summary>
    public class COSBase : COSObjectable
    {
        internal readonly PdfItem item;

        internal COSBase(PdfItem item) { this.item = item; }

        internal static COSBase wrap(PdfItem i)
        {
            if (i is PdfReference r) i = r.Value;
            return i == null ? null : i is PdfDictionary d ? new COSDictionary(d) : i is PdfArray a ? new COSArray(a) : new COSBase(i);
        }

        /// <summary>An object stored in another one: indirect objects by reference.</summary>
        internal PdfItem stored => item is PdfObject o && o.IsIndirect ? o.ReferenceNotNull : item;

        public COSBase getCOSObject() => this;
    }

    public class COSName
    {
        internal readonly string key;

        COSName(string name) { key = "/" + name; }

        /// <summary>
        /// Only these three names exist; PDFBox's COSName has many more constants, plus getPDFName
        /// for any other name.
        /// </summary>
        public static readonly COSName EF = new COSName("EF"), F = new COSName("F"), UF = new COSName("UF");
    }

    public class COSDictionary : COSBase
    {
        internal COSDictionary(PdfDictionary d) : base(d) { }

        internal PdfDictionary dict => (PdfDictionary)item;

        public void setName(string key, string value) => dict.Elements["/" + key] = new PdfName("/" + value);

        public void setString(string key, string value) => dict.Elements["/" + key] = pdfString(value);

        public COSBase getDictionaryObject(COSName key) => wrap(dict.Elements[key.key]);

        /// <summary>
        /// In PDFBox getItem returns an indirect entry unresolved, as a COSObject, while
        /// getDictionaryObject follows it; here both follow references through wrap and give the
        /// same result.
        /// </summary>
        public COSBase getItem(COSName key) => wrap(dict.Elements[key.key]);

        public COSBase getItem(string key) => wrap(dict.Elements["/" + key]);

        /// <summary>
        /// A null value throws here, where PDFBox's setItem removes the key.
        /// </summary>
        public void setItem(COSName key, COSBase value) => dict.Elements[key.key] = value.stored;

        public void setItem(string key, COSBase value) => dict.Elements["/" + key] = value.stored;

        /// <summary>A text string: PDFDocEncoding where it suffices, else UTF-16.</summary>
        internal static PdfString pdfString(string s) =>
            new PdfString(s, s.Any(c => c > 126) ? PdfStringEncoding.Unicode : PdfStringEncoding.PDFDocEncoding);
    }

    public class COSArray : COSBase
    {
        public COSArray() : base(new PdfArray()) { }

        internal COSArray(PdfArray a) : base(a) { }

        public void add(COSObjectable o) => ((PdfArray)item).Elements.Add(o.getCOSObject().stored);
    }
}

namespace org.apache.pdfbox.pdmodel
{
    public class PDDocument
    {
        internal PdfDocument pdf;

        PDDocument(PdfDocument pdf) { this.pdf = pdf; }

        public static PDDocument load(string filename)
        {
            try { return new PDDocument(PdfReader.Open(filename, PdfDocumentOpenMode.Modify)); }
            catch (Exception e) { throw new java.io.IOException("Error loading " + filename + ": " + e.Message, e); }
        }

        /// <summary>Reads the whole stream and closes it.</summary>
        public static PDDocument load(java.io.InputStream input)
        {
            byte[] data = input.readAll();
            try { return new PDDocument(PdfReader.Open(new MemoryStream(data), PdfDocumentOpenMode.Modify)); }
            catch (Exception e) { throw new java.io.IOException("Error loading PDF: " + e.Message, e); }
        }

        public bool isEncrypted() => pdf.SecuritySettings.IsEncrypted;

        public PDDocumentCatalog getDocumentCatalog() => new PDDocumentCatalog(this);

        /// <summary>The new information replaces every entry of the old /Info.</summary>
        public void setDocumentInformation(PDDocumentInformation info)
        {
            pdf.Info.Elements.Clear();
            foreach (var e in info.entries) pdf.Info.Elements[e.Key] = COSDictionary.pdfString(e.Value);
        }

        /// <summary>
        /// Writes the document as it stands. PDFsharp, saving, puts its name into /Info and its own XMP into
        /// /Metadata; an incremental update at the end of the file gives both back their values. PDFsharp saves
        /// a document once, so work goes on with the document read back from what was written.
        /// </summary>
        public void save(string fileName)
        {
            try
            {
                PdfCatalog catalog = pdf.Internals.Catalog;
                var metadata = COSBase.wrap(catalog.Elements["/Metadata"])?.item as PdfObject;
                var info = new List<KeyValuePair<string, PdfItem>>();
                foreach (var e in pdf.Info.Elements) info.Add(e);
                var output = new MemoryStream();
                pdf.Save(output, false);

                pdf.Info.Elements.Clear();
                foreach (var e in info) pdf.Info.Elements[e.Key] = e.Value;
                if (metadata != null) catalog.Elements["/Metadata"] = metadata.ReferenceNotNull;
                appendUpdate(output, catalog, pdf.Info);

                File.WriteAllBytes(fileName, output.ToArray());
                // PDFBox keeps using the same objects after save, but here the document is
                // replaced. Wrappers obtained earlier (COSDictionary, PDEmbeddedFile, file
                // specifications, a name dictionary) still point into the old PdfDocument, so
                // changes made through them no longer reach this one. PDDocumentCatalog is the
                // exception, because it reads pdf anew on each use.
                pdf = PdfReader.Open(new MemoryStream(output.ToArray()), PdfDocumentOpenMode.Modify);
            }
            catch (Exception e) when (!(e is java.io.IOException)) { throw new java.io.IOException(e.Message, e); }
        }

        /// <summary>Appends the objects anew with their cross-reference section and a trailer pointing back (/Prev).</summary>
        void appendUpdate(MemoryStream output, params PdfObject[] objects)
        {
            var latin1 = System.Text.Encoding.GetEncoding(28591);
            string written = latin1.GetString(output.ToArray());
            int startxref = written.LastIndexOf("startxref", StringComparison.Ordinal);
            int trailer = written.LastIndexOf("trailer", startxref, StringComparison.Ordinal);
            string prev = written.Substring(startxref + 9).Trim().Split('\r', '\n')[0];
            string oldTrailer = written.Substring(trailer + 7, startxref - trailer - 7).Trim();

            var offsets = new SortedDictionary<int, long>();
            output.Seek(0, SeekOrigin.End);
            output.Write(new byte[] { (byte)'\n' }, 0, 1);
            foreach (PdfObject o in objects)
            {
                offsets[PdfInternals.GetObjectNumber(o)] = output.Position;
                pdf.Internals.WriteObject(output, o);
            }
            long xref = output.Position;
            var text = new System.Text.StringBuilder("xref\n");
            foreach (var o in offsets) text.Append(o.Key).Append(" 1\n").Append(o.Value.ToString("D10")).Append(" 00000 n\r\n");
            text.Append("trailer\n<</Prev ").Append(prev).Append(oldTrailer.Substring(2)).Append("\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            byte[] b = latin1.GetBytes(text.ToString());
            output.Write(b, 0, b.Length);
        }

        public void close() => pdf.Close();
    }

    public class PDDocumentCatalog
    {
        internal readonly PDDocument doc;

        internal PDDocumentCatalog(PDDocument doc) { this.doc = doc; }

        internal PdfCatalog catalog => doc.pdf.Internals.Catalog;

        public void setMetadata(common.PDMetadata meta) => catalog.Elements["/Metadata"] = meta.stream.ReferenceNotNull;

        public COSDictionary getCOSDictionary() => new COSDictionary(catalog);

        public void setNames(PDDocumentNameDictionary names) => catalog.Elements["/Names"] = names.dict.ReferenceNotNull;
    }

    public class PDDocumentInformation
    {
        /// <summary>
        /// Only Producer and Author can be set and nothing can be read back, unlike PDFBox's class,
        /// which also has title, subject, dates and getters.
        /// </summary>
        internal readonly Dictionary<string, string> entries = new Dictionary<string, string>();

        public void setProducer(string producer) => entries["/Producer"] = producer;

        public void setAuthor(string author) => entries["/Author"] = author;
    }

    /// <summary>The catalog's /Names dictionary.</summary>
    public class PDDocumentNameDictionary
    {
        readonly PDDocumentCatalog catalog;
        internal PdfDictionary dict;

        public PDDocumentNameDictionary(PDDocumentCatalog catalog)
        {
            this.catalog = catalog;
            dict = (COSBase.wrap(catalog.catalog.Elements["/Names"]) as COSDictionary)?.dict;
        }

        /// <summary>The /EmbeddedFiles name tree, or null when the PDF has none.</summary>
        public PDEmbeddedFilesNameTreeNode getEmbeddedFiles()
        {
            var tree = dict == null ? null : COSBase.wrap(dict.Elements["/EmbeddedFiles"]) as COSDictionary;
            return tree == null ? null : new PDEmbeddedFilesNameTreeNode(tree.dict);
        }

        public void setEmbeddedFiles(PDEmbeddedFilesNameTreeNode tree)
        {
            PdfDocument pdf = catalog.doc.pdf;
            if (dict == null)
            {
                dict = new PdfDictionary(pdf);
                pdf.Internals.AddObject(dict);
            }
            dict.Elements["/EmbeddedFiles"] = tree.writeTo(pdf).ReferenceNotNull;
        }
    }

    /// <summary>A name tree of embedded files: name to file specification.</summary>
    public class PDEmbeddedFilesNameTreeNode
    {
        PdfDictionary dict;
        java.util.Map names;

        public PDEmbeddedFilesNameTreeNode() { }

        internal PDEmbeddedFilesNameTreeNode(PdfDictionary dict) { this.dict = dict; }

        /// <summary>Every name the tree holds, its /Kids included, in the tree's order; null for a new node.</summary>
        public java.util.Map getNames()
        {
            // PDFBox's getNames gives only this node's own /Names, and null for a node that has
            // only /Kids; this one gathers the whole tree. Until setNames is called, each call
            // builds a new map, so changes to that map are kept only by passing it to setNames.
            if (names != null || dict == null) return names;
            var map = new java.util.HashMap();
            collect(dict, map);
            return map;
        }

        static void collect(PdfDictionary node, java.util.Map map)
        {
            var pairs = COSBase.wrap(node.Elements["/Names"]) as COSArray;
            if (pairs != null)
            {
                var items = ((PdfArray)pairs.item).Elements;
                for (int i = 0; i + 1 < items.Count; i += 2)
                {
                    var spec = COSBase.wrap(items[i + 1]) as COSDictionary;
                    if (items[i] is PdfString name && spec != null) map.put(name.Value, new PDComplexFileSpecification(spec.dict));
                }
            }
            if (COSBase.wrap(node.Elements["/Kids"]) is COSArray kids)
                foreach (PdfItem kid in ((PdfArray)kids.item).Elements)
                    if (COSBase.wrap(kid) is COSDictionary k) collect(k.dict, map);
        }

        public void setNames(java.util.Map names) { this.names = names; }

        /// <summary>Writes the names as one sorted /Names array (a name tree must be sorted).</summary>
        internal PdfDictionary writeTo(PdfDocument pdf)
        {
            if (dict == null)
            {
                dict = new PdfDictionary(pdf);
                pdf.Internals.AddObject(dict);
            }
            if (names == null) return dict;
            var array = new PdfArray(pdf);
            foreach (string name in names.keySet().toArray().Cast<string>().OrderBy(n => n, StringComparer.Ordinal))
            {
                PdfDictionary spec = ((PDComplexFileSpecification)names.get(name)).dict;
                if (!spec.IsIndirect) pdf.Internals.AddObject(spec);
                array.Elements.Add(COSDictionary.pdfString(name));
                array.Elements.Add(spec.ReferenceNotNull);
            }
            dict.Elements.Remove("/Kids");
            dict.Elements.Remove("/Limits");
            dict.Elements["/Names"] = array;
            return dict;
        }
    }
}

namespace org.apache.pdfbox.pdmodel.common
{
    /// <summary>The catalog's XMP metadata stream.</summary>
    public class PDMetadata
    {
        internal readonly PdfDictionary stream;

        public PDMetadata(PDDocument doc)
        {
            stream = new PdfDictionary(doc.pdf);
            stream.Elements["/Type"] = new PdfName("/Metadata");
            stream.Elements["/Subtype"] = new PdfName("/XML");
            doc.pdf.Internals.AddObject(stream);
        }

        public void importXMPMetadata(org.apache.jempbox.xmp.XMPMetadata xmp)
        {
            byte[] packet = xmp.asByteArray();
            if (stream.Stream == null) stream.CreateStream(packet);
            else stream.Stream.Value = packet;
        }
    }
}

namespace org.apache.pdfbox.pdmodel.common.filespecification
{
    public class PDComplexFileSpecification : COSObjectable
    {
        internal readonly PdfDictionary dict;

        public PDComplexFileSpecification()
        {
            dict = new PdfDictionary();
            dict.Elements["/Type"] = new PdfName("/Filespec");
        }

        internal PDComplexFileSpecification(PdfDictionary dict) { this.dict = dict; }

        public void setFile(string file) => dict.Elements["/F"] = COSDictionary.pdfString(file);

        public COSDictionary getCOSDictionary() => new COSDictionary(dict);

        public COSBase getCOSObject() => getCOSDictionary();

        public void setEmbeddedFile(PDEmbeddedFile file)
        {
            // PDFBox keeps an existing /EF and sets only its /F entry; here /EF is replaced by a
            // new dictionary, so a /UF or any other entry in it is dropped, and a null file
            // throws.
            var ef = new PdfDictionary();
            ef.Elements["/F"] = file.stream.ReferenceNotNull;
            dict.Elements["/EF"] = ef;
        }

        /// <summary>The stream under /EF /F (or /UF), or null.</summary>
        public PDEmbeddedFile getEmbeddedFile()
        {
            var ef = COSBase.wrap(dict.Elements["/EF"]) as COSDictionary;
            var file = ef == null ? null : (COSBase.wrap(ef.dict.Elements["/F"]) ?? COSBase.wrap(ef.dict.Elements["/UF"])) as COSDictionary;
            return file == null ? null : new PDEmbeddedFile(file.dict);
        }
    }

    /// <summary>An embedded file stream with its /Params.</summary>
    public class PDEmbeddedFile
    {
        internal readonly PdfDictionary stream;

        public PDEmbeddedFile(PDDocument doc, java.io.InputStream input)
        {
            stream = new PdfDictionary(doc.pdf);
            stream.Elements["/Type"] = new PdfName("/EmbeddedFile");
            stream.CreateStream(input.readAll());
            doc.pdf.Internals.AddObject(stream);
        }

        internal PDEmbeddedFile(PdfDictionary stream) { this.stream = stream; }

        PdfDictionary param
        {
            get
            {
                var p = COSBase.wrap(stream.Elements["/Params"]) as COSDictionary;
                if (p != null) return p.dict;
                var d = new PdfDictionary();
                stream.Elements["/Params"] = d;
                return d;
            }
        }

        /// <summary>The MIME type as the /Subtype name; an empty one writes none.</summary>
        public void setSubtype(string mimeType)
        {
            if (string.IsNullOrEmpty(mimeType)) stream.Elements.Remove("/Subtype");
            else stream.Elements["/Subtype"] = new PdfName("/" + mimeType);
        }

        public void setSize(int size) => param.Elements["/Size"] = new PdfInteger(size);

        public void setCreationDate(java.util.Calendar date) => param.Elements["/CreationDate"] = pdfDate(date);

        public void setModDate(java.util.Calendar date) => param.Elements["/ModDate"] = pdfDate(date);

        static PdfString pdfDate(java.util.Calendar c)
        {
            TimeSpan o = c.time.Offset;
            return new PdfString(c.time.ToString("'D:'yyyyMMddHHmmss", CultureInfo.InvariantCulture)
                + (o < TimeSpan.Zero ? "-" : "+") + o.ToString("hh", CultureInfo.InvariantCulture) + "'" + o.ToString("mm", CultureInfo.InvariantCulture) + "'");
        }

        /// <summary>The file's bytes, filters (e.g. Flate) undone.</summary>
        public byte[] getByteArray() => stream.Stream?.UnfilteredValue ?? new byte[0];
    }
}
