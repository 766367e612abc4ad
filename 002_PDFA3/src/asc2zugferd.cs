/*
 * Converts a line-based export file into one XML document of the CrossIndustry family. Segment 001
 * picks an invoice, order response, despatch advice, order or quotation, and the root element's
 * namespaces follow from that choice. Each input line begins with a three-character segment code,
 * and its data starts at character 3. start tests every line against the codes one after another
 * and appends XML fragments to many local strings, keeping values that later segments read. Apart
 * from the XML declaration and the root start tag, nothing is written until the input ends; then
 * the fragments are joined in a fixed order for each message type, so the order of segments in the
 * input decides what the document contains.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.pdmodel.font;
using org.apache.pdfbox.exceptions;
using org.apache.pdfbox.util;
using System.Collections;
using System.Globalization;

namespace PDFA3
{
    /// <summary>
    /// Has only static members, so every call of start shares the same fields; two calls running at
    /// once would write into the same nachrart, v010, line and posara.
    /// </summary>
    class asc2zugferd
    {
        public static string asp = "";
        public static string aspv = "";
        public static string todox = "normal11";
        /// <summary>
        /// Collects the raw text of segments 071, 072, 082, 086 and 091 in input order. start
        /// appends to it and never clears it, so after several calls it holds the values of all
        /// converted files one after the other.
        /// </summary>
        public static ArrayList posara = new ArrayList();
        public static bool cellborder = false;
        /// <summary>
        /// Message type chosen by segment 001: INVOIC, REQOTE, ORDERS, QUOTES, ORDRSP, DESADV,
        /// PRICAT, or the raw 001 text when no prefix matches. start does not reset it, so a file
        /// without a 001 line is handled with the type of the previous file. Only INVOIC, ORDRSP,
        /// DESADV, ORDERS and QUOTES lead to a body after the loop.
        /// </summary>
        public static string nachrart = "";
        /// <summary>
        /// Becomes true once the invoice header element has been closed and the transaction and
        /// agreement elements opened. Whichever of 010, 011 or 013 comes first does this, and the
        /// flag keeps the other two from writing the same tags again.
        /// </summary>
        public static bool v010 = false;

        /// <summary>
        /// Starts as true. start sets it to false when fuktionen.ausgabedat ends in "xml", and
        /// nothing in this class sets it back to true, so after one such call it stays false for
        /// the rest of the process.
        /// </summary>
        public static bool pdfa = true;

        /// <summary>
        /// The input line being processed. It is a static field rather than a local, so after start
        /// returns it holds null, the value that ended the read loop.
        /// </summary>
        public static string line;
        public static string spalten;

        /// <summary>
        /// Appends one line, made of the current local time and the text, to error.log in
        /// Environment.CurrentDirectory, not in the currentDir passed to start. The file is opened
        /// in append mode for each message and closed again by the using block, so entries from
        /// many runs pile up in one file.
        /// </summary>
        private static void fehlerlog(string text)
        {
            using (StreamWriter fehler = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true))
            {
                fehler.WriteLine(DateTime.Now.ToString() + ": " + text);
            }
        }

        /// <summary>
        /// Converts the export file at path data and returns the path of the XML file. It returns
        /// an empty string when an invoice's totals cannot be converted or an IOException occurs,
        /// so a partial or missing file is not taken as the result.
        /// </summary>
        public static string start(string currentDir, string data)
        {
            // Holds the returned path; the normal end and both IOException handlers assign it
            // before the single return.
            string ergebnis;
            // v010 is static, so it has to be cleared here; otherwise the header state of the
            // previous file would keep 011 and 013 from closing this file's header.
            v010 = false;
            try
            {
                // The name carries a timestamp to hundredths of a second. Two runs within the same
                // hundredth collide, and the second replaces the first one's file.
                string jetzt = DateTime.Now.ToString("yyyyMMddHHmmssff");
                string ausgabe = currentDir + "\\ausgabe" + jetzt + ".xml";          // Name der zu erzeugenden XML-Datei
                // EndsWith is case-sensitive, so a name ending in "XML" keeps the timestamped
                // file. When it matches, the output goes to that path instead, and pdfa is
                // cleared.
                if (fuktionen.ausgabedat.EndsWith("xml"))
                {
                    // Even with this path, a failed invoice is still renamed to the FEHLER name
                    // built from currentDir and the timestamp in jetzt.
                    ausgabe = fuktionen.ausgabedat;
                    pdfa = false;
                }

                // These flags track position and delivery state across lines. positionOffen is
                // true between 068 (or an order's 145) and the next 070. positionsvereinbarung is
                // false after 091 until a position agreement has been built. lieferungGeschlossen
                // is set once 049 has closed the delivery element. lieferanschrift is set once 034
                // has opened it.
                bool positionOffen = false;
                bool positionsvereinbarung = true;
                bool lieferungGeschlossen = false;
                bool lieferanschrift = false;
                // Counts positions: it grows at each 068, at a 145 in an order, and at a 070 that
                // has no open 068 before it. It is the LineID of order, order response, despatch
                // and quotation items, and neuePosition reads it to tell the first position from
                // later ones.
                int poscnt = 0;

                // Each string gathers one part of the output, mostly by +=, and an empty part adds
                // nothing when the parts are joined. waehrung starts as EUR, so currencyID
                // attributes built before a 052 line arrives carry EUR even if 052 later names
                // another currency.
                string ustid = "",
                    telefon = "",
                    emailuri = "",
                    kopf = "",
                    vereinbarung = "",
                    lieferung = "",
                    abrechnung = "",
                    positionen = "",
                    abrechnungszeitraum = "",
                    zusatzbeleg = "",
                    lieferscheinbeleg = "",
                    lieferereignis = "",
                    vertragsbeleg = "",
                    kaeufer = "",
                    rechnungsempfaenger = "",
                    warenempfaenger = "",
                    debitorenkonto = "",
                    verkaeufer = "",
                    versender = "",
                    zahlungsmittel = "",
                    zahlungsbedingungen = "",
                    frachtkosten = "",
                    posvereinbarung = "",
                    posabrechnung = "",
                    posartikel = "",
                    poslieferung = "",
                    steuern = "",
                    zuabschlaege = "",
                    summen = "",
                    bestkopf = "",
                    bestlieferung = "",
                    bestkaeufer = "",
                    bestverkaeufer = "",
                    bestvereinbarung = "",
                    originalbestellung = "",
                    bestabrechnung = "",
                    bestpositionen = "",
                    avisaussteller = "",
                    avisbestellung = "",
                    packstuecke = "",
                    angebotsbezug = "",
                    lieferdatum = "",
                    versanddatum = "",
                    zahlungstext = "",
                    bestellnummer = "",
                    lieferscheinnummer = "",
                    vertragsnummer = "",
                    empfaengerdaten = "",
                    verkaeuferdaten = "",
                    bankdaten = "",
                    faelligkeit = "",
                    skontotage = "",
                    frachttext = "",
                    frachtbetrag = "",
                    nettopreis = "",
                    leistungszeitraum = "",
                    kundenbestellnummer = "",
                    lieferdaten = "",
                    rabattgrund = "",
                    rabattprozent = "",
                    rabattbetrag = "",
                    gtin = "",
                    artikelnummer = "",
                    lieferantenartikel = "",
                    menge = "",
                    positionssumme = "",
                    kostenstelle = "",
                    mengeneinheit = "",
                    poslieferschein = "",
                    bezeichnung = "",
                    sscc = "",
                    gesamtbetrag = "",
                    nettobetrag = "",
                    rabattsumme = "",
                    steuerbetrag = "",
                    steuersatz = "",
                    positionsnetto = "",
                    bruttopreis = "",
                    belegnummer = "",
                    belegdatum = "",
                    waehrung = "EUR";

                // Catches IOException from opening, reading and writing. The result is then an
                // empty string, so text already written stays in the file but its path is not
                // returned.
                try
                {
                    // Create replaces a file of the same name from an earlier run.
                    FileStream fst = File.Open(ausgabe, FileMode.Create, FileAccess.Write, FileShare.None);
                    // UTF8Encoding(false) writes no byte-order mark, so the file begins directly
                    // with the declaration that names UTF-8.
                    StreamWriter xml = new StreamWriter(fst, new UTF8Encoding(false));
                    // The input is decoded with Encoding.Default rather than a fixed UTF-8, and
                    // the third argument turns byte-order-mark detection off.
                    using (StreamReader eingabe = new StreamReader(data, Encoding.Default, false))
                    {
                        // Line 068, or 070 without a 068 before it, starts a position: from the second
                        // position on, the previous one is written and closed, then the next one opened.
                        void neuePosition()
                        {
                            // The agreement is built here only when a 091 net price has not yet
                            // been turned into an agreement by 104. It reads the gross price,
                            // discount values and customer order number that are stored at that
                            // moment. Example: a position with 091 but no 104 gets whatever
                            // bruttopreis the last 104 of an earlier position left; if no 104 ever
                            // came, bruttopreis is empty and the gross price element repeats the
                            // net price.
                            if (!positionsvereinbarung)
                            {
                                positionsvereinbarung = true;
                                posvereinbarung = "<ram:SpecifiedSupplyChainTradeAgreement>\r\n";
                                if (!kundenbestellnummer.Equals(""))
                                {
                                    posvereinbarung += "<ram:BuyerOrderReferencedDocument>\r\n";
                                    // The customer order number comes from 096 and stays set for
                                    // later positions until another 096 replaces it.
                                    posvereinbarung = posvereinbarung + "<ram:ID>" + WebUtility.HtmlEncode(kundenbestellnummer) + "</ram:ID>\r\n";
                                    posvereinbarung += "</ram:BuyerOrderReferencedDocument>\r\n";
                                }
                                posvereinbarung += "<ram:GrossPriceProductTradePrice>\r\n";
                                if (!bruttopreis.Equals(""))
                                {
                                    // The gross price from 104 is written twice, as charge and as
                                    // basis amount. The percentage comes from 102 and the actual
                                    // amount from 103; when either is empty, a 0.00 literal takes
                                    // its place.
                                    posvereinbarung = posvereinbarung + "<ram:ChargeAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(bruttopreis, 4) + "</ram:ChargeAmount>\r\n";
                                    posvereinbarung += "<ram:AppliedTradeAllowanceCharge>\r\n";
                                    posvereinbarung += "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
                                    if (!rabattprozent.Equals(""))
                                    {
                                        posvereinbarung = posvereinbarung + "<ram:CalculationPercent>" + edi4allmain.k2p(rabattprozent, 2) + "</ram:CalculationPercent>\r\n";
                                    }
                                    else
                                    {
                                        posvereinbarung += "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
                                    }
                                    posvereinbarung = posvereinbarung + "<ram:BasisAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(bruttopreis, 4) + "</ram:BasisAmount>\r\n";
                                    if (!rabattbetrag.Equals(""))
                                    {
                                        posvereinbarung = posvereinbarung + "<ram:ActualAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(rabattbetrag, 4) + "</ram:ActualAmount>\r\n";
                                    }
                                    else
                                    {
                                        posvereinbarung += "<ram:ActualAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">0.00</ram:ActualAmount>\r\n";
                                    }
                                    // The reason comes from 100 and is written even when it is
                                    // empty.
                                    posvereinbarung = posvereinbarung + "<ram:Reason>" + WebUtility.HtmlEncode(rabattgrund) + "</ram:Reason>\r\n";
                                    posvereinbarung += "</ram:AppliedTradeAllowanceCharge>\r\n";
                                }
                                else
                                {
                                    // Without a gross price, the gross element carries the 091 net
                                    // price and no allowance element is written.
                                    posvereinbarung = posvereinbarung + "<ram:ChargeAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettopreis, 4) + "</ram:ChargeAmount>\r\n";
                                }
                                posvereinbarung += "</ram:GrossPriceProductTradePrice>\r\n";
                                posvereinbarung += "<ram:NetPriceProductTradePrice>\r\n";
                                // The net price from 091 goes through edi4allmain.k2p with 4, the
                                // same call that is used for the gross price.
                                posvereinbarung = posvereinbarung + "<ram:ChargeAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettopreis, 4) + "</ram:ChargeAmount>\r\n";
                                posvereinbarung += "</ram:NetPriceProductTradePrice>\r\n";
                                posvereinbarung += "</ram:SpecifiedSupplyChainTradeAgreement>\r\n";
                            }
                            // neuePosition runs before its caller increments poscnt, so for the
                            // first position poscnt is still 0 and nothing is flushed. From the
                            // second position on, the stored parts of the previous one are written
                            // first.
                            if (poscnt > 0)
                            {
                                // The parts are joined in the order agreement, delivery,
                                // settlement, product. None of the four is cleared after use, so a
                                // position without its own 091 or 104, 099 or 086 repeats that
                                // part of the position before it.
                                positionen = positionen + posvereinbarung + poslieferung + posabrechnung + posartikel;
                                positionen += "</ram:IncludedSupplyChainTradeLineItem>\r\n";
                            }
                            // The new item is opened here and closed by the next neuePosition or
                            // by 145. The document line element inside it stays empty.
                            positionen += "<ram:IncludedSupplyChainTradeLineItem>\r\n";
                            positionen += "<ram:AssociatedDocumentLineDocument>\r\n";
                            positionen += "</ram:AssociatedDocumentLineDocument>\r\n";
                        }
                        // The if blocks below have no else, so a line runs every block whose code
                        // it starts with. In an order, 145 runs the position block first and then
                        // the 145 block. A line that is only its code gives an empty string from
                        // Substring(3), not an exception.
                        while ((line = eingabe.ReadLine()) != null)
                        {
                            // 00Z stores everything after the code in fuktionen.zippassw and
                            // writes nothing to the XML.
                            if (line.StartsWith("00Z"))
                            {
                                fuktionen.zippassw = line.Substring(3);
                            }
                            // The declaration is written at once, so it comes before the root tag
                            // written below. If 001 never appears, neither the declaration nor a
                            // root tag is written, while the body after the loop still follows the
                            // nachrart left from before.
                            if (line.StartsWith("001"))
                            {
                                xml.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
                                // Only the text after the code is lowercased, and the prefixes are
                                // tested in the order shown, so the first match wins. Example:
                                // "001Rechnung 2" becomes "rechnung 2", matches "rechnung" and
                                // gives INVOIC; "001Bestellung" gives ORDERS.
                                string art = line.Substring(3).ToLower();
                                if (art.StartsWith("rechnung") || art.StartsWith("invoice") || art.StartsWith("invoic"))
                                {
                                    nachrart = "INVOIC";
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
                                else if (art.StartsWith("auftragsbest") || art.StartsWith("confirmation") || art.StartsWith("ordrsp"))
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
                                else
                                {
                                    // An unmatched type keeps the text as read, without
                                    // lowercasing. Types other than INVOIC, ORDRSP, DESADV, ORDERS
                                    // and QUOTES get no root element and no body, so their file
                                    // holds only the declaration.
                                    nachrart = line.Substring(3);
                                }

                                // Only the invoice writes its guideline context into kopf. Order
                                // response, order and quotation put their header into bestkopf and
                                // open an exchanged-document element there, which 002 fills and
                                // 003 closes.
                                if (nachrart.Equals("INVOIC"))
                                {
                                    // The root start tag goes to the file at once and stays open
                                    // until the end tag written after the loop.
                                    xml.WriteLine("<rsm:CrossIndustryDocument xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:rsm=\"urn:ferd:CrossIndustryDocument:invoice:1p0\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:12\" xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:15\">");
                                    kopf += "<rsm:SpecifiedExchangedDocumentContext>\r\n";
                                    kopf += "<ram:GuidelineSpecifiedDocumentContextParameter>\r\n";
                                    kopf += "<ram:ID>urn:ferd:CrossIndustryDocument:invoice:1p0:extended</ram:ID>\r\n";
                                    kopf += "</ram:GuidelineSpecifiedDocumentContextParameter>\r\n";
                                    kopf += "</rsm:SpecifiedExchangedDocumentContext>\r\n";
                                }
                                else if (nachrart.Equals("ORDRSP"))
                                {
                                    // Like the invoice, the order response writes its root tag
                                    // now; its header then waits in bestkopf for the end of the
                                    // input.
                                    xml.WriteLine("<rsm:CrossIndustryOrderResponse xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:rsm=\"urn:gs1:uncefact:data:standard:CrossIndustryOrderResponse:1\" xmlns:ram=\"urn:gs1:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:1\" xsi:schemaLocation=\"urn:gs1:uncefact:data:standard:CrossIndustryOrderResponse:1 ../data/standard/CrossIndustryOrderResponse_1p0.xsd\">");
                                    bestkopf += "<rsm:CIExchangedDocumentContext/>\r\n";
                                    bestkopf += "<rsm:CIORHExchangedDocument>\r\n";
                                }
                                else if (nachrart.Equals("DESADV"))
                                {
                                    // The despatch advice uses kopf like the invoice. The header
                                    // element opened here is closed after the loop, after the
                                    // issuer party from 043.
                                    xml.WriteLine("<rsm:CrossIndustryDespatchAdvice xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:rsm=\"urn:gs1:uncefact:data:standard:CrossIndustryDespatchAdvice:1\" xmlns:ram=\"urn:gs1:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:1\" xsi:schemaLocation=\"urn:gs1:uncefact:data:standard:CrossIndustryDespatchAdvice:1 ../data/standard/CrossIndustryDespatchAdvice_1p0.xsd\">");
                                    kopf += "<rsm:SpecifiedCIExchangedDocumentContext/>\r\n";
                                    kopf += "<rsm:HeaderCIDDHExchangedDocument>\r\n";
                                }
                                else if (nachrart.Equals("ORDERS"))
                                {
                                    // The order opens the same kind of header as the order
                                    // response but with a different element name, which 003
                                    // matches when closing it.
                                    xml.WriteLine("<rsm:CrossIndustryOrder xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:rsm=\"urn:gs1:uncefact:data:standard:CrossIndustryOrder:1\" xmlns:ram=\"urn:gs1:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:1\" xsi:schemaLocation=\"urn:gs1:uncefact:data:standard:CrossIndustryOrder:1 ../data/standard/CrossIndustryOrder_1p0.xsd\">");
                                    bestkopf += "<rsm:CIExchangedDocumentContext/>\r\n";
                                    bestkopf += "<rsm:CIOHExchangedDocument>\r\n";
                                }
                                else if (nachrart.Equals("QUOTES"))
                                {
                                    // The quotation's root carries its own namespace set; its
                                    // header element is closed by 003.
                                    xml.WriteLine("<rsm:CrossIndustryQuotationProposal xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryQuotationProposal:9\" xmlns:ccts=\"urn:un:unece:uncefact:documentation:standard:CoreComponentsTechnicalSpecification:2\" xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:18\" xmlns:qdt=\"urn:un:unece:uncefact:data:standard:QualifiedDataType:18\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:18\" targetNamespace=\"urn:un:unece:uncefact:data:standard:CrossIndustryQuotationProposal:9\" elementFormDefault=\"qualified\" attributeFormDefault=\"unqualified\" version=\"9.0\">");
                                    bestkopf += "<rsm:SpecifiedCIExchangedDocumentContext/>\r\n";
                                    bestkopf += "<rsm:CIQExchangedDocument>\r\n";
                                }
                            }
                            // 002 depends on nachrart, so it must come after 001; belegnummer is
                            // kept either way.
                            if (line.StartsWith("002"))
                            {
                                belegnummer = line.Substring(3);
                                if (nachrart.Equals("INVOIC"))
                                {
                                    // For an invoice, 002 opens the header element that the first
                                    // of 010, 011 or 013 closes. The name RECHNUNG and TypeCode
                                    // 380 are fixed, whatever text 001 held.
                                    kopf += "<rsm:HeaderExchangedDocument>\r\n";
                                    kopf = kopf + "<ram:ID>" + WebUtility.HtmlEncode(belegnummer) + "</ram:ID>\r\n";
                                    kopf += "<ram:Name>RECHNUNG</ram:Name>\r\n";
                                    kopf += "<ram:TypeCode>380</ram:TypeCode>\r\n";
                                }
                                else if (nachrart.Equals("ORDRSP") || nachrart.Equals("ORDERS") || nachrart.Equals("QUOTES"))
                                {
                                    // The number lands inside the exchanged-document element that
                                    // 001 opened in bestkopf, so 002 has to come before 003, which
                                    // closes it.
                                    bestkopf = bestkopf + "<ram:ID>" + WebUtility.HtmlEncode(belegnummer) + "</ram:ID>\r\n";
                                }
                                else if (nachrart.Equals("DESADV"))
                                {
                                    // The despatch advice puts the ID straight into kopf, after
                                    // the header start tag written by 001.
                                    kopf = kopf + "<ram:ID>" + WebUtility.HtmlEncode(belegnummer) + "</ram:ID>\r\n";
                                }
                            }
                            if (line.StartsWith("003"))
                            {
                                // belegdatum is kept for the discount basis date that 057 builds.
                                belegdatum = line.Substring(3);
                                if (nachrart.Equals("INVOIC"))
                                {
                                    kopf += "<ram:IssueDateTime>\r\n";
                                    // The invoice passes the date through edi4allmain.dat2jmt and
                                    // marks it as format 102; the other types use jmt2xmldat and
                                    // add a fixed midnight time.
                                    kopf = kopf + "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(belegdatum) + "</udt:DateTimeString>\r\n";
                                    kopf += "</ram:IssueDateTime>\r\n";
                                }
                                else if (nachrart.Equals("ORDRSP") || nachrart.Equals("ORDERS"))
                                {
                                    // For order response and order, 003 also closes the
                                    // exchanged-document element opened by 001. Any header item
                                    // that should land inside it, such as the 002 number, has to
                                    // come before 003.
                                    bestkopf = bestkopf + "<ram:IssueDateTime>" + jmt2xmldat(line.Substring(3)) + "T00:00:00</ram:IssueDateTime>\r\n";
                                    bestkopf += "<ram:CopyIndicator>false</ram:CopyIndicator>\r\n";
                                    if (nachrart.Equals("ORDRSP"))
                                    {
                                        bestkopf += "<ram:PurposeCode>MODIFIED</ram:PurposeCode>\r\n";
                                    }
                                    // The closing tag is picked to match the element name that 001
                                    // opened for this type.
                                    bestkopf += nachrart.Equals("ORDRSP") ? "</rsm:CIORHExchangedDocument>\r\n" : "</rsm:CIOHExchangedDocument>\r\n";
                                }
                                else if (nachrart.Equals("DESADV"))
                                {
                                    // The despatch header stays open here; it is closed after the
                                    // loop.
                                    kopf = kopf + "<ram:IssueDateTime>" + jmt2xmldat(line.Substring(3)) + "T00:00:00</ram:IssueDateTime>\r\n";
                                }
                                else if (nachrart.Equals("QUOTES"))
                                {
                                    bestkopf = bestkopf + "<ram:IssueDateTime>" + jmt2xmldat(line.Substring(3)) + "T00:00:00</ram:IssueDateTime>\r\n";
                                    bestkopf += "<ram:CopyIndicator>false</ram:CopyIndicator>\r\n";
                                    // The quotation closes its exchanged-document element at 003
                                    // as well.
                                    bestkopf += "</rsm:CIQExchangedDocument>\r\n";
                                }
                            }
                            if (line.StartsWith("004"))
                            {
                                // lieferdatum keeps the whole text after the code, including a ';'
                                // range; an order reads it again when 034 arrives.
                                lieferdatum = line.Substring(3);
                                string von = "";
                                string bis = "";
                                // Contains is tested on the whole line, but the code has no ';',
                                // so only the data counts. Example: "004a;b" sends "a" and "b" to
                                // dat2jmt, parts after the second are ignored, and "004a" gives
                                // both ends from "a".
                                if (line.Contains(";"))
                                {
                                    string[] zeitraum = line.Substring(3).Split(';');
                                    von = edi4allmain.dat2jmt(zeitraum[0]);
                                    bis = edi4allmain.dat2jmt(zeitraum[1]);
                                }
                                else
                                {
                                    von = edi4allmain.dat2jmt(lieferdatum);
                                    bis = von;
                                }
                                if (nachrart.Equals("INVOIC"))
                                {
                                    // The invoice's billing period waits in abrechnungszeitraum
                                    // and becomes part of the settlement after the loop.
                                    abrechnungszeitraum += "<ram:BillingSpecifiedPeriod>\r\n";
                                    abrechnungszeitraum += "<ram:StartDateTime>\r\n";
                                    abrechnungszeitraum = abrechnungszeitraum + "<udt:DateTimeString format=\"102\">" + von + "</udt:DateTimeString>\r\n";
                                    abrechnungszeitraum += "</ram:StartDateTime>\r\n";
                                    // EndDateTime is written only when dat2jmt returned a
                                    // non-empty text for the end.
                                    if (!bis.Equals(""))
                                    {
                                        abrechnungszeitraum += "<ram:EndDateTime>\r\n";
                                        abrechnungszeitraum = abrechnungszeitraum + "<udt:DateTimeString format=\"102\">" + bis + "</udt:DateTimeString>\r\n";
                                        abrechnungszeitraum += "</ram:EndDateTime>\r\n";
                                    }
                                    abrechnungszeitraum += "</ram:BillingSpecifiedPeriod>\r\n";
                                }
                                else if (nachrart.Equals("ORDRSP"))
                                {
                                    bestlieferung += "<ram:ApplicableCIOHSupplyChainTradeDelivery>\r\n";
                                    bestlieferung += "<ram:PlannedDeliveryCISupplyChainEvent>\r\n";
                                    // The whole 004 text goes to jmt2xmldat, which reads only its
                                    // first ten characters, so with a range the planned delivery
                                    // is the start date.
                                    bestlieferung = bestlieferung + "<ram:OccurrenceDateTime>" + jmt2xmldat(line.Substring(3)) + "T00:00:00</ram:OccurrenceDateTime>\r\n";
                                    bestlieferung += "</ram:PlannedDeliveryCISupplyChainEvent>\r\n";
                                    bestlieferung += "</ram:ApplicableCIOHSupplyChainTradeDelivery>\r\n";
                                }
                            }
                            if (line.StartsWith("007"))
                            {
                                // versanddatum is read by 034 in a despatch advice, so 007 must
                                // come before 034.
                                versanddatum = line.Substring(3);
                            }
                            if (line.StartsWith("009"))
                            {
                                // zahlungstext becomes the description of the payment terms when
                                // 057 arrives, so 009 must come first.
                                zahlungstext = line.Substring(3);
                            }
                            if (line.StartsWith("010"))
                            {
                                // 010 writes into kopf without checking nachrart. After its note
                                // it closes the header and opens the transaction and agreement
                                // elements; 045 closes the agreement and the end of the invoice
                                // branch closes the transaction.
                                kopf += "<ram:IncludedNote>\r\n";
                                kopf = kopf + "<ram:Content>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:Content>\r\n";
                                kopf += "<ram:SubjectCode>REG</ram:SubjectCode>\r\n";
                                kopf += "</ram:IncludedNote>\r\n";
                                kopf += "</rsm:HeaderExchangedDocument>\r\n";
                                kopf += "<rsm:SpecifiedSupplyChainTradeTransaction>\r\n";
                                kopf += "<ram:ApplicableSupplyChainTradeAgreement>\r\n";
                                v010 = true;
                            }
                            if (line.StartsWith("011"))
                            {
                                // Only the first of 010, 011 and 013 writes these tags; v010 then
                                // keeps the others from writing them a second time.
                                if (!v010)
                                {
                                    kopf += "</rsm:HeaderExchangedDocument>\r\n";
                                    kopf += "<rsm:SpecifiedSupplyChainTradeTransaction>\r\n";
                                    kopf += "<ram:ApplicableSupplyChainTradeAgreement>\r\n";
                                    v010 = true;
                                }
                                bestellnummer = line.Substring(3);
                                // An empty order number is logged, but conversion goes on and 012
                                // writes the empty value as an ID.
                                if (bestellnummer.Equals(""))
                                {
                                    fehlerlog("Fehler bei der Konvertierung. Segmentnummer 011 ist leer.");
                                }
                            }
                            if (line.StartsWith("012"))
                            {
                                // dat2jmt is used only for this check; the elements below take
                                // jmt2xmldat of the same text. A result of 1970-01-01 is read as
                                // an empty field and logged, and the element is still written.
                                string bestelldatum = edi4allmain.dat2jmt(line.Substring(3));
                                if (bestelldatum.Equals("1970-01-01"))
                                {
                                    fehlerlog("Fehler bei der Konvertierung. Segmentnummer 012 ist leer.");
                                }
                                if (nachrart.Equals("INVOIC"))
                                {
                                    // The additional reference carries the order number from 011
                                    // with TypeCode VN, so 011 has to come before 012. The
                                    // fragment joins the agreement when 045 arrives.
                                    zusatzbeleg += "<ram:AdditionalReferencedDocument>\r\n";
                                    zusatzbeleg = zusatzbeleg + "<ram:IssueDateTime>" + jmt2xmldat(line.Substring(3)) + "T00:00:00</ram:IssueDateTime>\r\n";
                                    zusatzbeleg += "<ram:TypeCode>VN</ram:TypeCode>\r\n";
                                    zusatzbeleg = zusatzbeleg + "<ram:ID>" + WebUtility.HtmlEncode(bestellnummer) + "</ram:ID>\r\n";
                                    zusatzbeleg += "</ram:AdditionalReferencedDocument>\r\n";
                                }
                                else if (nachrart.Equals("ORDRSP"))
                                {
                                    // The order response's original order reference waits in
                                    // originalbestellung until 043 puts it into the agreement.
                                    originalbestellung += "<ram:OriginalOrderReferencedCIReferencedDocument>\r\n";
                                    originalbestellung = originalbestellung + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(bestellnummer) + "</ram:IssuerAssignedID>\r\n";
                                    originalbestellung = originalbestellung + "<ram:IssueDateTime>" + jmt2xmldat(line.Substring(3)) + "T00:00:00</ram:IssueDateTime>\r\n";
                                    originalbestellung += "</ram:OriginalOrderReferencedCIReferencedDocument>\r\n";
                                }
                                else if (nachrart.Equals("DESADV"))
                                {
                                    // In a despatch advice the order reference is opened here and
                                    // left open; 028 adds its issuer party and closes it, so 028
                                    // must follow 012. The LineID is a fixed value.
                                    avisbestellung += "<ram:BuyerOrderReferencedCIReferencedDocument>\r\n";
                                    avisbestellung = avisbestellung + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(bestellnummer) + "</ram:IssuerAssignedID>\r\n";
                                    avisbestellung = avisbestellung + "<ram:IssueDateTime>" + jmt2xmldat(line.Substring(3)) + "T00:00:00</ram:IssueDateTime>\r\n";
                                    avisbestellung += "<ram:LineID>25</ram:LineID>\r\n";
                                }
                            }
                            if (line.StartsWith("013"))
                            {
                                if (!v010)
                                {
                                    kopf += "</rsm:HeaderExchangedDocument>\r\n";
                                    kopf += "<rsm:SpecifiedSupplyChainTradeTransaction>\r\n";
                                    kopf += "<ram:ApplicableSupplyChainTradeAgreement>\r\n";
                                    v010 = true;
                                }
                                // lieferscheinnummer is the ID of the delivery note reference that
                                // 014 builds and, in an order, the quotation reference ID that 043
                                // builds.
                                lieferscheinnummer = line.Substring(3);
                            }
                            if (line.StartsWith("014"))
                            {
                                // Both fragments are built for every message type, but only the
                                // invoice's delivery element, closed by 049 or 051, takes them in.
                                // 013 has to come before 014, or the ID is empty.
                                lieferscheinbeleg += "<ram:DeliveryNoteReferencedDocument>\r\n";
                                lieferscheinbeleg = lieferscheinbeleg + "<ram:IssueDateTime>" + jmt2xmldat(line.Substring(3)) + "T00:00:00</ram:IssueDateTime>\r\n";
                                lieferscheinbeleg = lieferscheinbeleg + "<ram:ID>" + WebUtility.HtmlEncode(lieferscheinnummer) + "</ram:ID>\r\n";
                                lieferscheinbeleg += "</ram:DeliveryNoteReferencedDocument>\r\n";
                                // The actual delivery date is the same 014 text, this time through
                                // dat2jmt with format 102.
                                lieferereignis += "<ram:ActualDeliverySupplyChainEvent>\r\n";
                                lieferereignis += "<ram:OccurrenceDateTime>\r\n";
                                lieferereignis = lieferereignis + "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(line.Substring(3)) + "</udt:DateTimeString>\r\n";
                                lieferereignis += "</ram:OccurrenceDateTime>\r\n";
                                lieferereignis += "</ram:ActualDeliverySupplyChainEvent>\r\n";
                            }
                            if (line.StartsWith("017"))
                            {
                                // The contract number from 017 becomes the ID of the reference
                                // that 018 builds.
                                vertragsnummer = line.Substring(3);
                            }
                            if (line.StartsWith("018"))
                            {
                                // The contract reference joins the invoice agreement when 045
                                // arrives, so 018 must come before 045.
                                vertragsbeleg += "<ram:ContractReferencedDocument>\r\n";
                                vertragsbeleg = vertragsbeleg + "<ram:IssueDateTime>" + jmt2xmldat(line.Substring(3)) + "T00:00:00</ram:IssueDateTime>\r\n";
                                vertragsbeleg = vertragsbeleg + "<ram:ID>" + WebUtility.HtmlEncode(vertragsnummer) + "</ram:ID>\r\n";
                                vertragsbeleg += "</ram:ContractReferencedDocument>\r\n";
                            }
                            if (line.StartsWith("028"))
                            {
                                if (nachrart.Equals("INVOIC") || nachrart.Equals("QUOTES"))
                                {
                                    // The party fields split on ';' are 0 id, 1 name, 2
                                    // department, 3 street line, 4 country, 5 postcode and 6 city.
                                    // Fewer than seven fields make an index throw
                                    // IndexOutOfRangeException. 031, 032, 034, 043, 049 and 099
                                    // read the same layout.
                                    string[] partei = line.Substring(3).Split(';');
                                    try
                                    {
                                        kaeufer += "<ram:BuyerTradeParty>\r\n";
                                        // The length is measured after HtmlEncode, so characters
                                        // such as '&' make an id longer. Example: a 13-digit id
                                        // becomes a GlobalID with scheme 0088, while 12 or 14
                                        // digits become a plain ID.
                                        if (WebUtility.HtmlEncode(partei[0]).Length == 13)
                                        {
                                            kaeufer = kaeufer + "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(partei[0]) + "</ram:GlobalID>\r\n";
                                        }
                                        else
                                        {
                                            kaeufer = kaeufer + "<ram:ID>" + WebUtility.HtmlEncode(partei[0]) + "</ram:ID>\r\n";
                                        }
                                        kaeufer = kaeufer + "<ram:Name>" + WebUtility.HtmlEncode(partei[1]) + "</ram:Name>\r\n";
                                        kaeufer += "<ram:DefinedTradeContact>\r\n";
                                        kaeufer = kaeufer + "<ram:DepartmentName>" + WebUtility.HtmlEncode(partei[2]) + "</ram:DepartmentName>\r\n";
                                        kaeufer += "</ram:DefinedTradeContact>\r\n";
                                        kaeufer += "<ram:PostalTradeAddress>\r\n";
                                        kaeufer = kaeufer + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(partei[5]) + "</ram:PostcodeCode>\r\n";
                                        kaeufer = kaeufer + "<ram:LineOne>" + WebUtility.HtmlEncode(partei[3]) + "</ram:LineOne>\r\n";
                                        kaeufer = kaeufer + "<ram:CityName>" + WebUtility.HtmlEncode(partei[6]) + "</ram:CityName>\r\n";
                                        // Country "D" becomes "DE" by writing an E after the
                                        // encoded value. An empty country is also written as DE,
                                        // and any other value as given.
                                        if (partei[4].Equals("D"))
                                        {
                                            kaeufer = kaeufer + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "E</ram:CountryID>\r\n";
                                        }
                                        else if (partei[4].Equals(""))
                                        {
                                            kaeufer += "<ram:CountryID>DE</ram:CountryID>\r\n";
                                        }
                                        else
                                        {
                                            kaeufer = kaeufer + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "</ram:CountryID>\r\n";
                                        }
                                        kaeufer += "</ram:PostalTradeAddress>\r\n";
                                        kaeufer += "</ram:BuyerTradeParty>\r\n";
                                    }
                                    catch (IndexOutOfRangeException)
                                    {
                                        // On too few fields, the tags appended before the failing
                                        // index stay in kaeufer, the error is logged, and the loop
                                        // goes on with the next line.
                                        fehlerlog("Fehler bei der Konvertierung. Segmentnummer 028 ist falsch.");
                                    }
                                }
                                else if (nachrart.Equals("ORDRSP") || nachrart.Equals("DESADV"))
                                {
                                    // For order response and despatch advice the whole text after
                                    // the code is one GLN, not a ';' list. The same value becomes
                                    // the issuer of the order reference that 012 opened, which is
                                    // closed here.
                                    bestkaeufer += "<ram:BuyerCITradeParty>\r\n";
                                    bestkaeufer = bestkaeufer + "<ram:GlobalID schemeID=\"GLN\">" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:GlobalID>\r\n";
                                    bestkaeufer += "</ram:BuyerCITradeParty>\r\n";
                                    avisbestellung += "<ram:IssuerCITradeParty>\r\n";
                                    avisbestellung = avisbestellung + "<ram:GlobalID schemeID=\"GLN\">" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:GlobalID>\r\n";
                                    avisbestellung += "</ram:IssuerCITradeParty>\r\n";
                                    avisbestellung += "</ram:BuyerOrderReferencedCIReferencedDocument>\r\n";
                                }
                            }
                            if (line.StartsWith("031"))
                            {
                                // The 031 text is stored for 032, which reads its fields, so 031
                                // must come before 032.
                                empfaengerdaten = line.Substring(3);
                                if (nachrart.Equals("QUOTES"))
                                {
                                    string[] partei = empfaengerdaten.Split(';');
                                    try
                                    {
                                        bestabrechnung += "<ram:ApplicableCIQHSupplyChainTradeSettlement>\r\n";
                                        // The quotation writes EUR here whatever 052 says. Unlike
                                        // 028, an empty country is written empty rather than as
                                        // DE.
                                        bestabrechnung += "<ram:QuotationCurrencyCode>EUR</ram:QuotationCurrencyCode>\r\n";
                                        bestabrechnung += "<ram:InvoiceeCITradeParty>\r\n";
                                        if (WebUtility.HtmlEncode(partei[0]).Length == 13)
                                        {
                                            bestabrechnung = bestabrechnung + "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(partei[0]) + "</ram:GlobalID>\r\n";
                                        }
                                        else
                                        {
                                            bestabrechnung = bestabrechnung + "<ram:ID>" + WebUtility.HtmlEncode(partei[0]) + "</ram:ID>\r\n";
                                        }
                                        bestabrechnung = bestabrechnung + "<ram:Name>" + WebUtility.HtmlEncode(partei[1]) + "</ram:Name>\r\n";
                                        bestabrechnung += "<ram:DefinedTradeContact>\r\n";
                                        bestabrechnung = bestabrechnung + "<ram:DepartmentName>" + WebUtility.HtmlEncode(partei[2]) + "</ram:DepartmentName>\r\n";
                                        bestabrechnung += "</ram:DefinedTradeContact>\r\n";
                                        bestabrechnung += "<ram:PostalCITradeAddress>\r\n";
                                        bestabrechnung = bestabrechnung + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(partei[5]) + "</ram:PostcodeCode>\r\n";
                                        bestabrechnung = bestabrechnung + "<ram:LineOne>" + WebUtility.HtmlEncode(partei[3]) + "</ram:LineOne>\r\n";
                                        bestabrechnung = bestabrechnung + "<ram:CityName>" + WebUtility.HtmlEncode(partei[6]) + "</ram:CityName>\r\n";
                                        if (partei[4].Equals("D"))
                                        {
                                            bestabrechnung = bestabrechnung + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "E</ram:CountryID>\r\n";
                                        }
                                        else
                                        {
                                            bestabrechnung = bestabrechnung + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "</ram:CountryID>\r\n";
                                        }
                                        bestabrechnung += "</ram:PostalCITradeAddress>\r\n";
                                        bestabrechnung += "</ram:InvoiceeCITradeParty>\r\n";
                                        bestabrechnung += "</ram:ApplicableCIQHSupplyChainTradeSettlement>\r\n";
                                    }
                                    catch (IndexOutOfRangeException)
                                    {
                                        fehlerlog("Fehler bei der Konvertierung. Segmentnummer 031 ist falsch.");
                                    }
                                }
                            }
                            if (line.StartsWith("032"))
                            {
                                // 032 uses its own text as the ID and the party details from the
                                // stored 031 text, without checking nachrart. Without a 031 before
                                // it, the split yields one empty field, reading field 1 throws,
                                // and the error is logged. Field 0 always becomes a GlobalID with
                                // scheme 0088, with no length test.
                                string[] partei = empfaengerdaten.Split(';');
                                try
                                {
                                    rechnungsempfaenger += "<ram:InvoiceeTradeParty>\r\n";
                                    rechnungsempfaenger = rechnungsempfaenger + "<ram:ID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:ID>\r\n";
                                    rechnungsempfaenger = rechnungsempfaenger + "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(partei[0]) + "</ram:GlobalID>\r\n";
                                    rechnungsempfaenger = rechnungsempfaenger + "<ram:Name>" + WebUtility.HtmlEncode(partei[1]) + "</ram:Name>\r\n";
                                    rechnungsempfaenger += "<ram:PostalTradeAddress>\r\n";
                                    rechnungsempfaenger = rechnungsempfaenger + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(partei[5]) + "</ram:PostcodeCode>\r\n";
                                    rechnungsempfaenger = rechnungsempfaenger + "<ram:LineOne>" + WebUtility.HtmlEncode(partei[3]) + "</ram:LineOne>\r\n";
                                    rechnungsempfaenger = rechnungsempfaenger + "<ram:CityName>" + WebUtility.HtmlEncode(partei[6]) + "</ram:CityName>\r\n";
                                    if (partei[4].Equals("D"))
                                    {
                                        rechnungsempfaenger = rechnungsempfaenger + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "E</ram:CountryID>\r\n";
                                    }
                                    else
                                    {
                                        rechnungsempfaenger = rechnungsempfaenger + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "</ram:CountryID>\r\n";
                                    }
                                    rechnungsempfaenger += "</ram:PostalTradeAddress>\r\n";
                                    rechnungsempfaenger += "</ram:InvoiceeTradeParty>\r\n";
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    fehlerlog("Fehler bei der Konvertierung. Segmentnummer 032 ist falsch.");
                                }
                            }
                            if (line.StartsWith("034"))
                            {
                                string[] partei = line.Substring(3).Split(';');
                                // semikolons counts every ';' in the line. Example: "034id;name"
                                // has one, so only ID and name are written. With exactly three,
                                // the address branch runs, reading field 5 of four fields throws,
                                // the error is logged, and lieferanschrift stays false because the
                                // exception skips that assignment.
                                int semikolons = line.Count(c => c == ';');
                                try
                                {
                                    if (nachrart.Equals("INVOIC"))
                                    {
                                        // The invoice's ship-to opens the delivery element itself,
                                        // and lieferanschrift below tells 049 and 051 not to open
                                        // it again. The fragment waits in warenempfaenger until
                                        // 049 or 051 joins it into lieferung.
                                        warenempfaenger += "<ram:ApplicableSupplyChainTradeDelivery>\r\n";
                                        warenempfaenger += "<ram:ShipToTradeParty>\r\n";
                                        if (WebUtility.HtmlEncode(partei[0]).Length == 13)
                                        {
                                            warenempfaenger = warenempfaenger + "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(partei[0]) + "</ram:GlobalID>\r\n";
                                        }
                                        else
                                        {
                                            warenempfaenger = warenempfaenger + "<ram:ID>" + WebUtility.HtmlEncode(partei[0]) + "</ram:ID>\r\n";
                                        }
                                        warenempfaenger = warenempfaenger + "<ram:Name>" + WebUtility.HtmlEncode(partei[1]) + "</ram:Name>\r\n";
                                        // The department and address elements need more than two
                                        // ';'; with two, field 2 is present but not written.
                                        if (semikolons > 2)
                                        {
                                            warenempfaenger += "<ram:DefinedTradeContact>\r\n";
                                            warenempfaenger = warenempfaenger + "<ram:DepartmentName>" + WebUtility.HtmlEncode(partei[2]) + "</ram:DepartmentName>\r\n";
                                            warenempfaenger += "</ram:DefinedTradeContact>\r\n";
                                            warenempfaenger += "<ram:PostalTradeAddress>\r\n";
                                            warenempfaenger = warenempfaenger + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(partei[5]) + "</ram:PostcodeCode>\r\n";
                                            warenempfaenger = warenempfaenger + "<ram:LineOne>" + WebUtility.HtmlEncode(partei[3]) + "</ram:LineOne>\r\n";
                                            warenempfaenger = warenempfaenger + "<ram:CityName>" + WebUtility.HtmlEncode(partei[6]) + "</ram:CityName>\r\n";
                                            if (partei[4].Equals("D"))
                                            {
                                                warenempfaenger = warenempfaenger + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "E</ram:CountryID>\r\n";
                                            }
                                            else if (partei[4].Equals(""))
                                            {
                                                warenempfaenger += "<ram:CountryID>DE</ram:CountryID>\r\n";
                                            }
                                            else
                                            {
                                                warenempfaenger = warenempfaenger + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "</ram:CountryID>\r\n";
                                            }
                                            warenempfaenger += "</ram:PostalTradeAddress>\r\n";
                                        }
                                        warenempfaenger += "</ram:ShipToTradeParty>\r\n";
                                    }
                                    else if (nachrart.Equals("DESADV") || nachrart.Equals("ORDERS"))
                                    {
                                        bestlieferung += "<ram:ApplicableCIDDHSupplyChainTradeDelivery>\r\n";
                                        bestlieferung += "<ram:ShipToCITradeParty>\r\n";
                                        // For despatch advice and order, the whole text after the
                                        // code is one GLN.
                                        bestlieferung = bestlieferung + "<ram:GlobalID schemeID=\"GLN\">" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:GlobalID>\r\n";
                                        bestlieferung += "</ram:ShipToCITradeParty>\r\n";
                                        if (nachrart.Equals("DESADV"))
                                        {
                                            bestlieferung += "<ram:ActualDespatchCISupplyChainEvent>\r\n";
                                            // The despatch date comes from 007 through jmt2xmldat,
                                            // so 007 must come before 034.
                                            bestlieferung = bestlieferung + "<ram:OccurrenceDateTime>" + jmt2xmldat(versanddatum) + "T00:00:00</ram:OccurrenceDateTime>\r\n";
                                            bestlieferung += "</ram:ActualDespatchCISupplyChainEvent>\r\n";
                                        }
                                        else if (nachrart.Equals("ORDERS"))
                                        {
                                            bestlieferung += "<ram:PlannedDeliveryCISupplyChainEvent>\r\n";
                                            // The order's planned date comes from the 004 text
                                            // through jmt2xmldat; with a range, only its start is
                                            // read.
                                            bestlieferung = bestlieferung + "<ram:OccurrenceDateTime>" + jmt2xmldat(lieferdatum) + "</ram:OccurrenceDateTime>\r\n";
                                            bestlieferung += "</ram:PlannedDeliveryCISupplyChainEvent>\r\n";
                                        }
                                        bestlieferung += "</ram:ApplicableCIDDHSupplyChainTradeDelivery>\r\n";
                                    }
                                    // Set for every message type once the block finishes without a
                                    // field error.
                                    lieferanschrift = true;
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    fehlerlog("Fehler bei der Konvertierung. Segmentnummer 034 ist falsch.");
                                }
                            }
                            if (line.StartsWith("035"))
                            {
                                // The account from 035 is placed last in the invoice settlement,
                                // after the totals.
                                debitorenkonto += "<ram:ReceivableSpecifiedTradeAccountingAccount>\r\n";
                                debitorenkonto = debitorenkonto + "<ram:ID>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:ID>\r\n";
                                debitorenkonto += "</ram:ReceivableSpecifiedTradeAccountingAccount>\r\n";
                            }
                            if (line.StartsWith("043"))
                            {
                                if (nachrart.Equals("INVOIC"))
                                {
                                    // For an invoice, 043 only stores the seller text; the seller
                                    // party is built when 045 supplies the tax and contact data.
                                    verkaeuferdaten = line.Substring(3);
                                }
                                else if (nachrart.Equals("ORDRSP") || nachrart.Equals("ORDERS"))
                                {
                                    bestverkaeufer += "<ram:SellerCITradeParty>\r\n";
                                    // The whole text after the code is the seller's GLN.
                                    bestverkaeufer = bestverkaeufer + "<ram:GlobalID schemeID=\"GLN\">" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:GlobalID>\r\n";
                                    bestverkaeufer += "</ram:SellerCITradeParty>\r\n";
                                    if (nachrart.Equals("ORDERS"))
                                    {
                                        // The quotation reference uses the number from 013, so 013
                                        // must come before 043 in an order.
                                        angebotsbezug += "<ram:QuotationReferencedCIReferencedDocument>\r\n";
                                        angebotsbezug = angebotsbezug + "<ram:IssuerAssignedID>" + WebUtility.HtmlEncode(lieferscheinnummer) + "</ram:IssuerAssignedID>\r\n";
                                        angebotsbezug += "</ram:QuotationReferencedCIReferencedDocument>\r\n";
                                    }
                                    // The order response's agreement joins the seller, the buyer
                                    // from 028 and the original order from 012; the order's joins
                                    // the seller, the buyer and the quotation reference. The
                                    // segments that build these parts must come before 043.
                                    bestvereinbarung += "<ram:ApplicableCIOHSupplyChainTradeAgreement>\r\n";
                                    if (nachrart.Equals("ORDRSP"))
                                    {
                                        bestvereinbarung = bestvereinbarung + bestverkaeufer + bestkaeufer + originalbestellung;
                                    }
                                    else if (nachrart.Equals("ORDERS"))
                                    {
                                        bestvereinbarung = bestvereinbarung + bestverkaeufer + bestkaeufer + angebotsbezug;
                                    }
                                    // The agreement is opened and closed here. The transaction
                                    // around it is opened after the loop, after bestkopf.
                                    bestvereinbarung += "</ram:ApplicableCIOHSupplyChainTradeAgreement>\r\n";
                                }
                                else if (nachrart.Equals("DESADV"))
                                {
                                    // The despatch advice uses the same GLN twice: as issuer,
                                    // written into the header after the loop, and as seller inside
                                    // the agreement.
                                    avisaussteller += "<ram:IssuerCITradeParty>\r\n";
                                    avisaussteller = avisaussteller + "<ram:GlobalID schemeID=\"GLN\">" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:GlobalID>\r\n";
                                    avisaussteller += "</ram:IssuerCITradeParty>\r\n";
                                    verkaeufer += "<ram:SellerCITradeParty>\r\n";
                                    verkaeufer = verkaeufer + "<ram:GlobalID schemeID=\"GLN\">" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:GlobalID>\r\n";
                                    verkaeufer += "</ram:SellerCITradeParty>\r\n";
                                }
                                else if (nachrart.Equals("QUOTES"))
                                {
                                    string[] partei = line.Substring(3).Split(';');
                                    try
                                    {
                                        bestvereinbarung += "<ram:ApplicableCIQHSupplyChainTradeAgreement>\r\n";
                                        bestvereinbarung += "<ram:SellerCITradeParty>\r\n";
                                        // Here field 0 always becomes a GlobalID with scheme 0088,
                                        // without the 13-character test used for other parties.
                                        bestvereinbarung = bestvereinbarung + "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(partei[0]) + "</ram:GlobalID>\r\n";
                                        bestvereinbarung = bestvereinbarung + "<ram:Name>" + WebUtility.HtmlEncode(partei[1]) + "</ram:Name>\r\n";
                                        bestvereinbarung += "<ram:DefinedTradeContact>\r\n";
                                        bestvereinbarung = bestvereinbarung + "<ram:DepartmentName>" + WebUtility.HtmlEncode(partei[2]) + "</ram:DepartmentName>\r\n";
                                        bestvereinbarung += "</ram:DefinedTradeContact>\r\n";
                                        bestvereinbarung += "<ram:PostalTradeAddress>\r\n";
                                        bestvereinbarung = bestvereinbarung + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(partei[5]) + "</ram:PostcodeCode>\r\n";
                                        bestvereinbarung = bestvereinbarung + "<ram:LineOne>" + WebUtility.HtmlEncode(partei[3]) + "</ram:LineOne>\r\n";
                                        bestvereinbarung = bestvereinbarung + "<ram:CityName>" + WebUtility.HtmlEncode(partei[6]) + "</ram:CityName>\r\n";
                                        if (partei[4].Equals("D"))
                                        {
                                            bestvereinbarung = bestvereinbarung + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "E</ram:CountryID>\r\n";
                                        }
                                        else
                                        {
                                            bestvereinbarung = bestvereinbarung + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "</ram:CountryID>\r\n";
                                        }
                                        bestvereinbarung += "</ram:PostalTradeAddress>\r\n";
                                        bestvereinbarung += "</ram:SellerCITradeParty>\r\n";
                                        // The buyer from 028 is copied in as it stands at this
                                        // moment, so 028 must come before 043 in a quotation.
                                        bestvereinbarung += kaeufer;
                                        bestvereinbarung += "</ram:ApplicableCIQHSupplyChainTradeAgreement>\r\n";
                                    }
                                    catch (IndexOutOfRangeException)
                                    {
                                        fehlerlog("Fehler bei der Konvertierung. Segmentnummer 043 ist falsch.");
                                    }
                                }
                            }
                            if (line.StartsWith("044"))
                            {
                                // bankdaten is split by 052, where field 1 gives the IBAN and
                                // field 2 the BIC; field 0 is not read. 044 must therefore come
                                // before 052.
                                bankdaten = line.Substring(3);
                            }
                            if (line.StartsWith("045"))
                            {
                                try
                                {
                                    // With ';' the fields are 0 VAT id, 2 telephone and 4 e-mail,
                                    // so five fields are needed. Without ';' the whole text is the
                                    // VAT id and the e-mail element stays empty. Example:
                                    // "045id;x;tel;y;mail" gives id, tel and mail, while
                                    // "045id;x;tel" throws at field 4 after ustid and telefon are
                                    // already set, so no seller is built.
                                    if (line.Contains(";"))
                                    {
                                        string[] kontakt = line.Substring(3).Split(';');
                                        ustid = kontakt[0];
                                        telefon = kontakt[2];
                                        emailuri = "<ram:URIID>" + WebUtility.HtmlEncode(kontakt[4]) + "</ram:URIID>\r\n";
                                    }
                                    else
                                    {
                                        emailuri = "<ram:URIID></ram:URIID>\r\n";
                                        ustid = line.Substring(3);
                                    }
                                    if (nachrart.Equals("INVOIC"))
                                    {
                                        // The seller comes from the stored 043 text. Without a 043
                                        // before it, the split gives one empty field, the access
                                        // to field 1 throws, and the error is logged under 043.
                                        string[] partei = verkaeuferdaten.Split(';');
                                        try
                                        {
                                            string name = partei[1];
                                            string plz = partei[5];
                                            string ort = partei[6];
                                            string strasse = partei[3];
                                            string land = partei[4];
                                            verkaeufer += "<ram:SellerTradeParty>\r\n";
                                            if (WebUtility.HtmlEncode(partei[0]).Length == 13)
                                            {
                                                verkaeufer = verkaeufer + "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(partei[0]) + "</ram:GlobalID>\r\n";
                                            }
                                            else
                                            {
                                                verkaeufer = verkaeufer + "<ram:ID>" + WebUtility.HtmlEncode(partei[0]) + "</ram:ID>\r\n";
                                            }
                                            verkaeufer = verkaeufer + "<ram:Name>" + WebUtility.HtmlEncode(name) + "</ram:Name>\r\n";
                                            verkaeufer += "<ram:DefinedTradeContact>\r\n";
                                            verkaeufer = verkaeufer + "<ram:DepartmentName>" + WebUtility.HtmlEncode(partei[2]) + "</ram:DepartmentName>\r\n";
                                            verkaeufer += "<ram:TelephoneUniversalCommunication>\r\n";
                                            // The telephone is the 045 value, or the value of an
                                            // earlier 045 when this one has no ';'.
                                            verkaeufer = verkaeufer + "<ram:CompleteNumber>" + WebUtility.HtmlEncode(telefon) + "</ram:CompleteNumber>\r\n";
                                            verkaeufer += "</ram:TelephoneUniversalCommunication>\r\n";
                                            verkaeufer += "<ram:EmailURIUniversalCommunication>\r\n";
                                            verkaeufer += emailuri;
                                            verkaeufer += "</ram:EmailURIUniversalCommunication>\r\n";
                                            verkaeufer += "</ram:DefinedTradeContact>\r\n";
                                            verkaeufer += "<ram:PostalTradeAddress>\r\n";
                                            verkaeufer = verkaeufer + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(plz) + "</ram:PostcodeCode>\r\n";
                                            verkaeufer = verkaeufer + "<ram:LineOne>" + WebUtility.HtmlEncode(strasse) + "</ram:LineOne>\r\n";
                                            verkaeufer = verkaeufer + "<ram:CityName>" + WebUtility.HtmlEncode(ort) + "</ram:CityName>\r\n";
                                            if (land.Equals("D"))
                                            {
                                                verkaeufer = verkaeufer + "<ram:CountryID>" + WebUtility.HtmlEncode(land) + "E</ram:CountryID>\r\n";
                                            }
                                            else if (land.Equals(""))
                                            {
                                                verkaeufer += "<ram:CountryID>DE</ram:CountryID>\r\n";
                                            }
                                            else
                                            {
                                                verkaeufer = verkaeufer + "<ram:CountryID>" + WebUtility.HtmlEncode(land) + "</ram:CountryID>\r\n";
                                            }
                                            verkaeufer += "</ram:PostalTradeAddress>\r\n";
                                            verkaeufer += "<ram:SpecifiedTaxRegistration>\r\n";
                                            // The VAT id is trimmed before encoding; with no ';'
                                            // in 045 it is the whole text after the code.
                                            verkaeufer = verkaeufer + "<ram:ID schemeID=\"VA\">" + WebUtility.HtmlEncode(ustid.Trim()) + "</ram:ID>\r\n";
                                            verkaeufer += "</ram:SpecifiedTaxRegistration>\r\n";
                                            verkaeufer += "</ram:SellerTradeParty>\r\n";
                                            // Joining here fixes the agreement: seller, buyer from
                                            // 028, contract from 018 and the additional reference
                                            // from 012. Fragments that those segments build after
                                            // 045 are left out. The closing tag ends the agreement
                                            // opened by 010, 011 or 013.
                                            vereinbarung = vereinbarung + verkaeufer + kaeufer + vertragsbeleg + zusatzbeleg;
                                            vereinbarung += "</ram:ApplicableSupplyChainTradeAgreement>\r\n";
                                        }
                                        catch (IndexOutOfRangeException)
                                        {
                                            fehlerlog("Fehler bei der Konvertierung. Segmentnummer 043 ist falsch.");
                                        }
                                    }
                                }
                                catch (IndexOutOfRangeException)
                                {
                                    fehlerlog("Fehler bei der Konvertierung. Segmentnummer 045 ist falsch.");
                                }
                            }
                            if (line.StartsWith("049"))
                            {
                                // An empty 049 skips the ship-from party but still closes the
                                // delivery. A non-empty one needs seven fields, and there is no
                                // catch here, so an IndexOutOfRangeException from too few fields
                                // is not an IOException and leaves start.
                                string[] partei = line.Substring(3).Split(';');
                                if (line.Substring(3).Length > 0)
                                {
                                    versender += "<ram:ShipFromTradeParty>\r\n";
                                    versender = versender + "<ram:GlobalID schemeID=\"0088\">" + WebUtility.HtmlEncode(partei[0]) + "</ram:GlobalID>\r\n";
                                    versender = versender + "<ram:Name>" + WebUtility.HtmlEncode(partei[1]) + "</ram:Name>\r\n";
                                    versender += "<ram:DefinedTradeContact>\r\n";
                                    versender = versender + "<ram:DepartmentName>" + WebUtility.HtmlEncode(partei[2]) + "</ram:DepartmentName>\r\n";
                                    versender += "</ram:DefinedTradeContact>\r\n";
                                    versender += "<ram:PostalTradeAddress>\r\n";
                                    versender = versender + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(partei[5]) + "</ram:PostcodeCode>\r\n";
                                    versender = versender + "<ram:LineOne>" + WebUtility.HtmlEncode(partei[2]) + "</ram:LineOne>\r\n";
                                    versender = versender + "<ram:LineTwo>" + WebUtility.HtmlEncode(partei[3]) + "</ram:LineTwo>\r\n";
                                    versender = versender + "<ram:CityName>" + WebUtility.HtmlEncode(partei[6]) + "</ram:CityName>\r\n";
                                    if (partei[4].Equals("D"))
                                    {
                                        versender = versender + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "E</ram:CountryID>\r\n";
                                    }
                                    else
                                    {
                                        versender = versender + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "</ram:CountryID>\r\n";
                                    }
                                    versender += "</ram:PostalTradeAddress>\r\n";
                                    versender += "</ram:ShipFromTradeParty>\r\n";
                                }
                                // When 034 has already opened the element, it is not opened again.
                                // The parts join as ship-to, ship-from, delivery event and
                                // delivery note from 014, and lieferungGeschlossen then keeps 051
                                // from closing it a second time.
                                if (!lieferanschrift)
                                {
                                    lieferung += "<ram:ApplicableSupplyChainTradeDelivery>\r\n";
                                }
                                lieferung = lieferung + warenempfaenger + versender + lieferereignis + lieferscheinbeleg;
                                lieferung += "</ram:ApplicableSupplyChainTradeDelivery>\r\n";
                                lieferungGeschlossen = true;
                            }
                            if (line.StartsWith("051"))
                            {
                                // 051 closes the delivery only when 049 has not. With neither of
                                // them, lieferung stays empty and the invoice has no delivery
                                // element.
                                if (!lieferungGeschlossen)
                                {
                                    if (!lieferanschrift)
                                    {
                                        lieferung += "<ram:ApplicableSupplyChainTradeDelivery>\r\n";
                                    }
                                    lieferung = lieferung + warenempfaenger + versender + lieferereignis + lieferscheinbeleg;
                                    lieferung += "</ram:ApplicableSupplyChainTradeDelivery>\r\n";
                                }
                            }
                            if (line.StartsWith("052"))
                            {
                                // waehrung becomes the currencyID of every amount built after this
                                // line; amounts built earlier keep EUR.
                                waehrung = line.Substring(3);
                                if (nachrart.Equals("INVOIC"))
                                {
                                    // The currency code is appended before the bank fields are
                                    // read, so it stays even when they fail. The log names 044
                                    // because the fields come from the 044 text.
                                    zahlungsmittel = zahlungsmittel + "<ram:InvoiceCurrencyCode>" + WebUtility.HtmlEncode(waehrung) + "</ram:InvoiceCurrencyCode>\r\n";
                                    string[] bank = bankdaten.Split(';');
                                    try
                                    {
                                        zahlungsmittel += "<ram:SpecifiedTradeSettlementPaymentMeans>\r\n";
                                        zahlungsmittel += "<ram:Information></ram:Information>\r\n";
                                        zahlungsmittel += "<ram:PayeePartyCreditorFinancialAccount>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<ram:IBANID>" + WebUtility.HtmlEncode(bank[1]) + "</ram:IBANID>\r\n";
                                        zahlungsmittel += "</ram:PayeePartyCreditorFinancialAccount>\r\n";
                                        zahlungsmittel += "<ram:PayeeSpecifiedCreditorFinancialInstitution>\r\n";
                                        zahlungsmittel = zahlungsmittel + "<ram:BICID>" + WebUtility.HtmlEncode(bank[2]) + "</ram:BICID>\r\n";
                                        zahlungsmittel += "</ram:PayeeSpecifiedCreditorFinancialInstitution>\r\n";
                                        zahlungsmittel += "</ram:SpecifiedTradeSettlementPaymentMeans>\r\n";
                                    }
                                    catch (IndexOutOfRangeException)
                                    {
                                        fehlerlog("Fehler bei der Konvertierung. Segmentnummer 044 ist falsch.");
                                    }
                                }
                            }
                            if (line.StartsWith("054"))
                            {
                                // The due date from 054 is read by 057, so 054 must come first.
                                faelligkeit = line.Substring(3);
                            }
                            if (line.StartsWith("055"))
                            {
                                // The discount days from 055 are read by 057, so 055 must come
                                // first.
                                skontotage = line.Substring(3);
                            }
                            if (line.StartsWith("057"))
                            {
                                // The payment terms take the 009 text as description; the due date
                                // element is added only when 054 was given.
                                zahlungsbedingungen += "<ram:SpecifiedTradePaymentTerms>\r\n";
                                zahlungsbedingungen = zahlungsbedingungen + "<ram:Description>" + WebUtility.HtmlEncode(zahlungstext) + "</ram:Description>\r\n";
                                if (!faelligkeit.Equals(""))
                                {
                                    zahlungsbedingungen += "<ram:DueDateDateTime>\r\n";
                                    zahlungsbedingungen = zahlungsbedingungen + "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(faelligkeit) + "</udt:DateTimeString>\r\n";
                                    zahlungsbedingungen += "</ram:DueDateDateTime>\r\n";
                                }
                                if (!skontotage.Equals(""))
                                {
                                    // Discount terms appear only when 055 was given. Their basis
                                    // date is the document date from 003, and the period is the
                                    // 055 value in days.
                                    zahlungsbedingungen += "<ram:ApplicableTradePaymentDiscountTerms>\r\n";
                                    zahlungsbedingungen += "<ram:BasisDateTime>\r\n";
                                    zahlungsbedingungen = zahlungsbedingungen + "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(belegdatum) + "</udt:DateTimeString>\r\n";
                                    zahlungsbedingungen += "</ram:BasisDateTime>\r\n";
                                    zahlungsbedingungen = zahlungsbedingungen + "<ram:BasisPeriodMeasure unitCode=\"DAY\">" + WebUtility.HtmlEncode(skontotage) + "</ram:BasisPeriodMeasure>\r\n";
                                    // The percent is taken from the 057 text itself through
                                    // edi4allmain.k2p with 2.
                                    zahlungsbedingungen = zahlungsbedingungen + "<ram:CalculationPercent>" + edi4allmain.k2p(line.Substring(3), 2) + "</ram:CalculationPercent>\r\n";
                                    zahlungsbedingungen += "</ram:ApplicableTradePaymentDiscountTerms>\r\n";
                                }
                                zahlungsbedingungen += "</ram:SpecifiedTradePaymentTerms>\r\n";
                            }
                            if (line.StartsWith("061"))
                            {
                                // frachttext is the description of the charge that 065 builds, so
                                // 061 must come first.
                                frachttext = line.Substring(3);
                            }
                            if (line.StartsWith("065"))
                            {
                                // frachtbetrag is also read after the loop for the charge total
                                // and by 158 for the allowance-charge basis.
                                frachtbetrag = line.Substring(3);
                                frachtkosten += "<ram:SpecifiedLogisticsServiceCharge>\r\n";
                                frachtkosten = frachtkosten + "<ram:Description>" + WebUtility.HtmlEncode(frachttext) + "</ram:Description>\r\n";
                                // The amount is written as given, only HTML-encoded, not passed
                                // through edi4allmain.k2p.
                                frachtkosten = frachtkosten + "<ram:AppliedAmount>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:AppliedAmount>\r\n";
                                frachtkosten += "<ram:AppliedTradeTax>\r\n";
                                frachtkosten += "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
                                frachtkosten += "<ram:CategoryCode>S</ram:CategoryCode>\r\n";
                                frachtkosten += "</ram:AppliedTradeTax>\r\n";
                                frachtkosten += "</ram:SpecifiedLogisticsServiceCharge>\r\n";
                            }
                            if (line.StartsWith("067"))
                            {
                                // The SSCC from 067 is read by each following 084 until another
                                // 067 replaces it.
                                sscc = line.Substring(3);
                            }
                            // Line 068 starts a new position. It marks the position as open so
                            // that the next 070 does not start another one. In an order, 145 ends
                            // the positions and writes the last one the same way.
                            if (line.StartsWith("068") || nachrart.Equals("ORDERS") && line.StartsWith("145"))
                            {
                                positionOffen = true;
                                if (nachrart.Equals("INVOIC"))
                                {
                                    // For an invoice, the previous item is flushed and a new one
                                    // opened; if a 091 is still waiting, its agreement is built
                                    // first.
                                    neuePosition();
                                }
                                else if (nachrart.Equals("ORDRSP") && poscnt == 0)
                                {
                                    // The empty settlement element is added only at the first
                                    // position.
                                    bestabrechnung += "<ram:ApplicableCIOHSupplyChainTradeSettlement/>\r\n";
                                }
                                else if (nachrart.Equals("ORDERS") && poscnt > 0)
                                {
                                    // The item written here is the previous position, with
                                    // bezeichnung, menge, lieferdaten and gtin as its segments
                                    // left them. gtin still holds the old value because it is
                                    // replaced only after this block.
                                    bestpositionen += "<ram:IncludedCIOLSupplyChainTradeLineItem>\r\n";
                                    bestpositionen += "<ram:AssociatedCIOLDocumentLineDocument>\r\n";
                                    bestpositionen = bestpositionen + "<ram:LineID>" + poscnt.ToString() + "</ram:LineID>\r\n";
                                    bestpositionen += "<ram:IncludedCINote>\r\n";
                                    // The language is fixed as DE, and the content is the whole
                                    // 072 text, including any ';'.
                                    bestpositionen = bestpositionen + "<ram:Content languageID=\"DE\">" + WebUtility.HtmlEncode(bezeichnung) + "</ram:Content>\r\n";
                                    bestpositionen += "</ram:IncludedCINote>\r\n";
                                    bestpositionen += "</ram:AssociatedCIOLDocumentLineDocument>\r\n";
                                    bestpositionen += "<ram:SpecifiedCIOLSupplyChainTradeDelivery>\r\n";
                                    // The quantity is written with four decimals, as an invoice's.
                                    bestpositionen = bestpositionen + "<ram:RequestedQuantity>" + edi4allmain.k2p(menge, 4) + "</ram:RequestedQuantity>\r\n";
                                    bestpositionen += "<ram:ProjectedCISupplyChainSupplyPlan>\r\n";
                                    bestpositionen = bestpositionen + "<ram:PlannedQuantity>" + edi4allmain.k2p(menge, 4) + "</ram:PlannedQuantity>\r\n";
                                    // The ship-to GLN is added only when a 099 has set
                                    // lieferdaten. The value is not cleared, so it also applies to
                                    // later positions without their own 099.
                                    if (!lieferdaten.Equals(""))
                                    {
                                        bestpositionen += "<ram:ShipToCITradeParty>\r\n";
                                        bestpositionen = bestpositionen + "<ram:GlobalID schemeID=\"GLN\">" + WebUtility.HtmlEncode(lieferdaten) + "</ram:GlobalID>\r\n";
                                        bestpositionen += "</ram:ShipToCITradeParty>\r\n";
                                    }
                                    bestpositionen += "</ram:ProjectedCISupplyChainSupplyPlan>\r\n";
                                    bestpositionen += "</ram:SpecifiedCIOLSupplyChainTradeDelivery>\r\n";
                                    bestpositionen += "<ram:SpecifiedCITradeProduct>\r\n";
                                    bestpositionen = bestpositionen + "<ram:GlobalID schemeID=\"GTIN\">" + WebUtility.HtmlEncode(gtin) + "</ram:GlobalID>\r\n";
                                    bestpositionen += "</ram:SpecifiedCITradeProduct>\r\n";
                                    bestpositionen += "</ram:IncludedCIOLSupplyChainTradeLineItem>\r\n";
                                }
                                poscnt++;
                                // The GTIN is taken after the previous position is written. It
                                // belongs to the position that this line starts; a ";position
                                // number" after it is split off.
                                gtin = line.Substring(3).Split(';')[0];
                            }
                            if (line.StartsWith("070"))
                            {
                                // A 070 right after a 068 belongs to that position; one after
                                // another 070, or with no 068 before it, opens a position itself.
                                // Example: 068, 070, 070 opens two positions, and poscnt ends at
                                // 2.
                                if (!positionOffen)
                                {
                                    if (nachrart.Equals("INVOIC"))
                                    {
                                        neuePosition();
                                    }
                                    poscnt++;
                                }
                                // The article number is used as BuyerAssignedID by 086, as
                                // GlobalID there when gtin is empty, and as the seller's item ID
                                // in a quotation.
                                artikelnummer = line.Substring(3);
                                positionOffen = false;
                            }
                            if (line.StartsWith("071"))
                            {
                                lieferantenartikel = line.Substring(3);
                                // The supplier article number also feeds posara. It stays set for
                                // later positions without a 071 of their own, and when non-empty
                                // 086 writes it as SellerAssignedID.
                                posara.Add(lieferantenartikel);
                            }
                            if (line.StartsWith("072"))
                            {
                                // bezeichnung may hold "name;description"; 086 splits it at ';'.
                                bezeichnung = line.Substring(3);
                                posara.Add(bezeichnung);
                            }
                            if (line.StartsWith("073"))
                            {
                                // 099 reads only the part before the first ';'.
                                mengeneinheit = line.Substring(3);
                            }
                            // Line 082 is the quantity. For an order response it adds a line item
                            // with status 36 that agrees to this quantity, using the current GTIN
                            // and position count.
                            if (line.StartsWith("082"))
                            {
                                menge = line.Substring(3);
                                if (nachrart.Equals("ORDRSP"))
                                {
                                    bestpositionen += "<ram:IncludedCIOLSupplyChainTradeLineItem>\r\n";
                                    bestpositionen += "<ram:AssociatedCIOLDocumentLineDocument>\r\n";
                                    // poscnt was already incremented by this position's 068, so
                                    // the first item gets LineID 1.
                                    bestpositionen = bestpositionen + "<ram:LineID>" + poscnt.ToString() + "</ram:LineID>\r\n";
                                    bestpositionen += "<ram:LineStatusCode>36</ram:LineStatusCode>\r\n";
                                    bestpositionen += "</ram:AssociatedCIOLDocumentLineDocument>\r\n";
                                    bestpositionen += "<ram:SpecifiedCIOLSupplyChainTradeDelivery>\r\n";
                                    bestpositionen = bestpositionen + "<ram:AgreedQuantity>" + edi4allmain.k2p(menge, 4) + "</ram:AgreedQuantity>\r\n";
                                    bestpositionen += "</ram:SpecifiedCIOLSupplyChainTradeDelivery>\r\n";
                                    bestpositionen += "<ram:SpecifiedCITradeProduct>\r\n";
                                    bestpositionen = bestpositionen + "<ram:GlobalID schemeID=\"GTIN\">" + WebUtility.HtmlEncode(gtin) + "</ram:GlobalID>\r\n";
                                    bestpositionen += "</ram:SpecifiedCITradeProduct>\r\n";
                                    bestpositionen += "</ram:IncludedCIOLSupplyChainTradeLineItem>\r\n";
                                }
                                // The quantity goes into posara for every message type, after the
                                // order-response item.
                                posara.Add(line.Substring(3));
                            }
                            if (line.StartsWith("084"))
                            {
                                packstuecke += "<ram:SpecifiedCIDDLLogisticsPackage>\r\n";
                                // The SSCC is the last 067 value, so each package repeats it until
                                // another 067 comes.
                                packstuecke = packstuecke + "<ram:GlobalID schemeID=\"SSCC\">" + WebUtility.HtmlEncode(sscc) + "</ram:GlobalID>\r\n";
                                packstuecke += "<ram:TypeCode>PE</ram:TypeCode>\r\n";
                                packstuecke += "<ram:IncludedCIDDLSupplyChainTradeLineItem>\r\n";
                                packstuecke += "<ram:AssociatedCIDDLDocumentLineDocument>\r\n";
                                // The LineID is the current poscnt, so 084 refers to the position
                                // most recently started.
                                packstuecke = packstuecke + "<ram:LineID>" + poscnt.ToString() + "</ram:LineID>\r\n";
                                packstuecke += "<ram:IncludedNote>Textblabla</ram:IncludedNote>\r\n";
                                packstuecke += "</ram:AssociatedCIDDLDocumentLineDocument>\r\n";
                                packstuecke += "<ram:SpecifiedCIDDLSupplyChainTradeDelivery>\r\n";
                                // The 084 text is written as given, only HTML-encoded.
                                packstuecke = packstuecke + "<ram:ProductUnitQuantity>" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:ProductUnitQuantity>\r\n";
                                packstuecke += "</ram:SpecifiedCIDDLSupplyChainTradeDelivery>\r\n";
                                packstuecke += "<ram:SpecifiedCITradeProduct>\r\n";
                                packstuecke += "<ram:GlobalID schemeID=\"GTIN\">08712345678906</ram:GlobalID>\r\n";
                                packstuecke += "</ram:SpecifiedCITradeProduct>\r\n";
                                packstuecke += "</ram:IncludedCIDDLSupplyChainTradeLineItem>\r\n";
                                packstuecke += "</ram:SpecifiedCIDDLLogisticsPackage>\r\n";
                            }
                            if (line.StartsWith("086"))
                            {
                                // 086 reads the stored values of 070, 071 and 072, so they must
                                // come before it within the position. positionssumme is also read
                                // by 099 and, in a quotation, by 091.
                                positionssumme = line.Substring(3);
                                posara.Add(line.Substring(3));
                                string artikelname = "";
                                string artikeltext = "";
                                // Example: "Bolt;zinc plated" gives the name "Bolt" and the
                                // description "zinc plated". A third part is dropped, and text
                                // without ';' becomes the name with no description element.
                                if (bezeichnung.Contains(";"))
                                {
                                    string[] texte = bezeichnung.Split(';');
                                    artikelname = texte[0];
                                    artikeltext = texte[1];
                                }
                                else
                                {
                                    artikelname = bezeichnung;
                                }
                                posartikel = "<ram:SpecifiedTradeProduct>\r\n";
                                // gtin changes only at 068, or 145 in an order, so a position
                                // started by 070 alone keeps the GTIN of the position before it.
                                // When gtin is empty, the article number from 070 is written under
                                // the same scheme 0160.
                                if (gtin.Equals(""))
                                {
                                    posartikel = posartikel + "<ram:GlobalID schemeID=\"0160\">" + WebUtility.HtmlEncode(artikelnummer) + "</ram:GlobalID>\r\n";
                                }
                                else
                                {
                                    posartikel = posartikel + "<ram:GlobalID schemeID=\"0160\">" + WebUtility.HtmlEncode(gtin) + "</ram:GlobalID>\r\n";
                                }
                                posartikel = posartikel + "<ram:BuyerAssignedID>" + WebUtility.HtmlEncode(artikelnummer) + "</ram:BuyerAssignedID>\r\n";
                                if (!lieferantenartikel.Equals(""))
                                {
                                    // SellerAssignedID is left out only while no 071 has ever set
                                    // a value.
                                    posartikel = posartikel + "<ram:SellerAssignedID>" + WebUtility.HtmlEncode(lieferantenartikel) + "</ram:SellerAssignedID>\r\n";
                                }
                                posartikel = posartikel + "<ram:Name>" + WebUtility.HtmlEncode(artikelname) + "</ram:Name>\r\n";
                                if (!artikeltext.Equals(""))
                                {
                                    posartikel = posartikel + "<ram:Description>" + WebUtility.HtmlEncode(artikeltext) + "</ram:Description>\r\n";
                                }
                                posartikel += "</ram:SpecifiedTradeProduct>\r\n";
                            }
                            // Line 091 is the net price. It clears positionsvereinbarung, so a
                            // following 104, 068, 070 or 145 builds the position agreement with
                            // this price.
                            if (line.StartsWith("091"))
                            {
                                positionsvereinbarung = false;
                                nettopreis = line.Substring(3);
                                posara.Add(line.Substring(3));
                                // The quotation item is complete at 091, so its line total from
                                // 086 and its name from 072 must come before 091. The currency and
                                // the tax value are fixed texts.
                                if (nachrart.Equals("QUOTES"))
                                {
                                    bestpositionen += "<ram:IncludedCIQPLSupplyChainTradeLineItem>\r\n";
                                    bestpositionen += "<ram:AssociatedCIQDocumentLineDocument>\r\n";
                                    // The LineID is the poscnt set by this position's 068 or 070.
                                    bestpositionen = bestpositionen + "<ram:LineID>" + poscnt.ToString() + "</ram:LineID>\r\n";
                                    bestpositionen += "</ram:AssociatedCIQDocumentLineDocument>\r\n";
                                    bestpositionen += " <ram:SpecifiedCIQLSupplyChainTradeAgreement>\r\n";
                                    bestpositionen += "<ram:NetPriceProductCITradePrice>\r\n";
                                    bestpositionen = bestpositionen + "<ram:ChargeAmount currencyID=\"EUR\">" + edi4allmain.k2p(nettopreis, 4) + "</ram:ChargeAmount>\r\n";
                                    bestpositionen += "</ram:NetPriceProductCITradePrice>\r\n";
                                    bestpositionen += "</ram:SpecifiedCIQLSupplyChainTradeAgreement>\r\n";
                                    bestpositionen += "<ram:SpecifiedCIQLSupplyChainTradeSettlement>\r\n";
                                    bestpositionen += "<ram:SpecifiedCIQLTradeSettlementMonetarySummation>\r\n";
                                    bestpositionen = bestpositionen + "<ram:NetLineTotalAmount currencyID=\"EUR\">" + edi4allmain.k2p(positionssumme, 2) + "</ram:NetLineTotalAmount>\r\n";
                                    bestpositionen += "</ram:SpecifiedCIQLTradeSettlementMonetarySummation>\r\n";
                                    bestpositionen += "<ram:ApplicableCITradeTax>19.00</ram:ApplicableCITradeTax>\r\n";
                                    bestpositionen += "</ram:SpecifiedCIQLSupplyChainTradeSettlement>\r\n";
                                    bestpositionen += "<ram:SpecifiedCITradeProduct>\r\n";
                                    // The item name is the whole 072 text, including any ';'.
                                    bestpositionen = bestpositionen + "<ram:ItemName>" + WebUtility.HtmlEncode(bezeichnung) + "</ram:ItemName>\r\n";
                                    bestpositionen = bestpositionen + "<ram:ItemSellersID>" + WebUtility.HtmlEncode(artikelnummer) + "</ram:ItemSellersID>\r\n";
                                    bestpositionen += "</ram:SpecifiedCITradeProduct>\r\n";
                                    bestpositionen += "</ram:IncludedCIQPLSupplyChainTradeLineItem>\r\n";
                                }
                            }
                            if (line.StartsWith("094"))
                            {
                                // 094, 095, 096 and 097 are not cleared between positions, so each
                                // value carries over to later positions until replaced. The
                                // delivery note number from 094 is added by 099.
                                poslieferschein = line.Substring(3);
                            }
                            if (line.StartsWith("095"))
                            {
                                // The service period is read by 099, so 095 must come before it.
                                leistungszeitraum = line.Substring(3);
                            }
                            if (line.StartsWith("096"))
                            {
                                // Read when 104, 145 or neuePosition builds the position
                                // agreement.
                                kundenbestellnummer = line.Substring(3);
                            }
                            if (line.StartsWith("097"))
                            {
                                // The cost centre is written by 099 as an accounting account.
                                kostenstelle = line.Substring(3);
                            }
                            if (line.StartsWith("099"))
                            {
                                // lieferdaten keeps the 099 text, and the settlement below reads
                                // the same text again as the tax percent.
                                lieferdaten = line.Substring(3);
                                string[] einheit = mengeneinheit.Split(';');
                                // In an order, delivery data starting with "LA" hold the ship-to
                                // GLN from character 5 of the line.
                                if (nachrart.Equals("ORDERS") && lieferdaten.StartsWith("LA"))
                                {
                                    lieferdaten = line.Substring(5);
                                }
                                else if (nachrart.Equals("INVOIC"))
                                {
                                    // For an invoice the delivery part starts over here; for other
                                    // types nothing resets poslieferung, so it keeps growing from
                                    // one position to the next. The quantity comes from 082, which
                                    // must come before 099.
                                    poslieferung = "<ram:SpecifiedSupplyChainTradeDelivery>\r\n";
                                    string einheitcode = "";
                                    if (einheit[0].Equals("ST") || einheit[0].Equals("STCK") || einheit[0].Equals("STK") || einheit[0].Equals("STÜCK") || einheit[0].Equals("EINH") || einheit[0].Equals("VE"))
                                    {
                                        einheitcode = "C62";
                                    }
                                    else
                                    {
                                        einheitcode = edi4allmain.mewahl(einheit[0]);
                                    }
                                    einheitcode = "C62";
                                    poslieferung = poslieferung + "<ram:BilledQuantity unitCode=\"" + WebUtility.HtmlEncode(einheitcode) + "\">" + edi4allmain.k2p(menge, 4) + "</ram:BilledQuantity>\r\n";
                                }
                                // The delivery note reference uses the number from 094.
                                if (!poslieferschein.Equals(""))
                                {
                                    poslieferung += "<ram:DeliveryNoteReferencedDocument>\r\n";
                                    poslieferung = poslieferung + "<ram:ID>" + WebUtility.HtmlEncode(poslieferschein) + "</ram:ID>\r\n";
                                    poslieferung += "</ram:DeliveryNoteReferencedDocument>\r\n";
                                }
                                try
                                {
                                    // Characters 2 and 3 of the 099 text, in any case, decide
                                    // whether a ship-to party follows. Text shorter than four
                                    // characters makes Substring throw, and the empty catch skips
                                    // the party without a log entry.
                                    if (lieferdaten.Substring(2, 2).ToUpper().Equals("LA"))
                                    {
                                        string[] partei = lieferdaten.Split(';');
                                        try
                                        {
                                            poslieferung += "<ram:ShipToTradeParty>\r\n";
                                            // Field 0, which carries the LA marker at characters 2
                                            // and 3, is not written; the other fields follow the
                                            // usual party layout.
                                            poslieferung = poslieferung + "<ram:Name>" + WebUtility.HtmlEncode(partei[1]) + "</ram:Name>\r\n";
                                            poslieferung += "<ram:DefinedTradeContact>\r\n";
                                            poslieferung = poslieferung + "<ram:DepartmentName>" + WebUtility.HtmlEncode(partei[2]) + "</ram:DepartmentName>\r\n";
                                            poslieferung += "</ram:DefinedTradeContact>\r\n";
                                            poslieferung += "<ram:PostalTradeAddress>\r\n";
                                            poslieferung = poslieferung + "<ram:PostcodeCode>" + WebUtility.HtmlEncode(partei[5]) + "</ram:PostcodeCode>\r\n";
                                            poslieferung = poslieferung + "<ram:LineOne>" + WebUtility.HtmlEncode(partei[3]) + "</ram:LineOne>\r\n";
                                            poslieferung = poslieferung + "<ram:CityName>" + WebUtility.HtmlEncode(partei[6]) + "</ram:CityName>\r\n";
                                            if (partei[4].Equals("D"))
                                            {
                                                poslieferung = poslieferung + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "E</ram:CountryID>\r\n";
                                            }
                                            else
                                            {
                                                poslieferung = poslieferung + "<ram:CountryID>" + WebUtility.HtmlEncode(partei[4]) + "</ram:CountryID>\r\n";
                                            }
                                            poslieferung += "</ram:PostalTradeAddress>\r\n";
                                            poslieferung += "</ram:ShipToTradeParty>\r\n";
                                        }
                                        catch (IndexOutOfRangeException)
                                        {
                                            // On too few fields, the tags already appended stay in
                                            // poslieferung and the error is logged.
                                            fehlerlog("Fehler bei der Konvertierung. Segmentnummer 099 ist falsch.");
                                        }
                                    }
                                }
                                catch (Exception)
                                {
                                }
                                poslieferung += "</ram:SpecifiedSupplyChainTradeDelivery>\r\n";
                                // The settlement part is rebuilt at each 099, replacing the
                                // previous position's part.
                                posabrechnung = "<ram:SpecifiedSupplyChainTradeSettlement>\r\n";
                                posabrechnung += "<ram:ApplicableTradeTax>\r\n";
                                posabrechnung += "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
                                posabrechnung += "<ram:CategoryCode>S</ram:CategoryCode>\r\n";
                                // The tax percent is this 099 line's own text passed through
                                // edi4allmain.k2p with 2.
                                posabrechnung = posabrechnung + "<ram:ApplicablePercent>" + edi4allmain.k2p(line.Substring(3), 2) + "</ram:ApplicablePercent>\r\n";
                                posabrechnung += "</ram:ApplicableTradeTax>\r\n";
                                if (!leistungszeitraum.Equals(""))
                                {
                                    string[] zeitraum;
                                    // Example: "a-b" splits at '-' into a and b, and "a;b" splits
                                    // at ';'. Text with neither separator gives one part, so
                                    // reading the end throws and is logged under 095.
                                    if (leistungszeitraum.Contains("-")) zeitraum = leistungszeitraum.Split('-'); else zeitraum = leistungszeitraum.Split(';');
                                    try
                                    {
                                        posabrechnung += "<ram:BillingSpecifiedPeriod>\r\n";
                                        // When characters 2 and 3 read KW in any case, the whole
                                        // text goes to dat2jmt and is written as one period with
                                        // format 616 instead of a start and an end.
                                        if (leistungszeitraum.Substring(2, 2).ToUpper().Equals("KW"))
                                        {
                                            posabrechnung += "<ram:CompleteDateTime>\r\n";
                                            posabrechnung = posabrechnung + "<udt:DateTimeString format=\"616\">" + edi4allmain.dat2jmt(leistungszeitraum) + "</udt:DateTimeString>\r\n";
                                            posabrechnung += "</ram:CompleteDateTime>\r\n";
                                        }
                                        else
                                        {
                                            posabrechnung += "<ram:StartDateTime>\r\n";
                                            posabrechnung = posabrechnung + "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(zeitraum[0]) + "</udt:DateTimeString>\r\n";
                                            posabrechnung += "</ram:StartDateTime>\r\n";
                                            posabrechnung += "<ram:EndDateTime>\r\n";
                                            posabrechnung = posabrechnung + "<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(zeitraum[1]) + "</udt:DateTimeString>\r\n";
                                            posabrechnung += "</ram:EndDateTime>\r\n";
                                        }
                                        posabrechnung += "</ram:BillingSpecifiedPeriod>\r\n";
                                    }
                                    catch (IndexOutOfRangeException)
                                    {
                                        fehlerlog("Fehler bei der Konvertierung. Segmentnummer 095 ist falsch.");
                                    }
                                }
                                if (!kostenstelle.Equals(""))
                                {
                                    // The cost centre comes from 097.
                                    posabrechnung += "<ram:SpecifiedTradeAccountingAccount>\r\n";
                                    posabrechnung = posabrechnung + "<ram:ID>" + WebUtility.HtmlEncode(kostenstelle) + "</ram:ID>\r\n";
                                    posabrechnung += "</ram:SpecifiedTradeAccountingAccount>\r\n";
                                }
                                posabrechnung += "<ram:SpecifiedTradeSettlementMonetarySummation>\r\n";
                                // The line total is the 086 value through k2p with 2, in the
                                // currency set by the latest 052.
                                posabrechnung = posabrechnung + "<ram:LineTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(positionssumme, 2) + "</ram:LineTotalAmount>\r\n";
                                posabrechnung += "</ram:SpecifiedTradeSettlementMonetarySummation>\r\n";
                                posabrechnung += "</ram:SpecifiedSupplyChainTradeSettlement>\r\n";
                            }
                            if (line.StartsWith("100"))
                            {
                                // 100, 102 and 103 hold the discount reason, percent and amount.
                                // The agreement reads them when it is built, so they must come
                                // before the 104, or before the 068, 070 or 145 that builds it.
                                // Their values carry over to later positions.
                                rabattgrund = line.Substring(3);
                            }
                            if (line.StartsWith("102"))
                            {
                                rabattprozent = line.Substring(3);
                            }
                            if (line.StartsWith("103"))
                            {
                                rabattbetrag = line.Substring(3);
                            }
                            if (line.StartsWith("104"))
                            {
                                // 104 builds the agreement at once from the net price already
                                // stored, so 091 must come before 104. Setting
                                // positionsvereinbarung keeps neuePosition and 145 from building
                                // it again.
                                bruttopreis = line.Substring(3);
                                positionsvereinbarung = true;
                                posvereinbarung = "<ram:SpecifiedSupplyChainTradeAgreement>\r\n";
                                if (!kundenbestellnummer.Equals(""))
                                {
                                    posvereinbarung += "<ram:BuyerOrderReferencedDocument>\r\n";
                                    posvereinbarung = posvereinbarung + "<ram:ID>" + WebUtility.HtmlEncode(kundenbestellnummer) + "</ram:ID>\r\n";
                                    posvereinbarung += "</ram:BuyerOrderReferencedDocument>\r\n";
                                }
                                posvereinbarung += "<ram:GrossPriceProductTradePrice>\r\n";
                                // An empty 104 value gives a gross price equal to the 091 net
                                // price and no allowance element.
                                if (!line.Substring(3).Equals(""))
                                {
                                    posvereinbarung = posvereinbarung + "<ram:ChargeAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(line.Substring(3), 4) + "</ram:ChargeAmount>\r\n";
                                    posvereinbarung += "<ram:AppliedTradeAllowanceCharge>\r\n";
                                    posvereinbarung += "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
                                    if (!rabattprozent.Equals(""))
                                    {
                                        posvereinbarung = posvereinbarung + "<ram:CalculationPercent>" + edi4allmain.k2p(rabattprozent, 2) + "</ram:CalculationPercent>\r\n";
                                    }
                                    else
                                    {
                                        posvereinbarung += "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
                                    }
                                    posvereinbarung = posvereinbarung + "<ram:BasisAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(line.Substring(3), 4) + "</ram:BasisAmount>\r\n";
                                    if (!rabattbetrag.Equals(""))
                                    {
                                        posvereinbarung = posvereinbarung + "<ram:ActualAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(rabattbetrag, 4) + "</ram:ActualAmount>\r\n";
                                    }
                                    else
                                    {
                                        posvereinbarung += "<ram:ActualAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">0.00</ram:ActualAmount>\r\n";
                                    }
                                    posvereinbarung = posvereinbarung + "<ram:Reason>" + WebUtility.HtmlEncode(rabattgrund) + "</ram:Reason>\r\n";
                                    posvereinbarung += "</ram:AppliedTradeAllowanceCharge>\r\n";
                                }
                                else
                                {
                                    posvereinbarung = posvereinbarung + "<ram:ChargeAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettopreis, 4) + "</ram:ChargeAmount>\r\n";
                                }
                                posvereinbarung += "</ram:GrossPriceProductTradePrice>\r\n";
                                posvereinbarung += "<ram:NetPriceProductTradePrice>\r\n";
                                posvereinbarung = posvereinbarung + "<ram:ChargeAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettopreis, 4) + "</ram:ChargeAmount>\r\n";
                                posvereinbarung += "</ram:NetPriceProductTradePrice>\r\n";
                                posvereinbarung += "</ram:SpecifiedSupplyChainTradeAgreement>\r\n";
                            }
                            if (line.StartsWith("145"))
                            {
                                if (!positionsvereinbarung)
                                {
                                    // Built here only when a 091 came without a later 104.
                                    positionsvereinbarung = true;
                                    posvereinbarung = "<ram:SpecifiedSupplyChainTradeAgreement>\r\n";
                                    if (!kundenbestellnummer.Equals(""))
                                    {
                                        posvereinbarung += "<ram:BuyerOrderReferencedDocument>\r\n";
                                        posvereinbarung = posvereinbarung + "<ram:ID>" + WebUtility.HtmlEncode(kundenbestellnummer) + "</ram:ID>\r\n";
                                        posvereinbarung += "</ram:BuyerOrderReferencedDocument>\r\n";
                                    }
                                    posvereinbarung += "<ram:GrossPriceProductTradePrice>\r\n";
                                    if (!bruttopreis.Equals(""))
                                    {
                                        // Here two zeros are appended to the formatted gross
                                        // price. The basis amount is the gross price of 104.
                                        posvereinbarung = posvereinbarung + "<ram:ChargeAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(bruttopreis, 4) + "00</ram:ChargeAmount>\r\n";
                                        posvereinbarung += "<ram:AppliedTradeAllowanceCharge>\r\n";
                                        posvereinbarung += "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
                                        if (!rabattprozent.Equals(""))
                                        {
                                            posvereinbarung = posvereinbarung + "<ram:CalculationPercent>" + edi4allmain.k2p(rabattprozent, 2) + "</ram:CalculationPercent>\r\n";
                                        }
                                        else
                                        {
                                            posvereinbarung += "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
                                        }
                                        posvereinbarung = posvereinbarung + "<ram:BasisAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(bruttopreis, 4) + "</ram:BasisAmount>\r\n";
                                        if (!rabattbetrag.Equals(""))
                                        {
                                            posvereinbarung = posvereinbarung + "<ram:ActualAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(rabattbetrag, 4) + "</ram:ActualAmount>\r\n";
                                        }
                                        else
                                        {
                                            posvereinbarung += "<ram:ActualAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">0.00</ram:ActualAmount>\r\n";
                                        }
                                        posvereinbarung = posvereinbarung + "<ram:Reason>" + WebUtility.HtmlEncode(rabattgrund) + "</ram:Reason>\r\n";
                                        posvereinbarung += "</ram:AppliedTradeAllowanceCharge>\r\n";
                                    }
                                    else
                                    {
                                        posvereinbarung = posvereinbarung + "<ram:ChargeAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettopreis, 4) + "</ram:ChargeAmount>\r\n";
                                    }
                                    posvereinbarung += "</ram:GrossPriceProductTradePrice>\r\n";
                                    posvereinbarung += "<ram:NetPriceProductTradePrice>\r\n";
                                    posvereinbarung = posvereinbarung + "<ram:ChargeAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettopreis, 4) + "</ram:ChargeAmount>\r\n";
                                    posvereinbarung += "</ram:NetPriceProductTradePrice>\r\n";
                                    posvereinbarung += "</ram:SpecifiedSupplyChainTradeAgreement>\r\n";
                                }
                                if (nachrart.Equals("INVOIC"))
                                {
                                    // For an invoice, 145 closes the last item. It does not test
                                    // poscnt, so a 068 or 070 has to have opened an item before.
                                    positionen = positionen + posvereinbarung + poslieferung + posabrechnung + posartikel;
                                    positionen += "</ram:IncludedSupplyChainTradeLineItem>\r\n";
                                }
                                else if (nachrart.Equals("ORDERS"))
                                {
                                    bestabrechnung += "<ram:ApplicableCIOHSupplyChainTradeSettlement>\r\n";
                                    bestabrechnung += "<ram:SpecifiedCIOHTradeSettlementMonetarySummation>\r\n";
                                    // For an order, the total is written as given, only
                                    // HTML-encoded.
                                    bestabrechnung = bestabrechnung + "<ram:GrandTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + WebUtility.HtmlEncode(line.Substring(3)) + "</ram:GrandTotalAmount>\r\n";
                                    bestabrechnung += "</ram:SpecifiedCIOHTradeSettlementMonetarySummation>\r\n";
                                    bestabrechnung += "</ram:ApplicableCIOHSupplyChainTradeSettlement>\r\n";
                                }
                                // gesamtbetrag supplies the grand total and the due amount after
                                // the loop.
                                gesamtbetrag = line.Substring(3);
                            }
                            if (line.StartsWith("149"))
                            {
                                // The net total from 149 is required for an invoice; without it
                                // the conversion after the loop fails and the file is renamed to
                                // FEHLER.
                                nettobetrag = line.Substring(3);
                            }
                            if (line.StartsWith("150"))
                            {
                                // The allowance total from 150 is written with a leading minus
                                // after the loop.
                                rabattsumme = line.Substring(3);
                            }
                            if (line.StartsWith("151"))
                            {
                                // The tax total from 151 becomes TaxTotalAmount after the loop.
                                steuerbetrag = line.Substring(3);
                            }
                            if (line.StartsWith("156"))
                            {
                                // The tax rate from 156 is read by 158 and by the allowance entry
                                // after the loop; when empty, 0.00 is written.
                                steuersatz = line.Substring(3);
                            }
                            if (line.StartsWith("157"))
                            {
                                // The line net from 157 becomes the line total basis of the 158
                                // tax entry, so 157 must come first.
                                positionsnetto = line.Substring(3);
                            }
                            if (line.StartsWith("158"))
                            {
                                try
                                {
                                    steuern += "<ram:ApplicableTradeTax>\r\n";
                                    // The calculated tax is 158's own text. The basis comes from
                                    // 149, the line total basis from 157 and the rate from 156, so
                                    // these must come before 158.
                                    steuern = steuern + "<ram:CalculatedAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(line.Substring(3), 2) + "</ram:CalculatedAmount>\r\n";
                                    steuern += "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
                                    steuern = steuern + "<ram:BasisAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettobetrag, 2) + "</ram:BasisAmount>\r\n";
                                    steuern = steuern + "<ram:LineTotalBasisAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(positionsnetto, 2) + "</ram:LineTotalBasisAmount>\r\n";
                                    // When 065 is present, the basis is net plus freight, both
                                    // taken as k2p text and parsed with the invariant culture.
                                    // Example: if k2p returns 100.00 and 10.0000, the sum is
                                    // written as 110.00.
                                    steuern = steuern + "<ram:AllowanceChargeBasisAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + (frachtbetrag.Equals("") ? edi4allmain.k2p(nettobetrag, 2) : (decimal.Parse(edi4allmain.k2p(nettobetrag, 2), CultureInfo.InvariantCulture) + decimal.Parse(edi4allmain.k2p(frachtbetrag, 4), CultureInfo.InvariantCulture)).ToString("0.00", CultureInfo.InvariantCulture)) + "</ram:AllowanceChargeBasisAmount>\r\n";
                                    steuern += "<ram:CategoryCode>S</ram:CategoryCode>\r\n";
                                    if (!steuersatz.Equals(""))
                                    {
                                        steuern = steuern + "<ram:ApplicablePercent>" + edi4allmain.k2p(steuersatz, 2) + "</ram:ApplicablePercent>\r\n";
                                    }
                                    else
                                    {
                                        steuern += "<ram:ApplicablePercent>0.00</ram:ApplicablePercent>\r\n";
                                    }
                                    steuern += "</ram:ApplicableTradeTax>\r\n";
                                }
                                catch (Exception ex)
                                {
                                    // On failure only the console gets the exception; steuern
                                    // keeps whatever it had already appended, and the loop goes
                                    // on.
                                    Console.WriteLine("Z1569 " + ex.ToString());
                                }
                            }
                            if (line.StartsWith("162"))
                            {
                                abrechnung = "<ram:ApplicableSupplyChainTradeSettlement>\r\n" + zahlungsmittel + rechnungsempfaenger + steuern + abrechnungszeitraum + zuabschlaege + frachtkosten + zahlungsbedingungen + summen + debitorenkonto;
                                abrechnung += "</ram:ApplicableSupplyChainTradeSettlement>\r\n";
                            }
                        }
                    }

                    if (nachrart.Equals("INVOIC"))
                    {
                        // If a number conversion below fails, the exception is written to the
                        // console, none of the body is written, the failure is logged, the output
                        // is renamed to FEHLER and the timestamp, and an empty string is returned.
                        try
                        {
                            double nettoMitFracht;
                            if (!frachtbetrag.Equals(""))
                            {
                                nettoMitFracht = Convert.ToDouble(edi4allmain.k2p(nettobetrag, 4)) + Convert.ToDouble(edi4allmain.k2p(frachtbetrag, 4));
                            }
                            else
                            {
                                nettoMitFracht = Convert.ToDouble(nettobetrag);
                            }
                            // The allowance entry has a fixed actual amount of 0.00 and a fixed
                            // reason, and its basis is the net total from 149.
                            zuabschlaege += "<ram:SpecifiedTradeAllowanceCharge>\r\n";
                            zuabschlaege += "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
                            zuabschlaege = zuabschlaege + "<ram:BasisAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettobetrag, 2) + "</ram:BasisAmount>\r\n";
                            zuabschlaege += "<ram:ActualAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">0.00</ram:ActualAmount>\r\n";
                            zuabschlaege += "<ram:ReasonCode>EAB</ram:ReasonCode>\r\n";
                            zuabschlaege += "<ram:Reason>Skonto sofort</ram:Reason>\r\n";
                            zuabschlaege += "<ram:CategoryTradeTax>\r\n";
                            zuabschlaege += "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
                            zuabschlaege += "<ram:CategoryCode>S</ram:CategoryCode>\r\n";
                            if (!steuersatz.Equals(""))
                            {
                                zuabschlaege = zuabschlaege + "<ram:ApplicablePercent>" + edi4allmain.k2p(steuersatz, 2) + "</ram:ApplicablePercent>\r\n";
                            }
                            else
                            {
                                zuabschlaege += "<ram:ApplicablePercent>0.00</ram:ApplicablePercent>\r\n";
                            }
                            zuabschlaege += "</ram:CategoryTradeTax>\r\n";
                            zuabschlaege += "</ram:SpecifiedTradeAllowanceCharge>\r\n";
                            // The line total and the tax basis both come from 149. The charge
                            // total comes from 065, or is 0.00 without it. The grand total and the
                            // due amount both come from 145, and the prepaid amount is fixed at
                            // 0.00.
                            summen += "<ram:SpecifiedTradeSettlementMonetarySummation>\r\n";
                            summen = summen + "<ram:LineTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettobetrag, 2) + "</ram:LineTotalAmount>\r\n";
                            if (!frachtbetrag.Equals(""))
                            {
                                summen = summen + "<ram:ChargeTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(frachtbetrag, 2) + "</ram:ChargeTotalAmount>\r\n";
                            }
                            else
                            {
                                summen += "<ram:ChargeTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">0.00</ram:ChargeTotalAmount>\r\n";
                            }
                            if (!rabattsumme.Equals(""))
                            {
                                // The minus sign is placed in front of the k2p text from 150.
                                summen = summen + "<ram:AllowanceTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">-" + edi4allmain.k2p(rabattsumme, 2) + "</ram:AllowanceTotalAmount>\r\n";
                            }
                            else
                            {
                                summen += "<ram:AllowanceTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">0.00</ram:AllowanceTotalAmount>\r\n";
                            }
                            summen = summen + "<ram:TaxBasisTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(nettobetrag, 2) + "</ram:TaxBasisTotalAmount>\r\n";
                            summen = summen + "<ram:TaxTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(steuerbetrag, 2) + "</ram:TaxTotalAmount>\r\n";
                            summen = summen + "<ram:GrandTotalAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(gesamtbetrag, 2) + "</ram:GrandTotalAmount>\r\n";
                            summen += "<ram:TotalPrepaidAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">0.00</ram:TotalPrepaidAmount>\r\n";
                            summen = summen + "<ram:DuePayableAmount currencyID=\"" + WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(gesamtbetrag, 2) + "</ram:DuePayableAmount>\r\n";
                            summen += "</ram:SpecifiedTradeSettlementMonetarySummation>\r\n";
                            // The settlement joins payment means, invoicee, taxes, billing period,
                            // allowance, freight, terms, totals and receivable account in this
                            // order.
                            abrechnung = "<ram:ApplicableSupplyChainTradeSettlement>\r\n" + zahlungsmittel + rechnungsempfaenger + steuern + abrechnungszeitraum + zuabschlaege + frachtkosten + zahlungsbedingungen + summen + debitorenkonto;
                            abrechnung += "</ram:ApplicableSupplyChainTradeSettlement>\r\n";
                            // The header part already contains the closing header tag and the
                            // opened transaction and agreement, so the agreement, delivery,
                            // settlement and items follow inside that transaction.
                            xml.Write(kopf);
                            xml.Write(vereinbarung);
                            xml.Write(lieferung);
                            xml.Write(abrechnung);
                            xml.Write(positionen);
                            // Closes the transaction opened in kopf by 010, 011 or 013, then the
                            // root written by 001.
                            xml.WriteLine("</rsm:SpecifiedSupplyChainTradeTransaction>");
                            xml.WriteLine("</rsm:CrossIndustryDocument>");
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Z1569 " + ex.ToString());
                            // Closing the writer also closes the FileStream under it, which the
                            // rename needs because the file was opened with FileShare.None.
                            xml.Close();
                            fehlerlog("Fehler bei der Konvertierung. Segmentnummer 149 oder 065 fehlt oder ist falsch.");
                            // The name uses currentDir and the same timestamp, even when the
                            // output went to fuktionen.ausgabedat. If the move throws an
                            // IOException, the handler around the output block also returns an
                            // empty string.
                            File.Move(ausgabe, currentDir + "\\FEHLER" + jetzt + ".xml");
                            return "";
                        }
                    }
                    else if (nachrart.Equals("ORDRSP"))
                    {
                        // The order response's header from bestkopf is written first, already
                        // closed by 003.
                        xml.Write(bestkopf);
                        // The transaction's opening tag is written here. The agreement from line
                        // 043 lies inside it.
                        xml.WriteLine("<rsm:CIOHSupplyChainTradeTransaction>");
                        // Then the agreement from 043, the planned delivery from 004, the
                        // settlement from the first 068, and the items from each 082.
                        xml.Write(bestvereinbarung);
                        xml.Write(bestlieferung);
                        xml.Write(bestabrechnung);
                        xml.Write(bestpositionen);
                        xml.WriteLine("</rsm:CIOHSupplyChainTradeTransaction>");
                        xml.WriteLine("</rsm:CrossIndustryOrderResponse>");
                    }
                    else if (nachrart.Equals("DESADV"))
                    {
                        xml.Write(kopf);
                        // The despatch header from 002 and 003 gets the issuer from 043 before it
                        // is closed.
                        xml.Write(avisaussteller);
                        xml.WriteLine("</rsm:HeaderCIDDHExchangedDocument>");
                        xml.WriteLine("<rsm:SpecifiedCIDDHSupplyChainTradeTransaction>");
                        // The agreement holds the seller from 043, the buyer from 028 and the
                        // order reference from 012 and 028; after it come the delivery from 034
                        // and the packages from 084.
                        xml.WriteLine("<ram:ApplicableCIDDHSupplyChainTradeAgreement>");
                        xml.Write(verkaeufer);
                        xml.Write(bestkaeufer);
                        xml.Write(avisbestellung);
                        xml.WriteLine("</ram:ApplicableCIDDHSupplyChainTradeAgreement>");
                        xml.Write(bestlieferung);
                        xml.Write(packstuecke);
                        xml.WriteLine("</rsm:SpecifiedCIDDHSupplyChainTradeTransaction>");
                        xml.WriteLine("</rsm:CrossIndustryDespatchAdvice>");
                    }
                    else if (nachrart.Equals("ORDERS"))
                    {
                        // The order uses the same layout as the order response: header, agreement,
                        // delivery, settlement with the grand total from 145, then the items
                        // written at each 068 and at 145.
                        xml.Write(bestkopf);
                        xml.WriteLine("<rsm:CIOHSupplyChainTradeTransaction>");
                        xml.Write(bestvereinbarung);
                        xml.Write(bestlieferung);
                        xml.Write(bestabrechnung);
                        xml.Write(bestpositionen);
                        xml.WriteLine("</rsm:CIOHSupplyChainTradeTransaction>");
                        xml.WriteLine("</rsm:CrossIndustryOrder>");
                    }
                    else if (nachrart.Equals("QUOTES"))
                    {
                        xml.Write(bestkopf);
                        xml.WriteLine("<rsm:CIQPSupplyChainTradeTransaction>");
                        // The quotation writes the invoicee settlement from 031 before the
                        // agreement from 043, then the items built at each 091. A tab follows the
                        // transaction end tag.
                        xml.Write(bestabrechnung);
                        xml.Write(bestvereinbarung);
                        xml.Write(bestpositionen);
                        xml.WriteLine("</rsm:CIQPSupplyChainTradeTransaction>\t");
                        xml.WriteLine("</rsm:CrossIndustryQuotationProposal>");
                    }
                    // xml.Close also closes fst, so the later Close and Dispose calls find both
                    // already closed. For a type without a body, the file keeps only the
                    // declaration, and its path is still returned.
                    xml.Close();
                    fst.Close();
                    fst.Dispose();
                    xml.Dispose();
                    // ergebnis is the timestamped name or fuktionen.ausgabedat, whichever was
                    // written.
                    ergebnis = ausgabe;
                }
                catch (IOException)
                {
                    // A failure after the file was created leaves it on disk, partly written,
                    // while the caller gets an empty string.
                    ergebnis = "";
                }
            }
            catch (IOException)
            {
                ergebnis = "";
            }
            return ergebnis;
        }

        // Konvertierung des Datumsfeldes in das XML Date Feld
        // Eingabefeld: DATE im Format: dd.mm.yyyy
        // Ausgabefeld: DATE im Format: yyyy-mm-dd
        //

        public static string jmt2xmldat(string dat_in)
        {
            string xmldat = "";
            try
            {
                // Only the first ten characters are read, and the separators at positions 2 and 5
                // are not checked, so a range of two dates joined by ';' gives its start date.
                xmldat = dat_in.Substring(6, 4) + "-" + dat_in.Substring(3, 2) + "-" + dat_in.Substring(0, 2);
            }
            catch (Exception)
            {
                // Text shorter than ten characters makes Substring throw
                // ArgumentOutOfRangeException, and null throws NullReferenceException. Both give
                // 1970-01-01, the same value that 012 treats as the mark of an empty field in
                // dat2jmt's result.
                xmldat = "1970-01-01";
            }
            return xmldat;
        }
    }
}
