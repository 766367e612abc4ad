/*
 * Converts a line-based export, in which each line starts with a three-character segment code
 * followed by its payload, into a CrossIndustryInvoice XML file for the ZUGFeRD 2.0 extended
 * profile. The start method reads the input once and, for each segment, either stores the payload
 * or appends XML text to string fragments for the header, trade agreement, delivery, line items
 * and settlement. Many fragments read values stored by earlier segments, so segments must arrive
 * in the order the code expects. For invoices the fragments are joined in schema order after
 * reading and written out; jmt2xmldat reformats day-month-year dates for segment 018.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Drawing.Printing;
using System.Collections;
using System.Windows.Forms;
using System.ComponentModel;
using System.Net;
using System.Globalization;



namespace PDFA3
{
    /// <summary>
    /// Holds one static conversion routine together with static fields. Because line, nachrart,
    /// v010 and posara are static, every call to start shares them with all other calls, and a
    /// value left behind by an earlier call can be seen by the next one unless start sets it again.
    /// </summary>
    class asc2zugferd2
    {
        //Program für Rechnung

        
        static public string line;
        static public string spalten;
        static public string asp = "";
        static public string aspv = "";
        public static string todox = "normal11";
        /// <summary>
        /// Collects the payloads of segments 071, 072, 082, 086 and 091 in reading order. start
        /// only appends to this list and nothing in this class clears it, so the entries of all
        /// earlier calls stay in it and the list grows with every conversion.
        /// </summary>
        static public ArrayList posara = new ArrayList();
        public static bool cellborder = false;
        /// <summary>
        /// Message type chosen by segment 001, for example INVOIC or ORDERS. Only the value INVOIC
        /// enables most of the XML output and the final assembly. start does not reset it, so an
        /// input without a 001 segment is processed with the type left by the previous call.
        /// </summary>
        public static string nachrart = "";
        /// <summary>
        /// This flag is static and start resets it at the beginning of each call. Once a 010 segment
        /// has been seen in a call, a later 013 segment skips the header closing it would otherwise add.
        /// </summary>
        public static bool v010 = false;


        /// <summary>
        /// Converts the export file at path data into an XML file named ausgabe plus a timestamp
        /// inside currentDir, and returns the path of that file. It returns an empty string when an
        /// IOException occurs or when assembling the invoice fails; other exceptions that escape
        /// the segment handlers reach the caller. For a message type other than INVOIC the returned
        /// file holds at most the XML declaration, because every other fragment is written only in
        /// the invoice branch after the input has been read.
        /// </summary>
        static public string start(string currentDir, string data)
        {
            // The inner handler catches IOException from the file work first, so this outer
            // handler is reached only by code that runs outside that block.
            try
            {
                #region variablen

                int countsatz = 0;
                // Clearing the flag here matters because it is static: otherwise a 010 segment
                // from an earlier conversion would make segment 013 skip closing the document
                // header in this one.
                v010 = false;
                string datedeadline = "";
                string size = "";

                // Timestamp down to hundredths of a second for the output name; the pattern
                // yyyyMMddHHmmssff yields 16 digits. Two calls within the same hundredth of a
                // second produce the same name, and FileMode.Create below then overwrites the
                // first file.
                string cu = DateTime.Now.ToString("yyyyMMddHHmmssff");

                // The path is joined with a literal backslash rather than Path.Combine, so
                // currentDir is expected without a trailing separator; with one, the path simply
                // contains a doubled separator.
                string datei = currentDir + "\\ausgabe" + cu + ".xml";

                string datum = "";
                string orderno = "";
                int issue = 0;
                string invoiceno = "";

                // Set by segment 068 and cleared by every 070. When a 070 arrives while this is
                // still false, no 068 came since the last 070, and that 070 then starts a new line
                // item itself instead of only recording the item number.
                bool posi = false;
                // True while no price agreement is pending. Segment 091 sets it false and segment
                // 104 builds the agreement fragment and sets it true again. Segments 070 and 145
                // build the agreement from the 091 net price only while it is false, so a 104
                // between a 091 and those segments prevents a second build.
                bool rule0 = true;
                // sig049 records that segment 049 already closed the header delivery block, so a
                // later 051 does not close another one; sig034 records that segment 034 already
                // wrote the opening element, so neither 049 nor 051 opens it a second time.
                bool sig049 = false;
                bool sig034 = false;
                string bordertype = "";
                bool header = false;
                // Count of line items started so far. Each 068, and each 070 that is not preceded
                // by a 068, writes LineID as pn + 1 and then increments it, so item numbers run 1,
                // 2, 3 in reading order.
                int pn = 0;

                // Seller tax ID, phone number and e-mail fragment. Segment 045 fills them from its
                // own payload and reads them in the same step when it builds the seller party; a
                // field missing from a later 045 keeps the value from an earlier one in this call.
                string rffeu = "";
                string telefon = "";
                string email = "";

                // Header XML: document context from 001, document ID, name and type from 002,
                // issue date from 003, a note from 010, and the closing of ExchangedDocument plus
                // the opening of SupplyChainTradeTransaction from 010 or 013. It is the first
                // fragment written in the final assembly.
                string che = "";
                string contextblock = "";
                // Header trade agreement block, assembled by segment 045 from the seller, buyer,
                // contract and buyer-order fragments; it is written after the line items.
                string Super1 = "";
                // Header trade delivery block, closed either by segment 049 or, when no 049 came
                // first, by segment 051.
                string shiping = "";
                // Header settlement block. Segment 162 assembles a version, and for invoices the
                // final step rebuilds it once the allowance and summation fragments exist,
                // replacing what 162 stored.
                string settlement = "";
                // All line items collected so far. For invoices an item is opened at 068 or at an
                // item-starting 070 and closed at the next such segment or at 145; each close
                // appends the product, agreement, delivery and settlement fragments in that order.
                string posi4 = "";
                string billingperiod = "";
                string buyertrade = "";
                string deliver1 = "";
                string deliver2 = "";
                string byrefs = "";
                string buyer1 = "";
                string invoice1 = "";
                string shipto1 = "";
                string finance1 = "";
                string seller1 = "";
                string le = "";
                // Settlement parts that are only appended to: setl4 holds currency and payment
                // means from 052, setl5 payment terms from 057 and setl12 logistics charges from
                // 065, so a repeated segment adds a repeated element.
                string setl4 = "";
                string setl5 = "";
                string setl12 = "";
                // Per-item fragments that are replaced rather than appended for each item: pose2
                // the price agreement from 104, or from 070 and 145 using the 091 price, posi1 the
                // product from 086, and posi2 and posi3 the delivery and tax settlement from 099.
                // A fragment that a new item does not rebuild keeps the previous item's text.
                string pose2 = "";
                string posi3 = "";
                string posi1 = "";
                string posi2 = "";
                // Header tax breakdown, one ApplicableTradeTax element appended per 158 segment.
                string setl8 = "";
                // Allowance and monetary summation fragments, built only after the read loop for
                // invoices, so the settlement assembled at segment 162 still sees both of them
                // empty.
                string Super3 = "";
                string Super4 = "";
                StringBuilder ekpmehr = new StringBuilder();

                string msgdat = "";
                string antipropagation = "";
                string formnr = "";
                string refinvdat = "";
                string rorder = "";
                string rrnumber = "";
                string buyertraderef = "";
                string sellerpart = "";
                string seller = "";
                string buyer = "";
                string invoicier = "";
                string sellerinvoicier = "";
                string ggln = "";
                string rebuyerx = "";
                string buyordnumbxx = "";
                string paydat = "";
                string skontosatz = "";
                string skontowert = "";
                string valuedatum = "";
                string zuschlagart = "";
                string zuschlagwert = "";
                string zuschlagnetto = "";
                string itemnettopricex = "";
                string deliverydate2 = "";
                string linebuordnumb = "";
                string producttype = "";
                string deliveryloc = "";
                string positionsbezeichnung = "";
                string rabattsatzx = "";
                string itemnettovalue = "";
                string newitem = "";
                string supno = "";
                string newitem2 = "";
                string posmengex = "";
                string itemdescription = "";
                string bestellpo = "";
                string posunit = "";
                string linedeliverno = "";
                string gtinart = "";
                string quantitit = "";
                string itemweight = "";
                string productgroup = "";
                string floatdelnettobr = "";
                string floatdelmwst = "";
                string delnettobtr = "";
                string floatallnetto = "";
                string fracmenge = "";
                string floatdelsatz = "";
                string floatdelnettowert = "";

                string referencedate = "";
                string delpoint = "";
                string deliverypoint = "";
                string invociee = "";
                string rdatum = "";
                string rordert = "";
                string rebuyerinvoicier = "";
                string tradewareemf = "";
                string anzpack = "";
                string itemgrossvalue = "";
                string floatdelmwstwert = "";
                string msgfunction = "";
                string invoicedate = "";
                string formatfunc = "";
                // Default currency when no 052 segment appears; segment 052 replaces it, and the
                // final summation writes it as the currency attribute of TaxTotalAmount.
                string currency = "EUR";

                ArrayList gtins = new ArrayList();
                ArrayList itemnumbers = new ArrayList();
                ArrayList itemnumbers2 = new ArrayList();
                ArrayList menge = new ArrayList();
                ArrayList posmenge = new ArrayList();
                ArrayList deskriptoren = new ArrayList();
                ArrayList tantiem = new ArrayList();
                #endregion

                try
                {
                    // FileMode.Create truncates an existing file of the same name, and
                    // FileShare.None keeps other processes from opening the file until fs1 is
                    // closed at the end.
                    FileStream fs1 = System.IO.File.Open(datei, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);



                    // The output is written as UTF-8 without BOM, matching the XML declaration.
                    StreamWriter file1 = new StreamWriter(fs1, new UTF8Encoding(false));

                    // The input is decoded with the system code page and without BOM
                    // detection, so the export is expected in that encoding.
                    using (StreamReader sr = new StreamReader(data, Encoding.Default, false))
                    {

                        // Each line is stored in the static field line and tested against every
                        // segment code in turn, without else branches. Because all codes are three
                        // characters long and distinct, at most one branch matches a line, and
                        // lines with unknown codes fall through without effect.
                        while ((line = sr.ReadLine()) != null)
                        {

                            // Segments 00A and 00S both write orderno, so the later of the two in
                            // the input wins; 00E and 00R share size in the same way.
                            if (line.StartsWith("00A"))
                            {
                                orderno = line.Substring(3);
                            }


                            if (line.StartsWith("00C"))
                            {
                                invoiceno = line.Substring(3);
                            }

                            if (line.StartsWith("00D"))
                            {
                                datum = line.Substring(3);
                            }



                            if (line.StartsWith("00E"))
                            {
                                try
                                {
                                    size = line.Substring(3);
                                }
                                catch (Exception)
                                {

                                    size = "";
                                }
                            }
                            if (line.StartsWith("00P"))
                            {
                                datedeadline = line.Substring(3);
                            }
                            if (line.StartsWith("00R"))
                            {
                                size = line.Substring(3);
                            }

                            if (line.StartsWith("00S"))
                            {
                                orderno = line.Substring(3);
                            }
                            // Segment 001 writes the XML declaration and, for invoices, the root
                            // element directly to the file, while every other fragment stays in
                            // memory until the input ends. A second 001 segment therefore writes
                            // these lines a second time.
                            if (line.StartsWith("001"))
                            {
                                file1.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                string[] spalten001 = line.Split(';');

                                // The lowercased payload is matched by prefix against German and
                                // English keywords; branches are tried in order and the first
                                // match wins. For example, a payload starting with "Rechnung" or
                                // "INVOICE" yields INVOIC, and one starting with "Angebot" yields
                                // QUOTES.
                                if (line.Substring(3).ToLower().StartsWith("rechnung") || line.Substring(3).ToLower().StartsWith("invoice") || line.Substring(3).ToLower().StartsWith("invoic"))
                                {
                                    nachrart = "INVOIC";
                                    issue = 1;
                                    bordertype = "4";
                                }
                                else if (line.Substring(3).ToLower().StartsWith("anfrage") || line.Substring(3).ToLower().StartsWith("request") || line.Substring(3).ToLower().StartsWith("reqote"))
                                {
                                    nachrart = "REQOTE";
                                    issue = 2;
                                    bordertype = "0";
                                }
                                else if (line.Substring(3).ToLower().StartsWith("bestellung") || line.Substring(3).ToLower().StartsWith("order") || line.Substring(3).ToLower().StartsWith("orders"))
                                {
                                    nachrart = "ORDERS";
                                    issue = 3;
                                    bordertype = "1";
                                }
                                else if (line.Substring(3).ToLower().StartsWith("angebot") || line.Substring(3).ToLower().StartsWith("offer") || line.Substring(3).ToLower().StartsWith("quotes"))
                                {
                                    nachrart = "QUOTES";
                                    issue = 4;
                                    bordertype = "2";
                                }
                                else if (line.Substring(3).ToLower().StartsWith("auftragsbest") || line.Substring(3).ToLower().StartsWith("confirmation") || line.Substring(3).ToLower().StartsWith("ordersp"))
                                {
                                    nachrart = "ORDRSP";
                                    issue = 5;
                                    bordertype = "3";
                                }
                                else if (line.Substring(3).ToLower().StartsWith("liefermeldung") || line.Substring(3).ToLower().StartsWith("despatch") || line.Substring(3).ToLower().StartsWith("dispatch") || line.Substring(3).ToLower().StartsWith("desadv"))
                                {
                                    nachrart = "DESADV";
                                    issue = 6;
                                    bordertype = "5";
                                }
                                else if (line.Substring(3).ToLower().StartsWith("preisliste") || line.Substring(3).ToLower().StartsWith("picelist") || line.Substring(3).ToLower().StartsWith("pricat"))
                                {
                                    nachrart = "PRICAT";
                                    issue = 7;
                                    bordertype = "6";
                                }
                                else
                                {
                                    // Without a keyword match the type is taken from the raw line
                                    // from its third character on, which still begins with the
                                    // last digit of the code, so it never equals INVOIC and none
                                    // of the invoice-only branches run.
                                    nachrart = line.Substring(2);
                                }



                                // For invoices the root element with its namespace declarations
                                // goes straight to the file, and che starts with the guideline
                                // parameter that names the EN 16931 conformant ZUGFeRD 2.0
                                // extended profile.
                                if (nachrart.Equals("INVOIC"))
                                {
                                    file1.WriteLine("<rsm:CrossIndustryInvoice xmlns:a=\"urn:un:unece:uncefact:data:standard:QualifiedDataType:100\" xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\" xmlns:qdt=\"urn:un:unece:uncefact:data:standard:QualifiedDataType:10\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100\">");
                                    che += "<rsm:ExchangedDocumentContext>\r\n";
                                    che += "<ram:GuidelineSpecifiedDocumentContextParameter>\r\n";
                                    che += "<ram:ID>urn:cen.eu:en16931:2017#conformant#urn:zugferd.de:2p0:extended</ram:ID>\r\n";
                                    che += "</ram:GuidelineSpecifiedDocumentContextParameter>\r\n";
                                    che += "</rsm:ExchangedDocumentContext>\r\n";
                                }

                                countsatz++;

                            }

                            // Segment 002 opens ExchangedDocument with its payload, HTML-encoded,
                            // as document ID and with a fixed name and type code. The element
                            // stays open until segment 010 or 013 closes it, so one of those must
                            // follow.
                            if (line.StartsWith("002"))
                            {
                                msgfunction = line.Substring(3);
                                header = true;
                                if (nachrart.Equals("INVOIC"))
                                {
                                    che += "<rsm:ExchangedDocument>\r\n";
                                    che += "<ram:ID>" + WebUtility.HtmlEncode(msgfunction) + "</ram:ID>\r\n";
                                    che += "<ram:Name>RECHNUNG</ram:Name>\r\n";
                                    che += "<ram:TypeCode>380</ram:TypeCode>\r\n";
                                }
                            }


                            // Issue date of the document. The raw value is also kept in
                            // invoicedate, which segment 057 uses as the basis date of the
                            // discount terms, so 003 must come before 057.
                            if (line.StartsWith("003"))
                            {
                                invoicedate = line.Substring(3);
                                if (nachrart.Equals("INVOIC"))
                                {
                                    che += "<ram:IssueDateTime>\r\n";
                                    che += "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(invoicedate) + "</udt:DateTimeString>\r\n";
                                    che += "</ram:IssueDateTime>\r\n";
                                }
                            }


                            // Billing period. With a ';' the first two fields are start and end
                            // dates, so "A;B" gives start A and end B; without one, the whole
                            // payload is used for both. Splitting a string that contains ';'
                            // yields at least two parts, so date[1] always exists.
                            if (line.StartsWith("004"))
                            {
                                msgdat = line.Substring(3);
                                string abdatum = "";
                                string vodatum = "";
                                if (line.Contains(";"))
                                {
                                    string[] date = line.Substring(3).Split(';');
                                    abdatum = edi4allmain.dat2jmt(date[0]);
                                    vodatum = edi4allmain.dat2jmt(date[1]);
                                }
                                else
                                {
                                    abdatum = edi4allmain.dat2jmt(msgdat);
                                    vodatum = abdatum;
                                }
                                // Only invoices collect the period; in the settlement block it is
                                // placed after the tax breakdown and before the allowance.
                                if (nachrart.Equals("INVOIC"))
                                {
                                    billingperiod += "<ram:BillingSpecifiedPeriod>\r\n";
                                    billingperiod += "<ram:StartDateTime>\r\n";
                                    billingperiod += "<udt:DateTimeString format=\"102\">" + abdatum + "</udt:DateTimeString>\r\n";
                                    billingperiod += "</ram:StartDateTime>\r\n";


                                    if (!vodatum.Equals(""))
                                    {
                                        billingperiod += "<ram:EndDateTime>\r\n";
                                        billingperiod += "<udt:DateTimeString format=\"102\">" + vodatum + "</udt:DateTimeString>\r\n";
                                        billingperiod += "</ram:EndDateTime>\r\n";
                                    }

                                    billingperiod += "</ram:BillingSpecifiedPeriod>\r\n";
                                }
                            }




                            if (line.StartsWith("007"))
                            {
                                antipropagation = line.Substring(3);
                            }

                            // Stored for segment 057, which writes it as the payment terms
                            // description, so 009 must come before 057.
                            if (line.StartsWith("009"))
                            {
                                formnr = line.Substring(3);
                            }




                            // Segment 010 adds a note with subject code REG, then closes
                            // ExchangedDocument and opens SupplyChainTradeTransaction. It does
                            // this for every message type, and v010 keeps a later 013 from closing
                            // the header a second time.
                            if (line.StartsWith("010"))
                            {
                                refinvdat = line.Substring(3);

                                che += "<ram:IncludedNote>\r\n";
                                che += "<ram:Content>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:Content>\r\n";
                                che += "<ram:SubjectCode>REG</ram:SubjectCode>\r\n";
                                che += "</ram:IncludedNote>\r\n";
                                che += "</rsm:ExchangedDocument>\r\n";

                                che += "<rsm:SupplyChainTradeTransaction>\r\n";

                                v010 = true;

                            }



                            // Order number that segment 012 writes as the buyer order reference;
                            // an empty value is logged, but the conversion continues and 012 then
                            // writes an empty ID.
                            if (line.StartsWith("011"))
                            {
                                rorder = line.Substring(3);

                                if (rorder.Equals(""))
                                {
                                    // The log is appended to error.log in the process's current
                                    // directory, not in currentDir, and the writer is closed right
                                    // after its single line so each error opens and closes the
                                    // file anew.
                                    StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 011 ist leer.");
                                    logwriter.Close();
                                }
                            }



                            // Segment 012 writes the buyer order reference from the 011 value
                            // stored before it. Its own date is only checked, and a converted
                            // result of 1970-01-01 is logged as an empty segment.
                            if (line.StartsWith("012"))
                            {
                                rdatum = edi4allmain.dat2jmt(line.Substring(3));
                                if (rdatum.Equals("1970-01-01"))
                                {
                                    StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 012 ist leer.");
                                    logwriter.Close();
                                }

                                if (nachrart.Equals("INVOIC"))
                                {
                                    buyertrade += "<ram:BuyerOrderReferencedDocument>\r\n";
                                    buyertrade += "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(rorder) + "</ram:IssuerAssignedID>\r\n";
                                    buyertrade += "</ram:BuyerOrderReferencedDocument>\r\n";
                                }



                            }


                            // Without a preceding 010, segment 013 closes the header and opens the
                            // transaction instead. Its payload is the delivery note number that
                            // 014 writes, so 013 must come before 014.
                            if (line.StartsWith("013"))
                            {
                                if (!v010)
                                {
                                    che += "</rsm:ExchangedDocument>\r\n";
                                    che += "<rsm:SupplyChainTradeTransaction>\r\n";
                                }


                                rrnumber = line.Substring(3);
                            }



                            // Segment 014 fills two fragments from its date: deliver1, the
                            // delivery note reference carrying the 013 number, and deliver2, the
                            // actual delivery event. Both are consumed only when 049 or 051 closes
                            // the delivery block, so 014 must come before those.
                            if (line.StartsWith("014"))
                            {
                                rordert = edi4allmain.dat2jmt(line.Substring(3));

                                deliver1 += "<ram:DeliveryNoteReferencedDocument>\r\n";
                                deliver1 += "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(rrnumber) + "</ram:IssuerAssignedID>\r\n";
                                deliver1 += "<ram:FormattedIssueDateTime>\r\n";
                                deliver1 += "<qdt:DateTimeString format=\"102\">" + rordert + "</qdt:DateTimeString>\r\n";
                                deliver1 += "</ram:FormattedIssueDateTime>\r\n";
                                deliver1 += "</ram:DeliveryNoteReferencedDocument>\r\n";

                                deliver2 += "<ram:ActualDeliverySupplyChainEvent>\r\n";
                                deliver2 += "<ram:OccurrenceDateTime>\r\n";
                                deliver2 += "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(line.Substring(3)) + "</udt:DateTimeString>\r\n";
                                deliver2 += "</ram:OccurrenceDateTime>\r\n";
                                deliver2 += "</ram:ActualDeliverySupplyChainEvent>\r\n";

                            }


                            // Contract ID stored for segment 018, which writes it and therefore
                            // must follow 017.
                            if (line.StartsWith("017"))
                            {
                                buyertraderef = line.Substring(3);
                            }


                            // Segment 018 adds a contract reference whose date comes from
                            // jmt2xmldat with a fixed midnight time appended; a payload that
                            // jmt2xmldat cannot read gives 1970-01-01T00:00:00. These references
                            // reach the output only if 045 runs afterwards, because 045 copies
                            // byrefs into the agreement.
                            if (line.StartsWith("018"))
                            {
                                referencedate = line.Substring(3);
                                byrefs += "<ram:ContractReferencedDocument>\r\n";
                                byrefs += "<ram:IssueDateTime>" + WebUtility.HtmlEncode(jmt2xmldat(line.Substring(3))) + "T00:00:00</ram:IssueDateTime>\r\n";
                                byrefs += "<ram:ID>" + WebUtility.HtmlEncode(buyertraderef) + "</ram:ID>\r\n";
                                byrefs += "</ram:ContractReferencedDocument>\r\n";
                            }


                            // Segment 028 builds the buyer party from ';'-separated fields: 0 ID,
                            // 1 name, 2 department, 3 street, 4 country, 5 postcode, 6 city. It
                            // must come before 045, which copies buyer1 into the agreement block.
                            if (line.StartsWith("028"))
                            {
                                sellerpart = line.Substring(3);

                                if (nachrart.Equals("INVOIC"))
                                {

                                    string[] s28 = line.Substring(3).Split(';');
                                    try
                                    {
                                        if (nachrart.Equals("INVOIC") || nachrart.Equals("QUOTES"))
                                        {
                                            buyer1 += "<ram:BuyerTradeParty>\r\n";

                                            // An ID that is exactly 13 characters long after HTML
                                            // encoding is written as a GlobalID with scheme 0088,
                                            // any other length as a plain ID. Because the length
                                            // is taken after encoding, a character such as &
                                            // lengthens the value and can change which element is
                                            // chosen.
                                            if (WebUtility.HtmlEncode(s28[0]).Length == 13)
                                            {
                                                buyer1 += "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(s28[0]) + "</ram:GlobalID>\r\n";
                                            }
                                            else
                                            {
                                                buyer1 += "<ram:ID>" + WebUtility.HtmlEncode(s28[0]) + "</ram:ID>\r\n";
                                            }
                                            buyer1 += "<ram:Name>" + WebUtility.HtmlEncode(s28[1]) + "</ram:Name>\r\n";

                                            buyer1 += "<ram:DefinedTradeContact>\r\n";
                                            buyer1 += "<ram:DepartmentName>" + WebUtility.HtmlEncode(s28[2]) + "</ram:DepartmentName>\r\n";
                                            buyer1 += "</ram:DefinedTradeContact>\r\n";
                                            buyer1 += "<ram:PostalTradeAddress>\r\n";
                                            buyer1 += "<ram:PostcodeCode>" + WebUtility.HtmlEncode(s28[5]) + "</ram:PostcodeCode>\r\n";
                                            buyer1 += "<ram:LineOne>" + WebUtility.HtmlEncode(s28[3]) + "</ram:LineOne>\r\n";
                                            buyer1 += "<ram:CityName>" + WebUtility.HtmlEncode(s28[6]) + "</ram:CityName>\r\n";
                                            // A country of "D" is expanded to DE by appending E
                                            // after the encoded value, and an empty country
                                            // becomes DE; any other value is written as given.
                                            if (s28[4].Equals("D"))
                                            {
                                                buyer1 += "<ram:CountryID>" + WebUtility.HtmlEncode(s28[4]) + "E</ram:CountryID>\r\n";
                                            }
                                            else if (s28[4].Equals(""))
                                            {
                                                buyer1 += "<ram:CountryID>DE</ram:CountryID>\r\n";
                                            }
                                            else
                                            {
                                                buyer1 += "<ram:CountryID>" + WebUtility.HtmlEncode(s28[4]) + "</ram:CountryID>\r\n";
                                            }

                                            buyer1 += "</ram:PostalTradeAddress>\r\n";
                                            buyer1 += "</ram:BuyerTradeParty>\r\n";

                                        }
                                    }
                                    catch (IndexOutOfRangeException)
                                    {
                                        // A record with fewer than seven fields throws at the
                                        // first missing index. The text appended to buyer1 up to
                                        // that point stays in it, and only this log line records
                                        // the problem.
                                        StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                        logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 028 ist falsch.");
                                        logwriter.Close();
                                    }
                                }

                            }


                            if (line.StartsWith("029"))
                            {
                                seller = line.Substring(3);
                            }


                            if (line.StartsWith("031"))
                            {
                                buyer = line.Substring(3);
                            }


                            // Segment 032 builds the invoicee from two sources: its own payload
                            // becomes the ID, while GlobalID, name and address come from the
                            // fields of the 031 payload, so 031 must come first. Unlike the other
                            // parties, an empty country is written as given rather than as DE.
                            if (line.StartsWith("032"))
                            {
                                invociee = line.Substring(3);
                                //ram:GlobalID= EAN des Rechnungsempfängers
                                string[] f32 = buyer.Split(';');
                                try
                                {
                                    // invoice1 is not part of the agreement block; the settlement
                                    // assembly places it between the payment means and the tax
                                    // breakdown.
                                    invoice1 += "<ram:InvoiceeTradeParty>\r\n";
                                    invoice1 += "<ram:ID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:ID>\r\n";
                                    invoice1 += "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(f32[0]) + "</ram:GlobalID>\r\n";
                                    invoice1 += "<ram:Name>" + WebUtility.HtmlEncode(f32[1]) + "</ram:Name>\r\n";

                                    invoice1 += "<ram:PostalTradeAddress>\r\n";
                                    invoice1 += "<ram:PostcodeCode>" + WebUtility.HtmlEncode(f32[5]) + "</ram:PostcodeCode>\r\n";
                                    invoice1 += "<ram:LineOne>" + WebUtility.HtmlEncode(f32[3]) + "</ram:LineOne>\r\n";
                                    invoice1 += "<ram:CityName>" + WebUtility.HtmlEncode(f32[6]) + "</ram:CityName>\r\n";
                                    if (f32[4].Equals("D"))
                                    {
                                        invoice1 += "<ram:CountryID>" + WebUtility.HtmlEncode(f32[4]) + "E</ram:CountryID>\r\n";
                                    }
                                    else
                                    {
                                        invoice1 += "<ram:CountryID>" + WebUtility.HtmlEncode(f32[4]) + "</ram:CountryID>\r\n";
                                    }
                                    invoice1 += "</ram:PostalTradeAddress>\r\n";
                                    invoice1 += "</ram:InvoiceeTradeParty>\r\n";
                                }

                                catch (IndexOutOfRangeException)
                                {
                                    StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 032 ist falsch.");
                                    logwriter.Close();
                                }

                            }





                            // Segment 034 opens the header delivery block itself and adds the
                            // ship-to party, using the same field layout as 028. sig034 then stops
                            // 049 and 051 from opening the block again; it is set for non-invoice
                            // types as well, for which shipto1 stays empty.
                            if (line.StartsWith("034"))
                            {
                                delpoint = line.Substring(3);

                                string[] s34 = line.Substring(3).Split(';');
                                try
                                {
                                    if (nachrart.Equals("INVOIC"))
                                    {
                                        shipto1 += "<ram:ApplicableHeaderTradeDelivery>\r\n";

                                        shipto1 += "<ram:ShipToTradeParty>\r\n";

                                        if (WebUtility.HtmlEncode(s34[0]).Length == 13)
                                        {
                                            shipto1 += "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(s34[0]) + "</ram:GlobalID>\r\n";
                                        }
                                        else
                                        {
                                            shipto1 += "<ram:ID>" + WebUtility.HtmlEncode(s34[0]) + "</ram:ID>\r\n";
                                        }

                                        shipto1 += "<ram:Name>" + WebUtility.HtmlEncode(s34[1]) + "</ram:Name>\r\n";

                                        shipto1 += "<ram:DefinedTradeContact>\r\n";
                                        shipto1 += "<ram:DepartmentName>" + WebUtility.HtmlEncode(s34[2]) + "</ram:DepartmentName>\r\n";

                                        shipto1 += "</ram:DefinedTradeContact>\r\n";

                                        shipto1 += "<ram:PostalTradeAddress>\r\n";

                                        shipto1 += "<ram:PostcodeCode>" + WebUtility.HtmlEncode(s34[5]) + "</ram:PostcodeCode>\r\n";
                                        shipto1 += "<ram:LineOne>" + WebUtility.HtmlEncode(s34[3]) + "</ram:LineOne>\r\n";
                                        shipto1 += "<ram:CityName>" + WebUtility.HtmlEncode(s34[6]) + "</ram:CityName>\r\n";
                                        if (s34[4].Equals("D"))
                                        {
                                            shipto1 += "<ram:CountryID>" + WebUtility.HtmlEncode(s34[4]) + "E</ram:CountryID>\r\n";
                                        }
                                        else if (s34[4].Equals(""))
                                        {
                                            shipto1 += "<ram:CountryID>DE</ram:CountryID>\r\n";

                                        }
                                        else
                                        {
                                            shipto1 += "<ram:CountryID>" + WebUtility.HtmlEncode(s34[4]) + "</ram:CountryID>\r\n";
                                        }
                                        shipto1 += "</ram:PostalTradeAddress>\r\n";

                                        shipto1 += "</ram:ShipToTradeParty>\r\n";
                                    }
                                    sig034 = true;
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 034 ist falsch.");
                                    logwriter.Close();
                                }

                            }




                            // Segment 035 becomes a receivable accounting account, which the
                            // settlement assembly places last in the block.
                            if (line.StartsWith("035"))
                            {
                                deliverypoint = line.Substring(3);
                                finance1 += "<ram:ReceivableSpecifiedTradeAccountingAccount>\r\n";
                                finance1 += "<ram:ID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:ID>\r\n";
                                finance1 += "</ram:ReceivableSpecifiedTradeAccountingAccount>\r\n";


                            }



                            // The invoicer record is only stored here; segment 045 splits and
                            // writes it, so 043 must come before 045.
                            if (line.StartsWith("043"))
                            {
                                if (nachrart.Equals("INVOIC")) //Rechnungssteller
                                {
                                    invoicier = line.Substring(3);


                                }

                            }


                            // Segment 044 is split on ';': field 0 goes to ggln, field 3 to
                            // formatfunc, which 045 writes as BuyerReference, and the whole
                            // payload stays in sellerinvoicier, from which 052 reads IBAN at field
                            // 1 and BIC at field 2. A record without field 3 leaves formatfunc
                            // unchanged because the exception is swallowed.
                            if (line.StartsWith("044"))
                            {
                                sellerinvoicier = line.Substring(3);

                                string[] s44 = line.Substring(3).Split(';');
                                ggln = s44[0];
                                try
                                {
                                    formatfunc = s44[3];
                                }
                                catch (Exception)
                                {
                                }

                            }



                            // Segment 045 completes the seller party and then assembles the whole
                            // header agreement from seller1, buyer1, byrefs and buyertrade.
                            // Anything those fragments receive later is left out, so 011 and 012,
                            // 017 and 018, 028, 043 and 044 must come before 045. A second 045
                            // appends a second agreement block to Super1.
                            if (line.StartsWith("045"))
                            {
                                rebuyerinvoicier = line.Substring(3);


                                string kk1 = "";
                                string kk2 = "";
                                string kk3 = "";
                                string kk4 = "";
                                string kk5 = "";
                                string kk7 = "";
                                string kk8 = "";

                                // With a ';' in the payload, fields 0, 2 and 4 are read as tax ID,
                                // phone and e-mail; a missing field keeps its earlier value. Without a
                                // ';', the whole payload is the tax ID, and phone and e-mail keep
                                // their earlier values.
                                if (line.Contains(';'))
                                {
                                    string[] kk = line.Substring(3).Split(';');

                                    rffeu = kk[0];
                                    if (kk.Length > 2) telefon = kk[2];
                                    if (kk.Length > 4) email = "<ram:URIID>" + WebUtility.HtmlEncode(kk[4]) + "</ram:URIID>\r\n";

                                }
                                else
                                {
                                    rffeu = line.Substring(3);
                                }



                                try
                                {
                                    if (nachrart.Equals("INVOIC")) //Rechnungssteller
                                    {
                                        // The 043 record uses the same field order as the other
                                        // parties: 0 ID, 1 name, 2 department, 3 street, 4
                                        // country, 5 postcode, 6 city. All seven fields are read
                                        // before anything is appended, so a record with fewer than
                                        // seven fields fails before seller1 changes and only a log
                                        // line is written.
                                        string[] sga = invoicier.Split(';');

                                        try
                                        {
                                            kk1 = sga[0];
                                            kk2 = sga[1];

                                            kk5 = sga[5];
                                            kk7 = sga[6];

                                            kk3 = sga[2];
                                            kk4 = sga[3];
                                            kk8 = sga[4];

                                            // BuyerReference is appended ahead of the seller party
                                            // and without a line break, so it comes first inside
                                            // the agreement block.
                                            if (!formatfunc.Equals(""))
                                            {
                                                seller1 += "<ram:BuyerReference>" + WebUtility.HtmlEncode(formatfunc) + "</ram:BuyerReference>";
                                            }


                                            seller1 += "<ram:SellerTradeParty>\r\n";

                                            if (WebUtility.HtmlEncode(sga[0]).Length == 13)
                                            {
                                                seller1 += "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(sga[0]) + "</ram:GlobalID>\r\n";
                                            }
                                            else
                                            {
                                                seller1 += "<ram:ID>" + WebUtility.HtmlEncode(sga[0]) + "</ram:ID>\r\n";
                                            }


                                            seller1 += "<ram:Name>" + WebUtility.HtmlEncode(kk2) + "</ram:Name>\r\n";

                                            seller1 += "<ram:DefinedTradeContact>\r\n";
                                            seller1 += "<ram:DepartmentName>" + WebUtility.HtmlEncode(kk3) + "</ram:DepartmentName>\r\n";

                                            // Phone and e-mail come from the 045 payload; when it
                                            // has no third or fifth field they keep their earlier
                                            // values in this call, which may be empty, giving an
                                            // empty CompleteNumber or an empty e-mail element.
                                            seller1 += "<ram:TelephoneUniversalCommunication>\r\n";
                                            seller1 += "<ram:CompleteNumber>" + WebUtility.HtmlEncode(telefon) + "</ram:CompleteNumber>\r\n";
                                            seller1 += "</ram:TelephoneUniversalCommunication>\r\n";

                                            seller1 += "<ram:EmailURIUniversalCommunication>\r\n";
                                            seller1 += email;
                                            seller1 += "</ram:EmailURIUniversalCommunication>\r\n";

                                            seller1 += "</ram:DefinedTradeContact>\r\n";

                                            seller1 += "<ram:PostalTradeAddress>\r\n";

                                            seller1 += "<ram:PostcodeCode>" + WebUtility.HtmlEncode(kk5) + "</ram:PostcodeCode>\r\n";
                                            seller1 += "<ram:LineOne>" + WebUtility.HtmlEncode(kk4) + "</ram:LineOne>\r\n";
                                            seller1 += "<ram:CityName>" + WebUtility.HtmlEncode(kk7) + "</ram:CityName>\r\n";
                                            if (kk8.Equals("D"))
                                            {
                                                seller1 += "<ram:CountryID>" + WebUtility.HtmlEncode(kk8) + "E</ram:CountryID>\r\n";
                                            }
                                            else if (kk8.Equals(""))
                                            {
                                                seller1 += "<ram:CountryID>DE</ram:CountryID>\r\n";
                                            }
                                            else
                                            {
                                                seller1 += "<ram:CountryID>" + WebUtility.HtmlEncode(kk8) + "</ram:CountryID>\r\n";
                                            }



                                            seller1 += "</ram:PostalTradeAddress>\r\n";

                                            // The tax registration uses scheme VA with the tax ID
                                            // from 045, trimmed of surrounding whitespace.
                                            seller1 += "<ram:SpecifiedTaxRegistration>\r\n";
                                            seller1 += "<ram:ID schemeID=\"VA\">" + WebUtility.HtmlEncode(rffeu.Trim()) + "</ram:ID>\r\n";
                                            seller1 += "</ram:SpecifiedTaxRegistration>\r\n";



                                            seller1 += "</ram:SellerTradeParty>\r\n";

                                            Super1 += "<ram:ApplicableHeaderTradeAgreement>\r\n";
                                            Super1 += seller1 + buyer1 + byrefs + buyertrade;
                                            Super1 += "</ram:ApplicableHeaderTradeAgreement>\r\n";

                                        }
                                        catch (IndexOutOfRangeException)
                                        {
                                            StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                            logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 043 ist falsch.");
                                            logwriter.Close();
                                        }

                                    }


                                }
                                catch (IndexOutOfRangeException)
                                {
                                    StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                    logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 045 ist falsch.");
                                    logwriter.Close();
                                }



                            }

                            // Segment 049 adds a ship-from party when its payload is not empty,
                            // then closes the header delivery block with ship-to, ship-from,
                            // delivery event and delivery note in that order. Because the 034 and
                            // 014 fragments are copied here, those segments must come before 049.
                            if (line.StartsWith("049"))
                            {

                                tradewareemf = line.Substring(3);
                                string[] s49 = line.Substring(3).Split(';');

                                // Fields are 0 GlobalID, 1 name, 2 department, 3 second address
                                // line, 4 country, 5 postcode, 6 city; the ID is written as
                                // GlobalID whatever its length. A record with fewer than seven
                                // fields throws IndexOutOfRangeException, which no handler here
                                // catches, so it leaves start.
                                if (line.Substring(3).Length > 0)
                                {
                                    le += "<ram:ShipFromTradeParty>\r\n";
                                    le += "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(s49[0]) + "</ram:GlobalID>\r\n";
                                    le += "<ram:Name>" + WebUtility.HtmlEncode(s49[1]) + "</ram:Name>\r\n";

                                    le += "<ram:DefinedTradeContact>\r\n";
                                    le += "<ram:DepartmentName>" + WebUtility.HtmlEncode(s49[2]) + "</ram:DepartmentName>\r\n";

                                    le += "</ram:DefinedTradeContact>\r\n";

                                    le += "<ram:PostalTradeAddress>\r\n";

                                    le += "<ram:PostcodeCode>" + WebUtility.HtmlEncode(s49[5]) + "</ram:PostcodeCode>\r\n";
                                    le += "<ram:LineOne>" + WebUtility.HtmlEncode(s49[2]) + "</ram:LineOne>\r\n";
                                    le += "<ram:LineTwo>" + WebUtility.HtmlEncode(s49[3]) + "</ram:LineTwo>\r\n";
                                    le += "<ram:CityName>" + WebUtility.HtmlEncode(s49[6]) + "</ram:CityName>\r\n";

                                    if (s49[4].Equals("D"))
                                    {
                                        le += "<ram:CountryID>" + WebUtility.HtmlEncode(s49[4]) + "E</ram:CountryID>\r\n";
                                    }
                                    else
                                    {
                                        le += "<ram:CountryID>" + WebUtility.HtmlEncode(s49[4]) + "</ram:CountryID>\r\n";
                                    }
                                    le += "</ram:PostalTradeAddress>\r\n";

                                    le += "</ram:ShipFromTradeParty>\r\n";
                                }
                                // If 034 ran, shipto1 already begins with the opening element, so
                                // adding it here as well would nest a second one.
                                if (!sig034)
                                {
                                    shiping += "<ram:ApplicableHeaderTradeDelivery>\r\n";
                                }
                                shiping += shipto1 + le + deliver2 + deliver1;
                                shiping += "</ram:ApplicableHeaderTradeDelivery>\r\n";
                                sig049 = true;

                            }

                            if (line.StartsWith("050"))
                            {
                                rebuyerx = line.Substring(3);


                            }


                            // Segment 051 closes the delivery block in the same way when no 049
                            // did; with a 049 present it does nothing. An input with neither
                            // segment produces no header delivery block.
                            if (line.StartsWith("051"))
                            {
                                if (!sig049)
                                {
                                    if (!sig034)
                                    {
                                        shiping += "<ram:ApplicableHeaderTradeDelivery>\r\n";
                                    }
                                    shiping += shipto1 + le + deliver2 + deliver1;
                                    shiping += "</ram:ApplicableHeaderTradeDelivery>\r\n";

                                }
                            }


                            // Segment 052 sets the currency and, for invoices, adds payment means
                            // with type code 31 and the IBAN and BIC from fields 1 and 2 of the
                            // 044 record, so 044 must come first. With a short 044 record, the
                            // text appended before the missing field stays in setl4 and the error
                            // is logged.
                            if (line.StartsWith("052"))
                            {

                                currency = line.Substring(3);
                                if (nachrart.Equals("INVOIC"))
                                {
                                    setl4 = setl4 + "<ram:InvoiceCurrencyCode>" + WebUtility.HtmlEncode(currency) + "</ram:InvoiceCurrencyCode>\r\n";
                                    string[] s52 = sellerinvoicier.Split(';');
                                    try
                                    {
                                        setl4 += "<ram:SpecifiedTradeSettlementPaymentMeans>\r\n";
                                        setl4 += "<ram:TypeCode>31</ram:TypeCode>\r\n";
                                        setl4 += "<ram:Information></ram:Information>\r\n";

                                        setl4 += "<ram:PayeePartyCreditorFinancialAccount>\r\n";
                                        setl4 += "<ram:IBANID>" + WebUtility.HtmlEncode(s52[1]) + "</ram:IBANID>\r\n";
                                        setl4 += "</ram:PayeePartyCreditorFinancialAccount>\r\n";
                                        setl4 += "<ram:PayeeSpecifiedCreditorFinancialInstitution>\r\n";
                                        setl4 += "<ram:BICID>" + WebUtility.HtmlEncode(s52[2]) + "</ram:BICID>\r\n";

                                        setl4 += "</ram:PayeeSpecifiedCreditorFinancialInstitution>\r\n";


                                        setl4 += "</ram:SpecifiedTradeSettlementPaymentMeans>\r\n";



                                    }
                                    catch (IndexOutOfRangeException)
                                    {
                                        StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                        logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 044 ist falsch.");
                                        logwriter.Close();
                                    }
                                }
                            }


                            if (line.StartsWith("053"))
                            {
                                buyordnumbxx = line.Substring(3);
                            }

                            // Due date used by segment 057; when empty, 057 leaves out the due
                            // date element.
                            if (line.StartsWith("054"))
                            {
                                paydat = line.Substring(3);
                            }



                            // Stored for segment 057, which writes it as the day count of the
                            // discount period; when empty, 057 leaves out the discount terms.
                            if (line.StartsWith("055"))
                            {
                                skontosatz = line.Substring(3);
                            }




                            // Segment 057 builds the payment terms: the 009 value as description,
                            // the 054 due date when present and, when 055 is present, discount
                            // terms whose basis date is the 003 issue date and whose percent comes
                            // from this segment's own payload. The segments it reads must
                            // therefore all come before it.
                            if (line.StartsWith("057")) //Zahlungskonditionen
                            {
                                skontowert = line.Substring(3);
                                setl5 += "<ram:SpecifiedTradePaymentTerms>\r\n";


                                setl5 += "<ram:Description>" + WebUtility.HtmlEncode(formnr) + "</ram:Description>\r\n";


                                if (!paydat.Equals(""))
                                {
                                    setl5 += "<ram:DueDateDateTime>\r\n";
                                    setl5 += "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(paydat) + "</udt:DateTimeString>\r\n";
                                    setl5 += "</ram:DueDateDateTime>\r\n";
                                }

                                if (!skontosatz.Equals(""))
                                {
                                    setl5 += "<ram:ApplicableTradePaymentDiscountTerms>\r\n";
                                    setl5 += "<ram:BasisDateTime>\r\n";
                                    setl5 += "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(invoicedate) + "</udt:DateTimeString>\r\n";
                                    setl5 += "</ram:BasisDateTime>\r\n";

                                    setl5 += "<ram:BasisPeriodMeasure unitCode=\"DAY\">" + WebUtility.HtmlEncode(skontosatz) + "</ram:BasisPeriodMeasure>\r\n";
                                    setl5 += "<ram:CalculationPercent>" + edi4allmain.k2p(line.Substring(3), 2) + "</ram:CalculationPercent>\r\n";
                                    setl5 += "</ram:ApplicableTradePaymentDiscountTerms>\r\n";
                                }

                                setl5 += "</ram:SpecifiedTradePaymentTerms>\r\n";



                            }



                            if (line.StartsWith("060"))
                            {
                                valuedatum = line.Substring(3);
                            }

                            // Charge description that the next 065 writes, so 061 must come before
                            // 065.
                            if (line.StartsWith("061"))
                            {
                                zuschlagart = line.Substring(3);
                            }

                            if (line.StartsWith("063"))
                            {
                                zuschlagwert = line.Substring(3);
                            }


                            // Segment 065 adds a logistics service charge with the 061 text as
                            // description and its own payload as amount, taxed in category S. Its
                            // value also enters the allowance-charge basis in 158 and the charge
                            // total and summation after the read.
                            if (line.StartsWith("065"))
                            {
                                zuschlagnetto = line.Substring(3);

                                setl12 += "<ram:SpecifiedLogisticsServiceCharge>\r\n";
                                setl12 += "<ram:Description>" + WebUtility.HtmlEncode(zuschlagart) + "</ram:Description>\r\n";
                                setl12 += "<ram:AppliedAmount>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:AppliedAmount>\r\n";

                                setl12 += "<ram:AppliedTradeTax>\r\n";
                                setl12 += "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
                                setl12 += "<ram:CategoryCode>S</ram:CategoryCode>\r\n";
                                setl12 += "</ram:AppliedTradeTax>\r\n";
                                setl12 += "</ram:SpecifiedLogisticsServiceCharge>\r\n";



                            }



                            if (line.StartsWith("067"))
                            {
                                itemweight = line.Substring(3);
                            }

                            // Segment 068 starts a new line item. The first 068 finds pn at 0,
                            // opens LineID 1 and leaves pn at 1; the second finds pn at 1, first
                            // closes item 1 by appending its product, agreement, delivery and
                            // settlement fragments, then opens LineID 2.
                            if (line.StartsWith("068"))
                            {

                                posi = true;
                                if (nachrart.Equals("INVOIC"))
                                {


                                    if (pn > 0)
                                    {

                                        posi4 = posi4 + posi1 + pose2 + posi2 + posi3;
                                        posi4 += "</ram:IncludedSupplyChainTradeLineItem>\r\n";
                                    }



                                    posi4 += "<ram:IncludedSupplyChainTradeLineItem>\r\n";
                                    posi4 += "<ram:AssociatedDocumentLineDocument>\r\n";
                                    posi4 += "<ram:LineID>" + (pn + 1).ToString() + "</ram:LineID>\r\n";
                                    posi4 += "</ram:AssociatedDocumentLineDocument>\r\n";
                                }

                                pn++;
                                // In segment 086 this number is preferred over the 070 number as
                                // the product GlobalID.
                                newitem = line.Substring(3);
                            }

                            // Segment 070 carries the item number. After a 068 it only records the
                            // number; otherwise it starts an item itself, first building the price
                            // agreement from the 091 net price when no 104 supplied one, then
                            // closing the previous item and opening the next LineID the same way
                            // 068 does.
                            if (line.StartsWith("070"))
                            {

                                if (!posi)
                                {
                                    if (nachrart.Equals("INVOIC"))
                                    {



                                        if (!rule0)
                                        {
                                            rule0 = true;


                                            pose2 = "<ram:SpecifiedLineTradeAgreement>\r\n";



                                            // A 096 value with a ';' supplies order number and
                                            // order line, so "4711;3" yields IssuerAssignedID 4711
                                            // and LineID 3; without a ';' the whole value is the
                                            // order number.
                                            if (!linebuordnumb.Equals(""))
                                            {
                                                pose2 += "<ram:BuyerOrderReferencedDocument>\r\n";
                                                if (linebuordnumb.Contains(';'))
                                                {
                                                    string[] s603 = linebuordnumb.Split(';');
                                                    pose2 = pose2 + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(s603[0]) + "</ram:IssuerAssignedID>\r\n";
                                                    pose2 = pose2 + "<ram:LineID>" + WebUtility.HtmlEncode(s603[1]) + "</ram:LineID>\r\n";
                                                }
                                                else
                                                {
                                                    pose2 = pose2 + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(linebuordnumb) + "</ram:IssuerAssignedID>\r\n";
                                                }
                                                pose2 += "</ram:BuyerOrderReferencedDocument>\r\n";


                                            }


                                            pose2 += "<ram:GrossPriceProductTradePrice>\r\n";
                                            // When no gross value is stored, the net price from
                                            // 091 is written as the gross charge amount and no
                                            // allowance is added.
                                            if (!itemgrossvalue.Equals(""))
                                            {
                                                pose2 = pose2 + "<ram:ChargeAmount>" + edi4allmain.k2p(itemgrossvalue, 4) + "</ram:ChargeAmount>\r\n";

                                                pose2 += "<ram:AppliedTradeAllowanceCharge>\r\n";

                                                pose2 += "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";


                                                if (!rabattsatzx.Equals(""))
                                                {
                                                    pose2 = pose2 + "<ram:CalculationPercent>" + edi4allmain.k2p(rabattsatzx, 2) + "</ram:CalculationPercent>\r\n";
                                                }
                                                else
                                                {
                                                    pose2 += "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
                                                }

                                                pose2 = pose2 + "<ram:BasisAmount>" + edi4allmain.k2p(itemgrossvalue, 4) + "</ram:BasisAmount>\r\n";

                                                if (!itemnettovalue.Equals(""))
                                                {
                                                    pose2 = pose2 + "<ram:ActualAmount>" + edi4allmain.k2p(itemnettovalue, 4) + "</ram:ActualAmount>\r\n";
                                                }
                                                else
                                                {
                                                    pose2 += "<ram:ActualAmount>0.00</ram:ActualAmount>\r\n";
                                                }
                                                pose2 = pose2 + "<ram:Reason>" + WebUtility.HtmlEncode(positionsbezeichnung) + "</ram:Reason>\r\n";
                                                pose2 += "</ram:AppliedTradeAllowanceCharge>\r\n";
                                            }
                                            else
                                            {
                                                pose2 = pose2 + "<ram:ChargeAmount>" + edi4allmain.k2p(itemnettopricex, 4) + "</ram:ChargeAmount>\r\n";
                                            }

                                            pose2 += "</ram:GrossPriceProductTradePrice>\r\n";
                                            pose2 += "<ram:NetPriceProductTradePrice>\r\n";
                                            pose2 = pose2 + "<ram:ChargeAmount>" + edi4allmain.k2p(itemnettopricex, 4) + "</ram:ChargeAmount>\r\n";
                                            pose2 += "</ram:NetPriceProductTradePrice>\r\n";
                                            pose2 += "</ram:SpecifiedLineTradeAgreement>\r\n";

                                            itemgrossvalue = "";
                                        }


                                        if (pn > 0)
                                        {

                                            posi4 = posi4 + posi1 + pose2 + posi2 + posi3;
                                            posi4 += "</ram:IncludedSupplyChainTradeLineItem>\r\n";
                                        }



                                        posi4 += "<ram:IncludedSupplyChainTradeLineItem>\r\n";
                                        posi4 += "<ram:AssociatedDocumentLineDocument>\r\n";
                                        posi4 += "<ram:LineID>" + (pn + 1).ToString() + "</ram:LineID>\r\n";
                                        posi4 += "</ram:AssociatedDocumentLineDocument>\r\n";


                                    }


                                    // pn advances for every item-starting 070, whatever the
                                    // message type, so LineID numbering stays in step with 068.
                                    pn++;
                                }


                                // Becomes the buyer-assigned product ID in 086, and the product
                                // GlobalID when no 068 number is set.
                                supno = line.Substring(3);
                                itemnumbers.Add(line.Substring(3));
                                // Clearing posi means that the next 070 without a 068 before it
                                // starts a new item.
                                posi = false;
                            }

                            // Seller-assigned product ID that 086 writes when it is not empty; the
                            // value is not cleared between items.
                            if (line.StartsWith("071"))
                            {
                                newitem2 = line.Substring(3);
                                posara.Add(newitem2);
                                itemnumbers2.Add(line.Substring(3));
                            }


                            // Stored as name and optional description separated by ';' for segment
                            // 086, which must follow it.
                            if (line.StartsWith("072"))
                            {
                                gtinart = line.Substring(3);
                                gtins.Add(line.Substring(3));
                                posara.Add(gtinart);
                            }



                            // Unit text that segment 099 splits on ';' to pick the unit of the
                            // billed quantity.
                            if (line.StartsWith("073")) //Mengeneinheit
                            {
                                posunit = line.Substring(3);
                                menge.Add(line.Substring(3));
                            }

                            if (line.StartsWith("081"))
                            {
                                quantitit = line.Substring(3);
                            }



                            // Quantity that segment 099 writes as BilledQuantity, so 082 must come
                            // before 099.
                            if (line.StartsWith("082"))
                            {
                                posmengex = line.Substring(3);

                                posara.Add(line.Substring(3));

                                posmenge.Add(line.Substring(3));
                            }

                            if (line.StartsWith("084")) //Packstueckinfo
                            {
                                anzpack = line.Substring(3);

                                ekpmehr.AppendLine("<ram:SpecifiedCIDDLLogisticsPackage>");
                                ekpmehr.AppendLine("<ram:GlobalID schemeID=\"SSCC\">" + WebUtility.HtmlEncode(itemweight) + "</ram:GlobalID>");
                                ekpmehr.AppendLine("<ram:TypeCode>PE</ram:TypeCode>");
                                ekpmehr.AppendLine("<ram:IncludedCIDDLSupplyChainTradeLineItem>");
                                ekpmehr.AppendLine("<ram:AssociatedCIDDLDocumentLineDocument>");
                                ekpmehr.AppendLine("<ram:LineID>" + pn.ToString() + "</ram:LineID>");
                                ekpmehr.AppendLine("</ram:AssociatedCIDDLDocumentLineDocument>");
                                ekpmehr.AppendLine("<ram:SpecifiedCIDDLSupplyChainTradeDelivery>");
                                ekpmehr.AppendLine("<ram:ProductUnitQuantity>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:ProductUnitQuantity>");
                                ekpmehr.AppendLine("</ram:SpecifiedCIDDLSupplyChainTradeDelivery>");
                                ekpmehr.AppendLine("<ram:SpecifiedCITradeProduct>");
                                ekpmehr.AppendLine("<ram:GlobalID schemeID=\"GTIN\">08712345678906</ram:GlobalID>");
                                ekpmehr.AppendLine("</ram:SpecifiedCITradeProduct>");
                                ekpmehr.AppendLine("</ram:IncludedCIDDLSupplyChainTradeLineItem>");
                                ekpmehr.AppendLine("</ram:SpecifiedCIDDLLogisticsPackage>");


                            }

                            if (line.StartsWith("085"))
                            {
                                productgroup = line.Substring(3);
                            }

                            // Segment 086 replaces posi1 with the product of the current item. The
                            // 072 value gives name and optional description, so "Bolt;M8 steel"
                            // yields Name Bolt and Description M8 steel, and the 085 value gives
                            // an optional characteristic. These inputs keep their values across
                            // items, so an item without its own 072 or 085 repeats the previous
                            // item's text.
                            if (line.StartsWith("086"))
                            {
                                itemdescription = line.Substring(3);

                                posara.Add(line.Substring(3));
                                deskriptoren.Add(line.Substring(3));

                                string Itemnumberseller = "";
                                string Itemnumberbuyer = "";
                                if (gtinart.Contains(';'))
                                {
                                    string[] f86 = gtinart.Split(';');


                                    Itemnumberseller = f86[0];
                                    Itemnumberbuyer = f86[1];


                                }

                                else
                                {



                                    Itemnumberseller = gtinart;
                                }

                                posi1 = "<ram:SpecifiedTradeProduct>\r\n";
                                if (newitem.Equals(""))
                                {
                                    posi1 = posi1 + "<ram:GlobalID schemeID=\"0160\">" + WebUtility.HtmlEncode(supno) + "</ram:GlobalID>\r\n";
                                }
                                else
                                {
                                    posi1 = posi1 + "<ram:GlobalID schemeID=\"0160\">" + WebUtility.HtmlEncode(newitem) + "</ram:GlobalID>\r\n";
                                }
                                posi1 = posi1 + "<ram:BuyerAssignedID>" + WebUtility.HtmlEncode(supno) + "</ram:BuyerAssignedID>\r\n";
                                if (!newitem2.Equals(""))
                                {
                                    posi1 = posi1 + "<ram:SellerAssignedID>" + WebUtility.HtmlEncode(newitem2) + "</ram:SellerAssignedID>\r\n";
                                }



                                posi1 = posi1 + "<ram:Name>" + WebUtility.HtmlEncode(Itemnumberseller) + "</ram:Name>\r\n";

                                if (!Itemnumberbuyer.Equals(""))
                                {
                                    posi1 = posi1 + "<ram:Description>" + WebUtility.HtmlEncode(Itemnumberbuyer) + "</ram:Description>\r\n";
                                }

                                // The product group is split on ';' into type code and
                                // description. Without a ';', the description is written empty.
                                if (!productgroup.Equals(""))
                                {
                                    string[] f95 = productgroup.Split(';');

                                    posi1 += "<ram:ApplicableProductCharacteristic>\r\n";



                                    posi1 = posi1 + "<ram:TypeCode>" + WebUtility.HtmlEncode(f95[0]) + "</ram:TypeCode>\r\n";
                                    posi1 = posi1 + "<ram:Description>" + WebUtility.HtmlEncode(f95.Length > 1 ? f95[1] : "") + "</ram:Description>\r\n";
                                    posi1 += "</ram:ApplicableProductCharacteristic>\r\n";
                                }




                                posi1 += "</ram:SpecifiedTradeProduct>\r\n";


                            }

                            // Net price of the current item. It marks the agreement as pending and
                            // is also the net charge amount written by 104 and the gross fallback
                            // when no gross value exists, so 091 must come before 104, 070 and
                            // 145.
                            if (line.StartsWith("091"))
                            {
                                rule0 = false;
                                itemnettopricex = line.Substring(3);
                                posara.Add(line.Substring(3));
                                tantiem.Add(line.Substring(3));
                            }

                            if (line.StartsWith("094"))
                            {
                                linedeliverno = line.Substring(3);
                            }

                            if (line.StartsWith("095"))
                            {
                                deliverydate2 = line.Substring(3);
                            }

                            if (line.StartsWith("096"))
                            {
                                linebuordnumb = line.Substring(3);
                            }

                            if (line.StartsWith("097"))
                            {
                                bestellpo = line.Substring(3);
                            }


                            if (line.StartsWith("098"))
                            {
                                producttype = line.Substring(3);

                            }

                            // Segment 099 carries the item's VAT rate. For invoices it replaces
                            // posi2 with the delivery part, holding the billed quantity from 082
                            // and an optional delivery note from 094, and it replaces posi3 with
                            // the tax settlement and an optional billing period from 095.
                            if (line.StartsWith("099"))
                            {
                                deliveryloc = line.Substring(3);

                                string[] s099 = posunit.Split(';');


                                if (nachrart.Equals("ORDERS") && line.Substring(2, 2).Equals("LA"))
                                {
                                    deliveryloc = line.Substring(5);

                                }


                                else if (nachrart.Equals("INVOIC"))
                                {



                                    posi2 = "<ram:SpecifiedLineTradeDelivery>\r\n";


                                    string veh = "";
                                    if (s099[0].Equals("ST") || s099[0].Equals("STCK") || s099[0].Equals("STK") || s099[0].Equals("STÜCK") || s099[0].Equals("EINH") || s099[0].Equals("VE"))
                                    {
                                        veh = "C62";
                                    }
                                    else
                                    {
                                        veh = edi4allmain.mewahl(s099[0]);
                                    }

                                    veh = "C62";

                                    // The unit code written is the value of veh, which is C62
                                    // after the assignment above, and the quantity is the 082
                                    // value.
                                    posi2 = posi2 + "<ram:BilledQuantity unitCode=\"" + WebUtility.HtmlEncode(veh) + "\">" + edi4allmain.k2p(posmengex, 4) + "</ram:BilledQuantity>\r\n";
                                }





                                // Appended whenever a 094 value is stored; that value is not
                                // cleared, so later items repeat it until another 094 replaces it.
                                if (!linedeliverno.Equals(""))
                                {
                                    posi2 += "<ram:DeliveryNoteReferencedDocument>\r\n";
                                    posi2 = posi2 + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(linedeliverno) + "</ram:IssuerAssignedID>\r\n";
                                    posi2 += "</ram:DeliveryNoteReferencedDocument>\r\n";

                                }


                                try
                                {
                                    // Characters 2 and 3 of the stored payload select the ship-to
                                    // branch; a payload shorter than four characters makes
                                    // Substring throw, and the empty handler then skips the
                                    // branch.
                                    if (deliveryloc.Substring(2, 2).ToUpper().Equals("LA"))
                                    {


                                        s099 = deliveryloc.Split(';');
                                        try
                                        {
                                            posi2 += "<ram:ShipToTradeParty>\r\n";
                                            posi2 = posi2 + "<ram:Name>" + WebUtility.HtmlEncode(s099[1]) + "</ram:Name>\r\n";

                                            posi2 += "<ram:DefinedTradeContact>\r\n";
                                            posi2 = posi2 + "<ram:DepartmentName>" + WebUtility.HtmlEncode(s099[2]) + "</ram:DepartmentName>\r\n";

                                            posi2 += "</ram:DefinedTradeContact>\r\n";

                                            posi2 += "<ram:PostalTradeAddress>\r\n";


                                            posi2 = posi2 + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(s099[5]) + "</ram:PostcodeCode>\r\n";
                                            posi2 = posi2 + "<ram:LineOne>" + WebUtility.HtmlEncode(s099[3]) + "</ram:LineOne>\r\n";
                                            posi2 = posi2 + "<ram:CityName>" + WebUtility.HtmlEncode(s099[6]) + "</ram:CityName>\r\n";
                                            if (s099[4].Equals("D"))
                                            {
                                                posi2 = posi2 + "<ram:CountryID>" + WebUtility.HtmlEncode(s099[4]) + "E</ram:CountryID>\r\n";
                                            }
                                            else
                                            {
                                                posi2 = posi2 + "<ram:CountryID>" + WebUtility.HtmlEncode(s099[4]) + "</ram:CountryID>\r\n";
                                            }


                                            posi2 += "</ram:PostalTradeAddress>\r\n";

                                            posi2 += "</ram:ShipToTradeParty>\r\n";
                                        }
                                        catch (IndexOutOfRangeException)
                                        {
                                            StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                            logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 099 ist falsch.");
                                            logwriter.Close();
                                        }

                                    }
                                }
                                catch (Exception)
                                {

                                }




                                posi2 += "</ram:SpecifiedLineTradeDelivery>\r\n";






                                // Each item is taxed in category S at the rate given by this 099
                                // payload.
                                posi3 = "<ram:SpecifiedLineTradeSettlement>\r\n";
                                posi3 += "<ram:ApplicableTradeTax>\r\n";
                                posi3 += "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
                                posi3 += "<ram:CategoryCode>S</ram:CategoryCode>\r\n";
                                posi3 = posi3 + "<ram:RateApplicablePercent>" + edi4allmain.k2p(line.Substring(3), 2) + "</ram:RateApplicablePercent>\r\n";
                                posi3 += "</ram:ApplicableTradeTax>\r\n";

                                // A 095 value adds a billing period: "KW" at characters 2 and 3
                                // writes one complete date in format 616, otherwise its first ';'
                                // field gives both the start and the end date.
                                if (!deliverydate2.Equals(""))
                                {
                                    s099 = deliverydate2.Split(';');
                                    try
                                    {


                                        posi3 += "<ram:BillingSpecifiedPeriod>\r\n";
                                        if (deliverydate2.Substring(2, 2).ToUpper().Equals("KW"))
                                        {
                                            posi3 += "<ram:CompleteDateTime>\r\n";
                                            posi3 = posi3 + "<udt:DateTimeString format=\"616\">" + edi4allmain.dat2jmt(deliverydate2) + "</udt:DateTimeString>\r\n";
                                            posi3 += "</ram:CompleteDateTime>\r\n";
                                        }
                                        else
                                        {
                                            posi3 += "<ram:StartDateTime>\r\n";
                                            posi3 = posi3 + "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(s099[0]) + "</udt:DateTimeString>\r\n";
                                            posi3 += "</ram:StartDateTime>\r\n";


                                            posi3 += "<ram:EndDateTime>\r\n";
                                            posi3 = posi3 + "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(s099[0]) + "</udt:DateTimeString>\r\n";
                                            posi3 += "</ram:EndDateTime>\r\n";
                                        }
                                        posi3 += "</ram:BillingSpecifiedPeriod>\r\n";

                                    }
                                    catch (IndexOutOfRangeException)
                                    {
                                        StreamWriter logwriter = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                                        logwriter.WriteLine(DateTime.Now.ToString() + ": Fehler bei der Konvertierung. Segmentnummer 095 ist falsch.");
                                        logwriter.Close();
                                    }
                                }



                                posi3 += "</ram:SpecifiedLineTradeSettlement>\r\n";


                            }



                            if (line.StartsWith("100"))
                            {
                                positionsbezeichnung = line.Substring(3);
                            }

                            if (line.StartsWith("102"))
                            {
                                rabattsatzx = line.Substring(3);
                            }

                            if (line.StartsWith("103"))
                            {
                                itemnettovalue = line.Substring(3);
                            }

                            // Segment 104 builds the price agreement directly. With a non-empty
                            // payload it writes that gross charge, a non-charge allowance with the
                            // 102 percent or 0.00, the gross value as basis, the 103 value or 0.00
                            // as actual amount and the 100 text as reason; the net price comes
                            // from 091 in every case. Setting rule0 stops 070 and 145 from
                            // rebuilding it.
                            if (line.StartsWith("104"))
                            {
                                itemgrossvalue = line.Substring(3);
                                rule0 = true;

                                pose2 = "<ram:SpecifiedLineTradeAgreement>\r\n";




                                if (!linebuordnumb.Equals(""))
                                {
                                    pose2 += "<ram:BuyerOrderReferencedDocument>\r\n";
                                    if (linebuordnumb.Contains(';'))
                                    {




                                        string[] s603 = linebuordnumb.Split(';');
                                        pose2 = pose2 + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(s603[0]) + "</ram:IssuerAssignedID>\r\n";
                                        pose2 = pose2 + "<ram:LineID>" + WebUtility.HtmlEncode(s603[1]) + "</ram:LineID>\r\n";


                                    }
                                    else
                                    {
                                        pose2 = pose2 + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(linebuordnumb) + "</ram:IssuerAssignedID>\r\n";
                                    }

                                    pose2 += "</ram:BuyerOrderReferencedDocument>\r\n";


                                }


                                pose2 += "<ram:GrossPriceProductTradePrice>\r\n";
                                if (!line.Substring(3).Equals(""))
                                {
                                    pose2 = pose2 + "<ram:ChargeAmount>" + edi4allmain.k2p(line.Substring(3), 4) + "</ram:ChargeAmount>\r\n";


                                    pose2 += "<ram:AppliedTradeAllowanceCharge>\r\n";

                                    pose2 += "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";


                                    if (!rabattsatzx.Equals(""))
                                    {
                                        pose2 = pose2 + "<ram:CalculationPercent>" + edi4allmain.k2p(rabattsatzx, 2) + "</ram:CalculationPercent>\r\n";
                                    }
                                    else
                                    {
                                        pose2 += "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
                                    }

                                    pose2 = pose2 + "<ram:BasisAmount>" + edi4allmain.k2p(line.Substring(3), 4) + "</ram:BasisAmount>\r\n";

                                    if (!itemnettovalue.Equals(""))
                                    {
                                        pose2 = pose2 + "<ram:ActualAmount>" + edi4allmain.k2p(itemnettovalue, 4) + "</ram:ActualAmount>\r\n";
                                    }
                                    else
                                    {
                                        pose2 += "<ram:ActualAmount>0.00</ram:ActualAmount>\r\n";
                                    }
                                    pose2 = pose2 + "<ram:Reason>" + WebUtility.HtmlEncode(positionsbezeichnung) + "</ram:Reason>\r\n";
                                    pose2 += "</ram:AppliedTradeAllowanceCharge>\r\n";
                                }
                                else
                                {
                                    pose2 = pose2 + "<ram:ChargeAmount>" + edi4allmain.k2p(itemnettopricex, 4) + "</ram:ChargeAmount>\r\n";
                                }

                                pose2 += "</ram:GrossPriceProductTradePrice>\r\n";
                                pose2 += "<ram:NetPriceProductTradePrice>\r\n";
                                pose2 = pose2 + "<ram:ChargeAmount>" + edi4allmain.k2p(itemnettopricex, 4) + "</ram:ChargeAmount>\r\n";
                                pose2 += "</ram:NetPriceProductTradePrice>\r\n";
                                pose2 += "</ram:SpecifiedLineTradeAgreement>\r\n";

                                itemgrossvalue = "";


                            }

                            // Segment 145 ends an item: it rebuilds the price agreement from the
                            // 091 price when no 104 came after that price, then closes the item.
                            // Its payload is kept as the grand total and due amount of the
                            // summation.
                            if (line.StartsWith("145"))
                            {
                                if (!rule0)
                                {

                                    rule0 = true;


                                    pose2 = "<ram:SpecifiedLineTradeAgreement>\r\n";



                                    if (!linebuordnumb.Equals(""))
                                    {
                                        pose2 += "<ram:BuyerOrderReferencedDocument>\r\n";
                                        if (linebuordnumb.Contains(';'))
                                        {
                                            string[] s603 = linebuordnumb.Split(';');
                                            pose2 = pose2 + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(s603[0]) + "</ram:IssuerAssignedID>\r\n";
                                            pose2 = pose2 + "<ram:LineID>" + WebUtility.HtmlEncode(s603[1]) + "</ram:LineID>\r\n";
                                        }
                                        else
                                        {
                                            pose2 = pose2 + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(linebuordnumb) + "</ram:IssuerAssignedID>\r\n";
                                        }

                                        pose2 += "</ram:BuyerOrderReferencedDocument>\r\n";



                                    }



                                    pose2 += "<ram:GrossPriceProductTradePrice>\r\n";
                                    if (!itemgrossvalue.Equals(""))
                                    {
                                        pose2 = pose2 + "<ram:ChargeAmount>" + edi4allmain.k2p(itemgrossvalue, 4) + "00</ram:ChargeAmount>\r\n";

                                        pose2 += "<ram:AppliedTradeAllowanceCharge>\r\n";

                                        pose2 += "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";


                                        if (!rabattsatzx.Equals(""))
                                        {
                                            pose2 = pose2 + "<ram:CalculationPercent>" + edi4allmain.k2p(rabattsatzx, 2) + "</ram:CalculationPercent>\r\n";
                                        }
                                        else
                                        {
                                            pose2 += "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
                                        }

                                        pose2 = pose2 + "<ram:BasisAmount>" + edi4allmain.k2p(line.Substring(3), 4) + "</ram:BasisAmount>\r\n";

                                        if (!itemnettovalue.Equals(""))
                                        {
                                            pose2 = pose2 + "<ram:ActualAmount>" + edi4allmain.k2p(itemnettovalue, 4) + "</ram:ActualAmount>\r\n";
                                        }
                                        else
                                        {
                                            pose2 += "<ram:ActualAmount>0.00</ram:ActualAmount>\r\n";
                                        }
                                        pose2 = pose2 + "<ram:Reason>" + WebUtility.HtmlEncode(positionsbezeichnung) + "</ram:Reason>\r\n";
                                        pose2 += "</ram:AppliedTradeAllowanceCharge>\r\n";
                                    }
                                    else
                                    {
                                        pose2 = pose2 + "<ram:ChargeAmount>" + edi4allmain.k2p(itemnettopricex, 4) + "</ram:ChargeAmount>\r\n";
                                    }

                                    pose2 += "</ram:GrossPriceProductTradePrice>\r\n";
                                    pose2 += "<ram:NetPriceProductTradePrice>\r\n";
                                    pose2 = pose2 + "<ram:ChargeAmount>" + edi4allmain.k2p(itemnettopricex, 4) + "</ram:ChargeAmount>\r\n";
                                    pose2 += "</ram:NetPriceProductTradePrice>\r\n";
                                    pose2 += "</ram:SpecifiedLineTradeAgreement>\r\n";

                                }





                                if (nachrart.Equals("INVOIC"))
                                {
                                    // The 145 segment closes the current line item. Its parts are
                                    // concatenated as product, agreement, delivery and settlement,
                                    // which is the same order as the close performed at 068
                                    // and 070.
                                    posi4 = posi4 + posi1 + pose2 + posi2 + posi3;
                                    posi4 += "</ram:IncludedSupplyChainTradeLineItem>\r\n";
                                }


                                floatdelnettobr = line.Substring(3);
                            }

                            if (line.StartsWith("148"))
                            {
                                floatdelmwst = line.Substring(3);

                            }

                            // Line total used for LineTotalAmount, TaxBasisTotalAmount and the
                            // basis amount in 158, so 149 must come before 158.
                            if (line.StartsWith("149"))
                            {
                                delnettobtr = line.Substring(3);
                            }

                            // Allowance total, which the summation writes with a leading minus
                            // sign.
                            if (line.StartsWith("150"))
                            {
                                floatallnetto = line.Substring(3);
                            }


                            // Tax total, written as TaxTotalAmount in the summation.
                            if (line.StartsWith("151"))
                            {
                                fracmenge = line.Substring(3);
                            }

                            // VAT rate for the header tax breakdown and allowance; when empty,
                            // 0.00 is written in both.
                            if (line.StartsWith("156"))
                            {
                                floatdelsatz = line.Substring(3);
                            }

                            // Written as LineTotalBasisAmount of the tax breakdown, so 157 must
                            // come before 158.
                            if (line.StartsWith("157"))
                            {
                                floatdelnettowert = line.Substring(3);
                            }

                            // Segment 158 adds one tax breakdown whose calculated amount is its
                            // own payload. The allowance-charge basis is the 149 value when no 065
                            // charge exists, otherwise the sum of both: k2p results are parsed
                            // with the invariant culture and the sum formatted with two decimals,
                            // so results 10.50 and 2.25 give 12.75.
                            if (line.StartsWith("158"))
                            {
                                try
                                {
                                    floatdelmwstwert = line.Substring(3);
                                    setl8 += "<ram:ApplicableTradeTax>\r\n";

                                    setl8 = setl8 + "<ram:CalculatedAmount>" + edi4allmain.k2p(line.Substring(3), 2) + "</ram:CalculatedAmount>\r\n";


                                    setl8 += "<ram:TypeCode>VAT</ram:TypeCode>\r\n";


                                    setl8 = setl8 + "<ram:BasisAmount>" + edi4allmain.k2p(delnettobtr, 2) + "</ram:BasisAmount>\r\n";
                                    setl8 = setl8 + "<ram:LineTotalBasisAmount>" + edi4allmain.k2p(floatdelnettowert, 2) + "</ram:LineTotalBasisAmount>\r\n";
                                    setl8 = setl8 + "<ram:AllowanceChargeBasisAmount>" + (zuschlagnetto.Equals("") ? edi4allmain.k2p(delnettobtr, 2) : (decimal.Parse(edi4allmain.k2p(delnettobtr, 2), CultureInfo.InvariantCulture) + decimal.Parse(edi4allmain.k2p(zuschlagnetto, 4), CultureInfo.InvariantCulture)).ToString("0.00", CultureInfo.InvariantCulture)) + "</ram:AllowanceChargeBasisAmount>\r\n";
                                    setl8 += "<ram:CategoryCode>S</ram:CategoryCode>\r\n";

                                    if (!floatdelsatz.Equals(""))
                                    {
                                        setl8 = setl8 + "<ram:RateApplicablePercent>" + edi4allmain.k2p(floatdelsatz, 2) + "</ram:RateApplicablePercent>\r\n";
                                    }
                                    else
                                    {
                                        setl8 += "<ram:RateApplicablePercent>0.00</ram:RateApplicablePercent>\r\n";
                                    }

                                    setl8 += "</ram:ApplicableTradeTax>\r\n";
                                }
                                catch (Exception T)
                                {
                                    // A failure here is only printed to the console; setl8 keeps
                                    // whatever was appended before it, and reading continues with
                                    // the next line.
                                    Console.WriteLine("Z1569 " + T.ToString());
                                }
                            }

                            // For invoices the final step rebuilds settlement with the allowance
                            // and summation parts, so the version stored here is replaced.
                            if (line.StartsWith("162"))
                            {
                                settlement = "<ram:ApplicableHeaderTradeSettlement>\r\n" + setl4 + invoice1 + setl8 + billingperiod + Super3 + setl12 + setl5 + Super4 + finance1;
                                settlement += "</ram:ApplicableHeaderTradeSettlement>\r\n";
                            }

                        }

                    }


                    // After the input ends, invoices get their allowance and summation fragments,
                    // the final settlement and the whole document body. Any exception in this
                    // block is printed, the writer is closed and an empty string is returned; the
                    // file then still holds the declaration and root element.
                    if (nachrart.Equals("INVOIC"))
                    {
                        try
                        {


                            double bt3;
                            // Without a 065 charge the 149 value is converted with the current
                            // culture, so an empty or malformed value throws and ends the
                            // conversion through the handler below.
                            if (!zuschlagnetto.Equals(""))
                            {
                                bt3 = Convert.ToDouble(edi4allmain.k2p(delnettobtr, 4)) + Convert.ToDouble(edi4allmain.k2p(zuschlagnetto, 4));
                            }
                            else
                            {
                                bt3 = Convert.ToDouble(delnettobtr);
                            }



                            // The header allowance has fixed content: not a charge, basis equal to
                            // the 149 value, actual amount 0.00, reason code EAB and the rate from
                            // 156.
                            Super3 += "<ram:SpecifiedTradeAllowanceCharge>\r\n";


                            Super3 += "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
                            Super3 = Super3 + "<ram:BasisAmount>" + edi4allmain.k2p(delnettobtr, 2) + "</ram:BasisAmount>\r\n";
                            Super3 += "<ram:ActualAmount>0.00</ram:ActualAmount>\r\n";
                            Super3 += "<ram:ReasonCode>EAB</ram:ReasonCode>\r\n";


                            Super3 += "<ram:Reason>Skonto sofort</ram:Reason>\r\n";
                            Super3 += "<ram:CategoryTradeTax>\r\n";
                            Super3 += "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
                            Super3 += "<ram:CategoryCode>S</ram:CategoryCode>\r\n";

                            if (!floatdelsatz.Equals(""))
                            {
                                Super3 = Super3 + "<ram:RateApplicablePercent>" + edi4allmain.k2p(floatdelsatz, 2) + "</ram:RateApplicablePercent>\r\n";
                            }
                            else
                            {
                                Super3 += "<ram:RateApplicablePercent>0.00</ram:RateApplicablePercent>\r\n";
                            }

                            Super3 += "</ram:CategoryTradeTax>\r\n";
                            Super3 += "</ram:SpecifiedTradeAllowanceCharge>\r\n";





                            // Summation: line total and tax basis both from 149, charges from 065
                            // or 0.00, allowances from 150 with a minus sign or 0.00, tax total
                            // from 151, grand total and due amount both from 145, and a prepaid
                            // amount of 0.00.
                            Super4 += "<ram:SpecifiedTradeSettlementHeaderMonetarySummation>\r\n";


                            Super4 = Super4 + "<ram:LineTotalAmount>" + edi4allmain.k2p(delnettobtr, 2) + "</ram:LineTotalAmount>\r\n";
                            if (!zuschlagnetto.Equals(""))
                            {
                                Super4 = Super4 + "<ram:ChargeTotalAmount>" + edi4allmain.k2p(zuschlagnetto, 2) + "</ram:ChargeTotalAmount>\r\n";
                            }
                            else
                            {
                                Super4 += "<ram:ChargeTotalAmount>0.00</ram:ChargeTotalAmount>\r\n";
                            }



                            if (!floatallnetto.Equals(""))
                            {
                                Super4 = Super4 + "<ram:AllowanceTotalAmount>-" + edi4allmain.k2p(floatallnetto, 2) + "</ram:AllowanceTotalAmount>\r\n";
                            }
                            else
                            {

                                Super4 += "<ram:AllowanceTotalAmount>0.00</ram:AllowanceTotalAmount>\r\n";
                            }

                            Super4 = Super4 + "<ram:TaxBasisTotalAmount>" + edi4allmain.k2p(delnettobtr, 2) + "</ram:TaxBasisTotalAmount>\r\n";
                            // The currency attribute follows segment 052.
                            Super4 = Super4 + "<ram:TaxTotalAmount currencyID=\"" + WebUtility.HtmlEncode(currency) + "\">" + edi4allmain.k2p(fracmenge, 2) + "</ram:TaxTotalAmount>\r\n";

                            Super4 = Super4 + "<ram:GrandTotalAmount>" + edi4allmain.k2p(floatdelnettobr, 2) + "</ram:GrandTotalAmount>\r\n";
                            Super4 += "<ram:TotalPrepaidAmount>0.00</ram:TotalPrepaidAmount>\r\n";
                            Super4 = Super4 + "<ram:DuePayableAmount>" + edi4allmain.k2p(floatdelnettobr, 2) + "</ram:DuePayableAmount>\r\n";
                            Super4 += "</ram:SpecifiedTradeSettlementHeaderMonetarySummation>\r\n";






                            // The parts are joined in the order the header settlement uses:
                            // payment means, invoicee, tax breakdown, billing period, allowance,
                            // logistics charges, payment terms, summation and accounting account.
                            settlement = "<ram:ApplicableHeaderTradeSettlement>\r\n" + setl4 + invoice1 + setl8 + billingperiod + Super3 + setl12 + setl5 + Super4 + finance1;
                            settlement += "</ram:ApplicableHeaderTradeSettlement>\r\n";


                            // Fragments go to the file in schema order: header, line items,
                            // agreement, delivery, settlement. The closing
                            // SupplyChainTradeTransaction element relies on segment 010 or 013
                            // having opened it inside che.
                            file1.Write(che);
                            file1.Write(contextblock);
                            file1.Write(posi4);
                            file1.Write(Super1);
                            file1.Write(shiping);
                            file1.Write(settlement);




                            file1.WriteLine("</rsm:SupplyChainTradeTransaction>");
                            file1.WriteLine("</rsm:CrossIndustryInvoice>");

                        }
                        catch (Exception TW)
                        {
                            Console.WriteLine("Z1569 " + TW.ToString());
                            file1.Close();
                            return "";
                        }

                    }


                    // For other message types only the declaration from 001 has reached the file.
                    // Closing the writer flushes its buffer and closes fs1 as well, so the later
                    // Close and Dispose calls have no further effect.
                    file1.Close();

                    fs1.Close();
                    fs1.Dispose();
                    file1.Dispose();

                    // Callers tell success from failure by this path versus an empty string.
                    return datei;

                }
                catch (IOException)
                {
                    // An IOException while opening the output, reading the input or writing ends
                    // the conversion with an empty string instead of a path.
                    return "";
                }

            }
            catch (IOException)
            {
                return "";
            }

        }


        /// <summary>
        /// Reorders a date written as two-digit day, separator, two-digit month, separator,
        /// four-digit year into year-month-day. Only character positions are used, so any
        /// single-character separator works and "dd.mm.yyyy" becomes "yyyy-mm-dd".
        /// </summary>
        static public string jmt2xmldat(string dat_in)
        {
            string udat = "";
            string t_s = "";

            // A null argument throws here, outside the try block, so the fallback below does not
            // cover it.
            if (dat_in.Contains(';'))
            {
                string[] temp = dat_in.Split(';');


            }

            else if (dat_in.Contains('.'))
            {

                string[] temp = dat_in.Split('.');
            }

            try
            {
                // Positions 6 to 9 give the year, 3 and 4 the month, 0 and 1 the day; characters
                // after position 9 are ignored.
                udat = dat_in.Substring(6, 4) + "-" + dat_in.Substring(3, 2) + "-" + dat_in.Substring(0, 2);
            }


            catch (Exception E)
            {

                // Input shorter than ten characters makes Substring throw, and the fixed value
                // 1970-01-01 is returned in place of a date.
                udat = "1970-01-01";
            }


            return udat;
        }



    }



}
