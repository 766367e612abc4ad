/*
 * Runs the invoice converter end to end, once per call as a separate process, and checks the files
 * each run leaves behind. A test writes into its own working folder a record-format invoice built
 * from the Rechnung lines and optionally edited. It may also write an ini with the ubl and a3
 * switches, a blank PDF or attachments, then starts the executable there through Lanrera. It then
 * reads back the produced XML, PDF, zip, recovered record file or error.log. PDFs are read with
 * PdfSharp through the catalog's embedded-file name tree, /AF and XMP, and zips with DotNetZip.
 * XML is matched by local name, so the CII and UBL namespaces don't matter. Many tests run the
 * executable several times in one folder, so later checks depend on files and counts left by
 * earlier runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Ionic.Zip;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 002_PDFA3's jobs, each run as 001 and 004 run it: lanrera.exe started in the working folder with its
    /// arguments (its state is static per process, and its error paths end the process).
    /// </summary>
    public class PdfA3Tests
    {
        // An XRechnung invoice in the record format (one position, 19 % VAT).
        static readonly string[] Rechnung =
        {
            "00PXRECHNUNG3", "001Rechnung", "002RE-2024-001", "00305.03.2024", "00401.03.2024;31.03.2024",
            "009Zahlbar innerhalb 30 Tagen ohne Abzug", "010Vielen Dank für Ihren Auftrag", "011B-4711",
            "0284000001000005;Kunde GmbH;;Kundenstr. 1;DE;10115;Berlin", "030DE123456789;;030123456;;kunde@example.com",
            "0344000001000005;Kunde GmbH;;Lieferweg 2;DE;10117;Berlin",
            "0434000001000012;Lieferant AG;Vertrieb;Hauptstr. 5;DE;80331;München",
            "044SELLER1;DE02120300000000202051;BYLADEM1001;991-12345-67;Überweisung",
            "045DE987654321;Max Muster;089123456;;info@lieferant.example", "05119", "052EUR", "05330", "05404.04.2024",
            "0684012345678901", "0704711", "072Artikel A;Beschreibung A", "073Stück", "0822", "08620.00", "09110.00", "09919",
            "14523.80", "14820.00", "14920.00", "1513.80", "15619", "15720.00", "1583.80", "16020.00",
        };

        /// <summary>Edit: the invoice with two positions (2 × 425.00 Stück, 3.5 × 62.00 Stunde, 068 "GTIN;position") and their totals.</summary>
        static string ZweiPositionen(string t) => t.Remove(t.IndexOf("\n068") + 1)
            + "0684012345000017;1\n0704711\n072Artikel A\n073Stück\n0822\n086850.00\n091425.00\n09919\n"
            + "0684012345000024;2\n0704712\n072Montage\n073Stunde\n0823.5\n086217.00\n09162.00\n09919\n"
            + "1451269.73\n1481067.00\n1491067.00\n151202.73\n15619\n1571067.00\n158202.73\n1601067.00\n";

        /// <summary>Writes the invoice with another profile and the control records put before it, changed by edit.</summary>
        static void Ascii(string path, string profil, string[] extra = null, Func<string, string> edit = null)
        {
            // The 00P line for the requested profile comes first, then the extra control records,
            // then every Rechnung line after its own 00P line. For example, ZUGFERD22 with extra
            // {"00Zgeheim"} gives 00PZUGFERD22, 00Zgeheim, 001Rechnung and so on. The trailing
            // newline gives every record, the last included, a closing \n, which edits that match
            // "record\n" rely on.
            string text = string.Join("\n", new[] { "00P" + profil }.Concat(extra ?? new string[0]).Concat(Rechnung.Skip(1))) + "\n";
            // Written as UTF-8 without a byte order mark, so the file starts directly with 00P
            // while umlauts such as in München stay UTF-8.
            File.WriteAllText(path, edit == null ? text : edit(text), new UTF8Encoding(false));
        }

        /// <summary>
        /// Each call overwrites the whole ini with CRLF lines, so tests call it again to switch
        /// formats between runs in the same folder.
        /// </summary>
        static void Ini(WorkDir w, string ubl, string a3) =>
            File.WriteAllText(w.File("lanrera.ini"), "[general]\r\nubl=" + ubl + "\r\na3=" + a3 + "\r\n");

        /// <summary>A PDF with one empty page and no invoice data.</summary>
        internal static void Pdf(string path)
        {
            // One blank page gives a minimal PDF with no invoice data; the converter later
            // rewrites this same path, which the tests read back.
            var doc = new PdfDocument();
            doc.AddPage();
            doc.Save(path);
        }

        static void Lanrera(string workDir, params string[] args)
        {
            // The executable is taken from the test output folder, not the working folder, and
            // each argument is wrapped in double quotes so a path with spaces stays one argument.
            var psi = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "lanrera.exe"), string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                // Redirection requires UseShellExecute false; relative names such as r.asc,
                // lanrera.ini, error.log and the FEHLER and ausgabe files resolve against
                // WorkingDirectory.
                WorkingDirectory = workDir, UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true,
            };
            using (var p = Process.Start(psi))
            {
                // Closing stdin at once makes any read of standard input by the program see end of
                // input instead of waiting on the test.
                p.StandardInput.Close();
                // Output is drained before waiting; otherwise a full pipe buffer could block the
                // child and the wait would time out.
                p.StandardOutput.ReadToEnd();
                // The exit code is not checked, so success or failure is judged only from the
                // files the run leaves; 60000 ms allows one minute per run.
                Assert.True(p.WaitForExit(60000));
            }
        }

        /// <summary>The files a PDF embeds, read back through /Names /EmbeddedFiles, and their MIME subtypes.</summary>
        static Dictionary<string, byte[]> Embedded(string pdf, Dictionary<string, string> subtypes = null)
        {
            // Opened for import only; the document is read and never saved back.
            var doc = PdfReader.Open(pdf, PdfDocumentOpenMode.Import);
            // This lookup expects the catalog's /Names /EmbeddedFiles tree to keep its entries in
            // one flat /Names array at its root.
            var names = doc.Internals.Catalog.Elements.GetDictionary("/Names").Elements.GetDictionary("/EmbeddedFiles").Elements.GetArray("/Names");
            var files = new Dictionary<string, byte[]>();
            // The array alternates name and file specification, so i steps by two: index i holds
            // the file name and i + 1 a reference to its filespec.
            for (int i = 0; i < names.Elements.Count; i += 2)
            {
                var spec = (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)names.Elements[i + 1]).Value;
                // /EF /F is the embedded file stream itself, and its /Subtype holds the MIME type
                // as a PDF name.
                var ef = spec.Elements.GetDictionary("/EF").Elements.GetDictionary("/F");
                // UnfilteredValue decodes the stream's filters, so the bytes compare directly with
                // the attached file's text; a name that occurs twice keeps the later stream.
                files[((PdfString)names.Elements[i]).Value] = ef.Stream.UnfilteredValue;
                if (subtypes != null) subtypes[((PdfString)names.Elements[i]).Value] = ef.Elements.GetName("/Subtype");
            }
            return files;
        }

        /// <summary>
        /// Parses from bytes, so embedded streams and files on disk go through the same path; the
        /// root element is returned.
        /// </summary>
        static XElement Xml(byte[] data) => XDocument.Load(new MemoryStream(data)).Root;

        /// <summary>
        /// Matches by local name only and takes the first match in document order; it throws when
        /// no element matches, which fails the test.
        /// </summary>
        static string Value(XElement root, string localName) => root.Descendants().First(e => e.Name.LocalName == localName).Value;

        /// <summary>The invoice number of a CII invoice.</summary>
        static string Id(byte[] cii) =>
            Xml(cii).Descendants().First(e => e.Name.LocalName == "ExchangedDocument").Elements().First(e => e.Name.LocalName == "ID").Value;

        /// <summary>
        /// There is one case per output: ZUGFeRD 1.0 gives a CrossIndustryDocument root, XRECHNUNG3
        /// a CrossIndustryInvoice root, and ubl=ja a UBL Invoice whose total is PayableAmount.
        /// </summary>
        [Theory]
        [InlineData("XRECHNUNG3", "nein", "CrossIndustryInvoice", "GrandTotalAmount")]
        [InlineData("ZUGFERD100", "nein", "CrossIndustryDocument", "GrandTotalAmount")]
        [InlineData("XRECHNUNG3", "ja", "Invoice", "PayableAmount")]
        public void AsciiToXml(string profil, string ubl, string root, string total)
        {
            using var w = new WorkDir();
            Ini(w, ubl, "nein");
            // The currency becomes USD so that the currencyID check below can tell the 052 record
            // apart from a fixed EUR.
            Ascii(w.File("r.asc"), profil, edit: t => t.Replace("052EUR", "052USD"));
            Lanrera(w.Path, "r.asc", "out.xml");
            var xml = Xml(File.ReadAllBytes(w.File("out.xml")));
            Assert.Equal(root, xml.Name.LocalName);
            Assert.Contains(xml.Descendants(), e => e.Name.LocalName == "ID" && e.Value == "RE-2024-001");
            // 23.80 is the 145 value: net 20.00 plus 19 % VAT of 3.80.
            Assert.Equal("23.80", Value(xml, total));
            // Every amount is in the invoice's currency.
            Assert.Equal(new[] { "USD" }, xml.Descendants().Select(e => (string)e.Attribute("currencyID")).Where(c => c != null).Distinct());
        }

        [Fact]
        public void UblTaxTotalDueDateAndUnits()
        {
            using var w = new WorkDir();
            Ini(w, "ja", "nein");
            // ZweiPositionen cuts the text right after the newline before the first 068, dropping
            // the single position and all totals after it, then appends two positions. The net
            // total is 2 × 425.00 = 850.00 plus 3.5 × 62.00 = 217.00, giving 1067.00; 19 % of that
            // is 202.73, and the gross is 1269.73. If no "\n068" existed, IndexOf would give -1
            // and the whole text would be dropped.
            Ascii(w.File("r.asc"), "XRECHNUNG3", edit: ZweiPositionen);
            Lanrera(w.Path, "r.asc", "out.xml");
            var xml = Xml(File.ReadAllBytes(w.File("out.xml")));
            // Single fails if the run writes no TaxTotal or more than one directly under the root.
            var steuer = xml.Elements().Single(e => e.Name.LocalName == "TaxTotal");
            Assert.Equal("202.73", steuer.Elements().First(e => e.Name.LocalName == "TaxAmount").Value);
            Assert.Equal("1067.00", Value(steuer.Elements().Single(e => e.Name.LocalName == "TaxSubtotal"), "TaxableAmount"));
            // The expected due date is the end of the 004 period, 31.03.2024, not the 054 date
            // 04.04.2024.
            Assert.Equal("2024-03-31", Value(xml, "DueDate"));
            // Stück maps to C62 and Stunde to HUR; the expected sequence holds each position's
            // code twice, the first position first.
            Assert.Equal(new[] { "C62", "C62", "HUR", "HUR" }, xml.Descendants().Select(e => (string)e.Attribute("unitCode")).Where(u => u != null));
        }

        [Fact]
        public void Zugferd1EveryPositionPricedWithGtin()
        {
            using var w = new WorkDir();
            Ini(w, "nein", "nein");
            // Freight 10.00; the last position's gross price 70.00 comes before its net price.
            Ascii(w.File("r.asc"), "ZUGFERD100", edit: t => ZweiPositionen(t).Replace("0684012345000017;1", "061Fracht\n06510.00\n0684012345000017;1").Replace("09162.00", "10470.00\n09162.00"));
            Lanrera(w.Path, "r.asc", "out.xml");
            var xml = Xml(File.ReadAllBytes(w.File("out.xml")));
            var pos = xml.Descendants().Where(e => e.Name.LocalName == "IncludedSupplyChainTradeLineItem");
            // FirstOrDefault makes a position without a net price yield null, which breaks the
            // sequence instead of throwing; prices carry four decimals.
            Assert.Equal(new[] { "425.0000", "62.0000" }, pos.Select(p => p.Descendants().FirstOrDefault(e => e.Name.LocalName == "NetPriceProductTradePrice")?.Value));
            // GlobalID holds only the GTIN part of each 068, the text before ;1 or ;2.
            Assert.Equal(new[] { "4012345000017", "4012345000024" }, pos.Select(p => Value(p, "GlobalID")));
            Assert.Equal("70.0000", Value(pos.Last().Descendants().First(e => e.Name.LocalName == "GrossPriceProductTradePrice"), "BasisAmount"));
            // 1077.00 is the positions' 1067.00 plus the 10.00 freight from 065.
            Assert.Equal("1077.00", Value(xml, "AllowanceChargeBasisAmount"));
        }

        [Fact]
        public void Zugferd1OrderAndOrderResponse()
        {
            using var w = new WorkDir();
            Ini(w, "nein", "nein");
            // Each tuple pairs a 001 document type with the root element its run must produce.
            foreach (var (art, root) in new[] { ("Bestellung", "CrossIndustryOrder"), ("Auftragsbestätigung", "CrossIndustryOrderResponse") })
            {
                // The first position is delivered to a GLN (099LA), the second has an empty 099.
                Ascii(w.File("b.asc"), "ZUGFERD100", edit: t => ZweiPositionen(t).Replace("001Rechnung", "001" + art)
                    .Replace("09919\n0684012345000024", "099LA4012345000099\n0684012345000024").Replace("09919\n145", "099\n145"));
                // The second run replaces the first one's file.
                Lanrera(w.Path, "b.asc", "b.xml");
                var xml = Xml(File.ReadAllBytes(w.File("b.xml")));
                Assert.Equal(root, xml.Name.LocalName);
                // Single requires exactly one CIOH transaction under the root, and the line items
                // sit directly inside it.
                var transaktion = xml.Elements().Single(e => e.Name.LocalName == "CIOHSupplyChainTradeTransaction");
                Assert.Contains(transaktion.Elements(), e => e.Name.LocalName == "ApplicableCIOHSupplyChainTradeAgreement");
                var positionen = transaktion.Elements().Where(e => e.Name.LocalName == "IncludedCIOLSupplyChainTradeLineItem");
                // LineID must count 1 and 2 in position order.
                Assert.Equal(new[] { "1", "2" }, positionen.Select(p => Value(p, "LineID")));
                // The order carries RequestedQuantity and the response AgreedQuantity; the 082
                // quantities 2 and 3.5 come out with four decimals.
                Assert.Equal(new[] { "2.0000", "3.5000" }, positionen.Select(p => Value(p, art == "Bestellung" ? "RequestedQuantity" : "AgreedQuantity")));
                // Only the order pass goes on to check the ship-to party.
                if (art != "Bestellung") continue;
                // Only the first position's 099LA value gives a ship-to GLN, and the empty 099 of
                // the second gives none, so exactly one GlobalID is expected.
                Assert.Equal(new[] { "4012345000099" }, positionen.Descendants().Where(e => e.Name.LocalName == "ShipToCITradeParty").Select(e => Value(e, "GlobalID")));
            }
        }

        [Fact]
        public void PaymentWithoutTypeAndDeliveryNoteWithoutDate()
        {
            using var w = new WorkDir();
            // UBL: a 044 without the payment type is a credit transfer; one without the bank keeps no payment means.
            Ini(w, "ja", "nein");
            // Only the last field of 044 is removed, keeping the IBAN, BIC and account.
            Ascii(w.File("r.asc"), "XRECHNUNG3", edit: t => t.Replace(";991-12345-67;Überweisung", ";991-12345-67"));
            Lanrera(w.Path, "r.asc", "out.xml");
            var zahlung = Xml(File.ReadAllBytes(w.File("out.xml"))).Elements().Single(e => e.Name.LocalName == "PaymentMeans");
            // Code 30 is expected for the missing type, and ID is the IBAN from the second field
            // of 044.
            Assert.Equal("30", Value(zahlung, "PaymentMeansCode"));
            Assert.Equal("DE02120300000000202051", Value(zahlung, "ID"));
            // This edit leaves 044 with only its first two fields.
            Ascii(w.File("r.asc"), "XRECHNUNG3", edit: t => t.Replace(";BYLADEM1001;991-12345-67;Überweisung", ""));
            Lanrera(w.Path, "r.asc", "out.xml");
            var xml = Xml(File.ReadAllBytes(w.File("out.xml")));
            // Checks that leaving out payment means puts no stray text nodes directly under the
            // root.
            Assert.Empty(xml.Nodes().OfType<XText>());
            Assert.DoesNotContain(xml.Elements(), e => e.Name.LocalName == "PaymentMeans");

            // ZUGFeRD 2: a position's delivery note 096 without its date 097.
            Ini(w, "nein", "nein");
            // The 096 is placed before 09919 inside the single position, with no 097 after it.
            Ascii(w.File("r.asc"), "ZUGFERD22", edit: t => t.Replace("09919", "096LS-7\n09919"));
            Lanrera(w.Path, "r.asc", "out.xml");
            // Single requires exactly one DeliveryNoteReferencedDocument, which carries the 096
            // value even without a date.
            Assert.Equal("LS-7", Value(Xml(File.ReadAllBytes(w.File("out.xml"))).Descendants().Single(e => e.Name.LocalName == "DeliveryNoteReferencedDocument"), "IssuerAssignedID"));
        }

        [Fact]
        public void UblPositionNoteZeroRateAndSupplierContact()
        {
            using var w = new WorkDir();
            Ini(w, "ja", "nein");
            // The supplier's 045 holds only its VAT ID; the position note runs over two lines; the rate is 0,00.
            Ascii(w.File("r.asc"), "ZUGFERD22", edit: t => t.Replace("045DE987654321;Max Muster;089123456;;info@lieferant.example", "045DE987654321")
                .Replace("0822\n", "0822\n085{Erste Zeile\nzweite Zeile}\n").Replace("15619", "1560,00"));
            // ZUGFERD22 with ubl=ja still yields UBL element names, so the ini switch, not the 00P
            // profile, picks the syntax here.
            Lanrera(w.Path, "r.asc", "out.xml");
            var xml = Xml(File.ReadAllBytes(w.File("out.xml")));
            var lieferant = xml.Elements().Single(e => e.Name.LocalName == "AccountingSupplierParty");
            // The supplier party must not take the buyer's 030 telephone or e-mail when its own
            // 045 lacks them.
            Assert.DoesNotContain(lieferant.Descendants(), e => e.Value.Contains("kunde@example.com") || e.Value == "030123456");
            var position = xml.Elements().Single(e => e.Name.LocalName == "InvoiceLine");
            // The braced note spans two record lines, and Contains checks that the second line
            // reached Note.
            Assert.Contains("zweite Zeile", Value(position, "Note"));
            Assert.DoesNotContain(xml.Descendants(), e => e.Name.LocalName == "OriginCountry");
            // A rate written 0,00 with a decimal comma must count as zero and give category E,
            // read from the first ID under the only TaxSubtotal.
            Assert.Equal("E", Value(xml.Descendants().Single(e => e.Name.LocalName == "TaxSubtotal"), "ID"));
            // CII: the seller's telephone is required, and the buyer's is not taken for it.
            Ini(w, "nein", "nein");
            // The r.asc from above is reused; CII rejects the missing seller telephone, so out.xml
            // does not remain under its name.
            Lanrera(w.Path, "r.asc", "out.xml");
            Assert.False(File.Exists(w.File("out.xml")));
            Assert.Contains(File.ReadAllLines(w.File("error.log")), l => l.EndsWith("Die Pflichtangabe Telefonnummer fehlt unter 045!"));
        }

        [Fact]
        public void DatesYearFirstOrWithOneDigitDay()
        {
            using var w = new WorkDir();
            Ini(w, "nein", "nein");
            // The year-first 2024.03.05 and the one-digit day 1.03.2024 must parse like 05.03.2024
            // and 01.03.2024.
            Ascii(w.File("r.asc"), "XRECHNUNG3", edit: t => t.Replace("00305.03.2024", "0032024.03.05").Replace("00401.03.2024;", "0041.03.2024;"));
            Lanrera(w.Path, "r.asc", "out.xml");
            var xml = Xml(File.ReadAllBytes(w.File("out.xml")));
            // CII writes DateTimeString as yyyyMMdd, so the two dates become 20240305 and
            // 20240301.
            Assert.Equal("20240305", Value(xml.Descendants().First(e => e.Name.LocalName == "IssueDateTime"), "DateTimeString"));
            Assert.Equal("20240301", Value(xml.Descendants().First(e => e.Name.LocalName == "StartDateTime"), "DateTimeString"));
        }

        [Fact]
        public void PdfBecomesPdfA3WithEmbeddedInvoice()
        {
            using var w = new WorkDir();
            // No ini is written here; with a PDF as second argument the run rewrites in.pdf
            // itself, and the checks below read that file.
            Ascii(w.File("z.asc"), "ZUGFERD22");
            Pdf(w.File("in.pdf"));
            Lanrera(w.Path, "z.asc", "in.pdf");

            var files = Embedded(w.File("in.pdf"));
            // Exactly one embedded file, factur-x.xml, whose ExchangedDocument ID is the 002
            // number.
            Assert.Equal(new[] { "factur-x.xml" }, files.Keys);
            Assert.Equal("RE-2024-001", Id(files["factur-x.xml"]));

            var doc = PdfReader.Open(w.File("in.pdf"), PdfDocumentOpenMode.Import);
            var catalog = doc.Internals.Catalog.Elements;
            // The catalog's /AF array must hold exactly one reference, a file spec marked
            // /Alternative.
            var spec = (PdfDictionary)((PdfSharp.Pdf.Advanced.PdfReference)catalog.GetArray("/AF").Elements.Single()).Value;
            Assert.Equal("/Alternative", spec.Elements.GetName("/AFRelationship"));
            XNamespace rdf = "http://www.w3.org/1999/02/22-rdf-syntax-ns#", pdfaid = "http://www.aiim.org/pdfa/ns/id/",
                fx = "urn:factur-x:pdfa:CrossIndustryDocument:invoice:1p0#", pdf = "http://ns.adobe.com/pdf/1.3/";
            var xmp = Xml(catalog.GetDictionary("/Metadata").Stream.UnfilteredValue);
            // The XMP pdfaid entries must state part 3, conformance U.
            Assert.Equal("3", xmp.Descendants(pdfaid + "part").Single().Value);
            Assert.Equal("U", xmp.Descendants(pdfaid + "conformance").Single().Value);
            // The fx schema must name the embedded file, and an extension schema entry must
            // declare the fx prefix.
            Assert.Equal("factur-x.xml", xmp.Descendants(fx + "DocumentFileName").Single().Value);
            Assert.Contains(xmp.Descendants(), e => e.Name.LocalName == "prefix" && e.Value == "fx");
            // The producer is checked in both XMP and the Info dictionary, since PDF/A requires
            // the two to agree.
            Assert.Equal("lanrera GmbH Version: 2.3.0", xmp.Descendants(pdf + "Producer").Single().Value);
            Assert.Equal("lanrera GmbH Version: 2.3.0", doc.Info.Producer);
        }

        [Fact]
        public void PdfBackToAscii()
        {
            using var w = new WorkDir();
            Ascii(w.File("z.asc"), "ZUGFERD22");
            Pdf(w.File("in.pdf"));
            Lanrera(w.Path, "z.asc", "in.pdf");
            // With only a PDF argument, the run reads the embedded invoice back into rechnung.asc
            // in the working folder.
            Lanrera(w.Path, "in.pdf");
            var asc = File.ReadAllLines(w.File("rechnung.asc"));
            Assert.Contains("002RE-2024-001", asc);
            Assert.Contains("0284000001000005;Kunde GmbH;;Kundenstr. 1;DE;10115;Berlin", asc);
            Assert.Contains("08620.00", asc);
            Assert.Contains("14523.80", asc);

            // Three header charges on two positions, the second with a buyer article number: every charge, the
            // 071 with its own position, the due date once.
            Ascii(w.File("z2.asc"), "ZUGFERD22", edit: t => ZweiPositionen(t).Replace("0704712\n", "0704712\n071K-99\n")
                .Replace("0684012345000017;1", "061Fracht\n06510.00\n06719;S\n061Versicherung\n0655.00\n06719;S\n061Zuschlag\n0652.00\n06719;S\n0684012345000017;1"));
            Pdf(w.File("in2.pdf"));
            Lanrera(w.Path, "z2.asc", "in2.pdf");
            Lanrera(w.Path, "in2.pdf");
            var zwei = File.ReadAllLines(w.File("rechnung.asc")).ToList();
            // All three 061 charges must come back in their order, and comparing the filtered
            // lines also rejects any extra 061.
            Assert.Equal(new[] { "061Fracht", "061Versicherung", "061Zuschlag" }, zwei.Where(l => l.StartsWith("061")));
            // The 071 must sit two lines after the last 068, so it stays inside the second
            // position.
            Assert.Equal(zwei.FindLastIndex(l => l.StartsWith("068")) + 2, zwei.IndexOf("071K-99"));
            // Exactly one 054 line is expected, with the original date.
            Assert.Equal(new[] { "05404.04.2024" }, zwei.Where(l => l.StartsWith("054")));
        }

        [Fact]
        public void UblXmlBackToAscii()
        {
            using var w = new WorkDir();
            Ini(w, "ja", "nein");
            Ascii(w.File("r.asc"), "XRECHNUNG3");
            Lanrera(w.Path, "r.asc", "out.xml");
            // The UBL file written by the first run is the input of the second.
            Lanrera(w.Path, "out.xml");
            var asc = File.ReadAllLines(w.File("rechnung.asc"));
            // The recovered file starts with 00E, then a 00P with no profile.
            Assert.Equal(new[] { "00E", "00P" }, asc.Take(2));
            Assert.Contains("002RE-2024-001", asc);
            Assert.Contains("14523.80", asc);
            Assert.Contains("1513.80", asc);
            // 156 comes back as 19.00 though written as 19, while 157 and 158 keep their values.
            Assert.Equal(new[] { "15619.00", "15720.00", "1583.80" }, asc.Where(l => l.StartsWith("156") || l.StartsWith("157") || l.StartsWith("158")));
        }

        [Fact]
        public void AttachmentsZippedWithPassword()
        {
            using var w = new WorkDir();
            Ini(w, "nein", "nein");
            Directory.CreateDirectory(w.File("anh"));
            File.WriteAllText(w.File("anh/anlage.txt"), "Anlage eins");
            // 00Z sets the zip password and 00D names an attachment by absolute path, both before
            // 001 through extra.
            Ascii(w.File("r.asc"), "XRECHNUNG3", new[] { "00Zgeheim", "00D" + w.File("anh/anlage.txt") });
            Lanrera(w.Path, "r.asc", "out.xml");

            // The one zip written since the last call: its one entry's name and content.
            (string, byte[]) Zip()
            {
                // Single fails unless exactly one zip lies in the working folder; the delete below
                // clears it, so the next call sees only the next run's zip.
                string pfad = Directory.GetFiles(w.Path, "*.zip").Single();
                using var zip = ZipFile.Read(pfad);
                var entry = zip.Entries.Single();
                Assert.True(entry.UsesEncryption);
                // Extracting without the password must throw, which shows the entry is protected.
                Assert.Throws<BadPasswordException>(() => entry.Extract(new MemoryStream()));
                var content = new MemoryStream();
                entry.ExtractWithPassword(content, "geheim");
                // The archive is disposed before the delete so it is no longer held open; the
                // using disposes it again at scope end.
                zip.Dispose();
                File.Delete(pfad);
                return (entry.FileName, content.ToArray());
            }
            var (name, inhalt) = Zip();
            // The entry holds the bare file name, without the anh folder.
            Assert.Equal("anlage.txt", name);
            Assert.Equal("Anlage eins", Encoding.UTF8.GetString(inhalt));

            // An attachment in the working folder is zipped and stays.
            File.WriteAllText(w.File("hier.txt"), "Anlage zwei");
            Ascii(w.File("r.asc"), "XRECHNUNG3", new[] { "00Zgeheim", "00D" + w.File("hier.txt") });
            Lanrera(w.Path, "r.asc", "out.xml");
            // The tuple checks both the entry name and that hier.txt still exists with its text
            // after the run.
            Assert.Equal(("hier.txt", "Anlage zwei"), (Zip().Item1, File.ReadAllText(w.File("hier.txt"))));

            // Without attachments, the XML or PDF written in an output folder is zipped from there.
            Directory.CreateDirectory(w.File("aus"));
            Ascii(w.File("r.asc"), "XRECHNUNG3", new[] { "00Zgeheim" });
            // With a folder as second argument, the XML goes there as ausgabe*.xml, and the zip in
            // the working folder holds its exact bytes.
            Lanrera(w.Path, "r.asc", w.Path + "\\aus");
            Assert.Equal(File.ReadAllBytes(Directory.GetFiles(w.File("aus"), "ausgabe*.xml").Single()), Zip().Item2);
            // Without the ini the next run embeds into a PDF: 00F names in.pdf relative to the
            // output folder, and the zip must hold the finished PDF.
            File.Delete(w.File("lanrera.ini"));
            Pdf(w.File("aus/in.pdf"));
            Ascii(w.File("z.asc"), "ZUGFERD22", new[] { "00Zgeheim", "00Fin.pdf" });
            Lanrera(w.Path, "z.asc", w.Path + "\\aus");
            Assert.Equal(File.ReadAllBytes(w.File("aus/in.pdf")), Zip().Item2);
        }

        [Fact]
        public void ExtraDocumentEmbedded()
        {
            using var w = new WorkDir();
            Directory.CreateDirectory(w.File("anh"));
            File.WriteAllText(w.File("anh/ls.txt"), "Lieferschein");
            // The 025 record carries an ID and a file path; inserted after 011, it adds a second
            // document to embed.
            Ascii(w.File("z.asc"), "ZUGFERD22", edit: t => t.Replace("011B-4711\n", "011B-4711\n025LS-1;" + w.File("anh/ls.txt") + "\n"));
            Pdf(w.File("in.pdf"));
            Lanrera(w.Path, "z.asc", "in.pdf");

            var subtypes = new Dictionary<string, string>();
            var files = Embedded(w.File("in.pdf"), subtypes);
            Assert.Equal(new[] { "factur-x.xml", "ls.txt" }, files.Keys);
            Assert.Equal("Lieferschein", Encoding.UTF8.GetString(files["ls.txt"]));
            // PdfSharp returns names with their leading slash, so the MIME type
            // application/octet-stream reads as /application/octet-stream.
            Assert.Equal("/application/octet-stream", subtypes["ls.txt"]);
            // The CII invoice must refer to the attachment as #ef=ls.txt in a URIID element.
            Assert.Contains(Xml(files["factur-x.xml"]).Descendants(), e => e.Name.LocalName == "URIID" && e.Value == "#ef=ls.txt");
        }

        [Fact]
        public void OutputFolderAndBatch()
        {
            using var w = new WorkDir();
            // Output folder: the PDF named by 00F is taken from there.
            Directory.CreateDirectory(w.File("aus"));
            Pdf(w.File("aus/in.pdf"));
            Ascii(w.File("z.asc"), "ZUGFERD22", new[] { "00Fin.pdf" });
            // 00F names in.pdf with no folder, so the output folder argument decides where the PDF
            // is found and rewritten.
            Lanrera(w.Path, "z.asc", w.Path + "\\aus");
            Assert.Equal("RE-2024-001", Id(Embedded(w.File("aus/in.pdf"))["factur-x.xml"]));

            // Output folder and no PDF (a3=nein): the XML stays there.
            Ini(w, "nein", "nein");
            Ascii(w.File("r.asc"), "XRECHNUNG3");
            Lanrera(w.Path, "r.asc", w.Path + "\\aus");
            // The program chooses the ausgabe file name, and Single requires exactly one such file
            // in the output folder.
            Assert.Equal("RE-2024-001", Id(File.ReadAllBytes(Directory.GetFiles(w.File("aus"), "ausgabe*.xml").Single())));

            // Batch: every file of the folder, each with the PDF its 00F names, as if run alone: the first one
            // listed lacks 002 and names a 025 document; neither its failure nor its document reaches the others.
            Directory.CreateDirectory(w.File("stapel"));
            var namen = new[] { "1", "2", "3" };
            foreach (string n in namen)
                File.WriteAllText(w.File("stapel/" + n + ".asc"), "");
            string erste = new DirectoryInfo(w.File("stapel")).GetFiles()[0].Name;
            foreach (string n in namen)
            {
                Pdf(w.File("aus/" + n + ".pdf"));
                // w.File gives forward slashes, so 00F gets a backslash path to the PDF's absolute
                // location.
                string pdf = w.File("aus").Replace('/', '\\') + "\\" + n + ".pdf";
                // The first listed file gets a 025 pointing at r.asc in place of its 002, so it
                // fails for the missing number; each other file gets RE-1, RE-2 or RE-3.
                Ascii(w.File("stapel/" + n + ".asc"), "ZUGFERD22", new[] { "00F" + pdf }, t => n + ".asc" == erste
                    ? t.Replace("002RE-2024-001\n", "025LS-1;" + w.File("r.asc") + "\n") : t.Replace("RE-2024-001", "RE-" + n));
            }
            // A file the pattern does not name is left alone, though it holds records.
            File.Copy(w.File("stapel/" + erste), w.File("stapel/alt.txt"));
            // The folder is named from another working folder.
            Lanrera(w.Path, "stapel\\*.asc");
            // Exactly one FEHLER file comes from the one failing input, and the remaining files
            // are still processed.
            Assert.Single(Directory.GetFiles(w.Path, "FEHLER*.xml"));
            // Each successful PDF embeds only factur-x.xml with its own number, so the failed
            // file's 025 document did not carry over.
            foreach (string n in namen.Where(n => n + ".asc" != erste))
            {
                var files = Embedded(w.File("aus/" + n + ".pdf"));
                Assert.Equal(new[] { "factur-x.xml" }, files.Keys);
                Assert.Equal("RE-" + n, Id(files["factur-x.xml"]));
            }
            // A bare "*": the working folder.
            Directory.CreateDirectory(w.File("stapel2"));
            Pdf(w.File("aus/4.pdf"));
            Ascii(w.File("stapel2/4.asc"), "ZUGFERD22", new[] { "00F" + w.File("aus").Replace('/', '\\') + "\\4.pdf" });
            // Run from stapel2 with pattern *, the run picks up 4.asc there; its absolute 00F path
            // updates the PDF in aus.
            Lanrera(w.File("stapel2"), "*");
            Assert.Equal("RE-2024-001", Id(Embedded(w.File("aus/4.pdf"))["factur-x.xml"]));
        }

        [Fact]
        public void ErrorPaths()
        {
            using var w = new WorkDir();
            // With no arguments, error.log holds exactly one line, about the missing ASCII file.
            Lanrera(w.Path);
            Assert.EndsWith("Fehler beim Öffnen der ASCII-Datei. Datei fehlt.", File.ReadAllLines(w.File("error.log")).Single());
            // A missing named file appends a line, so Last picks the new one.
            Lanrera(w.Path, "fehlt.asc");
            Assert.EndsWith(": Datei fehlt.asc konnte nicht gefunden werden.", File.ReadAllLines(w.File("error.log")).Last());

            Ini(w, "nein", "nein");
            // Without 002 and without an output name, the result becomes a FEHLER*.xml file and
            // the log names segment 002.
            Ascii(w.File("r.asc"), "XRECHNUNG3", edit: t => t.Replace("002RE-2024-001\n", ""));
            Lanrera(w.Path, "r.asc");
            Assert.Single(Directory.GetFiles(w.Path, "FEHLER*.xml"));
            Assert.Contains(File.ReadAllLines(w.File("error.log")), l => l.EndsWith("Segmentnummer 002 (Belegnummer) fehlt."));
            // With an output name, in both XML formats, the failed output is renamed too.
            foreach (string ubl in new[] { "nein", "ja" })
            {
                Ini(w, ubl, "nein");
                Lanrera(w.Path, "r.asc", "out.xml");
                Assert.False(File.Exists(w.File("out.xml")));
            }
            // One FEHLER from the first failing run plus one per format gives 3.
            Assert.Equal(3, Directory.GetFiles(w.Path, "FEHLER*.xml").Length);
            // Totals that cannot be converted fail the run.
            Ascii(w.File("r.asc"), "XRECHNUNG3", edit: t => t.Replace("14920.00", "149zwanzig"));
            Ini(w, "nein", "nein");
            Lanrera(w.Path, "r.asc");
            // A non-numeric 149 fails the run: the count rises to 4 and no ausgabe*.xml appears.
            Assert.Equal(4, Directory.GetFiles(w.Path, "FEHLER*.xml").Length);
            Assert.Empty(Directory.GetFiles(w.Path, "ausgabe*.xml"));
            // ZUGFeRD 1.0 without the net total 149: logged, and the output renamed.
            Ascii(w.File("r.asc"), "ZUGFERD100", edit: t => t.Replace("14920.00\n", ""));
            // Removing 149 from the ZUGFeRD 1.0 input leaves no out.xml, raises the count to 5 and
            // logs a line naming 149 or 065.
            Lanrera(w.Path, "r.asc", "out.xml");
            Assert.False(File.Exists(w.File("out.xml")));
            Assert.Equal(5, Directory.GetFiles(w.Path, "FEHLER*.xml").Length);
            Assert.EndsWith("Segmentnummer 149 oder 065 fehlt oder ist falsch.", File.ReadAllLines(w.File("error.log")).Last());
        }
    }
}
