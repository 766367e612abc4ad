/*
 * Converts a line-based input file, in which each line starts with a three-digit segment number,
 * into a UBL Invoice XML file whose XRechnung identifiers follow the configured profile. start
 * reads the lines in order and joins brace blocks that span several lines. Each segment becomes an
 * XML fragment kept in a local string. The first non-empty 068 writes the collected header, and
 * each later 068 moves the finished line item into one buffer. After the last line the tax block,
 * the totals and the items are written. Missing or empty segments are logged to error.log and
 * clear ex, which decides between returning the output path and renaming the file; jmt2xmldat and
 * zahlmittel convert dates and payment-kind text.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;

namespace PDFA3
{
    /// <summary>
    /// Every member is static, so the flags and posara are shared by the whole process, and two
    /// calls to start running at the same time would read and write the same fields.
    /// </summary>
    class asc2zugferd3
    {
        /// <summary>
        /// All state here is static; start resets those fields one run sets and the next one reads
        /// (posara only grows).
        /// </summary>
        public static string asp = "";
        public static string aspv = "";
        /// <summary>
        /// line holds the current input line for start. When a brace block closes, line is
        /// overwritten with the segment number plus the joined text, so every check below sees the
        /// block as one line.
        /// </summary>
        public static string line;
        public static string todox = "normal11";
        public static string spalten;
        /// <summary>
        /// posara receives raw strings from the 071, 072, 082, 086 and 091 lines, in input order,
        /// as one flat list with no item boundaries.
        /// </summary>
        public static ArrayList posara = new ArrayList();
        public static bool cellborder = false;
        /// <summary>
        /// nachrart is the message type chosen from the 001 line. The tests for INVOIC or
        /// GUTSCHRIFT decide whether the UBL root, the issue date, the buyer and supplier text, the
        /// currency code and the final tax, total and item blocks are produced.
        /// </summary>
        public static string nachrart = "";
        /// <summary>
        /// nachrart2 is the invoice subtype taken from 001. The 002 handler maps it to an
        /// InvoiceTypeCode, and when it stays empty, as it does for orders or quotes, no type code
        /// is set.
        /// </summary>
        public static string nachrart2 = "";

        /// <summary>
        /// Set to true by a 010 note and by a 013 despatch reference; start does not clear it.
        /// </summary>
        public static bool v010 = false;
        /// <summary>
        /// ex starts each run as true. The error branches of 002, 003, 011, 012, 028, 034 and 045,
        /// and the missing-segment check after reading, set it false; the 044 routing-id message
        /// does not. At the end ex decides whether start returns the output path or renames the
        /// file and returns an empty string.
        /// </summary>
        public static bool ex = true;
        /// <summary>
        /// start sets pdfa to false when the configured output name ends in "xml".
        /// </summary>
        public static bool pdfa = true;
        /// <summary>
        /// Set to false by each 068 and each 070 line.
        /// </summary>
        public static bool posrabb = false;
        public static bool rgrabb = false;

        // Klammer-Anfang
        public static bool klammer = false;
        /// <summary>
        /// Each brace flag marks that a multi-line text opened with "{" is still being collected
        /// into klammertext: klammer for 072, and the others for 085, 009 and 010. While one is
        /// set, the following lines are appended to the text and not parsed.
        /// </summary>
        public static bool klammer85 = false;
        public static bool klammer9 = false;
        public static bool klammer10 = false;

        // Prüfung, ob Segment kam
        public static bool sw002 = false;
        /// <summary>
        /// After reading, every flag in this group that is still false adds a "fehlt" message to
        /// error.log and clears ex. sw068 is also set by a 070 line.
        /// </summary>
        public static bool sw003 = false;
        public static bool sw028 = false;
        public static bool sw030 = false;
        public static bool sw068 = false;
        public static bool sw082 = false;
        public static bool sw091 = false;
        public static bool sw099 = false;
        public static bool sw145 = false;
        public static bool sw149 = false;
        public static bool sw151 = false;
        public static bool sw156 = false;
        public static bool sw157 = false;
        public static bool sw158 = false;

        public static bool swzb = false;
        public static bool summenblock = false;




        /// <summary>
        /// Opens the file with byte-order-mark detection and returns the BodyName of the encoding
        /// the reader settled on. A file with a UTF-16 mark gives "utf-16", and a file with a UTF-8
        /// mark or no mark at all gives "utf-8", since UTF-8 is StreamReader's default.
        /// </summary>
        static public string GetEncodingTypeAsString(string filePath)
        {
            string encodingType = string.Empty;

            using (StreamReader sr = new StreamReader(filePath, true))
            {
                // StreamReader only inspects the byte-order mark on its first read. Without this
                // Peek, CurrentEncoding would still report the default and not the detected
                // encoding.
                sr.Peek(); // you need this!
                encodingType = sr.CurrentEncoding.BodyName;
            }

            return encodingType;
        }


        /// <summary>
        /// Converts the file at path data into XML in currentDir, or at the configured output path
        /// when that ends in "xml". It returns the written path, or an empty string when errors
        /// were logged or an IOException occurred. The input is read once, top to bottom, and
        /// segments fill fragments that later segments read, so their order matters: 001 before
        /// 002, 028 before 030, 043 before 045, 003 before 054 and 068, 052 before any amounts, and
        /// every header segment before the first 068.
        /// </summary>
        public static string start(string currentDir, string data)
        {
            // The flags one file sets and the next one would read start again from their declared values.
            ex = true;
            klammer = klammer85 = klammer9 = klammer10 = sw002 = sw003 = sw028 = sw030 = sw068 = sw082 = sw091 = sw099 = sw145 = sw149 = sw151 = sw156 = sw157 = sw158 = false;
            nachrart = nachrart2 = "";
            try
            {
                // The stamp is sixteen digits: year, month, day, hour, minute, second and
                // hundredths. It names the default output and, on failure, the FEHLER file, so two
                // runs in the same hundredth of a second would get the same name.
                string documentng = DateTime.Now.ToString("yyyyMMddHHmmssff");
                // The path is joined with a backslash, so it has the Windows form.
                string dateiname = currentDir + "\\ausgabe" + documentng + ".xml";

                // A configured output name ending in "xml" replaces the stamped name. On failure
                // that file is still moved into currentDir under the FEHLER name.
                if (fuktionen.ausgabedat.EndsWith("xml"))
                {
                    dateiname = fuktionen.ausgabedat;
                    pdfa = false;
                }

                // kopfgeschrieben records that the first 068 has written the header, so later 068
                // lines only handle items. lieferungda decides whether 049 and 051 open a delivery
                // element, and lieferkopfda stops 051 from closing one after 049. posnr starts at
                // 0, so the first 068 has no earlier item to flush.
                bool kopfgeschrieben = false;
                bool lieferkopfda = false;
                bool lieferungda = false;
                int posnr = 0;

                // ustid, telefon and email are shared by 030 and 045. A 030 line only overwrites
                // them as far as its contact fields reach, so a short 030 after a 045 keeps the
                // supplier's values.
                string ustid = "";
                string telefon = "";
                string email = "";
                string kopf = "";
                string lieferkopf = "";
                string kaeuferpartei = "";
                string versandpartei = "";
                string lieferdatum = "";
                string zahlungsbedingungen = "";
                string bemerkung = "";
                string segment011 = "";
                string lieferschein = "";
                string vertrag = "";
                string kaeuferdaten = "";
                string lieferantendaten = "";
                string zahlungsmittel = "";
                string lieferant = "";
                string rechnungszeitraum = "";
                string zuabschlaggrund = "";
                string zuabschlagsatz = "";
                string zuabschlag = "";
                string pospreis = "";
                string possteuer = "";
                string poszuabschlaggrund = "";
                string poszuabschlag = "";
                string posanfang = "";
                string verkaeuferartikel = "";
                string kaeuferartikel = "";
                string posmenge = "";
                string posbetrag = "";
                string einheit = "";
                string posbestellref = "";
                string positem = "";
                string posnotiz = "";
                string bruttosumme = "";
                string positionssumme = "";
                string nettosumme = "";
                string gesamtsumme = "";
                string rabattsumme = "";
                string steuersumme = "";
                string summensteuersatz = "";
                string steuerbasis = "";
                string poszeitraum = "";
                string standardartikel = "";
                string ursprungsland = "";
                string notiz = "";
                string steuersatz = "";
                // The currency code and waehrung both default to EUR. A 052 line replaces them,
                // but amounts built before it keep EUR in their currencyID.
                string waehrungscode = "<cbc:DocumentCurrencyCode>EUR</cbc:DocumentCurrencyCode>";
                string lieferung = "";
                string leistungsdatum = "";
                string steuerblock = "";
                string projekt = "";
                string kunde = "";
                string zahlungsempfaenger = "";
                // positionen collects finished InvoiceLine elements; each one is moved in when the
                // next 068 arrives. The last item's parts stay in the pos variables and are
                // written separately after the loop.
                string positionen = "";
                string rechnungsnr = "";
                string rechnungsart = "";
                string rechnungsdatum = "";
                string leitweg = "";
                // klammertext gathers a brace block. Each brace handler empties it after use, so
                // text from one block does not run into the next one.
                string klammertext = "";
                string enddatum = "";
                string waehrung = "EUR";

                try
                {
                    // Create truncates an existing file, so no old bytes remain after the new content.
                    FileStream outfile = File.Open(dateiname, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                    // With Encoding.UTF8 the writer starts the file with a UTF-8 byte-order mark.
                    // Everything written stays in the writer's buffer until Close.
                    StreamWriter tw = new StreamWriter(outfile, System.Text.Encoding.UTF8);

                    // The input is decoded as UTF-8. The false argument turns off byte-order-mark
                    // detection of other encodings.
                    using (StreamReader sr = new StreamReader(data, System.Text.Encoding.UTF8, false))
                    {
                        while ((line = sr.ReadLine()) != null)
                        {
                            // Every input line is echoed to the console, including lines inside
                            // brace blocks.
                            Console.WriteLine(line);

                            // While a 072 brace block is open, each line is added to klammertext
                            // with a CRLF, and parsing is skipped until a line containing "}"
                            // arrives. Contains matches a brace anywhere in a later line, while
                            // the opening line closes the block only with a final "}". Example:
                            // "072{Blue" then "Widget}" leave klammertext as
                            // "Blue\r\nWidget}\r\n". line becomes "072Blue\r\nWidget}\r\n", and
                            // the name written is "Blue", CRLF, "Widget " and CRLF.
                            if (klammer)
                            {
                                klammertext = klammertext + line + "\r\n";
                                if (!line.Contains("}"))
                                {
                                    continue;
                                }
                                klammer = false;
                                line = "072" + klammertext;
                            }
                            // The 085, 009 and 010 blocks work the same way with their own flags.
                            // All four share klammertext, so their collected text is kept apart
                            // only while no two blocks are open at once.
                            if (klammer85)
                            {
                                klammertext = klammertext + line + "\r\n";
                                if (!line.Contains("}"))
                                {
                                    continue;
                                }
                                klammer85 = false;
                                line = "085" + klammertext;
                            }
                            if (klammer9)
                            {
                                klammertext = klammertext + line + "\r\n";
                                if (!line.Contains("}"))
                                {
                                    continue;
                                }
                                klammer9 = false;
                                line = "009" + klammertext;
                            }
                            if (klammer10)
                            {
                                klammertext = klammertext + line + "\r\n";
                                if (!line.Contains("}"))
                                {
                                    continue;
                                }
                                klammer10 = false;
                                line = "010" + klammertext;
                            }

                            // The XML declaration is written at once, while every other part waits
                            // in strings. A 001 line must therefore come first for the declaration
                            // to start the file.
                            if (line.StartsWith("001"))
                            {
                                tw.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                // art is the rest of the line in lower case. The tests below
                                // compare by prefix, and the first match wins: "Abschlagsrechnung"
                                // already matches "abschlag" and gives INVOIC with ABRECHNUNG.
                                // Text after the keyword is ignored, so "Rechnung Nr. 5" counts as
                                // an invoice.
                                string art = line.Substring(3).ToLower();

                                if (art.StartsWith("rechnung") || art.StartsWith("invoice") || art.StartsWith("invoic"))
                                {
                                    nachrart = "INVOIC";
                                    nachrart2 = "INVOIC";
                                }
                                else if (art.StartsWith("anfrage") || art.StartsWith("request") || art.StartsWith("reqote"))
                                {
                                    nachrart = "REQOTE";
                                }
                                else if (art.StartsWith("bestellung") || art.StartsWith("order") || art.StartsWith("orders"))
                                {
                                    nachrart = "ORDERS";
                                }
                                else if (art.StartsWith("angebot") || art.StartsWith("offer") || art.StartsWith("quotes"))
                                {
                                    nachrart = "QUOTES";
                                }
                                else if (art.StartsWith("auftragsbest") || art.StartsWith("confirmation") || art.StartsWith("ordersp"))
                                {
                                    nachrart = "ORDRSP";
                                }
                                else if (art.StartsWith("liefermeldung") || art.StartsWith("despatch") || art.StartsWith("dispatch") || art.StartsWith("desadv"))
                                {
                                    nachrart = "DESADV";
                                }
                                else if (art.StartsWith("preisliste") || art.StartsWith("pricelist") || art.StartsWith("pricat"))
                                {
                                    nachrart = "PRICAT";
                                }
                                else if (art.StartsWith("gutschrift"))
                                {
                                    nachrart = "INVOIC";
                                    nachrart2 = "GUTSCHRIFT";
                                }
                                else if (art.StartsWith("abschlag") || art.StartsWith("abschlagsrechnung"))
                                {
                                    nachrart = "INVOIC";
                                    nachrart2 = "ABRECHNUNG";
                                }
                                else if (art.StartsWith("warengutschrift"))
                                {
                                    nachrart = "INVOIC";
                                    nachrart2 = "WARENGUTSCHRIFT";
                                }
                                else if (art.StartsWith("wertgutschrift"))
                                {
                                    nachrart = "INVOIC";
                                    nachrart2 = "WERTGUTSCHRIFT";
                                }
                                else
                                {
                                    // Any other type leaves nachrart equal to neither INVOIC nor
                                    // GUTSCHRIFT. No UBL root, issue date, buyer or supplier text,
                                    // or final blocks are produced for it.
                                    nachrart = line.Substring(2);
                                }

                                // The UBL root with its three namespace declarations opens kopf.
                                // kopf is written by the first 068, and the root is closed only by
                                // the final write after the loop.
                                if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
                                {
                                    kopf += "<ubl:Invoice xmlns:ubl=\"urn:oasis:names:specification:ubl:schema:xsd:Invoice-2\"\r\n";
                                    kopf += "xmlns:cac=\"urn:oasis:names:specification:ubl:schema:xsd:CommonAggregateComponents-2\"\r\n";
                                    kopf += "xmlns:cbc=\"urn:oasis:names:specification:ubl:schema:xsd:CommonBasicComponents-2\">\r\n";
                                    // For a profile starting with XRECHNUNG, a final "3" selects
                                    // the 3.0 customization and anything else the 2.1 one, both
                                    // with the same ProfileID. For example, "xrechnung3" gives 3.0
                                    // and "XRechnung" gives 2.1. Other profiles get neither
                                    // element.
                                    if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
                                    {
                                        if (fuktionen.profil.ToUpper().EndsWith("3"))
                                        {
                                            kopf += "<cbc:CustomizationID>urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0#conformant#urn:xeinkauf.de:kosit:extension:xrechnung_3.0</cbc:CustomizationID>\r\n";
                                            kopf += "<cbc:ProfileID>urn:fdc:peppol.eu:2017:poacc:billing:01:1.0</cbc:ProfileID>\r\n";
                                        }
                                        else
                                        {
                                            kopf += "<cbc:CustomizationID>urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_2.1#conformant#urn:xeinkauf.de:kosit:extension:xrechnung_2.1</cbc:CustomizationID>\r\n";
                                            kopf += "<cbc:ProfileID>urn:fdc:peppol.eu:2017:poacc:billing:01:1.0</cbc:ProfileID>\r\n";
                                        }
                                    }
                                }
                            }

                            if (line.StartsWith("002"))
                            {
                                rechnungsnr = line.Substring(3);
                                // An empty document number is logged and clears ex. It still
                                // counts as present for the missing-segment check, because sw002
                                // is set either way.
                                if (rechnungsnr.Equals(""))
                                {
                                    StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    fehlerlog.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 002 ist leer.");
                                    fehlerlog.Close();
                                    ex = false;
                                }
                                else
                                {
                                    kopf = kopf + "<cbc:ID>" + WebUtility.HtmlEncode(rechnungsnr) + "</cbc:ID>\r\n";
                                    // The type code depends on nachrart2 from 001, so 001 must
                                    // come before 002. A plain invoice gives 380, GUTSCHRIFT 381,
                                    // WARENGUTSCHRIFT 384, WERTGUTSCHRIFT 83 and ABRECHNUNG 326.
                                    // An order or unknown type leaves rechnungsart empty, and it
                                    // is then written as a blank line.
                                    if (nachrart2.Equals("INVOIC"))
                                    {
                                        rechnungsart = "<cbc:InvoiceTypeCode>380</cbc:InvoiceTypeCode>";
                                    }
                                    else if (nachrart2.Equals("GUTSCHRIFT"))
                                    {
                                        rechnungsart = "<cbc:InvoiceTypeCode>381</cbc:InvoiceTypeCode>";
                                    }
                                    else if (nachrart2.Equals("WARENGUTSCHRIFT"))
                                    {
                                        rechnungsart = "<cbc:InvoiceTypeCode>384</cbc:InvoiceTypeCode>";
                                    }
                                    else if (nachrart2.Equals("WERTGUTSCHRIFT"))
                                    {
                                        rechnungsart = "<cbc:InvoiceTypeCode>83</cbc:InvoiceTypeCode>";
                                    }
                                    else if (nachrart2.Equals("ABRECHNUNG"))
                                    {
                                        rechnungsart = "<cbc:InvoiceTypeCode>326</cbc:InvoiceTypeCode>";
                                    }
                                }
                                sw002 = true;
                            }

                            if (line.StartsWith("003"))
                            {
                                // The date text is kept because 054 and every 068 use
                                // rechnungsdatum as the start of their InvoicePeriod.
                                rechnungsdatum = line.Substring(3);
                                if (rechnungsdatum.Equals(""))
                                {
                                    StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    fehlerlog.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 003 ist leer.");
                                    fehlerlog.Close();
                                    ex = false;
                                }
                                else
                                {
                                    if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
                                    {
                                        // jmt2xmldat reads day, month and year from fixed
                                        // positions, so "DD.MM.YYYY" becomes "YYYY-MM-DD".
                                        kopf = kopf + "<cbc:IssueDate>" + jmt2xmldat(rechnungsdatum) + "</cbc:IssueDate>";
                                    }
                                }
                                sw003 = true;
                            }

                            if (line.StartsWith("004"))
                            {
                                // lieferdatum keeps the whole text, including any second date. 034
                                // passes it to jmt2xmldat, which reads only positions within the
                                // first ten characters, so the delivery date comes from the part
                                // before ";".
                                lieferdatum = line.Substring(3);
                                if (line.Contains(";"))
                                {
                                    // With two dates separated by ";", the second one becomes
                                    // enddatum; with one date, that date is used.
                                    string[] wert = line.Substring(3).Split(new char[] { ';' });
                                    edi4allmain.dat2jmt(wert[0]);
                                    enddatum = wert[1];
                                }
                                else
                                {
                                    enddatum = line.Substring(3);
                                }
                                // The due date goes into kopf for any message type. A later 054
                                // replaces enddatum for the item periods, but it does not change
                                // this DueDate.
                                kopf = kopf + "<cbc:DueDate>" + jmt2xmldat(enddatum) + "</cbc:DueDate>";
                            }

                            if (line.StartsWith("009"))
                            {
                                // On the opening line, the text after "{" starts klammertext. If
                                // the brace closes on the same line, parsing goes on at once;
                                // otherwise the loop continues and the block check at the top
                                // collects the rest.
                                if (line.StartsWith("009{"))
                                {
                                    klammer9 = true;
                                    klammertext = klammertext + line.Substring(4) + "\r\n";
                                    if (!line.EndsWith("}"))
                                    {
                                        continue;
                                    }
                                    klammer9 = false;
                                }

                                // Braces become spaces and are not removed, so "009{Net 30}" is
                                // written as " Net 30 ". A multi-line block keeps its CRLF breaks
                                // inside the Note.
                                string text009 = line.Substring(3).Replace('}', ' ').Replace('{', ' ');

                                // zahlungsbedingungen is replaced, not appended to, so only the
                                // last 009 line is written.
                                zahlungsbedingungen = "<cac:PaymentTerms>\r\n";
                                zahlungsbedingungen += "<cbc:Note>\r\n";
                                zahlungsbedingungen = zahlungsbedingungen + WebUtility.HtmlEncode(text009) + "\r\n";
                                zahlungsbedingungen += "</cbc:Note>\r\n";
                                zahlungsbedingungen += "</cac:PaymentTerms>";
                                klammertext = "";
                            }

                            if (line.StartsWith("010"))
                            {
                                // Unlike 009, the opening text is added here without a CRLF.
                                // "010{first" followed by "second}" therefore yields
                                // "firstsecond}" before the brace is replaced by a space.
                                if (line.StartsWith("010{"))
                                {
                                    klammer10 = true;
                                    klammertext += line.Substring(4);
                                    if (!line.EndsWith("}"))
                                    {
                                        continue;
                                    }
                                    klammer10 = false;
                                }

                                bemerkung = line.Substring(3).Replace('}', ' ').Replace('{', ' ');
                                klammertext = "";
                                // Only the last 010 survives as the document note. It is written
                                // after the type code when the header is flushed.
                                notiz = "<cbc:Note>" + WebUtility.HtmlEncode(bemerkung) + "</cbc:Note>";
                                v010 = true;
                            }

                            if (line.StartsWith("011"))
                            {
                                // An empty 011 is logged and clears ex. Unlike 002, there is no
                                // presence flag, so leaving 011 out entirely is not reported.
                                segment011 = line.Substring(3);
                                if (segment011.Equals(""))
                                {
                                    StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    fehlerlog.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 011 ist leer.");
                                    fehlerlog.Close();
                                    ex = false;
                                }
                            }

                            if (line.StartsWith("012"))
                            {
                                // A result of "1970-01-01" from edi4allmain.dat2jmt is treated as
                                // an empty or unreadable date and logged.
                                leistungsdatum = edi4allmain.dat2jmt(line.Substring(3));
                                if (leistungsdatum.Equals("1970-01-01"))
                                {
                                    StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    fehlerlog.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 012 ist leer.");
                                    fehlerlog.Close();
                                    ex = false;
                                }
                            }

                            if (line.StartsWith("013"))
                            {
                                v010 = true;
                                // 013, 017 and 027 each replace their reference block, so the last
                                // line of each kind wins. All three are written only if they come
                                // before the first 068.
                                lieferschein = "<cac:DespatchDocumentReference>\r\n";
                                lieferschein = lieferschein + "<cbc:ID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</cbc:ID>\r\n";
                                lieferschein += "</cac:DespatchDocumentReference>";
                            }

                            if (line.StartsWith("017"))
                            {
                                vertrag = "<cac:ContractDocumentReference>\r\n";
                                vertrag = vertrag + "<cbc:ID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</cbc:ID>\r\n";
                                vertrag += "</cac:ContractDocumentReference>";
                            }

                            if (line.StartsWith("027"))
                            {
                                projekt = "<cac:ProjectReference>\r\n";
                                projekt = projekt + "<cbc:ID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</cbc:ID>\r\n";
                                projekt += "</cac:ProjectReference>";
                            }

                            if (line.StartsWith("028"))
                            {
                                // The raw buyer text is kept for 030, which reads the name,
                                // street, country, postcode and city from fields 1, 3, 4, 5 and 6.
                                // A 030 before any 028 finds a single empty field and builds no
                                // buyer.
                                kaeuferdaten = line.Substring(3);
                                if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
                                {
                                    string[] wert = line.Substring(3).Split(new char[] { ';' });
                                    try
                                    {
                                        kaeuferpartei += "<ram:BuyerTradeParty>\r\n";
                                        // A 13-character identifier, measured after HTML encoding,
                                        // becomes a GlobalID with scheme 0088. Any other non-empty
                                        // identifier becomes a plain ID.
                                        if (WebUtility.HtmlEncode(wert[0]).Length == 13)
                                        {
                                            kaeuferpartei = kaeuferpartei + "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(wert[0]) + "</ram:GlobalID>\r\n";
                                        }
                                        else if (!wert[0].Equals(""))
                                        {
                                            kaeuferpartei = kaeuferpartei + "<ram:ID>" + WebUtility.HtmlEncode(wert[0]) + "</ram:ID>\r\n";
                                        }
                                        kaeuferpartei = kaeuferpartei + "<ram:Name>" + WebUtility.HtmlEncode(wert[1]) + "</ram:Name>\r\n";
                                        if (!wert[2].Equals(""))
                                        {
                                            kaeuferpartei += "<ram:DefinedTradeContact>\r\n";
                                            kaeuferpartei = kaeuferpartei + "<ram:DepartmentName>" + WebUtility.HtmlEncode(wert[2]) + "</ram:DepartmentName>\r\n";
                                            kaeuferpartei += "</ram:DefinedTradeContact>\r\n";
                                        }
                                        kaeuferpartei += "<ram:PostalTradeAddress>\r\n";
                                        kaeuferpartei = kaeuferpartei + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(wert[5]) + "</ram:PostcodeCode>\r\n";
                                        kaeuferpartei = kaeuferpartei + "<ram:LineOne>" + WebUtility.HtmlEncode(wert[3]) + "</ram:LineOne>\r\n";
                                        kaeuferpartei = kaeuferpartei + "<ram:CityName>" + WebUtility.HtmlEncode(wert[6]) + "</ram:CityName>\r\n";
                                        // Country "D" is widened to "DE" by appending "E" after
                                        // the encoded code, and an empty country defaults to "DE".
                                        // Every other code is copied as given.
                                        if (wert[4].Equals("D"))
                                        {
                                            kaeuferpartei = kaeuferpartei + "<ram:CountryID>" + WebUtility.HtmlEncode(wert[4]) + "E</ram:CountryID>\r\n";
                                        }
                                        else if (wert[4].Equals(""))
                                        {
                                            kaeuferpartei += "<ram:CountryID>DE</ram:CountryID>\r\n";
                                        }
                                        else
                                        {
                                            kaeuferpartei = kaeuferpartei + "<ram:CountryID>" + WebUtility.HtmlEncode(wert[4]) + "</ram:CountryID>\r\n";
                                        }
                                        kaeuferpartei += "</ram:PostalTradeAddress>\r\n";
                                        kaeuferpartei += "</ram:BuyerTradeParty>\r\n";
                                    }
                                    catch (IndexOutOfRangeException)
                                    {
                                        // A line with fewer than seven fields stops at the first
                                        // missing index, leaving kaeuferpartei partly built, and
                                        // the error is logged.
                                        StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                        fehlerlog.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Aufbau der Segmentnummer 028 ist falsch.");
                                        fehlerlog.Close();
                                        ex = false;
                                    }
                                }
                                sw028 = true;
                            }

                            if (line.StartsWith("030"))
                            {
                                sw030 = true;
                                // The buyer's address comes from the 028 text, not from this line.
                                // This line supplies the contact: the VAT id in field 0, the
                                // contact name in 1, the phone in 2 and the e-mail in 4, with
                                // field 3 skipped.
                                string[] wert = kaeuferdaten.Split(new char[] { ';' });
                                try
                                {
                                    string name = wert[1];
                                    string plz = wert[5];
                                    string ort = wert[6];
                                    string strasse = wert[3];
                                    string land = wert[4];
                                    if (land.Equals(""))
                                    {
                                        land = "DE";
                                    }
                                    string schema = fuktionen.PartyID(wert[0]);
                                    string ansprechpartner = "";
                                    // Fields are assigned in the order 1, 0, 2, 4, so a short line
                                    // stops at the first missing one. "DE1;Ann;0711" sets the
                                    // contact name, VAT id and phone, then fails on field 4 and
                                    // keeps the previous e-mail. A line with no ";" fails at once
                                    // and changes none of them.
                                    try
                                    {
                                        string[] kontakt = line.Substring(3).Split(new char[] { ';' });
                                        ansprechpartner = kontakt[1];
                                        ustid = kontakt[0];
                                        telefon = kontakt[2];
                                        email = WebUtility.HtmlEncode(kontakt[4]);
                                    }
                                    catch (Exception)
                                    {
                                    }
                                    // kunde is assigned only after all seven 028 fields were read.
                                    // A short 028 makes the outer catch leave kunde unchanged, and
                                    // the header then skips an empty customer block.
                                    kunde = "<cac:AccountingCustomerParty>\r\n";
                                    kunde += "<cac:Party>\r\n";
                                    // The e-mail was HTML-encoded when it was read. It is the
                                    // endpoint with scheme EM and appears again in the contact
                                    // without a second encoding.
                                    kunde = kunde + "<cbc:EndpointID schemeID=\"EM\">" + email + "</cbc:EndpointID>\r\n";
                                    kunde += "<cac:PartyIdentification>\r\n";
                                    kunde = kunde + "<cbc:ID schemeID=\"" + schema + "\">" + WebUtility.HtmlEncode(wert[0]) + "</cbc:ID>\r\n";
                                    kunde += "</cac:PartyIdentification>\r\n";
                                    kunde += "<cac:PartyName>\r\n";
                                    kunde = kunde + "<cbc:Name>" + WebUtility.HtmlEncode(name) + "</cbc:Name>\r\n";
                                    kunde += "</cac:PartyName>\r\n";
                                    kunde += "<cac:PostalAddress>\r\n";
                                    kunde = kunde + "<cbc:StreetName>" + WebUtility.HtmlEncode(strasse) + "</cbc:StreetName>\r\n";
                                    kunde = kunde + "<cbc:CityName>" + WebUtility.HtmlEncode(ort) + "</cbc:CityName>\r\n";
                                    kunde = kunde + "<cbc:PostalZone>" + WebUtility.HtmlEncode(plz) + "</cbc:PostalZone>\r\n";
                                    kunde += "<cac:Country>\r\n";
                                    if (land.Equals(""))
                                    {
                                        kunde += "<cbc:IdentificationCode>DE</cbc:IdentificationCode>\r\n";
                                    }
                                    else
                                    {
                                        kunde = kunde + "<cbc:IdentificationCode>" + WebUtility.HtmlEncode(land) + "</cbc:IdentificationCode>\r\n";
                                    }
                                    kunde += "</cac:Country>\r\n";
                                    kunde += "</cac:PostalAddress>\r\n";
                                    // The tax scheme block appears only when a VAT id is known,
                                    // and the id is trimmed before it is written.
                                    if (!ustid.Equals(""))
                                    {
                                        kunde += "<cac:PartyTaxScheme>\r\n";
                                        kunde = kunde + "<cbc:CompanyID>" + WebUtility.HtmlEncode(ustid.Trim()) + "</cbc:CompanyID>\r\n";
                                        kunde += "<cac:TaxScheme>\r\n";
                                        kunde += "<cbc:ID>VAT</cbc:ID>\r\n";
                                        kunde += "</cac:TaxScheme>\r\n";
                                        kunde += "</cac:PartyTaxScheme>\r\n";
                                    }
                                    kunde += "<cac:Contact>\r\n";
                                    kunde = kunde + "<cbc:Name>" + WebUtility.HtmlEncode(ansprechpartner) + "</cbc:Name>\r\n";
                                    if (!telefon.Equals(""))
                                    {
                                        kunde = kunde + "<cbc:Telephone>" + WebUtility.HtmlEncode(telefon) + "</cbc:Telephone>\r\n";
                                    }
                                    if (!email.Equals(""))
                                    {
                                        kunde = kunde + "<cbc:ElectronicMail>" + email + "</cbc:ElectronicMail>\r\n";
                                    }
                                    kunde += "</cac:Contact>\r\n";
                                    kunde += "</cac:Party>\r\n";
                                    kunde += "</cac:AccountingCustomerParty>";
                                }
                                catch (Exception)
                                {
                                }
                            }

                            if (line.StartsWith("034"))
                            {
                                lieferung = line.Substring(3);
                                // The fields follow the 028 layout: 0 location id, 1 party name, 3
                                // street, 4 country, 5 postcode and 6 city; field 2 is not read.
                                string[] wert = line.Substring(3).Split(new char[] { ';' });
                                try
                                {
                                    string land = wert[4];
                                    if (wert[4].Equals(""))
                                    {
                                        land = "DE";
                                    }
                                    lieferung = "<cac:Delivery>\r\n";
                                    // The delivery date comes from lieferdatum, so a 004 line that
                                    // follows 034 does not reach this block.
                                    if (!lieferdatum.Equals(""))
                                    {
                                        lieferung = lieferung + "<cbc:ActualDeliveryDate>" + jmt2xmldat(lieferdatum) + "</cbc:ActualDeliveryDate>\r\n";
                                    }
                                    lieferung += "<cac:DeliveryLocation>\r\n";
                                    lieferung = lieferung + "<cbc:ID schemeID=\"0088\">" + WebUtility.HtmlEncode(wert[0]) + "</cbc:ID>\r\n";
                                    lieferung += "<cac:Address>\r\n";
                                    lieferung = lieferung + "<cbc:StreetName>" + WebUtility.HtmlEncode(wert[3]) + "</cbc:StreetName>\r\n";
                                    lieferung = lieferung + "<cbc:CityName>" + WebUtility.HtmlEncode(wert[6]) + "</cbc:CityName>\r\n";
                                    lieferung = lieferung + "<cbc:PostalZone>" + WebUtility.HtmlEncode(wert[5]) + "</cbc:PostalZone>\r\n";
                                    lieferung += "<cac:Country>\r\n";
                                    lieferung = lieferung + "<cbc:IdentificationCode>" + WebUtility.HtmlEncode(land) + "</cbc:IdentificationCode>\r\n";
                                    lieferung += "</cac:Country>\r\n";
                                    lieferung += "</cac:Address>\r\n";
                                    lieferung += "</cac:DeliveryLocation>\r\n";
                                    lieferung += "<cac:DeliveryParty>\r\n";
                                    lieferung += "<cac:PartyName>\r\n";
                                    lieferung = lieferung + "<cbc:Name>" + WebUtility.HtmlEncode(wert[1]) + "</cbc:Name>\r\n";
                                    lieferung += "</cac:PartyName>\r\n";
                                    lieferung += "</cac:DeliveryParty>\r\n";
                                    lieferung += "</cac:Delivery>";
                                    // lieferungda stops 049 and 051 from opening their own
                                    // delivery element.
                                    lieferungda = true;
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    fehlerlog.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 034 ist falsch.");
                                    fehlerlog.Close();
                                    ex = false;
                                }
                            }

                            if (line.StartsWith("043"))
                            {
                                if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
                                {
                                    // Only the raw supplier text is kept here. 045 splits it and
                                    // builds the supplier party, so 043 must follow 001 and
                                    // precede 045.
                                    lieferantendaten = line.Substring(3);
                                }
                            }

                            if (line.StartsWith("044"))
                            {
                                zahlungsmittel = line.Substring(3);
                                string[] wert = line.Substring(3).Split(new char[] { ';' });
                                try
                                {
                                    // The payment kind in field 4 picks a code through zahlmittel,
                                    // defaulting to 30 when the field is absent. Code 30 writes
                                    // the account id from field 1 and the branch id from field 2.
                                    // Code 49 writes PaymentMeansCode 59 with the 002 number as
                                    // PaymentID, the mandate id from field 5 and the payer account
                                    // from field 1. Code 48 writes code 54 with the card number
                                    // from field 1 and the holder from field 2. Kinds mapped to
                                    // 10, 20 or 57 match no branch and leave PaymentMeans with no
                                    // content.
                                    string zahlart = zahlmittel(wert.Length > 4 ? wert[4] : "");
                                    zahlungsmittel = "<cac:PaymentMeans>\r\n";
                                    if (zahlart.Equals("30"))
                                    {
                                        zahlungsmittel += "<cbc:PaymentMeansCode>30</cbc:PaymentMeansCode>\r\n";
                                        zahlungsmittel += "<cac:PayeeFinancialAccount>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<cbc:ID>" + WebUtility.HtmlEncode(wert[1]) + "</cbc:ID>\r\n";
                                        zahlungsmittel += "<cac:FinancialInstitutionBranch>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<cbc:ID>" + WebUtility.HtmlEncode(wert[2]) + "</cbc:ID>\r\n";
                                        zahlungsmittel += "</cac:FinancialInstitutionBranch>\r\n";
                                        zahlungsmittel += "</cac:PayeeFinancialAccount>\r\n";
                                    }
                                    if (zahlart.Equals("49"))
                                    {
                                        zahlungsmittel += "<cbc:PaymentMeansCode>59</cbc:PaymentMeansCode>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<cbc:PaymentID>" + WebUtility.HtmlEncode(rechnungsnr) + "</cbc:PaymentID>\r\n";
                                        zahlungsmittel += "<cac:PaymentMandate>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<cbc:ID>" + WebUtility.HtmlEncode(wert[5]) + "</cbc:ID>\r\n";
                                        zahlungsmittel += "<cac:PayerFinancialAccount>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<cbc:ID>" + WebUtility.HtmlEncode(wert[1]) + "</cbc:ID>\r\n";
                                        zahlungsmittel += "</cac:PayerFinancialAccount>\r\n";
                                        zahlungsmittel += "</cac:PaymentMandate>\r\n";
                                    }
                                    if (zahlart.Equals("48"))
                                    {
                                        zahlungsmittel += "<cbc:PaymentMeansCode>54</cbc:PaymentMeansCode>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<cbc:PaymentID>" + WebUtility.HtmlEncode(rechnungsnr) + "</cbc:PaymentID>\r\n";
                                        zahlungsmittel += "<cac:CardAccount>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<cbc:PrimaryAccountNumberID>" + WebUtility.HtmlEncode(wert[1]) + "</cbc:PrimaryAccountNumberID>\r\n";
                                        zahlungsmittel += "<cbc:NetworkID></cbc:NetworkID>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<cbc:HolderName>" + WebUtility.HtmlEncode(wert[2]) + "</cbc:HolderName>\r\n";
                                        zahlungsmittel += "</cac:CardAccount>\r\n";
                                    }
                                    zahlungsmittel += "</cac:PaymentMeans>";
                                }
                                catch
                                {
                                    // Missing account fields leave no payment means in the header.
                                    zahlungsmittel = "";
                                }
                                try
                                {
                                    // Field 3 is the routing id, written as BuyerReference when
                                    // the header is flushed. For "044a;b;c", field 3 is missing,
                                    // so leitweg keeps its earlier value. The message is logged
                                    // only under an XRECHNUNG profile, and ex stays as it was.
                                    leitweg = wert[3];
                                }
                                catch (Exception)
                                {
                                    if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
                                    {
                                        StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                        fehlerlog.WriteLine(DateTime.Now.ToString() + ": Das Pflichtfeld Leitweg-ID (Segmentnummer 44) fehlt.");
                                        fehlerlog.Close();
                                    }
                                }
                            }

                            if (line.StartsWith("045"))
                            {
                                string ansprechpartner = "";
                                // Phone and e-mail are this line's alone, not the buyer's from 030.
                                telefon = email = "";
                                // With ";", the contact layout of 030 applies, but here any
                                // missing field is logged and clears ex. Fields read before the
                                // failing index stay set.
                                if (line.Contains(";"))
                                {
                                    try
                                    {
                                        string[] kontakt = line.Substring(3).Split(new char[] { ';' });
                                        ansprechpartner = kontakt[1];
                                        ustid = kontakt[0];
                                        telefon = kontakt[2];
                                        email = WebUtility.HtmlEncode(kontakt[4]);
                                    }
                                    catch (Exception)
                                    {
                                        StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                        fehlerlog.WriteLine(DateTime.Now.ToString() + ": Anprechpartner, Telefon oder EMail-Adresse fehlen unter Segmentnummer 045.");
                                        fehlerlog.Close();
                                        ex = false;
                                    }
                                }
                                else
                                {
                                    // Without ";", the whole text is taken as the VAT id. Under an
                                    // XRECHNUNG profile, the missing contact data is logged as an
                                    // error.
                                    ustid = line.Substring(3);
                                    if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
                                    {
                                        StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                        fehlerlog.WriteLine(DateTime.Now.ToString() + ": Anprechpartner, Telefon und EMail-Adresse sind Pflichtfelder und fehlen unter Segmentnummer 045.");
                                        fehlerlog.Close();
                                        ex = false;
                                    }
                                }

                                // The supplier address comes from the 043 text. With no stored
                                // 043, the split gives one empty field, field 1 throws, and the
                                // message is logged under segment 043.
                                string[] wert = lieferantendaten.Split(new char[] { ';' });
                                try
                                {
                                    string name = wert[1];
                                    string plz = wert[5];
                                    string ort = wert[6];
                                    string strasse = wert[3];
                                    string land = wert[4];
                                    if (land.Equals(""))
                                    {
                                        land = "DE";
                                    }
                                    string schema = fuktionen.PartyID(wert[0]);
                                    lieferant = "<cac:AccountingSupplierParty>\r\n";
                                    lieferant += "<cac:Party>\r\n";
                                    // The supplier endpoint uses the e-mail from this 045 line, empty
                                    // if this line had none.
                                    lieferant = lieferant + "<cbc:EndpointID schemeID=\"EM\">" + email + "</cbc:EndpointID>\r\n";
                                    lieferant += "<cac:PartyIdentification>\r\n";
                                    lieferant = lieferant + "<cbc:ID schemeID=\"" + schema + "\">" + WebUtility.HtmlEncode(wert[0]) + "</cbc:ID>\r\n";
                                    lieferant += "</cac:PartyIdentification>\r\n";
                                    lieferant += "<cac:PartyName>\r\n";
                                    lieferant = lieferant + "<cbc:Name>" + WebUtility.HtmlEncode(name) + "</cbc:Name>\r\n";
                                    lieferant += "</cac:PartyName>\r\n";
                                    lieferant += "<cac:PostalAddress>\r\n";
                                    lieferant = lieferant + "<cbc:StreetName>" + WebUtility.HtmlEncode(strasse) + "</cbc:StreetName>\r\n";
                                    lieferant = lieferant + "<cbc:CityName>" + WebUtility.HtmlEncode(ort) + "</cbc:CityName>\r\n";
                                    lieferant = lieferant + "<cbc:PostalZone>" + WebUtility.HtmlEncode(plz) + "</cbc:PostalZone>\r\n";
                                    lieferant += "<cac:Country>\r\n";
                                    if (land.Equals(""))
                                    {
                                        lieferant += "<cbc:IdentificationCode>DE</cbc:IdentificationCode>\r\n";
                                    }
                                    else
                                    {
                                        lieferant = lieferant + "<cbc:IdentificationCode>" + WebUtility.HtmlEncode(land) + "</cbc:IdentificationCode>\r\n";
                                    }
                                    lieferant += "</cac:Country>\r\n";
                                    lieferant += "</cac:PostalAddress>\r\n";
                                    // Unlike the buyer, the supplier always gets a tax scheme
                                    // block. A VAT id of "/" leaves the scheme ID empty, while "/"
                                    // is still written as CompanyID.
                                    lieferant += "<cac:PartyTaxScheme>\r\n";
                                    lieferant = lieferant + "<cbc:CompanyID>" + WebUtility.HtmlEncode(ustid.Trim()) + "</cbc:CompanyID>\r\n";
                                    lieferant += "<cac:TaxScheme>\r\n";
                                    if (ustid.Equals("/"))
                                    {
                                        lieferant += "<cbc:ID></cbc:ID>\r\n";
                                    }
                                    else
                                    {
                                        lieferant += "<cbc:ID>VAT</cbc:ID>\r\n";
                                    }
                                    lieferant += "</cac:TaxScheme>\r\n";
                                    lieferant += "</cac:PartyTaxScheme>\r\n";
                                    lieferant += "<cac:Contact>\r\n";
                                    lieferant = lieferant + "<cbc:Name>" + WebUtility.HtmlEncode(ansprechpartner) + "</cbc:Name>\r\n";
                                    if (!telefon.Equals(""))
                                    {
                                        lieferant = lieferant + "<cbc:Telephone>" + WebUtility.HtmlEncode(telefon) + "</cbc:Telephone>\r\n";
                                    }
                                    if (!email.Equals(""))
                                    {
                                        lieferant = lieferant + "<cbc:ElectronicMail>" + email + "</cbc:ElectronicMail>\r\n";
                                    }
                                    lieferant += "</cac:Contact>\r\n";
                                    lieferant += "</cac:Party>\r\n";
                                    lieferant += "</cac:AccountingSupplierParty>";
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    StreamWriter fehlerlog = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    fehlerlog.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 043 ist falsch.");
                                    fehlerlog.Close();
                                    ex = false;
                                }
                            }

                            if (line.StartsWith("046"))
                            {
                                string[] wert = line.Substring(3).Split(new char[] { ';' });
                                string schema = fuktionen.PartyID(wert[0]);
                                // Needs at least two ";"-separated fields; nothing here catches
                                // the IndexOutOfRangeException from a shorter line, so it leaves
                                // start. The id in field 0 is written both as the party id and as
                                // the legal entity id, with the same scheme from PartyID.
                                zahlungsempfaenger = "<cac:PayeeParty>\r\n";
                                zahlungsempfaenger += "<cac:PartyIdentification>\r\n";
                                zahlungsempfaenger = zahlungsempfaenger + "<cbc:ID schemeID=\"" + schema + "\">" + WebUtility.HtmlEncode(wert[0]) + "</cbc:ID>\r\n";
                                zahlungsempfaenger += "</cac:PartyIdentification>\r\n";
                                zahlungsempfaenger += "<cac:PartyName>\r\n";
                                zahlungsempfaenger = zahlungsempfaenger + "<cbc:Name>" + WebUtility.HtmlEncode(wert[1]) + "</cbc:Name>\r\n";
                                zahlungsempfaenger += "</cac:PartyName>\r\n";
                                zahlungsempfaenger += "<cac:PartyLegalEntity>\r\n";
                                zahlungsempfaenger = zahlungsempfaenger + "<cbc:CompanyID schemeID=\"" + schema + "\">" + WebUtility.HtmlEncode(wert[0]) + "</cbc:CompanyID>\r\n";
                                zahlungsempfaenger += "</cac:PartyLegalEntity>\r\n";
                                zahlungsempfaenger += "</cac:PayeeParty>";
                            }

                            if (line.StartsWith("049"))
                            {
                                string[] wert = line.Substring(3).Split(new char[] { ';' });
                                // An empty 049 adds no ship-from party, but it still closes a
                                // delivery element and sets lieferkopfda. A non-empty 049 needs
                                // seven fields, with no catch for fewer.
                                if (line.Substring(3).Length > 0)
                                {
                                    versandpartei += "<ram:ShipFromTradeParty>\r\n";
                                    versandpartei = versandpartei + "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(wert[0]) + "</ram:GlobalID>\r\n";
                                    versandpartei = versandpartei + "<ram:Name>" + WebUtility.HtmlEncode(wert[1]) + "</ram:Name>\r\n";
                                    if (!wert[2].Equals(""))
                                    {
                                        versandpartei += "<ram:DefinedTradeContact>\r\n";
                                        versandpartei = versandpartei + "<ram:DepartmentName>" + WebUtility.HtmlEncode(wert[2]) + "</ram:DepartmentName>\r\n";
                                        versandpartei += "</ram:DefinedTradeContact>\r\n";
                                    }
                                    versandpartei += "<ram:PostalTradeAddress>\r\n";
                                    versandpartei = versandpartei + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(wert[5]) + "</ram:PostcodeCode>\r\n";
                                    versandpartei = versandpartei + "<ram:LineOne>" + WebUtility.HtmlEncode(wert[2]) + "</ram:LineOne>\r\n";
                                    versandpartei = versandpartei + "<ram:LineTwo>" + WebUtility.HtmlEncode(wert[3]) + "</ram:LineTwo>\r\n";
                                    versandpartei = versandpartei + "<ram:CityName>" + WebUtility.HtmlEncode(wert[6]) + "</ram:CityName>\r\n";
                                    if (wert[4].Equals("D"))
                                    {
                                        versandpartei = versandpartei + "<ram:CountryID>" + WebUtility.HtmlEncode(wert[4]) + "E</ram:CountryID>\r\n";
                                    }
                                    else if (wert[4].Equals(""))
                                    {
                                        versandpartei += "<ram:CountryID>DE</ram:CountryID>\r\n";
                                    }
                                    else
                                    {
                                        versandpartei = versandpartei + "<ram:CountryID>" + WebUtility.HtmlEncode(wert[4]) + "</ram:CountryID>\r\n";
                                    }
                                    versandpartei += "</ram:PostalTradeAddress>\r\n";
                                    versandpartei += "</ram:ShipFromTradeParty>\r\n";
                                }
                                // The delivery element is opened here only if no 034 was seen. 049
                                // appends to lieferkopf, so each 049 adds another closing tag.
                                if (!lieferungda)
                                {
                                    lieferkopf += "<ram:ApplicableHeaderTradeDelivery>\r\n";
                                }
                                lieferkopf = lieferkopf + versandpartei;
                                lieferkopf += "</ram:ApplicableHeaderTradeDelivery>\r\n";
                                lieferkopfda = true;
                            }

                            if (line.StartsWith("051"))
                            {
                                steuersatz = line.Substring(3);
                                // 051 closes the delivery element only while no 049 has come. It
                                // does not set lieferkopfda, so each such 051 adds another closing
                                // tag.
                                if (!lieferkopfda)
                                {
                                    if (!lieferungda)
                                    {
                                        lieferkopf += "<ram:ApplicableHeaderTradeDelivery>\r\n";
                                    }
                                    lieferkopf = lieferkopf + versandpartei;
                                    lieferkopf += "</ram:ApplicableHeaderTradeDelivery>\r\n";
                                }
                            }

                            if (line.StartsWith("052"))
                            {
                                // The currency is HTML-encoded once here. It is then used as it
                                // stands in every currencyID attribute built afterward.
                                waehrung = WebUtility.HtmlEncode(line.Substring(3));
                                if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
                                {
                                    waehrungscode = "<cbc:DocumentCurrencyCode>" + waehrung + "</cbc:DocumentCurrencyCode>";
                                }
                            }

                            if (line.StartsWith("054"))
                            {
                                rechnungszeitraum = "<cac:InvoicePeriod>\r\n";
                                // The period starts at the 003 date, so 003 must come first. This
                                // end date also replaces enddatum, which each following 068 uses
                                // for its own period.
                                rechnungszeitraum = rechnungszeitraum + "<cbc:StartDate>" + jmt2xmldat(rechnungsdatum) + "</cbc:StartDate>\r\n";
                                rechnungszeitraum = rechnungszeitraum + "<cbc:EndDate>" + jmt2xmldat(line.Substring(3)) + "</cbc:EndDate>\r\n";
                                enddatum = line.Substring(3);
                                rechnungszeitraum += "</cac:InvoicePeriod>";
                            }

                            if (line.StartsWith("061"))
                            {
                                zuabschlaggrund = line.Substring(3);
                            }

                            if (line.StartsWith("063"))
                            {
                                zuabschlagsatz = line.Substring(3);
                            }

                            if (line.StartsWith("065"))
                            {
                                string zuschlag = "false";
                                // The test is exact for "Fracht" and case-sensitive for
                                // "Zuschlag". "Zuschlag Maut" gives ChargeIndicator true, while
                                // "Mautzuschlag" and "Frachtkosten" give false.
                                if (zuabschlaggrund.Equals("Fracht") || zuabschlaggrund.Contains("Zuschlag"))
                                {
                                    zuschlag = "true";
                                }
                                zuabschlag = "<cac:AllowanceCharge>\r\n";
                                zuabschlag = zuabschlag + "<cbc:ChargeIndicator>" + zuschlag + "</cbc:ChargeIndicator>\r\n";
                                zuabschlag = zuabschlag + "<cbc:AllowanceChargeReason>" + WebUtility.HtmlEncode(zuabschlaggrund) + "</cbc:AllowanceChargeReason>\r\n";
                                // The factor, amount and base are fixed at zero, and the percent
                                // from 063 goes into tax category E. 061 and 063 must come before
                                // 065, and a 065 after the first 068 is never written.
                                zuabschlag += "<cbc:MultiplierFactorNumeric>0</cbc:MultiplierFactorNumeric>\r\n";
                                zuabschlag = zuabschlag + "<cbc:Amount currencyID=\"" + waehrung + "\">0</cbc:Amount>\r\n";
                                zuabschlag = zuabschlag + "<cbc:BaseAmount currencyID=\"" + waehrung + "\">0</cbc:BaseAmount>\r\n";
                                zuabschlag += "<cac:TaxCategory>\r\n";
                                zuabschlag += "<cbc:ID>E</cbc:ID>\r\n";
                                zuabschlag = zuabschlag + "<cbc:Percent>" + WebUtility.HtmlEncode(zuabschlagsatz) + "</cbc:Percent>\r\n";
                                zuabschlag += "<cac:TaxScheme>\r\n";
                                zuabschlag += "<cbc:ID>VAT</cbc:ID>\r\n";
                                zuabschlag += "</cac:TaxScheme>\r\n";
                                zuabschlag += "</cac:TaxCategory>\r\n";
                                zuabschlag += "</cac:AllowanceCharge>\r\n";
                            }

                            if (line.StartsWith("068") && !line.Substring(3).Equals(""))
                            {
                                // The header is flushed once, in a fixed order that decides the
                                // element order in the output. The fragments are emptied
                                // afterward, so segments that set them after this point do not
                                // reach the file.
                                if (!kopfgeschrieben)
                                {
                                    tw.WriteLine(kopf);
                                    tw.WriteLine(rechnungsart);
                                    if (!notiz.Equals(""))
                                        tw.WriteLine(notiz);
                                    if (!waehrungscode.Equals(""))
                                        tw.WriteLine(waehrungscode);
                                    // BuyerReference is always written, and it is empty when 044
                                    // gave no routing id.
                                    tw.WriteLine("<cbc:BuyerReference>" + WebUtility.HtmlEncode(leitweg) + "</cbc:BuyerReference>");
                                    if (!rechnungszeitraum.Equals(""))
                                        tw.WriteLine(rechnungszeitraum);
                                    if (!lieferschein.Equals(""))
                                        tw.WriteLine(lieferschein);
                                    if (!vertrag.Equals(""))
                                        tw.WriteLine(vertrag);
                                    if (!projekt.Equals(""))
                                        tw.WriteLine(projekt);
                                    if (!lieferant.Equals(""))
                                        tw.WriteLine(lieferant);
                                    if (!kunde.Equals(""))
                                        tw.WriteLine(kunde);
                                    if (!zahlungsempfaenger.Equals(""))
                                        tw.WriteLine(zahlungsempfaenger);
                                    // These three blocks are written even when empty, as blank
                                    // lines.
                                    tw.WriteLine(lieferung);
                                    tw.WriteLine(zahlungsmittel);
                                    tw.WriteLine(zahlungsbedingungen);
                                    if (!zuabschlag.Equals(""))
                                        tw.WriteLine(zuabschlag);

                                    kopf = "";
                                    rechnungszeitraum = "";
                                    leistungsdatum = "";
                                    lieferschein = "";
                                    lieferung = "";
                                    zahlungsmittel = "";
                                    zahlungsbedingungen = "";
                                    zuabschlag = "";
                                }
                                kopfgeschrieben = true;
                                sw068 = true;

                                // From the second item on, the previous item's parts are joined
                                // into positionen in a fixed order and then emptied. The resets
                                // matter because poszeitraum, standardartikel and ursprungsland
                                // are appended to; without them, one item's period, id or origin
                                // would repeat in the next item.
                                if (posnr > 0)
                                {
                                    positionen = positionen + posanfang + "\r\n";
                                    if (!posnotiz.Equals(""))
                                        positionen = positionen + posnotiz + "\r\n";
                                    if (!posmenge.Equals(""))
                                        positionen = positionen + posmenge + "\r\n";
                                    if (!posbetrag.Equals(""))
                                        positionen = positionen + posbetrag + "\r\n";
                                    if (!poszeitraum.Equals(""))
                                        positionen = positionen + poszeitraum + "\r\n";
                                    if (!posbestellref.Equals(""))
                                        positionen = positionen + posbestellref + "\r\n";
                                    if (!poszuabschlag.Equals(""))
                                        positionen = positionen + poszuabschlag + "\r\n";
                                    if (!positem.Equals(""))
                                        positionen = positionen + positem + "\r\n";
                                    if (!kaeuferartikel.Equals(""))
                                        positionen = positionen + kaeuferartikel + "\r\n";
                                    if (!verkaeuferartikel.Equals(""))
                                        positionen = positionen + verkaeuferartikel + "\r\n";
                                    if (!standardartikel.Equals(""))
                                        positionen = positionen + standardartikel + "\r\n";
                                    if (!ursprungsland.Equals(""))
                                        positionen = positionen + ursprungsland + "\r\n";
                                    if (!possteuer.Equals(""))
                                        positionen = positionen + possteuer + "\r\n";
                                    // pospreis from 091 closes the Item opened by 072 and opens
                                    // Price. Each item therefore needs both a 072 and a 091 for
                                    // the closing Price and InvoiceLine tags to match.
                                    positionen = positionen + pospreis + "\r\n";
                                    positionen += "</cac:Price>";
                                    positionen += "</cac:InvoiceLine>";

                                    posanfang = "";
                                    posnotiz = "";
                                    posmenge = "";
                                    posbetrag = "";
                                    poszeitraum = "";
                                    posbestellref = "";
                                    poszuabschlag = "";
                                    positem = "";
                                    kaeuferartikel = "";
                                    verkaeuferartikel = "";
                                    standardartikel = "";
                                    ursprungsland = "";
                                    pospreis = "";
                                }

                                string artikelnr = "";
                                // posnr counts up by one, unless the line has ";", in which case
                                // field 1 replaces it and field 0 becomes the standard item id.
                                // "068A1;5" gives item 5 with id A1, and a following "068B2" gives
                                // item 6 with no standard id. A non-numeric field 1 makes
                                // Convert.ToInt32 throw a FormatException, which nothing in start
                                // catches.
                                posnr++;

                                if (line.Substring(3).Contains(";"))
                                {
                                    string[] wert = line.Substring(3).Split(new char[] { ';' });
                                    posnr = Convert.ToInt32(wert[1]);
                                    artikelnr = wert[0];
                                }

                                posanfang = "<cac:InvoiceLine>\r\n";
                                posanfang = posanfang + "<cbc:ID>" + posnr.ToString() + "</cbc:ID>";

                                // Every item gets an InvoicePeriod from the 003 date to the
                                // current enddatum. When neither 004 nor 054 came, enddatum is
                                // empty and jmt2xmldat yields "1970-01-01".
                                poszeitraum += "<cac:InvoicePeriod>\r\n";
                                poszeitraum = poszeitraum + "<cbc:StartDate>" + jmt2xmldat(rechnungsdatum) + "</cbc:StartDate>\r\n";
                                poszeitraum = poszeitraum + "<cbc:EndDate>" + jmt2xmldat(enddatum) + "</cbc:EndDate>\r\n";
                                poszeitraum += "</cac:InvoicePeriod>";

                                if (!artikelnr.Equals(""))
                                {
                                    standardartikel += "<cac:StandardItemIdentification>\r\n";
                                    standardartikel = standardartikel + "<cbc:ID schemeID=\"0088\">" + WebUtility.HtmlEncode(artikelnr) + "</cbc:ID>\r\n";
                                    standardartikel += "</cac:StandardItemIdentification>\r\n";
                                }

                                posrabb = false;
                            }

                            if (line.StartsWith("070"))
                            {
                                verkaeuferartikel = "<cac:SellersItemIdentification>\r\n";
                                verkaeuferartikel = verkaeuferartikel + "<cbc:ID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</cbc:ID>\r\n";
                                verkaeuferartikel += "</cac:SellersItemIdentification>";

                                // A 070 also sets sw068, so it satisfies the 068 presence check.
                                // Each 070 replaces the seller id of the current item.
                                posrabb = false;
                                sw068 = true;
                            }

                            if (line.StartsWith("071"))
                            {
                                kaeuferartikel = line.Substring(3);
                                // The raw id is stored before it is wrapped, so posara holds the
                                // input text and not XML.
                                posara.Add(kaeuferartikel);
                                kaeuferartikel = "<cac:BuyersItemIdentification>\r\n";
                                kaeuferartikel = kaeuferartikel + "<cbc:ID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</cbc:ID>\r\n";
                                kaeuferartikel += "</cac:BuyersItemIdentification>";
                            }

                            if (line.StartsWith("072"))
                            {
                                if (line.StartsWith("072{"))
                                {
                                    klammer = true;
                                    klammertext = klammertext + line.Substring(4) + "\r\n";
                                    if (!line.EndsWith("}"))
                                    {
                                        continue;
                                    }
                                }

                                // The single-line form "072{Name}" also lands here, with its
                                // braces turned into spaces, giving " Name ".
                                string bezeichnung = line.Substring(3).Replace('}', ' ').Replace('{', ' ');

                                posara.Add(bezeichnung);
                                klammertext = "";
                                klammer = false;
                                positem = "<cac:Item>\r\n";
                                positem = positem + "<cbc:Name>" + WebUtility.HtmlEncode(bezeichnung) + "</cbc:Name>";
                            }

                            if (line.StartsWith("073"))
                            {
                                // The unit from edi4allmain.mewahl carries over between items,
                                // since the item flush does not clear einheit. An item without 073
                                // uses the previous item's unit, and C62 is set only while einheit
                                // is still empty.
                                einheit = edi4allmain.mewahl(line.Substring(3));
                            }

                            if (line.StartsWith("082"))
                            {
                                sw082 = true;
                                posara.Add(line.Substring(3));

                                if (einheit.Equals(""))
                                    einheit = "C62";

                                // The quantity goes through edi4allmain.k2p with 2 as its second
                                // argument before it is written.
                                posmenge = "<cbc:InvoicedQuantity unitCode=\"" + WebUtility.HtmlEncode(einheit) + "\">" + edi4allmain.k2p(line.Substring(3), 2) + "</cbc:InvoicedQuantity>";
                            }

                            if (line.StartsWith("085"))
                            {
                                // Same brace handling as 009.
                                if (line.StartsWith("085{"))
                                {
                                    klammer85 = true;
                                    klammertext = klammertext + line.Substring(4) + "\r\n";
                                    if (!line.EndsWith("}"))
                                    {
                                        continue;
                                    }
                                    klammer85 = false;
                                }

                                string text085 = line.Substring(3).Replace('}', ' ').Replace('{', ' ');

                                // An empty text leaves posnotiz empty, so the flush skips it; any
                                // other text is wrapped in a Note.
                                posnotiz = WebUtility.HtmlEncode(text085);
                                klammertext = "";
                                if (!text085.Equals(""))
                                {
                                    posnotiz = "<cbc:Note>\r\n";
                                    posnotiz += WebUtility.HtmlEncode(text085);
                                    posnotiz += "</cbc:Note>";
                                }

                                // A 085 text that is a two-letter code is also the origin
                                // country.
                                if (System.Text.RegularExpressions.Regex.IsMatch(line.Substring(3), "^[A-Z]{2}$"))
                                {
                                    ursprungsland += "<cac:OriginCountry>\r\n";
                                    ursprungsland = ursprungsland + "<cbc:IdentificationCode>" + WebUtility.HtmlEncode(line.Substring(3)) + "</cbc:IdentificationCode>\r\n";
                                    ursprungsland += "</cac:OriginCountry>\r\n";
                                }
                            }

                            if (line.StartsWith("086"))
                            {
                                posara.Add(line.Substring(3));
                                posbetrag = "<cbc:LineExtensionAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(line.Substring(3), 2) + "</cbc:LineExtensionAmount>";
                            }

                            if (line.StartsWith("091"))
                            {
                                posara.Add(line.Substring(3));
                                sw091 = true;

                                // "12,50;100" gives the price "12,50" and the base quantity "100";
                                // without ";", the base quantity is "1". The base quantity uses
                                // the unit current at this point, so 073 must come before 091.
                                string preis = line.Substring(3);
                                string basismenge = "1";
                                if (line.Contains(";"))
                                {
                                    string[] wert = line.Substring(3).Split(new char[] { ';' });
                                    preis = wert[0];
                                    basismenge = wert[1];
                                }

                                pospreis = "</cac:Item>\r\n";
                                pospreis += "<cac:Price>\r\n";
                                pospreis = pospreis + "<cbc:PriceAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(preis, 2) + "</cbc:PriceAmount>\r\n";
                                pospreis = pospreis + "<cbc:BaseQuantity unitCode=\"" + WebUtility.HtmlEncode(einheit) + "\">" + WebUtility.HtmlEncode(basismenge) + "</cbc:BaseQuantity>";
                            }

                            if (line.StartsWith("094"))
                            {
                                // An empty 094 leaves posbestellref empty, so no order line
                                // reference is written.
                                posbestellref = line.Substring(3);
                                if (!posbestellref.Equals(""))
                                {
                                    posbestellref = "<cac:OrderLineReference>\r\n";
                                    posbestellref = posbestellref + "<cbc:LineID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</cbc:LineID>\r\n";
                                    posbestellref += "</cac:OrderLineReference>\r\n";
                                }
                            }

                            if (line.StartsWith("099"))
                            {
                                sw099 = true;
                                // The item's tax category is S, with the percent taken from this
                                // line after edi4allmain.k2p.
                                possteuer = "<cac:ClassifiedTaxCategory>\r\n";
                                possteuer += "<cbc:ID>S</cbc:ID>\r\n";
                                possteuer = possteuer + "<cbc:Percent>" + edi4allmain.k2p(line.Substring(3), 2) + "</cbc:Percent>\r\n";
                                possteuer += "<cac:TaxScheme>\r\n";
                                possteuer += "<cbc:ID>VAT</cbc:ID>\r\n";
                                possteuer += "</cac:TaxScheme>\r\n";
                                possteuer += "</cac:ClassifiedTaxCategory>";
                            }

                            if (line.StartsWith("100"))
                            {
                                poszuabschlaggrund = line.Substring(3);
                            }

                            if (line.StartsWith("103"))
                            {
                                string zuschlag = "false";
                                // The same charge test as 065 applies to the reason from 100, so
                                // 100 must come before 103. The amount comes from this line, and
                                // unlike the header block there is no tax category.
                                if (poszuabschlaggrund.Equals("Fracht") || poszuabschlaggrund.Contains("Zuschlag"))
                                {
                                    zuschlag = "true";
                                }
                                poszuabschlag = "<cac:AllowanceCharge>\r\n";
                                poszuabschlag = poszuabschlag + "<cbc:ChargeIndicator>" + zuschlag + "</cbc:ChargeIndicator>\r\n";
                                poszuabschlag = poszuabschlag + "<cbc:AllowanceChargeReason>" + WebUtility.HtmlEncode(poszuabschlaggrund) + "</cbc:AllowanceChargeReason>\r\n";
                                poszuabschlag += "<cbc:MultiplierFactorNumeric>0</cbc:MultiplierFactorNumeric>\r\n";
                                poszuabschlag = poszuabschlag + "<cbc:Amount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(line.Substring(3), 2) + "</cbc:Amount>\r\n";
                                poszuabschlag = poszuabschlag + "<cbc:BaseAmount currencyID=\"" + waehrung + "\">0</cbc:BaseAmount>\r\n";
                                poszuabschlag += "</cac:AllowanceCharge>";
                            }

                            if (line.StartsWith("145"))
                            {
                                // The gross total is later written twice, as TaxInclusiveAmount
                                // and as PayableAmount.
                                bruttosumme = line.Substring(3);
                                sw145 = true;
                            }

                            if (line.StartsWith("148"))
                            {
                                positionssumme = line.Substring(3);
                            }

                            if (line.StartsWith("149"))
                            {
                                nettosumme = line.Substring(3);
                                sw149 = true;
                            }

                            if (line.StartsWith("150"))
                            {
                                rabattsumme = line.Substring(3);
                            }

                            if (line.StartsWith("151"))
                            {
                                sw151 = true;
                                steuersumme = "<cac:TaxTotal>\r\n";
                                steuersumme = steuersumme + "<cbc:TaxAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(line.Substring(3), 2) + "</cbc:TaxAmount>\r\n";
                                // The TaxTotal stays open: each 158 adds its rate's TaxSubtotal, and
                                // it is closed when written. LegalMonetaryTotal reads 145, 148, 149
                                // and 150 at this point.

                                gesamtsumme = "<cac:LegalMonetaryTotal>\r\n";
                                gesamtsumme = gesamtsumme + "<cbc:LineExtensionAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(positionssumme, 2) + "</cbc:LineExtensionAmount>\r\n";
                                gesamtsumme = gesamtsumme + "<cbc:TaxExclusiveAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(nettosumme, 2) + "</cbc:TaxExclusiveAmount>\r\n";
                                gesamtsumme = gesamtsumme + "<cbc:TaxInclusiveAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(bruttosumme, 2) + "</cbc:TaxInclusiveAmount>\r\n";
                                // AllowanceTotalAmount appears only when 150 came; the charge,
                                // prepaid and rounding amounts are fixed at zero.
                                if (!rabattsumme.Equals(""))
                                    gesamtsumme = gesamtsumme + "<cbc:AllowanceTotalAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(rabattsumme, 2) + "</cbc:AllowanceTotalAmount>\r\n";
                                gesamtsumme = gesamtsumme + "<cbc:ChargeTotalAmount currencyID=\"" + waehrung + "\">0</cbc:ChargeTotalAmount>\r\n";
                                gesamtsumme = gesamtsumme + "<cbc:PrepaidAmount currencyID=\"" + waehrung + "\">0</cbc:PrepaidAmount>\r\n";
                                gesamtsumme = gesamtsumme + "<cbc:PayableRoundingAmount currencyID=\"" + waehrung + "\">0</cbc:PayableRoundingAmount>\r\n";
                                gesamtsumme = gesamtsumme + "<cbc:PayableAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(bruttosumme, 2) + "</cbc:PayableAmount>\r\n";
                                gesamtsumme += "</cac:LegalMonetaryTotal>";
                            }

                            if (line.StartsWith("156"))
                            {
                                summensteuersatz = line.Substring(3);
                                sw156 = true;
                            }

                            if (line.StartsWith("157"))
                            {
                                // steuerbasis and summensteuersatz are not cleared after a 158. A
                                // second 158 without its own 156 or 157 reuses the previous rate
                                // or base.
                                steuerbasis = line.Substring(3);
                                sw157 = true;
                            }

                            if (line.StartsWith("158"))
                            {
                                // steuerblock is appended to, so each 158 adds another TaxSubtotal
                                // to the TaxTotal from 151. 156 and 157 must come before each 158.
                                steuerblock += "<cac:TaxSubtotal>\r\n";
                                steuerblock = steuerblock + "<cbc:TaxableAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(steuerbasis, 2) + "</cbc:TaxableAmount>\r\n";
                                steuerblock = steuerblock + "<cbc:TaxAmount currencyID=\"" + waehrung + "\">" + edi4allmain.k2p(line.Substring(3), 2) + "</cbc:TaxAmount>\r\n";
                                steuerblock += "<cac:TaxCategory>\r\n";

                                // A rate of zero, in any notation, is category E with the reason
                                // code VATEX-EU-O.
                                if (edi4allmain.k2p(summensteuersatz, 2).Equals("0.00"))
                                {
                                    steuerblock += "<cbc:ID>E</cbc:ID>\r\n";
                                    steuerblock += "<cbc:TaxExemptionReasonCode>VATEX-EU-O</cbc:TaxExemptionReasonCode>";
                                }
                                else
                                    steuerblock += "<cbc:ID>S</cbc:ID>\r\n";

                                steuerblock = steuerblock + "<cbc:Percent>" + edi4allmain.k2p(summensteuersatz, 2) + "</cbc:Percent>\r\n";
                                steuerblock += "<cac:TaxScheme>\r\n";
                                steuerblock += "<cbc:ID>VAT</cbc:ID>\r\n";
                                steuerblock += "</cac:TaxScheme>\r\n";
                                steuerblock += "</cac:TaxCategory>\r\n";
                                steuerblock += "</cac:TaxSubtotal>\r\n";

                                sw158 = true;
                            }
                        }
                    }

                    // All fourteen presence flags are checked, and their messages are gathered
                    // into one string. error.log then gets one block listing every missing
                    // segment, and ex is cleared once.
                    string ablauf = "";
                    if (!sw002)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 002 fehlt.\r\n";
                    }
                    if (!sw003)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 003 fehlt.\r\n";
                    }
                    if (!sw028)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 028 fehlt.\r\n";
                    }
                    if (!sw030)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 030 fehlt.\r\n";
                    }
                    if (!sw068)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 068 fehlt.\r\n";
                    }
                    if (!sw082)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 082 fehlt.\r\n";
                    }
                    if (!sw091)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 091 fehlt.\r\n";
                    }
                    if (!sw099)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 099 fehlt.\r\n";
                    }
                    if (!sw145)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 145 fehlt.\r\n";
                    }
                    if (!sw149)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 149 fehlt.\r\n";
                    }
                    if (!sw151)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 151 fehlt.\r\n";
                    }
                    if (!sw156)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 156 fehlt.\r\n";
                    }
                    if (!sw157)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 157 fehlt.\r\n";
                    }
                    if (!sw158)
                    {
                        ablauf = ablauf + DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 158 fehlt.\r\n";
                    }

                    if (!ablauf.Equals(""))
                    {
                        StreamWriter protokoll2 = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                        protokoll2.WriteLine(ablauf);
                        protokoll2.Close();
                        ex = false;
                    }

                    // The final blocks follow the header in this order: TaxTotal with its
                    // subtotals, LegalMonetaryTotal, the finished items, and then the last item,
                    // which no later 068 flushed. For other message types, the file holds only the
                    // declaration and whatever the header flush wrote.
                    if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
                    {
                        try
                        {
                            tw.WriteLine(steuersumme);
                            tw.WriteLine(steuerblock);
                            tw.WriteLine("</cac:TaxTotal>");
                            tw.WriteLine(gesamtsumme);

                            tw.WriteLine(positionen);

                            // The last item is written part by part in the same order used when a
                            // 068 flushes an item.
                            tw.WriteLine(posanfang);

                            if (!posnotiz.Equals(""))
                                tw.WriteLine(posnotiz);
                            if (!posmenge.Equals(""))
                                tw.WriteLine(posmenge);
                            if (!posbetrag.Equals(""))
                                tw.WriteLine(posbetrag);
                            if (!poszeitraum.Equals(""))
                                tw.WriteLine(poszeitraum);
                            if (!posbestellref.Equals(""))
                                tw.WriteLine(posbestellref);
                            if (!poszuabschlag.Equals(""))
                                tw.WriteLine(poszuabschlag);
                            if (!positem.Equals(""))
                                tw.WriteLine(positem);
                            if (!kaeuferartikel.Equals(""))
                                tw.WriteLine(kaeuferartikel);
                            if (!verkaeuferartikel.Equals(""))
                                tw.WriteLine(verkaeuferartikel);
                            if (!standardartikel.Equals(""))
                                tw.WriteLine(standardartikel);
                            if (!ursprungsland.Equals(""))
                                tw.WriteLine(ursprungsland);
                            if (!possteuer.Equals(""))
                                tw.WriteLine(possteuer);
                            tw.WriteLine(pospreis);

                            tw.WriteLine("</cac:Price>");
                            tw.WriteLine("</cac:InvoiceLine>");

                            tw.WriteLine("</ubl:Invoice>");
                        }
                        catch (Exception ggee)
                        {
                            // Any exception while writing the final blocks is only printed to the
                            // console, with ex unchanged, and the writer is still closed below.
                            Console.WriteLine("Z1569 " + ggee.ToString());
                        }
                    }

                    // Closing the writer flushes its buffer into the file. The later Close and
                    // Dispose calls meet streams that are already closed.
                    tw.Close();
                    outfile.Close();
                    outfile.Dispose();
                    tw.Dispose();

                    // The path is returned only while ex is still true; otherwise the file is
                    // moved. If a file with the FEHLER name already exists, File.Move throws an
                    // IOException, which the handler below turns into the same empty result.
                    if (ex)
                    {
                        return dateiname;
                    }

                    // On failure the output is renamed to FEHLER and the timestamp.
                    File.Move(dateiname, currentDir + "\\FEHLER" + documentng + ".xml");
                    return "";
                }
                catch (IOException)
                {
                    // An IOException while writing or reading returns an empty result, as the
                    // outer handler does.
                    return "";
                }
            }
            catch (IOException)
            {
                // Exceptions other than IOException are caught by neither handler and reach the
                // caller.
                return "";
            }
        }

        /// <summary>
        /// Reads the day from positions 0 and 1, the month from 3 and 4 and the year from 6 to 9,
        /// ignoring whatever separators stand between them, so "DD.MM.YYYY" becomes "YYYY-MM-DD". A
        /// text shorter than ten characters, an empty text or null falls back to "1970-01-01",
        /// which then appears in the XML as a real date.
        /// </summary>
        public static string jmt2xmldat(string dat_in)
        {
            string datum = "";
            try
            {
                datum = WebUtility.HtmlEncode(dat_in.Substring(6, 4) + "-" + dat_in.Substring(3, 2) + "-" + dat_in.Substring(0, 2));
            }
            catch (Exception)
            {
                datum = "1970-01-01";
            }
            return datum;
        }

        /// <summary>
        /// Maps the start of the payment-kind text, ignoring case, to a code, with 30 as the
        /// default. "Lastschrift SEPA" gives 49, and "Barzahlung" gives 10. "Kreditkarte" gives 30,
        /// because it does not start with "karte", and an empty text also gives 30.
        /// </summary>
        public static string zahlmittel(string input)
        {
            string code = "30";
            if (input.ToLower().StartsWith("bar"))
                code = "10";
            else if (input.ToLower().StartsWith("scheck"))
                code = "20";
            else if (input.ToLower().StartsWith("karte"))
                code = "48";
            else if (input.ToLower().StartsWith("lastschrift"))
                code = "49";
            else if (input.ToLower().StartsWith("dauerauftrag"))
                code = "57";
            return code;
        }
    }
}
