/*
 * Reads a line-based ASCII input file, hands it to one of three converter classes to produce
 * invoice XML, and embeds that XML, plus any extra documents, into a PDF that gets PDF/A-3 XMP
 * metadata. Nearly all state is static and shared: loadPDFA3 sets doc; makeDocPDFA3compliant,
 * PDFattachZugferdFile and PDFAttachGenericFile change it; export writes it. umwandeln sets profil
 * and format, and the attach methods read them, so a PDF must be loaded before anything is
 * attached or saved. Results can also be packed into password-protected zip files. showzugferd
 * goes the other way and reads invoice data back out of an XML or PDF file. Errors are appended to
 * error.log in the working directory, and several of them end the process with
 * Environment.Exit(0).
 */
using System;
using System.Linq;
using System.Collections;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using org.apache.pdfbox.pdmodel.common.filespecification;
using org.apache.pdfbox.cos;
using org.apache.jempbox.xmp.pdfa;
using org.apache.jempbox.xmp;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.pdmodel.common;
using org.apache.pdfbox.pdmodel.interactive.annotation;
using org.apache.pdfbox.util;
using Ionic.Zip;
using Microsoft.Win32;


namespace PDFA3
{
    /// <summary>
    /// All members are static, so every field keeps its value from one call to the next within the
    /// process.
    /// </summary>
    class fuktionen
    {
        /// <summary>
        /// The one PDF that the load, metadata, attach and export methods work on; each load
        /// replaces it.
        /// </summary>
        private static org.apache.pdfbox.pdmodel.PDDocument doc;
        /// <summary>
        /// Written into the PDF/A identification schema together with part 3 in
        /// makeDocPDFA3compliant.
        /// </summary>
        private static string conformanceLevel = "U";
        /// <summary>
        /// Appended to the producer name in the document information and the XMP PDF schema.
        /// </summary>
        private static string versionStr = "2.3.0";
        private static readonly string _byteOrderMarkUtf8 = Encoding.UTF8.GetString(Encoding.UTF8.GetPreamble());

        /// <summary>
        /// format is derived from profil in umwandeln ("1", "2", "3" or "211"), and
        /// PDFattachZugferdFile uses both to pick the embedded file name and whether to attach at
        /// all.
        /// </summary>
        public static string format = "", profil = "";
        /// <summary>
        /// Receives the target name in convert when that name ends in ".xml".
        /// </summary>
        public static string ausgabedat = "";
        public static string asciidatei = "";
        public static string zippassw = "";
        /// <summary>
        /// Paths of extra documents that umwandeln embeds after the invoice XML; it is cleared at
        /// the start of each input file.
        /// </summary>
        public static java.util.ArrayList adddoc = new java.util.ArrayList();

        /// <summary>
        /// Win32 ini-file functions; IniReadValue wraps the reader for the ini file in the working
        /// directory.
        /// </summary>
        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section,
                 string key, string def, StringBuilder retVal,
            int size, string filePath);
   

        /// <summary>
        /// Builds a new string one character at a time, replacing characters from the control range
        /// with the German umlauts the code pairs with them, "á" with "ß", three quote forms with
        /// an apostrophe, and the pair "Ã"+"Ÿ" with "ß"; all other characters are copied as they
        /// are.
        /// </summary>
        public static string oem2ansi(String input)
        {
            String retstr = "";
            for (int i = 0; i < input.Length; i++)
            {
                String s = input.Substring(i, 1);
                Char[] ch = new Char[1];
                try
                {
                    // Looks one character ahead for the "Ã" case; at the last character Substring
                    // throws, the catch swallows it, and ch keeps its default '\0'.
                    ch = input.Substring(i + 1, 1).ToCharArray();
                }
                catch {  }
                if (s.Contains(Convert.ToChar('\u008E')) ||
                    s.Contains(Convert.ToChar('\u0099')) ||
                    s.Contains(Convert.ToChar('\u009A')) ||
                    s.Contains(Convert.ToChar('\u0084')) ||
                    s.Contains(Convert.ToChar('\u0094')) ||
                    s.Contains(Convert.ToChar('\u0081')) || s.Contains("á")
                    )
                {
                    if (s.Contains(Convert.ToChar('\u008E')))
                    {
                        retstr += "Ä";
                    }
                    else if (s.Contains(Convert.ToChar('\u0099')))
                    {
                        retstr += "Ö";
                    }
                    else if (s.Contains(Convert.ToChar('\u009A')))
                    {
                        retstr += "Ü";
                    }
                    else if (s.Contains(Convert.ToChar('\u0084')))
                    {
                        retstr += "ä";
                    }
                    else if (s.Contains(Convert.ToChar('\u0094')))
                    {
                        retstr += "ö";
                    }
                    else if (s.Contains(Convert.ToChar('\u0081')))
                    {
                        retstr += "ü";
                    }
                    else if (s.Contains("á")) {
                        retstr += "ß";
                    }
                    else { }
                }
                else if (s.Contains(Convert.ToChar('\u0091')) || s.Contains(Convert.ToChar('\u0092')) || s.Contains("’")
                    )
                {
                    retstr += "'";
                }
                else if (s.Contains(Convert.ToChar('Ã')))
                {
                    // Example: "Ã" followed by "Ÿ" appends "ß", and the i++ below skips the "Ÿ".
                    // Any other follower hits i-- and i++, which cancel out, so the "Ã" itself is
                    // dropped and the follower is handled on the next pass.
                    if (ch[0].Equals(Convert.ToChar('Ÿ')))
                    {
                        retstr += "ß";
                    }
                    else
                    {
                        i--;
                    }
                    i++;
                }
                else
                {
                    retstr += s;
                }
            }

            return retstr;
        }

        /// <summary>
        /// With no PDF name given, the name comes from the input's 00F lines; because every
        /// matching line overwrites file1, the last 00F line wins. A single input, or each file
        /// matched by a wildcard, then goes to umwandeln.
        /// </summary>
        public static void convert(string file1,string ascii,string currentDir)
        {
            asciidatei = ascii;
            pdftoa3 p3 = new pdftoa3();

            String line = "";
            if (file1.Equals(""))
            {
                if (ascii.Contains("*"))
                {
                    // The part after the last separator selects the folder's files, e.g. "*.asc".
                    // Without a folder part, the folder is the working directory.
                    int ordnerende = ascii.LastIndexOfAny(new[] { '\\', '/' });
                    String path = ordnerende < 0 ? "." : ascii.Substring(0, ordnerende);
                    DirectoryInfo di = new DirectoryInfo(path);
                    // The pattern after the separator is passed to GetFiles, so "in\*.asc" reads
                    // every .asc file in the folder "in".
                    FileInfo[] files = di.GetFiles(ascii.Substring(ordnerende + 1));
                    foreach (FileInfo fi in files)
                    {
                        using (StreamReader st = new StreamReader(path + "\\" + fi.Name, Encoding.Default, false))
                        {
                            while ((line = st.ReadLine()) != null)
                            {
                                // The first three characters are the record tag; the rest,
                                // trimmed, is the PDF path.
                                if (line.StartsWith("00F"))
                                {
                                    file1 = line.Substring(3).Trim();
                                }
                            }
                        }
                        // umwandeln opens the file in its folder. If a file has no 00F line, file1
                        // keeps the value found in the previous file.
                        ascii = path + "\\" + fi.Name;
                        umwandeln(ascii, file1, currentDir);
                    }
                }
                else
                {
                    // A missing file is left to umwandeln, which logs it.
                    if (File.Exists(ascii))
                    using (StreamReader st = new StreamReader(ascii, Encoding.Default, false))
                    {
                        while ((line = st.ReadLine()) != null)
                        {
                            if (line.StartsWith("00F"))
                            {
                                // With no 00F line, file1 stays "", so umwandeln sees only the
                                // folder and skips embedding.
                                file1 = line.Substring(3).Trim();
                            }
                        }
                    }
                    umwandeln(ascii, file1, currentDir);
                }
            }
            else
            {
                // An ".xml" target is recorded in ausgabedat and is still passed on as file1.
                if (file1.EndsWith(".xml")) {
                    ausgabedat = file1;
                }
                else if (file1.Equals("")) {
                    StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                    sw1.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Erstellung. Das PDF-Dokument fehlt!");
                    sw1.Close();
                    Environment.Exit(0);
                }
                umwandeln(ascii, file1, currentDir);
            }
            
        }


        /// <summary>
        /// Runs one input file end to end. It reads the profile and the UBL switch, picks a
        /// converter by format, zips output where asked, prepares the PDF, embeds the XML, saves,
        /// and then embeds each extra document. A missing or unreadable input is logged, and the
        /// method returns before any converter runs.
        /// </summary>
        public static void umwandeln(string ascii, string file1,string currentDir)
        {
            String line = "";
            // The ini value is only the default; a 00B line in the input overrides it.
            string ubl = IniReadValue("general", "ubl");
            // Each file starts without the previous file's documents, profile, zip password and zip switch.
            adddoc.Clear();
            profil = zippassw = "";
            asc2zugferd211.auszip = false;

            try
            {

                using (StreamReader st = new StreamReader(ascii, Encoding.Default, false))
                {
                    line = "";
                    while ((line = st.ReadLine()) != null)
                    {
                        // Removes a fixed three-character prefix that can stand in front of the
                        // first line, then trims, so the tag test below still matches.
                        if(line.StartsWith("ï»¿"))
                        {
                            line = line.Substring(3).Trim();
                        }
                        if (line.StartsWith("00B"))
                        {


                            // Only the value "ubl" (any case) selects UBL; any other 00B value
                            // sets "nein", even when the ini said "ja".
                            if (line.Substring(3).Trim().ToLower().Equals("ubl"))
                            {

                                ubl = "ja";
                            }
                            else ubl = "nein";

                        }
                        if (line.StartsWith("00P"))
                        {
                            profil = line.Substring(3).Trim();
                            // Reading stops at the first 00P line, so a 00B line placed after it
                            // is never seen.
                            break;
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                sw1.WriteLine(DateTime.Now.ToString() + ": Datei " + ascii + " konnte nicht gefunden werden.");
                sw1.Close();
                return;
            }
            catch (Exception e1) {
                StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                sw1.WriteLine(DateTime.Now.ToString() + ": Fehler - " + e1.ToString());
                sw1.Close();                
                return;
            }
            // The first matching test decides. Examples: "ZUGFERD100" gives "1", a profile ending
            // in "200" gives "2", one ending in "3" gives "3", and one ending in "211" or "22"
            // gives "211". Any other profile, including one starting with "xrechnung" that none of
            // the suffixes match, also ends up as "211".
            if (profil.EndsWith("211") || profil.EndsWith("22"))
            {
                format = "211";
            }
            else if (profil.EndsWith("200"))
            {
                format = "2";
            }
            else if (profil.EndsWith("100"))
            {
                format = "1";
            }
            else if (profil.EndsWith("3"))
            {
                format = "3";
            }
            else if (profil.ToLower().StartsWith("xrechnung"))
            { format = "211"; }
            else {
                format = "211";
            }

          

            // An empty currentDir means the process working directory, both for the converter and
            // for resolving a bare PDF name below.
            if (currentDir.Equals(""))
            {
                currentDir = System.Environment.CurrentDirectory;
            }

            String xmlfile = "";
            // Formats "211" and "3" go to asc2zugferd3 when UBL is on and to asc2zugferd211
            // otherwise; format "2" always goes to asc2zugferd211 and format "1" to asc2zugferd.
            // The return value is the path of the written XML, or "" when no XML was produced.
            if (format.Equals("211"))
            {
                if (ubl.ToLower().Equals("ja"))
                {
                    xmlfile = asc2zugferd3.start(currentDir, ascii);
                }
                else
                {
                    xmlfile = asc2zugferd211.start(currentDir, ascii);
                }
            }
            else if (format.Equals("2"))
            {
                xmlfile = asc2zugferd211.start(currentDir, ascii);
            }
            else if (format.Equals("3"))
            {
                if (ubl.ToLower().Equals("ja"))
                {
                    xmlfile = asc2zugferd3.start(currentDir, ascii);
                }
                else
                {
                    xmlfile = asc2zugferd211.start(currentDir, ascii);
                }
            }
            else
            {
                xmlfile = asc2zugferd.start(currentDir, ascii);
            }

            // Whether the converter that ran wants its XML embedded into a PDF.
            bool pdfa = format.Equals("1") ? asc2zugferd.pdfa : ubl.ToLower().Equals("ja") && !format.Equals("2") ? asc2zugferd3.pdfa : asc2zugferd211.pdfa;

            // auszip and zippassw were reset before the converter ran, so only values set during
            // this file's conversion take effect here.
            if (asc2zugferd211.auszip)
            {
                using (ZipFile zipFile = new Ionic.Zip.ZipFile())
                {
                    // The zip is named from the current time down to hundredths of a second and
                    // written into the working directory.
                    string ausname = System.Environment.CurrentDirectory + "\\" + System.DateTime.Now.ToString("yyyyMMddHHmmssff") + ".zip";
                    if (!zippassw.Equals(""))
                    {
                        zipFile.Password = zippassw;
                    }
                    // Each attachment is copied into the working directory because AddFile with a
                    // bare name resolves relative to it. The entry is stored without folders. Save
                    // runs after every add, then the copy is removed. An attachment already in the
                    // working directory is neither copied nor removed.
                    foreach (string att in asc2zugferd211.document)
                    {
                        bool kopie = !Path.GetFullPath(att).Equals(Path.GetFullPath(Path.GetFileName(att)), StringComparison.OrdinalIgnoreCase);
                        if (kopie) File.Copy(att, System.Environment.CurrentDirectory + "\\" + Path.GetFileName(att));
                        zipFile.AddFile(Path.GetFileName(att));
                        zipFile.Save(ausname);
                        if (kopie) File.Delete(System.Environment.CurrentDirectory + "\\" + Path.GetFileName(att));
                    }
                    asc2zugferd211.document.Clear();
                }
            }
            else if (!xmlfile.Equals("") && profil.ToLower().StartsWith("xrechnung") && !zippassw.Equals(""))
            {

                using (ZipFile zipFile = new Ionic.Zip.ZipFile())
                {
                    string ausname = System.Environment.CurrentDirectory + "\\" + System.DateTime.Now.ToString("yyyyMMddHHmmssff") + ".zip";
                    if (!zippassw.Equals(""))
                    {
                        zipFile.Password = zippassw;
                    }
                    // The XML is added from where it was written, without its folders.
                    zipFile.AddFile(xmlfile, "");
                    zipFile.Save(ausname);
                }

            }

            // Example: "rechnung.pdf" with currentDir "C:\out" becomes "C:\out\rechnung.pdf". An
            // empty name becomes "C:\out\", whose trailing backslash is what the test below
            // checks.
            if (!file1.Contains("\\"))
            {
                file1 = currentDir + "\\" + file1;
            }

            // With no ini file, or with a3=ja, the PDF is loaded and given PDF/A-3 XMP metadata,
            // including the ZUGFeRD schemas, before anything is attached.
            if (!System.IO.File.Exists(Environment.CurrentDirectory + "\\lanrera.ini") || IniReadValue("general", "a3").Equals("ja")) {
                PDFmakeA3compliant(file1, "lanrera GmbH", Environment.UserName, true);
            }

            // Without a named PDF, file1 is only the folder, and the XML stays as written.
            if (!xmlfile.Equals("") && pdfa && !file1.EndsWith("\\"))
            {

                // The XML is held in memory and its file removed, so only the embedded copy
                // remains; if the delete fails, the file stays and nothing is logged.
                Byte[] data = System.IO.File.ReadAllBytes(xmlfile);
                try
                {
                    System.IO.File.Delete(xmlfile);
                }
                catch(Exception er)
                {
                }

                // With a3=nein the PDF is loaded as it is, without the metadata step above.
                if (IniReadValue("general", "a3").Equals("nein")) {
                    loadPDFA3(file1);
                }

                // An empty name lets PDFattachZugferdFile choose the standard attachment name from
                // format and profil.
                PDFattachZugferdFile(data, "");

                try
                {
                    // Only ZUGFeRD profiles save the PDF here; for other profiles it is written
                    // only by the extra-document loop below, if that loop runs.
                    if (profil.ToLower().StartsWith("zugferd"))
                    {
                        export(file1);
                    }
                }
                catch (Exception e2)
                {
                    StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                    sw1.WriteLine(DateTime.Now.ToString() + ": Fehler beim Speichern des PDFs - " + e2.ToString());
                    sw1.Close();
                }


                // The password-protected zip holds the saved PDF under its bare name.
                if (!zippassw.Equals(""))
                {
                    using (ZipFile zipFile = new Ionic.Zip.ZipFile())
                    {
                        string ausname = System.Environment.CurrentDirectory + "\\" + System.DateTime.Now.ToString("yyyyMMddHHmmssff") + ".zip";
                        if (!zippassw.Equals(""))
                        {
                            zipFile.Password = zippassw;
                        }
                        // The PDF is added from its folder, without its folders.
                        zipFile.AddFile(file1, "");
                        zipFile.Save(ausname);
                    }
                }


                // Each extra document switches profil to "PDF", so PDFattachZugferdFile takes its
                // generic branch, and the PDF is saved after every single attachment. profil stays
                // "PDF" for the rest of this file. One unreadable file logs an error and ends
                // the whole run.
                foreach (string f in adddoc)
                {
                    try
                    {
                        Byte[] dataadd = System.IO.File.ReadAllBytes(f);
                        profil = "PDF";
                        PDFattachZugferdFile(dataadd, f);
                        export(file1);

                    }
                    catch (Exception e2)
                    {
                        StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                        sw1.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Einbindung eines externen Dokumentes: '" + f + "' konnte nicht gefunden werden.");
                        sw1.Close();
                        System.Environment.Exit(0);
                    }
                }


       
            }



        }
    

        /// <summary>
        /// Loads the named PDF into doc and adds the metadata; the returned catalog belongs to doc.
        /// </summary>
        public static PDDocumentCatalog PDFmakeA3compliant(string filename, string producer,
              string creator, bool attachZugferdHeaders)
        {
            loadPDFA3(filename);
            return makeDocPDFA3compliant(producer, creator, attachZugferdHeaders);
        }
        //Dokumentenübergabe an den Konverter

        public static PDDocumentCatalog PDFmakeA3compliant(java.io.InputStream file, string producer,
              string creator, bool attachZugferdHeaders)
        {
            // Copies the whole stream into memory in 1024-byte chunks until read reports end of
            // stream with a negative count.
            java.io.ByteArrayOutputStream ret = new java.io.ByteArrayOutputStream();
            byte[] buffer = new byte[1024];
            int length = 0;
            while (!((length = file.read(buffer)) < 0))
                ret.write(buffer, 0, length);
            byte[] data = ret.toByteArray();

            java.io.InputStream padfIs = new java.io.ByteArrayInputStream(data);
            java.io.InputStream padfIs2 = new java.io.ByteArrayInputStream(data);

            // doc is loaded from a fresh in-memory stream over the copied bytes.
            loadPDFA3(padfIs2);
            return makeDocPDFA3compliant(producer, creator, attachZugferdHeaders);
        }

        /// <summary>
        /// Attaches a new XMP metadata stream to the catalog with PDF/A identification (part 3,
        /// conformance "U"), Dublin Core creator, basic creator tool and creation date, and PDF
        /// producer. The document information dictionary is replaced by a new one holding only
        /// producer and author. Example: producer "X" gives the producer string "X Version: 2.3.0".
        /// </summary>
        private static PDDocumentCatalog makeDocPDFA3compliant(string producer, string creator,
                bool attachZugferdHeaders)
        {
            String producerStr = producer + " Version: " + versionStr;

            try
            {
                // Throws when the previous load failed and doc is null; that lands in the catch
                // below, which ends the process.
                PDDocumentCatalog cat = doc.getDocumentCatalog();
               
                PDMetadata a = new PDMetadata(doc);
                cat.setMetadata(a);

                XMPMetadata metadata = new XMPMetadata();

                XMPSchemaPDFAId pdfaSchema = new XMPSchemaPDFAId(metadata);
                // An empty about attribute is set on each schema added here.
                pdfaSchema.setAbout("");
                metadata.addSchema(pdfaSchema);

                XMPSchemaDublinCore dc = metadata.addDublinCoreSchema();
                dc.addCreator(creator);
                dc.setAbout("");

                XMPSchemaBasic xmpBasic = metadata.addBasicSchema();
                xmpBasic.setAbout("");
                xmpBasic.setCreatorTool(creator);
                xmpBasic.setCreateDate(java.util.Calendar.getInstance());

                PDDocumentInformation PDDocInfo = new PDDocumentInformation();

                PDDocInfo.setProducer(producerStr);
                PDDocInfo.setAuthor(creator);
                doc.setDocumentInformation(PDDocInfo);
                XMPSchemaPDF pdfSchema = metadata.addPDFSchema();
                pdfSchema.setProducer(producerStr);

            
                pdfSchema.setAbout("");

                pdfaSchema.setConformance(conformanceLevel);
                pdfaSchema.setPart(new java.lang.Integer(3));



                if (attachZugferdHeaders)
                {
                    // Adds the ZUGFeRD schema and the PDF/A extension schema that describes it.
                    addZugferdXMP(metadata);
                }

                // The XMP object only takes effect once it is serialized into the metadata stream
                // set on the catalog above.
                a.importXMPMetadata(metadata);

                return cat;
            }
            catch (Exception a)
            {

                // The message is logged only for ZUGFeRD profiles, but every failure ends the
                // process.
                if (profil.ToLower().StartsWith("zugferd"))
                {
                    StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                    sw1.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Erstellung. PDF Dokument defekt oder es konnte nicht gefunden werden");
                    sw1.Close();
                }
                System.Environment.Exit(0);
                return null;
            }
        }

        /// <summary>
        /// An encrypted PDF ends the process. On an IOException, doc is null, so no earlier
        /// document is edited in its place.
        /// </summary>
        public static void loadPDFA3(string filename)
        {
            try
            {
                doc = PDDocument.load(filename);
                if (doc.isEncrypted())
                {
                    StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                    sw1.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Erstellung. Das PDF-Dokument ist schreibgeschützt");
                    sw1.Close();
                    Environment.Exit(0);
                }
            }
            catch (java.io.IOException es)
            {
                doc = null;
                if (profil.ToLower().StartsWith("zugferd"))
                {
                    StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                    sw1.WriteLine(DateTime.Now.ToString() + ": Fehler - " + es.toString());
                    sw1.Close();
                }
            }
        }

        /// <summary>
        /// On an IOException the error is always logged, and doc keeps whatever document it held
        /// before.
        /// </summary>
        public static void loadPDFA3(java.io.InputStream file)
        {
            try
            {
                  doc = PDDocument.load(file);
            }
            catch (java.io.IOException es)
            {
                StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                sw1.WriteLine(DateTime.Now.ToString() + ": Fehler - " + es.toString());
                sw1.Close();
            }
        }

        /// <summary>
        /// Both schemas get an empty about attribute, like the others built in
        /// makeDocPDFA3compliant.
        /// </summary>
        private static void addZugferdXMP(XMPMetadata metadata)
        {
            XMPSchemaZugferd zf = new XMPSchemaZugferd(metadata, null);
            zf.setAbout("");
            metadata.addSchema(zf);

            pdftoa3.XMPSchemaPDFAExtensions xspe = new pdftoa3.XMPSchemaPDFAExtensions(metadata);
            xspe.setAbout("");
            metadata.addSchema(xspe);
        }

        /// <summary>
        /// Writes doc to the given path; a PDF must already be loaded.
        /// </summary>
        public static void export(string ZUGFeRDfilename)
        {
            doc.save(ZUGFeRDfilename);
        }


        /// <summary>
        /// Embeds one block of bytes into doc. With an empty filename, the invoice XML is stored
        /// under a standard name, but only when the converter's message type is "INVOIC". A named
        /// file is stored only when profil is "PDF".
        /// </summary>
        public static void PDFattachZugferdFile(byte[] zugferdData,string filename)
        {
            // Bytes shorter than three throw an IndexOutOfRangeException at the test below.
            if (zugferdData == null)
            {
                return;
            }
            // Drops a leading UTF-8 byte order mark so the embedded XML starts with its first real
            // character.
            if (zugferdData[0] == 0xEF &&
                zugferdData[1] == 0xBB &&
                zugferdData[2] == 0xBF)
            {
                zugferdData = zugferdData.Skip(3).ToArray();
            }

            String desc = "";
            String filnam = "";
            // The later block overrides the earlier one for every format, so the result is: "211"
            // or "3" give "factur-x.xml" when profil starts with "ZUGFERD" in any case, else
            // "xrechnung.xml"; "2" gives "zugferd-invoice.xml"; "1" gives "ZUGFeRD-invoice.xml"
            // with asc2zugferd's message type.
            if (filename.Equals(""))
            {
                if (format.Equals("211"))
                {
                    if (profil.ToUpper().StartsWith("ZUGFERD"))
                    {
                        filnam = "factur-x.xml";
                    }
                    else {
                        filnam = "xrechnung.xml";
                    }
                    desc = asc2zugferd211.nachrart;
                }
                else if (format.Equals("2"))
                {
                    filnam = "zugferd-invoice.xml";
                    desc = asc2zugferd211.nachrart;
                }
                else
                {

                    if (format.Equals("211")||format.Equals("3"))
                    {
                        if (profil.ToUpper().StartsWith("ZUGFERD"))
                        {
                            filnam = "factur-x.xml";
                        }
                        else
                        {
                            filnam = "xrechnung.xml";
                        }
                        desc = asc2zugferd211.nachrart;
                    }
                    else if (format.Equals("2"))
                    {
                        filnam = "zugferd-invoice.xml";
                        desc = asc2zugferd211.nachrart;
                    }
                    else
                    {
                        filnam = "ZUGFeRD-invoice.xml";
                        desc = asc2zugferd.nachrart;
                    }
                }

                if (format.Equals("211") || format.Equals("3"))
                {
                    if (profil.ToUpper().StartsWith("ZUGFERD"))
                    {
                        filnam = "factur-x.xml";
                    }
                    else {
                        filnam = "xrechnung.xml";
                    }
                    desc = asc2zugferd211.nachrart;
                }
                else if (format.Equals("2"))
                {
                    filnam = "zugferd-invoice.xml";
                    desc = asc2zugferd211.nachrart;
                }
                else if (format.Equals("1")) {
                    filnam = "ZUGFeRD-invoice.xml";
                    desc = asc2zugferd.nachrart;
                }
            }
            else {
                filnam = filename;
            }
            // For named files desc stays "", so this branch is skipped for them.
            if (desc.Equals("INVOIC"))
            {                
                PDFAttachGenericFile(doc, filnam, "Alternative",
                    "Factur-X Rechnung",
                    "text/xml", zugferdData);
            }
            else{
            }

            
            // Extra documents are stored under their file name, which the XML's "#ef=" reference
            // names, with a generic MIME subtype and no description.
            if (profil.Equals("PDF")) {

                PDFAttachGenericFile(doc, Path.GetFileName(filename), "Unspecified","", "application/octet-stream", zugferdData);
                
            }

        }

        /// <summary>
        /// Embeds the bytes as an associated file: a file specification carrying AFRelationship, UF
        /// and Desc, an embedded-file stream with subtype, size and dates, an entry in the
        /// catalog's EmbeddedFiles name tree, and an entry in the catalog's AF array.
        /// </summary>
        public static void PDFAttachGenericFile(PDDocument doc, String filename,
               String relationship, String description, String subType, Byte[] data)
        {

            PDComplexFileSpecification fs = new PDComplexFileSpecification();
            fs.setFile(filename);

            COSDictionary dict = fs.getCOSDictionary();
            dict.setName("AFRelationship", relationship);
            // UF holds the same name as F; PDF/A-3 readers use UF for the Unicode file name.
            dict.setString("UF", filename);
            dict.setString("Desc", description);

            java.io.InputStream uncompressedIS = new java.io.ByteArrayInputStream(data);
            try
            {
                PDEmbeddedFile ef = new PDEmbeddedFile(doc, uncompressedIS);
                ef.setSubtype(subType);
                ef.setSize(data.Length);
                ef.setCreationDate(new java.util.GregorianCalendar());
                ef.setModDate(java.util.Calendar.getInstance());
                fs.setEmbeddedFile(ef);

                dict = fs.getCOSDictionary();

                
                // embedded files are stored in a named tree
                COSDictionary efDictionary = (COSDictionary)(dict.getDictionaryObject(COSName.EF));
                COSBase fDictionary = efDictionary.getItem(COSName.F);
                // Both F and UF in the EF dictionary point to the same embedded stream.
                efDictionary.setItem(COSName.UF, fDictionary);

                PDDocumentNameDictionary namesDictionary = new PDDocumentNameDictionary(
                                  doc.getDocumentCatalog());


                    

                PDEmbeddedFilesNameTreeNode efTree = namesDictionary.getEmbeddedFiles();

                if (efTree == null)
                {
                    efTree = new PDEmbeddedFilesNameTreeNode();
                }

                try
                {
                    // create a new tree node and add the embedded file
                    java.util.Map namesMap = new java.util.HashMap();
                    // Existing entries are copied into the new map, so earlier attachments stay; a
                    // second file with the same name replaces the first entry.
                    java.util.Map oldNames = efTree.getNames();
                    if (oldNames != null)
                        namesMap.putAll(oldNames);
                    namesMap.put(filename, fs);
                    efTree.setNames(namesMap);
                    namesDictionary.setEmbeddedFiles(efTree);
                    doc.getDocumentCatalog().setNames(namesDictionary);
               

                    // Earlier attachments stay in the AF array because it is read back from the
                    // catalog and extended.
                    COSArray array = (COSArray)(doc.getDocumentCatalog().getCOSDictionary().getItem("AF"));
                    if (array == null)
                    {
                        array = new COSArray();
                    }
                    array.add(fs);

                    COSDictionary cosDoc = doc.getDocumentCatalog().getCOSDictionary();

                    COSArray cosArray = new COSArray();
                    cosArray.add(fs.getCOSDictionary());
                    // This single-entry array is replaced by the next line, so AF ends up as the
                    // earlier entries plus fs.
                    cosDoc.setItem("AF", cosArray);

                    doc.getDocumentCatalog().getCOSDictionary().setItem("AF", array);

                }
                catch (Exception e)
                {
                    // A failure while updating the name tree or AF is logged, and processing goes
                    // on.
                    StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                    sw1.WriteLine(DateTime.Now.ToString() + ": Fehler beim Hinzufügen eines Dokuments in das PDF");
                    sw1.Close();
                }
            }
            catch(Exception e)
            {
                // A failure while building the embedded file ends the process only for ZUGFeRD
                // profiles; for other profiles it passes without a log entry.
                if (profil.ToLower().StartsWith("zugferd"))
                {
                    StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                    sw1.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Erstellung. Das PDF-Dokument konnte nicht gefunden werden");
                    sw1.Close();
                    System.Environment.Exit(0);
                }

            }

        }



        /// <summary>
        /// Reads one key from the ini file in the working directory; a missing file or key yields
        /// "", and values are cut at 254 characters.
        /// </summary>
        public static string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(255);
            int i = GetPrivateProfileString(Section, Key, "", temp, 255, Environment.CurrentDirectory + "\\lanrera.ini");
            return temp.ToString();

        }



        /// <summary>
        /// Picks field plus from a '+'-separated line and, when that field contains ':', part dblp
        /// of it, then strips one trailing apostrophe. Example: "AB+CD+EF:GH'" with plus 2 and dblp
        /// 1 gives "EF:GH'", then "GH'", then "GH". With plus 5 the code falls back to field 1,
        /// giving "CD".
        /// </summary>
        public static String deg(String line, int plus, int dblp)
        {
            String tmp = "";
            string[] tm1 = line.Split('+');
            try
            {
                tmp = tm1[plus];
            }
            catch (IndexOutOfRangeException ie)
            {
                // A line without any '+' has only field 0, so this fallback throws as well.
                tmp = tm1[1];
            }
            if (tmp.Contains(":"))
            {
                tm1 = tmp.Split(':');
                try
                {
                    tmp = tm1[dblp];
                }
                catch (IndexOutOfRangeException ie)
                {
                    // A missing part yields "" rather than the whole field.
                    tmp = "";
                }
            }
            // dblp is ignored when the chosen field has no ':'.
            if (tmp.EndsWith("'"))
            {
                tmp = tmp.Substring(0, tmp.Length - 1);
            }
            return tmp;
        }

        /// <summary>
        /// The tests run in order: an ID with '-' gives "0204" whatever its length; otherwise a
        /// 13-character ID gives "0160", a 14-character ID gives "0088", and anything else gives
        /// "0007".
        /// </summary>
        public static String PartyID(String ID)
        {
            if (ID.Contains("-"))
                return "0204";
            else if (ID.Length == 13)
                return "0160";
            else if (ID.Length == 14)
                return "0088";
            else return "0007";
        }

        /// <summary>
        /// Returns null when the file was handled, even when no invoice data was found, and returns
        /// the exception when a non-XML file fails to load or parse.
        /// </summary>
        public static Exception showzugferd(String filepath)
        {


            // Only a name ending in exactly "xml" or "XML" counts as XML; mixed case such as
            // ".Xml" takes the PDF path.
            if (filepath.EndsWith("xml") || filepath.EndsWith("XML"))
            {
                xrechnung2asc x2a = new xrechnung2asc();
                x2a.xmlextract(filepath);
     

                // The XRechnung reader is tried first; the ZUGFeRD reader is used only when the
                // XRechnung reader cannot parse the file.
                if (x2a.canParse())
                {
                    x2a.parse();
                }
                else
                {
                    zugferd2asc z2a = new zugferd2asc();
                    z2a.xmlextract(filepath);
                    if (z2a.canParse())
                    {
                        z2a.parse();
                    }
                    else
                    {
                        StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                        sw1.WriteLine(DateTime.Now.ToString() + ": XML - Datei " + filepath + " kann nicht umgewandelt werden");
                        sw1.Close();
                    }
                }
                return null;
            }
            else
            {
                try
                {
                    // Loading first means a file that is not a PDF throws into the catch below
                    // before any extraction starts.
                    PDDocument doc1 = PDDocument.load(filepath);

                    zugferd2asc z2a = new zugferd2asc();
                    z2a.extract(filepath);
                    if (z2a.canParse())
                    {
                        z2a.parse();
                        z2a.parse_quotes();
                    }
                    else
                    {
                        StreamWriter sw1 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                        sw1.WriteLine(DateTime.Now.ToString() + ": no ZUGFeRD data found");
                        sw1.Close();
                    }                  
                    return null;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.ToString());
                    // Waits for a line of console input before the exception is returned.
                    Console.ReadLine();
                    return e;
                }
            }

        }
    }
}
