/*
 * Turns a line-based text file, where each line starts with a three-character segment code, into a
 * cross-industry invoice XML file and returns the path of that file. start reads the input once
 * from top to bottom. Each segment either keeps a raw value or appends an XML fragment to one of
 * many string buffers. Apart from the XML declaration and root element written at 001, the buffers
 * are written in a fixed order only after the last line, so a segment's inputs must already have
 * been read when it arrives (for example 043 and 044 before 045). Failed checks append to
 * error.log and clear the static ex flag, and a failed run keeps its file under a FEHLER name.
 * jmt2xmldat and zahlmittel are small helpers that reorder a date string and map a payment word to
 * a code.
 */
using System;
using System.IO;
using System.Collections;
using System.Text;
using System.Net;

namespace PDFA3
	{

	/// <summary>
	/// Converts one segment-coded text file into a cross-industry invoice XML. All state lives in
	/// static fields; start resets those one run sets and the next one reads (posara only grows).
	/// </summary>
	internal class asc2zugferd211
    {
		public static string asp = "";
		public static string aspv = "";
		public static string line;
		public static string todox = "normal11";
		public static string spalten;
		/// <summary>
		/// Receives, in read order, the raw values of 071, 082, 086 and 091 lines and the encoded
		/// 072 text, so the data of all positions sits in one flat list without separators.
		/// </summary>
		public static System.Collections.ArrayList posara = new System.Collections.ArrayList();
		public static bool cellborder = false;
		/// <summary>
		/// Message kind taken from the leading word of the 001 line. Most segment handlers write
		/// XML only when it equals INVOIC, and credit notes of every kind also map to INVOIC, with
		/// the subtype kept in nachrart2. An empty value at the end means no 001 line was read, and
		/// the output file is then deleted.
		/// </summary>
		public static string nachrart = "";
		/// <summary>
		/// Invoice subtype chosen at 001. The 002 handler turns it into the document TypeCode and,
		/// for some subtypes, a Name element. It stays empty for the non-invoice message kinds.
		/// </summary>
		public static string nachrart2 = "";
		/// <summary>
		/// True once su028 holds the closing ExchangedDocument tag and the opening
		/// SupplyChainTradeTransaction tag. 013, 068 and 070 test it so that they add this pair
		/// only once, and 010 sets it back to false after it adds a note.
		/// </summary>
		public static bool v010 = false;
		/// <summary>
		/// Overall success flag. Any failed check clears it, and at the end it decides whether
		/// start returns the output path or renames the file to the FEHLER name.
		/// </summary>
		public static bool ex = true;
		/// <summary>
		/// Cleared when the output name in fuktionen.ausgabedat ends in xml. start itself never
		/// sets it back to true.
		/// </summary>
		public static bool pdfa = true;
		public static bool posrabb = false;
		/// <summary>
		/// Set by each 067 line: true for an allowance, whose reason has none of the charge
		/// keywords, and false for a charge. It selects which running total the amount joins.
		/// </summary>
		public static bool rgrabb = false;
		/// <summary>
		/// Continuation flags for brace-delimited multi-line values. While one of them is set, the
		/// loop appends each raw line to a buffer instead of dispatching it, until a line with a
		/// closing brace arrives. klammer belongs to 072, klammer85 to 085, klammer9 to 009 and
		/// klammer10 to 010.
		/// </summary>
		public static bool klammer = false;
		public static bool klammer85 = false;
		public static bool klammer9 = false;
		public static bool klammer10 = false;
		public static bool auszip = false;
		/// <summary>
		/// Each swNNN flag records that segment NNN was read in this run. The checks after the read
		/// loop turn each required segment that is missing into one error.log message.
		/// </summary>
		public static bool sw002 = false;
		public static bool sw003 = false;
		public static bool sw028 = false;
		public static bool sw030 = false;
		public static bool sw045 = false;
		public static bool sw051 = false;
		public static bool sw067 = false;
		public static bool sw068 = false;
		public static bool sw082 = false;
		public static bool sw086 = false;
		public static bool sw091 = false;
		public static bool sw099 = false;
		public static bool sw145 = false;
		public static bool sw149 = false;
		public static bool sw151 = false;
		public static bool sw156 = false;
		public static bool sw157 = false;
		public static bool sw158 = false;
		public static bool sw160 = false;
		/// <summary>
		/// True once the payment-terms block su084 has been built. The first of 065, 068 or a
		/// position-opening 070 builds it, so the payment segments 053 to 057 must come before
		/// those.
		/// </summary>
		public static bool swzb = false;
		public static bool summenblock = false;
		/// <summary>
		/// Unit code taken from the latest 073 line through edi4allmain.mewahl, or C62 when that
		/// returns nothing. It is the unitCode of every BasisQuantity written while a line price is
		/// built.
		/// </summary>
		public static string meinheit = "";
		public static string peinheit = "";
		/// <summary>
		/// Values of 00D lines. While this list holds any entry, the missing-segment messages
		/// collected after the loop are neither logged nor allowed to clear ex. start only adds to
		/// it.
		/// </summary>
		public static System.Collections.ArrayList document = new System.Collections.ArrayList();
		/// <summary>
		/// Reports the encoding that a StreamReader settles on for the file. The reader is created
		/// with byte-order-mark detection turned on, and BodyName of the encoding it detects is
		/// returned. A file without a byte-order mark reports the reader's default, UTF-8. start
		/// does not call it and always reads its input as UTF-8.
		/// </summary>
		public static string GetEncodingTypeAsString(string filePath)
		{
			string encodingType = string.Empty;

			using (StreamReader streamReader = new StreamReader(filePath, true))
			{
				// Peek forces the first read. Detection happens only when data is first read, so
				// without this call CurrentEncoding would still show the default.
				streamReader.Peek();
				encodingType = streamReader.CurrentEncoding.BodyName;
			}

			return encodingType;
		}

		/// <summary>
		/// Reads the segment file line by line. Each line starts with a three-character segment
		/// code. Fragments are collected in string variables and only written out at the end, in
		/// schema order. Returns the output path on success. Returns "" when no 001 segment was
		/// read, when any check set ex to false or the totals could not be converted, or when an
		/// IOException occurs.
		/// </summary>
		public static string start(string currentDir, string data)
        {
			// The flags one file sets and the next one would read start again from their declared values.
			ex = true;
			v010 = swzb = klammer = klammer85 = klammer9 = klammer10 = sw002 = sw003 = sw028 = sw051 = sw067 = sw068 = sw082 = sw086 = sw091 = sw099 = sw145 = sw149 = sw151 = sw156 = sw157 = sw158 = sw160 = false;
			nachrart = nachrart2 = meinheit = "";
			string logfile = currentDir + "\\log\\proto.log";
			try
			{
				int segmentaufruf = 0;
				string belegnummer = "";
				// Timestamp down to hundredths of a second. It names both the default output file
				// and, after a failed run, the FEHLER file.
				string timestamp = System.DateTime.Now.ToString("yyyyMMddHHmmssff");
				// By default the output is "ausgabe" plus the timestamp, in currentDir. A
				// configured fuktionen.ausgabedat that ends in xml replaces it: a value containing
				// a backslash is taken as a full path, and any other value is joined to
				// currentDir. Example: ausgabedat "out.xml" gives currentDir\out.xml.
				string a = currentDir + "\\ausgabe" + timestamp + ".xml";
				if (fuktionen.ausgabedat.EndsWith("xml"))
				{
					if (fuktionen.ausgabedat.Contains("\\"))
					{
						a = fuktionen.ausgabedat;
					}
					else
					{
						a = currentDir + "\\" + fuktionen.ausgabedat;
					}
					pdfa = false;
				}
				// Buffers for one run. Most suNNN strings collect XML fragments for segment NNN or
				// for the block it opens. The other variables keep raw segment values until a
				// later segment needs them. Between the 001 line and the end of the loop nothing
				// is written to the output.
				string nb = "";
				int nachrnr = 0;
				string accountDunning = "";
				// True from a 068 line until the next 070. It tells 070 whether the position is
				// already open or whether 070 must start a new position itself.
				bool posoffen = false;
				// False after a 091 price, or a 160 line, until the line price agreement su101 has
				// been built. 068, 070 and 145 build it only while this is false, so each price is
				// turned into XML once.
				bool preisfertig = true;
				// True after 049 has closed the header delivery block, so that 051 does not close
				// it a second time.
				bool swlieferung = false;
				// True after 034 has opened the header delivery block in su067, so that 049 and
				// 051 do not open it again.
				bool swnameanschr = false;
				// True once a ContractReferencedDocument from 017 is in su032. 027 adds one only
				// while this is still false.
				bool swagb = false;
				// True once a BuyerOrderReferencedDocument for the 011 order number is in su032.
				// 018 and 027 add it only while it is missing.
				bool swbe022 = false;
				string supart = "";
				bool swbeleg = false;
				// Number of the current line item. A 068 with a second field sets it directly;
				// otherwise 068 and 070 count it up. Zero means no position has been opened yet,
				// so there is no previous position to flush.
				int posnr = 0;
				string su078 = "";
				string telefon = "";
				string emailv = "";
				string su028 = "";
				string su076 = "";
				string vereinbarung = "";
				string su042 = "";
				string su107 = "";
				string su064 = "";
				string periode = "";
				string su032 = "";
				string su055 = "";
				string lieferschein = "";
				string su069 = "";
				string kaeuferzusatz = "";
				string su062 = "";
				string su065 = "";
				string su067 = "";
				string buchungskonto = "";
				string verkaeufer = "";
				string su073 = "";
				string su043 = "";
				string su084 = "";
				string su085 = "";
				string su101 = "";
				string su080 = "";
				string sy = "";
				string su083 = "";
				string su114 = "";
				string kopfzusatz = "";
				string su048 = "";
				string zeilensumme = "";
				string su046 = "";
				string su081 = "";
				string skontotext = "";
				string su082 = "";
				string su004 = "";
				string su022 = "";
				string su027 = "";
				string su030 = "";
				string bestellnr = "";
				string lieferscheinnr = "";
				string su017 = "";
				string kaeuferzeile = "";
				string segment029 = "";
				string su063 = "";
				string verkaeuferzeile = "";
				string bankzeile = "";
				string verkaeuferid = "";
				string su075 = "";
				string zahlungstage = "";
				string faelligkeit = "";
				string skontotage = "";
				string skontodatum = "";
				string skontoprozent = "";
				string segment060 = "";
				string zuabschlaggrund = "";
				string segment063 = "";
				string zuabschlagbetrag = "";
				string einzelpreis = "";
				string su033 = "";
				string bestelldatum = "";
				string poslieferschein = "";
				string poslieferzeile = "";
				string posmwst = "";
				string su100 = "";
				string su102 = "";
				string su103 = "";
				string posglobalid = "";
				string artikelnr = "";
				string posean = "";
				string menge = "";
				string su087 = "";
				string lieferscheindatum = "";
				string einheit = "";
				string posbestellnr = "";
				string su052 = "";
				string preiseinheit = "";
				string su021 = "";
				string m085 = "";
				string su145 = "";
				string su148 = "";
				string su149 = "";
				string su150 = "";
				string su151 = "";
				string su156 = "";
				string su157 = "";
				string preisjeeinheit = "";
				string posreferenz = "";
				string su051 = "";
				string su018 = "";
				string lieferzeile = "";
				string su035 = "";
				string su012 = "";
				string su014 = "";
				string su045 = "";
				string su049 = "";
				string freimenge = "";
				string su104 = "";
				string su158 = "";
				string su158kat = "";
				string su158grund = "";
				// Running totals: rbpzsum collects header allowances from 067, skpzsum collects
				// header charges from 067, and rsum collects the tax amounts of all 158 lines for
				// the final tax check.
				double rbpzsum = 0;
				double skpzsum = 0;
				double rsum = 0;
				string basismenge = "";
				string su029 = "";
				string su002 = "";
				string su003 = "";
				string leitwegid = "";
				string su050 = "";
				string su071 = "";
				string su079 = "";
				string txto = "";
				string glaeubigerid = "";
				// Currency used when no 052 line arrives. It appears in the TaxTotalAmount
				// currencyID.
				string waehrung = "EUR";
				// Deposit marker. 072 sets it, and the next 086 uses it and clears it.
				bool pfand = false;
				// Pending message about quantity times price not matching the line total. 091
				// records it, and it is reported only when the next 068 or a 145 arrives. A 103
				// line in between clears it.
				string posfehler = "";
				// Signed sum of the position's 103 amounts: allowances count negative, and charges
				// (reason containing zuschlag) count positive. It is spread over the quantity when
				// the net price is computed, and each 068 resets it.
				double pcostst = 0;

				ArrayList vdoc = new ArrayList();
				ArrayList docv = new ArrayList();
				ArrayList eandoc = new ArrayList();
				ArrayList einheiten = new ArrayList();
				ArrayList mengen = new ArrayList();
				ArrayList posb = new ArrayList();
				ArrayList netto = new ArrayList();

				try
				{
					// The output file is locked with FileShare.None while the run is active. Any
					// other process holding it makes Open throw IOException, which the handler
					// below turns into a return of "".
					System.IO.FileStream fs = System.IO.File.Open(a, System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None);
					// Encoding.UTF8 makes the writer start the file with a UTF-8 byte-order mark.
					System.IO.StreamWriter o1 = new System.IO.StreamWriter(fs, System.Text.Encoding.UTF8);

					// The input is decoded as UTF-8 with byte-order-mark detection turned off. The
					// static line field holds the current line for the whole loop.
					using (StreamReader sr2 = new StreamReader(data, Encoding.UTF8, false))
					{
						while ((line = sr2.ReadLine()) != null)
						{

							// NUL characters become spaces before any segment test, so they never
							// reach segment values or the XML.
							line = line.Replace('\0', ' ');

							// Long Texte
							if (klammer)
							{
								// Continuation of a 072 text. Every raw line is appended with a
								// line break, even one that looks like a segment, until a line
								// contains a closing brace. That line is then rebuilt as a single
								// 072 line carrying the whole text and falls through to the 072
								// handler below.
								su079 = su079 + line + "\r\n";

								if (!line.Contains("}"))
									continue;
								klammer = false;

								line = "072" + su079;
							}

							if (klammer85)
							{
								// For 085 the closing line completes m085 directly: the text is
								// converted, HTML-encoded, and the brace is replaced by a space.
								// The closing line itself then still goes through the dispatch
								// below under its own first three characters.
								txto = txto + line + "\r\n";

								if (!line.Contains("}"))
									continue;
								klammer85 = false;

								m085 = System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(txto)).Replace('}', ' ');

								txto = "";
							}

							// 009 and 010 work like 072: the gathered text comes back as one 009
							// or 010 line. All three share su079 as their buffer, and since an
							// open one swallows every line, only one of them can be open at a
							// time.
							if (klammer9)
							{
								su079 = su079 + line + "\r\n";

								if (!line.Contains("}"))
									continue;
								klammer9 = false;

								line = "009" + su079;
							}

							if (klammer10)
							{
								su079 = su079 + line + "\r\n";

								if (!line.Contains("}"))
									continue;
								klammer10 = false;

								line = "010" + su079;
							}

							// Segments whose code starts with 00 carry run parameters, not invoice
							// content. 00A and 00S set nb, 00C sets accountDunning, 00E and 00R
							// set the document number belegnummer, and 00Z sets the archive
							// password. 00O and 00P are skipped.
							if (line.StartsWith("00A"))
							{
								nb = line.Substring(3).Trim();
							}
							else if (line.StartsWith("00O"))
							{
								continue;
							}
							else if (line.StartsWith("00C"))
							{
								accountDunning = line.Substring(3).Trim();
							}
							else if (line.StartsWith("00D"))
							{
								// Each 00D value is added to the static document list and sets
								// auszip. A non-empty list later keeps the missing-segment errors
								// from being logged.
								document.Add(line.Substring(3).Trim());
								auszip = true;
							}
							else if (line.StartsWith("00E"))
							{
								try
								{
									belegnummer = line.Substring(3).Trim();
								}
								catch (System.Exception)
								{
									belegnummer = "";
								}
							}
							else if (line.StartsWith("00P"))
							{
								continue;
							}
							else if (line.StartsWith("00R"))
							{
								belegnummer = line.Substring(3).Trim();
							}
							else if (line.StartsWith("00S"))
							{
								nb = line.Substring(3).Trim();
							}
							else if (line.StartsWith("00Z"))
							{
								// An empty 00Z value leaves any password already in
								// fuktionen.zippassw untouched. A non-empty value is taken
								// untrimmed.
								if (!line.Substring(3).Equals(""))
									fuktionen.zippassw = line.Substring(3);
							}
							else if (line.StartsWith("001"))
							{
								// The XML declaration is written at once for every 001 line,
								// whatever the message kind. The root element below follows only
								// for invoice kinds. Everything else stays in buffers until after
								// the loop.
								o1.WriteLine("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");

								// The leading word of the 001 text, trimmed and lower-cased,
								// selects the message kind. The branches are tested in order with
								// StartsWith, so the first matching prefix wins. Example:
								// "001Rechnung 5" gives INVOIC with subtype INVOIC, and
								// "001Gutschrift" gives INVOIC with subtype GUTSCHRIFT.
								if (line.Substring(3).Trim().ToLower().StartsWith("rechnung") || line.Substring(3).Trim().ToLower().StartsWith("invoice") || line.Substring(3).Trim().ToLower().StartsWith("invoic"))
								{
									nachrart = "INVOIC";
									nachrnr = 1;
									supart = "4";
									nachrart2 = "INVOIC";
								}
								else if (line.Substring(3).Trim().ToLower().StartsWith("anfrage") || line.Substring(3).Trim().ToLower().StartsWith("request") || line.Substring(3).Trim().ToLower().StartsWith("reqote"))
								{
									nachrart = "REQOTE";
									nachrnr = 2;
									supart = "0";
								}
								else if (line.Substring(3).Trim().ToLower().StartsWith("bestellung") || line.Substring(3).Trim().ToLower().StartsWith("order") || line.Substring(3).Trim().ToLower().StartsWith("orders"))
								{
									nachrart = "ORDERS";
									nachrnr = 3;
									supart = "1";
								}
								else if (line.Substring(3).Trim().ToLower().StartsWith("angebot") || line.Substring(3).Trim().ToLower().StartsWith("offer") || line.Substring(3).Trim().ToLower().StartsWith("quotes"))
								{
									nachrart = "QUOTES";
									nachrnr = 4;
									supart = "2";
								}
								else if (line.Substring(3).Trim().ToLower().StartsWith("auftragsbest") || line.Substring(3).Trim().ToLower().StartsWith("confirmation") || line.Substring(3).Trim().ToLower().StartsWith("ordersp"))
								{
									nachrart = "ORDRSP";
									nachrnr = 5;
									supart = "3";
								}
								else if (line.Substring(3).Trim().ToLower().StartsWith("liefermeldung") || line.Substring(3).Trim().ToLower().StartsWith("despatch") || line.Substring(3).Trim().ToLower().StartsWith("dispatch") || line.Substring(3).Trim().ToLower().StartsWith("desadv"))
								{
									nachrart = "DESADV";
									nachrnr = 6;
									supart = "5";
								}
								else if (line.Substring(3).Trim().ToLower().StartsWith("preisliste") || line.Substring(3).Trim().ToLower().StartsWith("picelist") || line.Substring(3).Trim().ToLower().StartsWith("pricat"))
								{
									nachrart = "PRICAT";
									nachrnr = 7;
									supart = "6";
								}

								else if (line.Substring(3).Trim().ToLower().StartsWith("gutschrift"))
								{
									nachrart = "INVOIC";
									nachrnr = 1;
									supart = "4";
									nachrart2 = "GUTSCHRIFT";
								}

								else if (line.Substring(3).Trim().ToLower().StartsWith("abschlag") || line.Substring(3).Trim().ToLower().StartsWith("abschlagsrechnung"))
								{
									nachrart = "INVOIC";
									nachrnr = 1;
									supart = "4";
									nachrart2 = "ABRECHNUNG";
								}
								else if (line.Substring(3).Trim().ToLower().StartsWith("warengutschrift"))
								{
									nachrart = "INVOIC";
									nachrnr = 1;
									supart = "4";
									nachrart2 = "WARENGUTSCHRIFT";
								}
								else if (line.Substring(3).Trim().ToLower().StartsWith("wertgutschrift"))
								{
									nachrart = "INVOIC";
									nachrnr = 1;
									supart = "4";
									nachrart2 = "WERTGUTSCHRIFT";
								}
								else if (line.Substring(3).Trim().ToLower().StartsWith("frachtgutschrift") || line.Substring(3).Trim().ToLower().StartsWith("self billed"))
								{
									nachrart = "INVOIC";
									nachrnr = 1;
									supart = "4";
									nachrart2 = "FRACHTGUTSCHRIFT";
								}
								else
								{
									// An unrecognised word sets nachrart to the raw text from the
									// third character on. That value is non-empty and is not
									// INVOIC, so only the XML declaration is written.
									nachrart = line.Substring(2);
								}
								if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
								{
									// The root element's namespace set depends on
									// fuktionen.profil. A profile ending in 3 is tested first, and
									// it gets the same set as a profile matching neither test. A
									// profile containing ZUGFERD gets a set without the a prefix
									// and with a different qdt namespace.
									if (fuktionen.profil.ToUpper().EndsWith("3"))
									{
										o1.WriteLine("<rsm:CrossIndustryInvoice xmlns:a=\"urn:un:unece:uncefact:data:standard:QualifiedDataType:100\" xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\" xmlns:qdt=\"urn:un:unece:uncefact:data:standard:QualifiedDataType:10\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100\">");
									}
									else if (fuktionen.profil.ToUpper().Contains("ZUGFERD"))
									{
										o1.WriteLine("<rsm:CrossIndustryInvoice xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\" xmlns:qdt=\"urn:un:unece:uncefact:data:standard:QualifiedDataType:100\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100\">");
									}
									else
										o1.WriteLine("<rsm:CrossIndustryInvoice xmlns:a=\"urn:un:unece:uncefact:data:standard:QualifiedDataType:100\" xmlns:rsm=\"urn:un:unece:uncefact:data:standard:CrossIndustryInvoice:100\" xmlns:qdt=\"urn:un:unece:uncefact:data:standard:QualifiedDataType:10\" xmlns:ram=\"urn:un:unece:uncefact:data:standard:ReusableAggregateBusinessInformationEntity:100\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:udt=\"urn:un:unece:uncefact:data:standard:UnqualifiedDataType:100\">");
									// su028 collects everything that comes before the positions:
									// the document context here, then the ExchangedDocument header
									// from 002, 003 and 010, and the opening of the trade
									// transaction, which 013, 068 or 070 add once.
									su028 = su028 + "<rsm:ExchangedDocumentContext>\r\n";
									if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
									{
										su028 = su028 + "<ram:BusinessProcessSpecifiedDocumentContextParameter>\r\n";
										su028 = su028 + "<ram:ID>urn:fdc:peppol.eu:2017:poacc:billing:01:1.0</ram:ID>\r\n";
										su028 = su028 + "</ram:BusinessProcessSpecifiedDocumentContextParameter>\r\n";
										su028 = su028 + "<ram:GuidelineSpecifiedDocumentContextParameter>\r\n";
									} else
									{
										su028 = su028 + "<ram:BusinessProcessSpecifiedDocumentContextParameter>\r\n";
										su028 = su028 + "<ram:ID>urn:fdc:peppol.eu:2017:poacc:billing:01:1.0</ram:ID>\r\n";
										su028 = su028 + "</ram:BusinessProcessSpecifiedDocumentContextParameter>\r\n";
										su028 = su028 + "<ram:GuidelineSpecifiedDocumentContextParameter>\r\n";
									}
									// Guideline ID rules. Profiles starting with ZUGFERD or ending
									// in 22 get the extended identifier. Other profiles starting
									// with XRECHNUNG get the xrechnung_3.0 identifier. Any other
									// profile gets a guideline element with no ID.
									if (fuktionen.profil.ToUpper().StartsWith("ZUGFERD") || fuktionen.profil.ToUpper().EndsWith("22"))
									{
										su028 = su028 + "<ram:ID>urn:cen.eu:en16931:2017#conformant#urn:factur-x.eu:1p0:extended</ram:ID>\r\n";
									} else if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
									{
										if (fuktionen.profil.ToUpper().EndsWith("22"))
										{
											su028 = su028 + "<ram:ID>urn:cen.eu:en16931:2017#conformant#urn:factur-x.eu:1p0:extended</ram:ID>\r\n";
										} else if (fuktionen.profil.ToUpper().EndsWith("3"))
										{
											su028 = su028 + "<ram:ID>urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0</ram:ID>\r\n";
										} else
										{
											su028 = su028 + "<ram:ID>urn:cen.eu:en16931:2017#compliant#urn:xeinkauf.de:kosit:xrechnung_3.0</ram:ID>\r\n";
										}
									}
									su028 = su028 + "</ram:GuidelineSpecifiedDocumentContextParameter>\r\n";
									su028 = su028 + "</rsm:ExchangedDocumentContext>\r\n";
								}
								segmentaufruf++;
							}
							else if (line.StartsWith("002"))
							{
								// An empty document number is logged and clears ex. sw002 is still
								// set below, so the end check does not report the segment again as
								// missing. The ExchangedDocument opening tag is added only for a
								// non-empty number.
								su002 = line.Substring(3).Trim();

								if (su002.Equals(""))
								{
									// Errors go to error.log in the process's current directory,
									// not in currentDir. Each write opens the file for appending,
									// adds one line and closes it again.
									System.IO.StreamWriter oq = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									oq.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 002 ist leer.");
									oq.Close();
									ex = false;
								}
								else
								{
									swbeleg = true;
									su028 = su028 + "<rsm:ExchangedDocument>\r\n";
									su028 = su028 + "<ram:ID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su002)) + "</ram:ID>\r\n";
									// The subtype from 001 selects the TypeCode. WARENGUTSCHRIFT,
									// WERTGUTSCHRIFT and ABRECHNUNG also get a Name, and the plain
									// invoice gets its Name only outside XRECHNUNG profiles. The
									// non-invoice kinds have an empty subtype and get no TypeCode.
									if (nachrart2.Equals("INVOIC"))
									{
										if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										{
											su028 = su028 + "<ram:Name>RECHNUNG</ram:Name>\r\n";
										}
										su028 = su028 + "<ram:TypeCode>380</ram:TypeCode>\r\n";
									}
									else if (nachrart2.Equals("GUTSCHRIFT"))
									{
										su028 = su028 + "<ram:TypeCode>381</ram:TypeCode>\r\n";
									}
									else if (nachrart2.Equals("WARENGUTSCHRIFT"))
									{
										su028 = su028 + "<ram:Name>WARENGUTSCHRIFT</ram:Name>\r\n";
										su028 = su028 + "<ram:TypeCode>384</ram:TypeCode>\r\n";
									} else if (nachrart2.Equals("WERTGUTSCHRIFT"))
									{
										su028 = su028 + "<ram:Name>WERTGUTSCHRIFT</ram:Name>\r\n";
										su028 = su028 + "<ram:TypeCode>83</ram:TypeCode>\r\n";
									} else if (nachrart2.Equals("ABRECHNUNG"))
									{
										su028 = su028 + "<ram:Name>TEILRECHNUNG</ram:Name>\r\n";
										su028 = su028 + "<ram:TypeCode>326</ram:TypeCode>\r\n";
									} else if (nachrart2.Equals("FRACHTGUTSCHRIFT") || nachrart2.Equals("SELF BILLD INVOICE"))
									{
										su028 = su028 + "<ram:TypeCode>389</ram:TypeCode>\r\n";
									}
								}

								sw002 = true;
							}
							else if (line.StartsWith("003"))
							{
								// The issue date is converted by edi4allmain.dat2jmt and written
								// in format 102. 057 reuses the raw value as the basis date of the
								// cash discount.
								su003 = line.Substring(3).Trim();
								if (su003.Equals(""))
								{
									System.IO.StreamWriter or = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									or.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 003 ist leer.");
									or.Close();
									ex = false;
								}
								else
								{
									if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
									{
										su028 = su028 + "<ram:IssueDateTime>" + "\r\n<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(su003) + "</udt:DateTimeString>" + "\r\n</ram:IssueDateTime>\r\n";
									}
								}

								sw003 = true;
							}
							else if (line.StartsWith("004"))
							{
								// A 004 value may read "start;end", and only the first two fields
								// are used. Without a semicolon the same date serves as both ends.
								// su029 keeps the delivery event for the header delivery block,
								// which 034 or 051 adds. periode feeds the billing period in the
								// header settlement.
								string su004b = "";
								string su004c = "";

								su004 = line.Substring(3).Trim();
								if (line.Contains(";"))
								{
									string[] array3 = line.Substring(3).Trim().Split(new char[] { ';' });
									su004b = edi4allmain.dat2jmt(array3[0]);
									su004c = edi4allmain.dat2jmt(array3[1]);
								}
								else
								{
									su004b = edi4allmain.dat2jmt(su004);
									su004c = su004b;
								}
								su029 = "<ram:ActualDeliverySupplyChainEvent>\r\n";
								su029 = su029 + "<ram:OccurrenceDateTime>" + "\r\n<udt:DateTimeString format=\"102\">" + su004b + "</udt:DateTimeString>" + "\r\n</ram:OccurrenceDateTime>\r\n";
								su029 = su029 + "</ram:ActualDeliverySupplyChainEvent>\r\n";
								if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
								{
									periode = periode + "<ram:BillingSpecifiedPeriod>\r\n";
									periode = periode + "<ram:StartDateTime>" + "\r\n<udt:DateTimeString format=\"102\">" + su004b + "</udt:DateTimeString>" + "\r\n</ram:StartDateTime>\r\n";
									if (!su004c.Equals(""))
									{
										periode = periode + "<ram:EndDateTime>" + "\r\n<udt:DateTimeString format=\"102\">" + su004c + "</udt:DateTimeString>" + "\r\n</ram:EndDateTime>\r\n";
									}
									periode = periode + "</ram:BillingSpecifiedPeriod>\r\n";
								}
							}
							else if (line.StartsWith("007"))
							{
								su022 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("009"))
							{
								// "009{" opens a multi-line payment text. This branch always
								// continues, so the text is taken only after a later line
								// containing a closing brace. A one-line value has its braces
								// turned into spaces and becomes su027, the description used in
								// the payment terms.
								if (line.StartsWith("009{"))
								{
									klammer9 = true;
									su079 = su079 + line.Substring(4) + "\r\n";
									continue;
								}
								string inp9 = line.Substring(3).Trim().Replace('}', ' ').Replace('{', ' ');
								su027 = inp9;
								// su079 is cleared after use so that the next brace text starts
								// empty.
								su079 = "";
							}
							else if (line.StartsWith("010"))
							{
								if (line.StartsWith("010{"))
								{
									klammer10 = true;
									su079 = su079 + line.Substring(4);
									continue;
								}
								string inp10 = line.Substring(3).Trim().Replace('}', ' ').Replace('{', ' ');
								su030 = inp10;
								su079 = "";

								// A non-empty note is appended to su028 as an IncludedNote with
								// subject REG. v010 is cleared here, so the next 013, 068 or 070
								// adds the closing ExchangedDocument and opening transaction tags
								// after this note.
								if (!su030.Equals(""))
								{
									su028 = su028 + "<ram:IncludedNote>\r\n";
									su028 = su028 + "<ram:Content>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su030)) + "</ram:Content>\r\n";
									su028 = su028 + "<ram:SubjectCode>REG</ram:SubjectCode>\r\n";
									su028 = su028 + "</ram:IncludedNote>\r\n";
									v010 = false;
								}
							}
							else if (line.StartsWith("011"))
							{
								// A non-empty order number becomes the buyer order reference in
								// su032 right away and sets swbe022. The fallback in 018 and 027
								// then does not add it again.
								bestellnr = line.Substring(3).Trim();

								if (!bestellnr.Equals(""))
								{
									su032 = su032 + "<ram:BuyerOrderReferencedDocument>\r\n";
									su032 = su032 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(bestellnr)) + "</ram:IssuerAssignedID>\r\n";
									su032 = su032 + "</ram:BuyerOrderReferencedDocument>\r\n";
									swbe022 = true;
								}
							}
							else if (line.StartsWith("012"))
							{
								su012 = edi4allmain.dat2jmt(line.Substring(3).Trim());

								// The result of dat2jmt is compared with the fixed fallback date
								// string. A match is treated as an empty or unreadable 012 and
								// fails the run.
								if (su012.Equals("1970-01-01"))
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 012 ist leer.");
									os.Close();
									ex = false;
								}
							}
							else if (line.StartsWith("013"))
							{
								// The first 013 closes ExchangedDocument and opens the trade
								// transaction in su028. Without a 013, the first position does
								// this instead.
								if (!v010)
								{
									su028 = su028 + "</rsm:ExchangedDocument>\r\n";
									su028 = su028 + "<rsm:SupplyChainTradeTransaction>\r\n";
									v010 = true;
								}

								lieferscheinnr = line.Substring(3).Trim();
								// Outside XRECHNUNG profiles, a non-empty delivery note number
								// goes to the header delivery block as a
								// DeliveryNoteReferencedDocument and is then cleared. XRECHNUNG
								// profiles instead get an AdditionalReferencedDocument with type
								// 916 in su055, which 045 places in the header agreement. That
								// element is written even for an empty number.
								if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG") && !lieferscheinnr.Equals(""))
								{
									lieferschein = lieferschein + "<ram:DeliveryNoteReferencedDocument>\r\n";
									lieferschein = lieferschein + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(lieferscheinnr) + "</ram:IssuerAssignedID>\r\n";
									lieferschein = lieferschein + "</ram:DeliveryNoteReferencedDocument>\r\n";

									lieferscheinnr = "";
								}
								else if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
								{
									su055 = su055 + "<ram:AdditionalReferencedDocument>\r\n";
									su055 = su055 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(lieferscheinnr) + "</ram:IssuerAssignedID>\r\n";
									su055 = su055 + "<ram:TypeCode>916</ram:TypeCode>\r\n";
									su055 = su055 + "</ram:AdditionalReferencedDocument>\r\n";
								}
							}
							else if (line.StartsWith("014"))
							{
								su014 = edi4allmain.dat2jmt(line.Substring(3).Trim());
								if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG") && !lieferscheinnr.Equals(""))
								{
									lieferschein = lieferschein + "<ram:DeliveryNoteReferencedDocument>\r\n";
									lieferschein = lieferschein + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(lieferscheinnr) + "</ram:IssuerAssignedID>\r\n";
									lieferschein = lieferschein + "<ram:FormattedIssueDateTime>\r\n";
									lieferschein = lieferschein + "<qdt:DateTimeString format=\"102\">" + su014 + "</qdt:DateTimeString>\r\n";
									lieferschein = lieferschein + "</ram:FormattedIssueDateTime>\r\n";
									lieferschein = lieferschein + "</ram:DeliveryNoteReferencedDocument>\r\n";
								}
							}
							else if (line.StartsWith("017"))
							{
								su017 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("018"))
							{
								// Before the contract pair is checked, the buyer order reference
								// from 011 is added if it is not in su032 yet.
								if (!swbe022 && !bestellnr.Equals(""))
								{
									su032 = su032 + "<ram:BuyerOrderReferencedDocument>\r\n";
									su032 = su032 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(bestellnr)) + "</ram:IssuerAssignedID>\r\n";
									su032 = su032 + "</ram:BuyerOrderReferencedDocument>\r\n";
									swbe022 = true;
								}

								su018 = edi4allmain.dat2jmt(line.Substring(3).Trim());
								// Contract number (017) and contract date (018) must come
								// together. Both missing is accepted silently, either one alone
								// fails the run, and only both present add a
								// ContractReferencedDocument to su032. An unreadable 018 date
								// counts as missing. Example: 017 "V-12" with an empty 018 logs
								// that 018 may not be empty.
								if (su017.Equals("") && (su018.Equals("1970-01-01") || su018.Equals("")))
								{
								}
								else if (!su017.Equals("") && (su018.Equals("1970-01-01") || su018.Equals("")))
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Bei Angabe von Segmentnummer 017 darf Segmentnummer 018 nicht leer sein.");
									os.Close();
									ex = false;
								}
								else if (su017.Equals("") && (!su018.Equals("1970-01-01") || !su018.Equals("")))
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Bei Angabe von Segmentnummer 018 darf Segmentnummer 017 nicht leer sein.");
									os.Close();
									ex = false;
								}
								else
								{
									su032 = su032 + "<ram:ContractReferencedDocument>\r\n";
									su032 = su032 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(su017) + "</ram:IssuerAssignedID>\r\n";
									su032 = su032 + "</ram:ContractReferencedDocument>\r\n";
									swagb = true;
								}
							}
							else if (line.StartsWith("021"))
							{
								// The seller order reference is put in front of everything already
								// in su032, so in the header agreement it comes before the buyer
								// order and contract references. The value is taken untrimmed.
								string su053a = su032;
								su032 = "<ram:SellerOrderReferencedDocument>\r\n";
								su032 = su032 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(line.Substring(3))) + "</ram:IssuerAssignedID>\r\n";
								su032 = su032 + "</ram:SellerOrderReferencedDocument>\r\n";
								su032 = su032 + su053a;
							}
							else if (line.StartsWith("025"))
							{
								// 025 reads "reference;file". The file path is added to
								// fuktionen.adddoc. For invoices outside XRECHNUNG profiles the
								// reference also gets a URIID of "#ef=" plus the file name without
								// its directory. Example: "LS-7;docs\anhang.pdf" gives URIID
								// "#ef=anhang.pdf".
								string su025a = line.Substring(3);
								string anhang = "";

								if (line.Contains(";"))
								{
									string[] array4 = line.Substring(3).Trim().Split(new char[] { ';' });
									su025a = array4[0];
									anhang = array4[1];
									fuktionen.adddoc.Add(anhang);
								}

								if ((nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT")) && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
								{
									su032 = su032 + "<ram:AdditionalReferencedDocument>\r\n";
									if (!su025a.Equals(""))
									{
										su032 = su032 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su025a)) + "</ram:IssuerAssignedID>\r\n";
									}
									if (!anhang.Equals(""))
										su032 = su032 + "<ram:URIID>" + "#ef=" + System.Net.WebUtility.HtmlEncode(Path.GetFileName(anhang)) + "</ram:URIID>\r\n";
									su032 = su032 + "<ram:TypeCode>916</ram:TypeCode>\r\n";
									su032 = su032 + "</ram:AdditionalReferencedDocument>\r\n";
								}
							}
							else if (line.StartsWith("027"))
							{
								// Before the project is added, 027 makes sure the buyer order and
								// contract references are in su032, in case 011 or 018 did not add
								// them. swbe022 and swagb prevent duplicates.
								if (!swbe022 && !bestellnr.Equals(""))
								{
									su032 = su032 + "<ram:BuyerOrderReferencedDocument>\r\n";
									su032 = su032 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(bestellnr)) + "</ram:IssuerAssignedID>\r\n";
									su032 = su032 + "</ram:BuyerOrderReferencedDocument>\r\n";
									swbe022 = true;
								}

								if (!swagb && !su017.Equals(""))
								{
									su032 = su032 + "<ram:ContractReferencedDocument>\r\n";
									su032 = su032 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(su017) + "</ram:IssuerAssignedID>\r\n";
									su032 = su032 + "</ram:ContractReferencedDocument>\r\n";
									swagb = true;
								}

								if (!line.Substring(3).Trim().Equals(""))
								{
									su032 = su032 + "<ram:SpecifiedProcuringProject>\r\n";
									// A project needs "id;name". Without a semicolon the
									// SpecifiedProcuringProject element is written with no ID and
									// no Name.
									if (line.Contains(";"))
									{
										string[] array5 = line.Substring(3).Trim().Split(new char[] { ';' });
										string su027b = array5[1];
										string text5 = array5[0];
										su032 = su032 + "<ram:ID>" + System.Net.WebUtility.HtmlEncode(text5) + "</ram:ID>\r\n";
										su032 = su032 + "<ram:Name>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su027b)) + "</ram:Name>\r\n";
									}
									su032 = su032 + "</ram:SpecifiedProcuringProject>\r\n";
								}
							}
							else if (line.StartsWith("028"))
							{
								// 028 fields: 0 identifier, 1 name, 2 name addition, 3 street, 4
								// country, 5 postcode, 6 city. With too few fields an
								// IndexOutOfRangeException is raised, which is logged and fails
								// the run.
								kaeuferzeile = line.Substring(3).Trim();
								if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
								{
									string[] array6 = line.Substring(3).Trim().Split(new char[]
									{
										';'
									});

									try
									{
										if (nachrart.Equals("INVOIC") || nachrart.Equals("QUOTES") || nachrart.Equals("GUTSCHRIFT"))
										{
											su062 = su062 + "<ram:BuyerTradeParty>\r\n";
											// An identifier whose encoded form has exactly 13
											// characters is written as a GlobalID with scheme
											// 0088; any other non-empty identifier becomes a plain
											// ID. Example: "1234567890123" becomes a GlobalID,
											// "K1001" an ID.
											if (System.Net.WebUtility.HtmlEncode(array6[0]).Length == 13)
											{
												su062 = su062 + "<ram:GlobalID schemeID=\"0088\">" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array6[0])) + "</ram:GlobalID>\r\n";
											}
											else
											{
												if (!array6[0].Equals(""))
												{
													su062 = su062 + "<ram:ID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array6[0])) + "</ram:ID>\r\n";
												}
											}
											// The encoded identifier is also kept as leitwegid,
											// which 045 uses first as BuyerReference. A field 3 in
											// 044 replaces it.
											leitwegid = System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array6[0]));

											string text5 = fuktionen.oem2ansi(array6[1]);
											if (!array6[2].Equals(""))
											{
												text5 = text5 + " " + fuktionen.oem2ansi(array6[2]);
											}
											su062 = su062 + "<ram:Name>" + System.Net.WebUtility.HtmlEncode(text5) + "</ram:Name>\r\n";
											su062 = su062 + "<ram:PostalTradeAddress>\r\n";
											su062 = su062 + "<ram:PostcodeCode>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array6[5])) + "</ram:PostcodeCode>\r\n";
											su062 = su062 + "<ram:LineOne>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array6[3])) + "</ram:LineOne>\r\n";
											su062 = su062 + "<ram:CityName>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array6[6])) + "</ram:CityName>\r\n";
											// Country "D" becomes DE by appending an E, an empty
											// country becomes DE, and any other value is copied as
											// given. Every address in this method follows the same
											// rule.
											if (array6[4].Equals("D"))
											{
												su062 = su062 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array6[4])) + "E</ram:CountryID>\r\n";
											}
											else if (array6[4].Equals(""))
											{
												su062 = su062 + "<ram:CountryID>DE</ram:CountryID>\r\n";
											}
											else
											{
												su062 = su062 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array6[4])) + "</ram:CountryID>\r\n";
											}

											su062 = su062 + "</ram:PostalTradeAddress>\r\n";
										}
									}
									catch (System.IndexOutOfRangeException)
									{
										System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
										os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Aufbau der Segmentnummer 028 ist falsch, oder komplette Anschrift fehlt.");
										os.Close();
										ex = false;
									}
								}

								sw028 = true;
							}
							else if (line.StartsWith("029"))
							{
								segment029 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("030"))
							{
								// 030 uses field 0 as tax number, field 2 as phone and field 4 as
								// e-mail. With fewer than five fields the error is logged and the
								// run fails. Its output goes into su062, so 030 must come after
								// 028 and before 045.
								sw030 = true;

								if (line.Contains(";"))
								{
									try
									{
										string[] array7 = line.Substring(3).Trim().Split(new char[] { ';' });
										su078 = array7[0];
										telefon = array7[2];
										if (!array7[4].Equals(""))
										{
											su062 = su062 + "<ram:URIUniversalCommunication>\r\n";
											su062 = su062 + "<ram:URIID schemeID=\"EM\">" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array7[4].Replace('\0', ' '))) + "</ram:URIID>\r\n";
											su062 = su062 + "</ram:URIUniversalCommunication>\r\n";
										}
									}
									catch (System.Exception)
									{
										System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
										os.WriteLine(System.DateTime.Now.ToString() + ": Anprechpartner, Telefon oder EMail-Adresse fehlen unter Segmentnummer 030.");
										os.Close();
										ex = false;
									}
								}
								else
								{
									su078 = line.Substring(3).Trim();
								}
								if (!su078.Equals(""))
								{
									// A tax number containing "/" is written as an ID with scheme
									// FC directly in the party. Any other tax number goes into a
									// SpecifiedTaxRegistration with scheme VA. Example:
									// "12/345/67890" gives FC, "DE123456789" gives VA.
									if (su078.Contains("/"))
									{
										su062 = su062 + "<ram:ID schemeID=\"FC\">" + System.Net.WebUtility.HtmlEncode(su078.Trim()) + "</ram:ID>\r\n";
									}
									else
									{
										su062 = su062 + "<ram:SpecifiedTaxRegistration>\r\n";
										su062 = su062 + "<ram:ID schemeID=\"VA\">" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su078.Trim())) + "</ram:ID>\r\n";
										su062 = su062 + "</ram:SpecifiedTaxRegistration>\r\n";
									}
								}
							}
							else if (line.StartsWith("031"))
							{
								// 031 is only stored here. 034 turns it into the invoicee party,
								// so 031 must come before 034.
								su063 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("032"))
							{
								continue;
							}
							else if (line.StartsWith("034"))
							{
								string[] array8 = null;

								// The invoicee block uses the 028 field layout but always writes
								// field 0 as a GlobalID. XRECHNUNG profiles discard the block
								// afterwards. su065 is placed in the header settlement.
								if (!su063.Equals(""))
								{
									string[] array7 = su063.Split(new char[]
									{
								';'
									});
									try
									{
										if (!su063.Equals(""))
										{
											su065 = su065 + "<ram:InvoiceeTradeParty>\r\n";
											su065 = su065 + "<ram:GlobalID schemeID=\"0088\">" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array7[0])) + "</ram:GlobalID>\r\n";
											su065 = su065 + "<ram:Name>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array7[1])) + "</ram:Name>\r\n";
											su065 = su065 + "<ram:PostalTradeAddress>\r\n";
											su065 = su065 + "<ram:PostcodeCode>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array7[5])) + "</ram:PostcodeCode>\r\n";
											su065 = su065 + "<ram:LineOne>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array7[3])) + "</ram:LineOne>\r\n";
											su065 = su065 + "<ram:CityName>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array7[6])) + "</ram:CityName>\r\n";
											if (array7[4].Equals("D"))
											{
												su065 = su065 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array7[4])) + "E</ram:CountryID>\r\n";
											}
											else if (array7[4].Equals(""))
											{
												su065 = su065 + "<ram:CountryID>DE</ram:CountryID>\r\n";
											}
											else
											{
												su065 = su065 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array7[4])) + "</ram:CountryID>\r\n";
											}
											su065 = su065 + "</ram:PostalTradeAddress>\r\n";
											su065 = su065 + "</ram:InvoiceeTradeParty>\r\n";
										}
									}
									catch (System.IndexOutOfRangeException)
									{
										System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
										os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 031 ist falsch aufgebaut.");
										os.Close();
										ex = false;
									}

									if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										su065 = "";
								}

								// 034 opens the header delivery block in su067 with a
								// ShipToTradeParty in the 028 layout. Name and name addition are
								// joined without a space, and the addition is dropped for
								// XRECHNUNG profiles and for profiles ending in 22. The 004
								// delivery event is appended after the party, so 004 must come
								// first.
								lieferzeile = line.Substring(3).Trim();
								array8 = line.Substring(3).Trim().Split(new char[] { ';' });
								try
								{
									if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
									{
										su067 = su067 + "<ram:ApplicableHeaderTradeDelivery>\r\n";
										su067 = su067 + "<ram:ShipToTradeParty>\r\n";

										if (System.Net.WebUtility.HtmlEncode(array8[0]).Length == 13)
										{
											su067 = su067 + "<ram:GlobalID schemeID=\"0088\">" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array8[0])) + "</ram:GlobalID>\r\n";
										}
										else
										{
											if (!array8[0].Equals(""))
											{
												su067 = su067 + "<ram:ID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array8[0])) + "</ram:ID>\r\n";
											}
										}

										string text3 = fuktionen.oem2ansi(array8[1]);
										if (!array8[2].Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG") && !fuktionen.profil.ToUpper().EndsWith("22"))
										{
											text3 += fuktionen.oem2ansi(array8[2]);
										}
										su067 = su067 + "<ram:Name>" + System.Net.WebUtility.HtmlEncode(text3) + "</ram:Name>\r\n";
										su067 = su067 + "<ram:PostalTradeAddress>\r\n";
										su067 = su067 + "<ram:PostcodeCode>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array8[5])) + "</ram:PostcodeCode>\r\n";
										su067 = su067 + "<ram:LineOne>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array8[3])) + "</ram:LineOne>\r\n";
										su067 = su067 + "<ram:CityName>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array8[6])) + "</ram:CityName>\r\n";
										if (array8[4].Equals("D"))
										{
											su067 = su067 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array8[4])) + "E</ram:CountryID>\r\n";
										}
										else if (array8[4].Equals(""))
										{
											su067 = su067 + "<ram:CountryID>DE</ram:CountryID>\r\n";
										}
										else
										{
											su067 = su067 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array8[4])) + "</ram:CountryID>\r\n";
										}
										su067 = su067 + "</ram:PostalTradeAddress>\r\n";
										su067 = su067 + "</ram:ShipToTradeParty>\r\n";
									}

									if (!su029.Equals(""))
										su067 = su067 + su029;
									// swnameanschr tells 049 and 051 that su067 already holds the
									// opening delivery tag.
									swnameanschr = true;
								}
								catch (System.IndexOutOfRangeException)
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 034 ist aufgebaut, oder komplette Anschrift fehlt.");
									os.Close();
									ex = false;
								}
							}
							else if (line.StartsWith("035"))
							{
								// A non-empty 035 becomes a receivable accounting account, placed
								// at the very end of the header settlement.
								su035 = line.Substring(3).Trim();
								if (!su035.Equals(""))
								{
									buchungskonto = buchungskonto + "<ram:ReceivableSpecifiedTradeAccountingAccount>\r\n";
									buchungskonto = buchungskonto + "<ram:ID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(line.Substring(3).Trim())) + "</ram:ID>\r\n";
									buchungskonto = buchungskonto + "</ram:ReceivableSpecifiedTradeAccountingAccount>\r\n";
								}
							}
							else if (line.StartsWith("043"))
							{
								// For invoices 043 is only stored. 045 splits it into the seller's
								// identity and address, so 043 must come before 045.
								if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
								{
									verkaeuferzeile = line.Substring(3).Trim();
								}
							}
							else if (line.StartsWith("044"))
							{
								// 044 fields: 0 seller ID, 1 IBAN or card number, 2 BIC or
								// cardholder, 3 leitwegid, 4 payment word, 5 mandate ID, 6
								// creditor ID. All fields after field 0 are optional, and each is
								// read inside its own guard. 052 splits bankzeile again to write
								// the payment means.
								bankzeile = line.Substring(3).Trim();
								string[] array9 = line.Substring(3).Trim().Split(new char[]
								{
								';'
								});
								verkaeuferid = array9[0];
								try
								{
									// A field 3 in 044 replaces the leitwegid taken from 028, even
									// when that field is empty. Without field 3 the 028 value
									// stays, and XRECHNUNG profiles only log a warning without
									// failing the run.
									leitwegid = System.Net.WebUtility.HtmlEncode(array9[3]);
								}
								catch (System.Exception)
								{
									if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
									{
										System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
										os.WriteLine(System.DateTime.Now.ToString() + ": Warnung, bei Übertragungen an Behörden ist die Leitweg-ID ein Pflichtfeld (Segmentnummer 44).");
										os.Close();
									}
								}
								try
								{
									// A missing field 4 gives payment code 30, the same code
									// zahlmittel returns for an unrecognised word.
									su071 = zahlmittel(array9[4]);
								}
								catch (System.Exception)
								{
									su071 = "30";
								}
								try
								{
									su050 = array9[5];
								}
								catch (System.Exception)
								{
								}
								try
								{
									glaeubigerid = array9[6];
								}
								catch (System.Exception)
								{
								}
							}
							else if (line.StartsWith("045"))
							{
								// 045 fields: 0 seller tax number, 1 contact person, 2 phone, 4
								// e-mail. 045 assembles the whole seller party and then the
								// complete header agreement, so 011, 017/018, 021, 025, 027, 028,
								// 030, 043 and 044 must all come before it.
								su045 = line.Substring(3).Trim();
								string firma = "";
								string gln = "";
								string plz = "";
								string ort = "";
								string strasse = "";
								string land = "";
								string ansprechpartner = "";
								// The telephone is this line's alone, not the buyer's from 030.
								telefon = "";
								if (line.Contains(";"))
								{
									try
									{
										string[] array5 = line.Substring(3).Trim().Split(new char[] { ';' });
										ansprechpartner = array5[1];
										su078 = array5[0];
										telefon = array5[2];
										if (!array5[4].Equals(""))
										{
											emailv = System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array5[4]));
										}
									}
									catch (System.Exception)
									{
										System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
										os.WriteLine(System.DateTime.Now.ToString() + ": Anprechpartner, Telefon oder EMail-Adresse fehlen unter Segmentnummer 045.");
										os.Close();
										ex = false;
									}
								}
								else
								{
									su078 = line.Substring(3).Trim();
									// A 045 without semicolons is taken whole as the tax number.
									// XRECHNUNG profiles then fail the run because the contact
									// data is missing.
									if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
									{
										System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
										os.WriteLine(System.DateTime.Now.ToString() + ": Anprechpartner, Telefon und EMail-Adresse sind Pflichtfelder und fehlen unter Segmentnummer 045.");
										os.Close();
										ex = false;
									}
								}
								try
								{
									if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
									{
										// verkaeuferzeile from 043 uses the 028 layout. Without a
										// 043 line it is empty and splits into a single field, so
										// reading field 1 jumps to the 043 error message.
										string[] parameter = verkaeuferzeile.Split(new char[] { ';' });
										try
										{
											gln = parameter[0];
											firma = parameter[1];
											plz = parameter[5];
											ort = parameter[6];
											strasse = parameter[3];
											land = parameter[4];
											if (land.Equals(""))
											{
												land = "DE";
											}

											// BuyerReference takes leitwegid first and then the
											// 043 identifier. For XRECHNUNG profiles, having
											// neither is logged but does not fail the run.
											if (!leitwegid.Equals(""))
											{
												verkaeufer = verkaeufer + "<ram:BuyerReference>" + leitwegid + "</ram:BuyerReference>\r\n";
											}
											else if (!gln.Equals(""))
											{
												verkaeufer = verkaeufer + "<ram:BuyerReference>" + System.Net.WebUtility.HtmlEncode(gln) + "</ram:BuyerReference>\r\n";
											}
											else if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
											{
												System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
												os.WriteLine(System.DateTime.Now.ToString() + ": Fehler in der ASCII-Datei: Entweder GLN / Kundennummer (043-1) oder (bei Übertragungen an Behörden) die Leitweg-ID (Segmentnummer 044) fehlen.");
												os.Close();
											}
											// The seller ID comes from 044 field 0. The 043
											// identifier is added as a GlobalID when it has 13
											// characters, and as a plain ID only when 044 gave no
											// ID.
											verkaeufer = verkaeufer + "<ram:SellerTradeParty>\r\n";
											if (!verkaeuferid.Equals(""))
											{
												verkaeufer = verkaeufer + "<ram:ID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(verkaeuferid)) + "</ram:ID>\r\n";
											}
											if (System.Net.WebUtility.HtmlEncode(parameter[0]).Length == 13)
											{
												verkaeufer = verkaeufer + "<ram:GlobalID schemeID=\"0088\">" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(parameter[0])) + "</ram:GlobalID>\r\n";
											}
											else if (!parameter[0].Equals("") && verkaeuferid.Equals(""))
											{
												verkaeufer = verkaeufer + "<ram:ID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(parameter[0])) + "</ram:ID>\r\n";
											}
											verkaeufer = verkaeufer + "<ram:Name>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(firma)) + "</ram:Name>\r\n";
											verkaeufer = verkaeufer + "<ram:DefinedTradeContact>\r\n";
											// Contact checks: XRECHNUNG profiles with an empty 043
											// name fail, and otherwise a missing contact person
											// fails. A phone with at least three characters and an
											// e-mail are also required, or the run fails. The
											// contact element is still written without the missing
											// parts.
											if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG") && parameter[1].Equals(""))
											{
												System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
												os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Adressangaben unter 043 oder 045 falsch!");
												os.Close();
												ex = false;
											}
											else if (ansprechpartner.Equals(""))
											{
												System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
												os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Ansprechpartner unter 045 fehlt!");
												os.Close();
												ex = false;
											}
											else
											{
												verkaeufer = verkaeufer + "<ram:PersonName>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(ansprechpartner)) + "</ram:PersonName>\r\n";
											}
											if (!parameter[2].Equals(""))
											{
												verkaeufer = verkaeufer + "<ram:DepartmentName>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(parameter[2])) + "</ram:DepartmentName>\r\n";
											}
											if (!telefon.Equals(""))
											{
												if (telefon.Length < 3)
												{
													System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
													os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Die Telefonnummer muss über mindestens 3 Ziffern verfügen");
													os.Close();
													ex = false;
												}
												else
												{
													verkaeufer = verkaeufer + "<ram:TelephoneUniversalCommunication>\r\n";
													verkaeufer = verkaeufer + "<ram:CompleteNumber>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(telefon)) + "</ram:CompleteNumber>\r\n";
													verkaeufer = verkaeufer + "</ram:TelephoneUniversalCommunication>\r\n";
												}
											}
											else
											{
												System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
												os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Die Pflichtangabe Telefonnummer fehlt unter 045!");
												os.Close();
												ex = false;
											}
											if (!emailv.Equals(""))
											{
												verkaeufer = verkaeufer + "<ram:EmailURIUniversalCommunication>\r\n";
												verkaeufer = verkaeufer + "<ram:URIID>" + emailv.Trim() + "</ram:URIID>\r\n";
												verkaeufer = verkaeufer + "</ram:EmailURIUniversalCommunication>\r\n";
											}
											else
											{
												System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
												os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Die Pflichtangabe E-Mail-Adresse fehlt unter 045!");
												os.Close();
												ex = false;
											}
											verkaeufer = verkaeufer + "</ram:DefinedTradeContact>\r\n";
											verkaeufer = verkaeufer + "<ram:PostalTradeAddress>\r\n";
											verkaeufer = verkaeufer + "<ram:PostcodeCode>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(plz)) + "</ram:PostcodeCode>\r\n";
											verkaeufer = verkaeufer + "<ram:LineOne>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(strasse)) + "</ram:LineOne>\r\n";
											verkaeufer = verkaeufer + "<ram:CityName>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(ort)) + "</ram:CityName>\r\n";
											if (land.Equals("D"))
											{
												verkaeufer = verkaeufer + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(land)) + "E</ram:CountryID>\r\n";
											}
											else if (land.Equals(""))
											{
												verkaeufer = verkaeufer + "<ram:CountryID>DE</ram:CountryID>\r\n";
											}
											else
											{
												verkaeufer = verkaeufer + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(land)) + "</ram:CountryID>\r\n";
											}
											verkaeufer = verkaeufer + "</ram:PostalTradeAddress>\r\n";
											if (!emailv.Equals(""))
											{
												verkaeufer = verkaeufer + "<ram:URIUniversalCommunication>\r\n";
												verkaeufer = verkaeufer + "<ram:URIID schemeID=\"EM\">" + emailv + "</ram:URIID>\r\n";
												verkaeufer = verkaeufer + "</ram:URIUniversalCommunication>\r\n";
											}
											// Here the tax number from 045 always goes inside
											// SpecifiedTaxRegistration: scheme FC for a number
											// containing "/", VA otherwise.
											verkaeufer = verkaeufer + "<ram:SpecifiedTaxRegistration>\r\n";
											if (su078.Contains("/"))
											{
												verkaeufer = verkaeufer + "<ram:ID schemeID=\"FC\">" + System.Net.WebUtility.HtmlEncode(su078.Trim()) + "</ram:ID>\r\n";
											}
											else
											{
												verkaeufer = verkaeufer + "<ram:ID schemeID=\"VA\">" + System.Net.WebUtility.HtmlEncode(su078.Trim()) + "</ram:ID>\r\n";
											}
											verkaeufer = verkaeufer + "</ram:SpecifiedTaxRegistration>\r\n";
											verkaeufer = verkaeufer + "</ram:SellerTradeParty>\r\n";
											// Header agreement order: seller; buyer from su062,
											// with its closing tag added here; kaeuferzusatz; the
											// references in su032; the XRECHNUNG delivery
											// references in su055.
											vereinbarung = vereinbarung + "<ram:ApplicableHeaderTradeAgreement>\r\n";
											vereinbarung = vereinbarung + verkaeufer + su062 + "</ram:BuyerTradeParty>\r\n" + kaeuferzusatz + su032 + su055;
											vereinbarung = vereinbarung + "</ram:ApplicableHeaderTradeAgreement>\r\n";
										}
										catch (System.IndexOutOfRangeException)
										{
											System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
											os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 043 ist falsch aufgebaut.");
											os.Close();
											ex = false;
										}
									}
								}
								catch (System.IndexOutOfRangeException)
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 045 ist falsch aufgebaut.");
									os.Close();
									ex = false;
								}
							}
							else if (line.StartsWith("049"))
							{
								// 049 uses the 028 layout, except that LineOne repeats field 2 and
								// LineTwo holds field 3. Whether the value is empty or not, 049
								// then closes the header delivery block: su067 (ship-to and
								// delivery event), ship-from, su069 and the delivery note
								// references go into su042.
								su049 = line.Substring(3).Trim();
								string[] array10 = line.Substring(3).Trim().Split(new char[]
								{
								';'
								});
								if (line.Substring(3).Trim().Length > 0)
								{
									su073 = su073 + "<ram:ShipFromTradeParty>\r\n";
									su073 = su073 + "<ram:GlobalID schemeID=\"0088\">" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array10[0])) + "</ram:GlobalID>\r\n";

									string text5 = fuktionen.oem2ansi(array10[1]);
									if (!array10[2].Equals(""))
									{
										text5 = text5 + " " + fuktionen.oem2ansi(array10[2]);
									}
									su073 = su073 + "<ram:Name>" + System.Net.WebUtility.HtmlEncode(text5) + "</ram:Name>\r\n";
									su073 = su073 + "<ram:PostalTradeAddress>\r\n";
									su073 = su073 + "<ram:PostcodeCode>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array10[5])) + "</ram:PostcodeCode>\r\n";
									su073 = su073 + "<ram:LineOne>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array10[2])) + "</ram:LineOne>\r\n";
									su073 = su073 + "<ram:LineTwo>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array10[3])) + "</ram:LineTwo>\r\n";
									su073 = su073 + "<ram:CityName>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array10[6])) + "</ram:CityName>\r\n";
									if (array10[4].Equals("D"))
									{
										su073 = su073 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array10[4])) + "E</ram:CountryID>\r\n";
									}
									else if (array10[4].Equals(""))
									{
										su073 = su073 + "<ram:CountryID>DE</ram:CountryID>\r\n";
									}
									else
									{
										su073 = su073 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array10[4])) + "</ram:CountryID>\r\n";
									}
									su073 = su073 + "</ram:PostalTradeAddress>\r\n";
									su073 = su073 + "</ram:ShipFromTradeParty>\r\n";
								}
								// Without a 034 the block is opened here. On this path the 004
								// delivery event is not included, unlike the 051 path.
								if (!swnameanschr)
								{
									su042 = su042 + "<ram:ApplicableHeaderTradeDelivery>\r\n";
								}
								su042 = su042 + su067 + su073 + su069 + lieferschein;
								su042 = su042 + "</ram:ApplicableHeaderTradeDelivery>\r\n";
								swlieferung = true;
							}
							else if (line.StartsWith("050"))
							{
								su075 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("051"))
							{
								// 051 stores the header tax rate used in the final tax check. When
								// 049 did not close the delivery block, 051 closes it, and it adds
								// the 004 delivery event when no 034 opened the block.
								su051 = line.Substring(3).Trim();

								if (!swlieferung)
								{
									if (!swnameanschr)
									{
										su042 = su042 + "<ram:ApplicableHeaderTradeDelivery>\r\n";
										su042 = su042 + su029;
									}
									su042 = su042 + su067 + su073 + su069 + lieferschein;
									su042 = su042 + "</ram:ApplicableHeaderTradeDelivery>\r\n";
								}

								sw051 = true;
							}
							else if (line.StartsWith("052"))
							{
								// 052 sets the currency. For invoices it also writes the currency
								// code and the payment means into su043 and su046, using the
								// payment code and bank fields stored by 044, so 044 must come
								// first.
								waehrung = line.Substring(3).Trim();
								if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
								{
									// A creditor ID is written only for payment code 49.
									if (!glaeubigerid.Equals("") && su071.Equals("49"))
									{
										su043 = su043 + "<ram:CreditorReferenceID>" + System.Net.WebUtility.HtmlEncode(glaeubigerid) + "</ram:CreditorReferenceID>\r\n";
									}
									su043 = su043 + "<ram:InvoiceCurrencyCode>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(waehrung)) + "</ram:InvoiceCurrencyCode>\r\n";
									string[] array11 = bankzeile.Split(new char[]
									{
									';'
									});
									try
									{
										if (!su071.Equals(""))
										{
											su046 = su046 + "<ram:SpecifiedTradeSettlementPaymentMeans>\r\n";
											try
											{
												su046 = su046 + "<ram:TypeCode>" + su071 + "</ram:TypeCode>\r\n";
											}
											catch (System.Exception)
											{
												su046 = su046 + "<ram:TypeCode>30</ram:TypeCode>\r\n";
											}
											// Code 49 writes field 1 as the payer's IBAN. Code 48
											// writes a card with its number and holder. Any other
											// code writes field 1 as the payee's IBAN. Field 2 is
											// then written as BIC in every case.
											if (su071.Equals("49"))
											{
												su046 = su046 + "<ram:PayerPartyDebtorFinancialAccount>\r\n";
												su046 = su046 + "<ram:IBANID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array11[1])) + "</ram:IBANID>\r\n";
												su046 = su046 + "</ram:PayerPartyDebtorFinancialAccount>\r\n";
											}
											else if (su071.Equals("48"))
											{
												su046 = su046 + "<ram:ApplicableTradeSettlementFinancialCard>\r\n";
												su046 = su046 + "<ram:ID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array11[1])) + "</ram:ID>\r\n";
												su046 = su046 + "<ram:CardholderName>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array11[2])) + "</ram:CardholderName>\r\n";
												su046 = su046 + "</ram:ApplicableTradeSettlementFinancialCard>\r\n";
											}
											else
											{
												su046 = su046 + "<ram:PayeePartyCreditorFinancialAccount>\r\n";
												su046 = su046 + "<ram:IBANID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array11[1])) + "</ram:IBANID>\r\n";
												su046 = su046 + "</ram:PayeePartyCreditorFinancialAccount>\r\n";
											}
											su046 = su046 + "<ram:PayeeSpecifiedCreditorFinancialInstitution>\r\n";
											su046 = su046 + "<ram:BICID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array11[2])) + "</ram:BICID>\r\n";
											su046 = su046 + "</ram:PayeeSpecifiedCreditorFinancialInstitution>\r\n";
											su046 = su046 + "</ram:SpecifiedTradeSettlementPaymentMeans>\r\n";
										}
										else
										{
											System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
											os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Es muss eine Zahlungsweise (Bankinformationen) in Segmentnummer 044 angegeben werdem.");
											os.Close();
											ex = false;
										}
									}
									catch (System.IndexOutOfRangeException)
									{
										System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
										os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 044 ist falsch aufgebaut.");
										os.Close();
										ex = false;
									}
								}
							}
							else if (line.StartsWith("053"))
							{
								// Payment days, used only in the second discount line that 057
								// builds.
								zahlungstage = line.Substring(3).Trim();
							}
							else if (line.StartsWith("054"))
							{
								// 054 sets the due date. su081 gets the 009 payment text and the
								// date, and for payment code 49 su082 gets the 044 mandate ID. The
								// payment terms built at 065, 068 or 070 use both.
								faelligkeit = line.Substring(3).Trim();
								su081 = su081 + "<ram:Description>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su027)) + "</ram:Description>\r\n";
								su081 = su081 + "<ram:DueDateDateTime>" + "\r\n<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(faelligkeit) + "</udt:DateTimeString>" + "\r\n</ram:DueDateDateTime>\r\n";
								if (su071.Equals("49"))
								{
									su082 = su082 + "<ram:DirectDebitMandateID>" + System.Net.WebUtility.HtmlEncode(su050) + "</ram:DirectDebitMandateID>\r\n";
								}
							}
							else if (line.StartsWith("055"))
							{
								skontotage = line.Substring(3).Trim();
							}
							else if (line.StartsWith("056"))
							{
								skontodatum = line.Substring(3).Trim();
							}
							else if (line.StartsWith("057"))
							{
								// The discount is processed only after a 054 due date, and only
								// when 055 gave discount days. XRECHNUNG profiles get a coded
								// description: with 14 days, 2 percent and 30 payment days it
								// reads "#SKONTO#TAGE=14#PROZENT=", the k2p form of 2 and "#",
								// then a line break and "#SKONTO#TAGE=30#PROZENT=0.00#". Other
								// profiles keep the 009 text and get
								// ApplicableTradePaymentDiscountTerms with the 003 date as basis.
								if (!faelligkeit.Equals(""))
								{
									skontoprozent = line.Substring(3).Trim();

									string su201 = "#SKONTO#TAGE=" + skontotage + "#PROZENT=" + edi4allmain.k2p(skontoprozent, 2) + "#\r\n";
									su201 = su201 + "#SKONTO#TAGE=" + zahlungstage + "#PROZENT=0.00#\r\n";

									if (!skontotage.Equals(""))
									{
										if (fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
											skontotext = skontotext + "<ram:Description>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su201)) + "</ram:Description>\r\n";
										else
											skontotext = skontotext + "<ram:Description>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su027)) + "</ram:Description>\r\n";
										// The 056 date becomes the due date of these payment
										// terms, so 056 must come before 057.
										skontotext = skontotext + "<ram:DueDateDateTime>" + "\r\n<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(skontodatum) + "</udt:DateTimeString>" + "\r\n</ram:DueDateDateTime>\r\n";
										skontotext = skontotext + su082;
										if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										{
											skontotext = skontotext + "<ram:ApplicableTradePaymentDiscountTerms>\r\n";
											skontotext = skontotext + "<ram:BasisDateTime>" + "\r\n<udt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(su003) + "</udt:DateTimeString>" + "\r\n</ram:BasisDateTime>\r\n";
											skontotext = skontotext + "<ram:BasisPeriodMeasure unitCode=\"DAY\">" + System.Net.WebUtility.HtmlEncode(skontotage) + "</ram:BasisPeriodMeasure>\r\n";
											skontotext = skontotext + "<ram:CalculationPercent>" + edi4allmain.k2p(line.Substring(3).Trim(), 2) + "</ram:CalculationPercent>\r\n";
											skontotext = skontotext + "</ram:ApplicableTradePaymentDiscountTerms>\r\n";
										}

									}
								}
							}
							else if (line.StartsWith("060"))
							{
								segment060 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("061"))
							{
								// Reason text of the header allowance or charge. 067 tests it
								// against a list of keywords.
								zuabschlaggrund = line.Substring(3).Trim();
							}
							else if (line.StartsWith("063"))
							{
								segment063 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("065"))
							{
								// The first 065 (or 068) builds the payment terms. With a 056
								// discount date it uses the discount text from 057; otherwise,
								// with a 054 due date, su081 and su082; otherwise only the 009
								// text. swzb keeps later segments from building a second block.
								if (!swzb)
								{
									if (!skontodatum.Equals(""))
									{
										su084 = su084 + "<ram:SpecifiedTradePaymentTerms>\r\n";
										su084 = su084 + skontotext;
										su084 = su084 + "</ram:SpecifiedTradePaymentTerms>\r\n";
										swzb = true;
									}
									else if (!faelligkeit.Equals(""))
									{
										su084 = su084 + "<ram:SpecifiedTradePaymentTerms>\r\n";
										su084 = su084 + su081 + su082;
										su084 = su084 + "</ram:SpecifiedTradePaymentTerms>\r\n";
										swzb = true;

									}
									else
									{
										su084 = su084 + "<ram:SpecifiedTradePaymentTerms>\r\n";
										su084 = su084 + "<ram:Description>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su027)) + "</ram:Description>\r\n";
										su084 = su084 + "</ram:SpecifiedTradePaymentTerms>\r\n";
										swzb = true;
									}
								}
								// The 065 value is the allowance or charge amount that the next
								// 067 writes.
								zuabschlagbetrag = line.Substring(3).Trim();
							}
							else if (line.StartsWith("067"))
							{
								// 067 reads "rate;category", with category S by default. It writes
								// one header SpecifiedTradeAllowanceCharge from the 061 reason and
								// the 065 amount.
								su021 = line.Substring(3).Trim();
								string su021s = "S";
								if (line.Contains(";"))
								{
									string[] array5 = line.Substring(3).Trim().Split(new char[] { ';' });
									su021 = array5[0];
									su021s = array5[1];
								}
								su085 = su085 + "<ram:SpecifiedTradeAllowanceCharge>\r\n";
								su085 = su085 + "<ram:ChargeIndicator>\r\n";
								// A reason containing any of the listed words (checked in lower
								// case) makes the entry a charge, added to skpzsum for
								// ChargeTotalAmount. Any other reason makes it an allowance, added
								// to rbpzsum for AllowanceTotalAmount. Example: reason
								// "Frachtkosten" with amount 12.50 is a charge.
								if (zuabschlaggrund.ToLower().Contains("fracht") || zuabschlaggrund.ToLower().Contains("zuschlag") || zuabschlaggrund.ToLower().Contains("versicherung") || zuabschlaggrund.ToLower().Contains("transport") || zuabschlaggrund.ToLower().Contains("versand") || zuabschlaggrund.ToLower().Contains("expresslieferung") || zuabschlaggrund.ToLower().Contains("rollgeld") || zuabschlaggrund.ToLower().Contains("verpackung") || zuabschlaggrund.ToLower().Contains("porto") || zuabschlaggrund.ToLower().Contains("aufschlag") || zuabschlaggrund.ToLower().Contains("provision"))
								{
									rgrabb = false;
									su085 = su085 + "<udt:Indicator>true</udt:Indicator>\r\n";
								} else
								{
									rgrabb = true;
									su085 = su085 + "<udt:Indicator>false</udt:Indicator>\r\n";
								}
								su085 = su085 + "</ram:ChargeIndicator>\r\n";
								su085 = su085 + "<ram:ActualAmount>" + edi4allmain.k2p(zuabschlagbetrag, 2) + "</ram:ActualAmount>\r\n";
								su085 = su085 + "<ram:Reason>" + System.Net.WebUtility.HtmlEncode(zuabschlaggrund) + "</ram:Reason>\r\n";
								su085 = su085 + "<ram:CategoryTradeTax>\r\n";
								su085 = su085 + "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
								su085 = su085 + "<ram:CategoryCode>" + System.Net.WebUtility.HtmlEncode(su021s) + "</ram:CategoryCode>\r\n";
								su085 = su085 + "<ram:RateApplicablePercent>" + edi4allmain.k2p(su021, 2) + "</ram:RateApplicablePercent>\r\n";
								su085 = su085 + "</ram:CategoryTradeTax>\r\n";
								su085 = su085 + "</ram:SpecifiedTradeAllowanceCharge>\r\n";
								if (rgrabb)
								{
									rbpzsum = System.Convert.ToDouble(zuabschlagbetrag.Replace('.', ',')) + rbpzsum;
								} else
								{
									skpzsum = System.Convert.ToDouble(zuabschlagbetrag.Replace('.', ',')) + skpzsum;
								}
								sw067 = true;
							}
							else if (line.StartsWith("068") && !line.Substring(3).Trim().Equals(""))
							{
								// A 068 with a non-empty value closes the previous position and
								// opens a new one. An empty 068 matches no later branch and is
								// ignored.
								posoffen = true;
								sw068 = true;
								// posreferenz is the second field of the whole line. 099 uses it
								// as the LineID of the line's delivery note reference. Example:
								// "068ABC;4" gives posreferenz "4".
								string[] array5 = line.Split(new char[] { ';' });
								posreferenz = array5.Length > 1 ? array5[1] : "";
								// A mismatch found by the previous position's 091 is reported now.
								// The message names posnr, which at this point still holds the
								// previous position's number.
								if (!posfehler.Equals(""))
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Falsche Summenberechnung in Position " + posnr.ToString() + ". Menge (082) * Einzelpreis (091) ist ungleich Positionssumme (086).");
									os.Close();
									ex = false;
									posfehler = "";
								}
								// After a position with 103 amounts, a trailing minus in quantity
								// or price is moved to the front before the price is built below.
								// Example: "5-" becomes "-5".
								if (!pcostst.ToString().Equals("0"))
								{
									if (menge.EndsWith("-"))
										menge = "-" + menge.Substring(0, menge.Length - 1);
									if (einzelpreis.EndsWith("-"))
										einzelpreis = "-" + einzelpreis.Substring(0, einzelpreis.Length - 1);
								}

								if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
								{
									// If no 065 built the payment terms, they are built here with
									// the same three cases.
									if (!swzb)
									{
										if (!skontodatum.Equals(""))
										{
											su084 = su084 + "<ram:SpecifiedTradePaymentTerms>\r\n";
											su084 = su084 + skontotext;
											su084 = su084 + "</ram:SpecifiedTradePaymentTerms>\r\n";
											swzb = true;
										}
										else if (!faelligkeit.Equals(""))
										{
											su084 = su084 + "<ram:SpecifiedTradePaymentTerms>\r\n";
											su084 = su084 + su081 + su082;
											su084 = su084 + "</ram:SpecifiedTradePaymentTerms>\r\n";
											swzb = true;
										}
										else
										{
											su084 = su084 + "<ram:SpecifiedTradePaymentTerms>\r\n";
											su084 = su084 + "<ram:Description>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su027)) + "</ram:Description>\r\n";
											su084 = su084 + "</ram:SpecifiedTradePaymentTerms>\r\n";
											swzb = true;
										}
									}
									// Builds the previous position's price agreement if its 091
									// price has not been turned into su101 yet. The net price is
									// the price plus pcostst spread over the quantity. Example:
									// price 10.00, quantity 4 and one 103 allowance of 2.00 give
									// pcostst -2 and a net ChargeAmount from 9.5; the gross price
									// keeps 10.00, with an allowance ActualAmount from 0.5 per
									// unit.
									if (!preisfertig)
									{
										preisfertig = true;
										su101 = "<ram:SpecifiedLineTradeAgreement>\r\n";
										if (!posbestellnr.Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										{
											if (posbestellnr.Contains(";"))
											{
												su101 = su101 + "<ram:BuyerOrderReferencedDocument>\r\n";
												string[] array2 = posbestellnr.Split(new char[] { ';' });
												su101 = su101 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(array2[0]) + "</ram:IssuerAssignedID>\r\n";
												su101 = su101 + "<ram:LineID>" + System.Net.WebUtility.HtmlEncode(array2[1]) + "</ram:LineID>\r\n";
												su101 = su101 + "</ram:BuyerOrderReferencedDocument>\r\n";
											}
											else
											{
												su101 = su101 + "<ram:BuyerOrderReferencedDocument>\r\n";
												su101 = su101 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(posbestellnr) + "</ram:IssuerAssignedID>\r\n";
												su101 = su101 + "</ram:BuyerOrderReferencedDocument>\r\n";
												posbestellnr = "";
											}
										}
										if (!su104.Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										{
											su101 = su101 + "<ram:GrossPriceProductTradePrice>\r\n";
											su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(einzelpreis, 4) + "</ram:ChargeAmount>\r\n";
											su101 = su101 + "<ram:AppliedTradeAllowanceCharge>\r\n";
											if (su100.ToLower().Contains("zuschlag"))
											{
												su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>true</udt:Indicator></ram:ChargeIndicator>\r\n";
											}
											else
											{
												su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
											}
											if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
											{
												if (!su102.Equals(""))
												{
													su101 = su101 + "<ram:CalculationPercent>" + edi4allmain.k2p(su102, 2) + "</ram:CalculationPercent>\r\n";
												}
												else
												{
													su101 = su101 + "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
												}
											}
											su101 = su101 + "<ram:BasisAmount>" + edi4allmain.k2p(su104, 4) + "</ram:BasisAmount>\r\n";
											if (!su103.Equals(""))
											{
												double rsdsum2 = System.Convert.ToDouble(su103.Replace('.', ',')) / System.Convert.ToDouble(menge.Replace('.', ','));
												su101 = su101 + "<ram:ActualAmount>" + edi4allmain.k2p(rsdsum2.ToString(), 4) + "</ram:ActualAmount>\r\n";
											}
											else
											{
												su101 = su101 + "<ram:ActualAmount>0.00</ram:ActualAmount>\r\n";
											}
											su101 = su101 + "<ram:Reason>" + System.Net.WebUtility.HtmlEncode(su100) + "</ram:Reason>\r\n";
											su101 = su101 + "</ram:AppliedTradeAllowanceCharge>\r\n";
											su101 = su101 + "</ram:GrossPriceProductTradePrice>\r\n";
										}
										else
										{
											if (!su103.Equals(""))
											{
												// A charge (reason containing zuschlag) gets no
												// gross price, because the net price already
												// includes it. The amount is also added to su080 as
												// a line-level charge with reason code ZZZ, inside
												// the line settlement that 099 opened. A 102
												// percentage starting with 100 forces a net
												// ChargeAmount of 0.0000.
												if (su100.ToLower().Contains("zuschlag"))
												{
													su101 = su101 + "<ram:NetPriceProductTradePrice>\r\n";
													double ksum2 = System.Convert.ToDouble(einzelpreis.Replace('.', ',')) + pcostst / System.Convert.ToDouble(menge.Replace('.', ','));
													if (su102.StartsWith("100"))
													{
														su101 = su101 + "<ram:ChargeAmount>0.0000</ram:ChargeAmount>\r\n";
													} else
													{
														su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(ksum2.ToString(), 4) + "</ram:ChargeAmount>\r\n";
													}
													// BasisQuantity is written only when 091 gave a
													// price per base quantity ("price/base"). The value
													// "0" means there is none.
													if (!basismenge.Equals("0"))
														su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
													su101 = su101 + "</ram:NetPriceProductTradePrice>\r\n";
													su101 = su101 + "</ram:SpecifiedLineTradeAgreement>\r\n";
													su080 = su080 + "<ram:SpecifiedTradeAllowanceCharge>\r\n";
													su080 = su080 + "<ram:ChargeIndicator><udt:Indicator>true</udt:Indicator></ram:ChargeIndicator>\r\n";
													su080 = su080 + "<ram:ActualAmount>" + edi4allmain.k2p(su103, 2) + "</ram:ActualAmount>\r\n";
													su080 = su080 + "<ram:ReasonCode>ZZZ</ram:ReasonCode>\r\n";
													su080 = su080 + "</ram:SpecifiedTradeAllowanceCharge>\r\n";
												}
												else
												{
													su101 = su101 + "<ram:GrossPriceProductTradePrice>\r\n";
													su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(einzelpreis, 4) + "</ram:ChargeAmount>\r\n";
													su101 = su101 + "<ram:AppliedTradeAllowanceCharge>\r\n";
													if (su100.ToLower().Contains("zuschlag"))
													{
														su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>true</udt:Indicator></ram:ChargeIndicator>\r\n";
													}
													else
													{
														su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
													}
													if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
													{
														if (!su102.Equals(""))
														{
															su101 = su101 + "<ram:CalculationPercent>" + edi4allmain.k2p(su102, 2) + "</ram:CalculationPercent>\r\n";
														}
														else
														{
															su101 = su101 + "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
														}
													}
													if (!su103.Equals(""))
													{
														double rsdx = System.Convert.ToDouble(su103.Replace('.', ',')) / System.Convert.ToDouble(menge.Replace('.', ','));
														su101 = su101 + "<ram:ActualAmount>" + edi4allmain.k2p(rsdx.ToString(), 4) + "</ram:ActualAmount>\r\n";
													}
													else
													{
														su101 = su101 + "<ram:ActualAmount>0.00</ram:ActualAmount>\r\n";
													}
													if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
													{
														su101 = su101 + "<ram:Reason>" + System.Net.WebUtility.HtmlEncode(su100) + "</ram:Reason>\r\n";
													}
													su101 = su101 + "</ram:AppliedTradeAllowanceCharge>\r\n";
													su101 = su101 + "</ram:GrossPriceProductTradePrice>\r\n";
													su101 = su101 + "<ram:NetPriceProductTradePrice>\r\n";
													double ksum2 = System.Convert.ToDouble(einzelpreis.Replace('.', ',')) + pcostst / System.Convert.ToDouble(menge.Replace('.', ','));
													if (su102.StartsWith("100"))
													{
														su101 = su101 + "<ram:ChargeAmount>0.0000</ram:ChargeAmount>\r\n";
													} else
													{
														su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(ksum2.ToString(), 4) + "</ram:ChargeAmount>\r\n";
													}
													if (!basismenge.Equals("0"))
														su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
													su101 = su101 + "</ram:NetPriceProductTradePrice>\r\n";
													su101 = su101 + "</ram:SpecifiedLineTradeAgreement>\r\n";
												}
											}
											else
											{
												// Without any 103 amount the net price is the 091
												// price as given.
												su101 = su101 + "<ram:NetPriceProductTradePrice>\r\n";
												su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(einzelpreis, 4) + "</ram:ChargeAmount>\r\n";
												if (!basismenge.Equals("0"))
													su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
												su101 = su101 + "</ram:NetPriceProductTradePrice>\r\n";
												su101 = su101 + "</ram:SpecifiedLineTradeAgreement>\r\n";
											}
										}
									}
									// The finished previous position is appended to su064 in this
									// order: product (086), agreement (su101), delivery (099),
									// settlement with tax and charges (099), then line totals with
									// the closing settlement tag.
									if (posnr > 0)
									{
										su064 = su064 + sy + su101 + su083 + su080 + zeilensumme;
										su064 = su064 + "</ram:IncludedSupplyChainTradeLineItem>\r\n";
									}
									// "id;n" sets the LineID to n and the product GlobalID to id.
									// A non-numeric n fails the run and leaves posnr unchanged.
									// Without a semicolon the whole value becomes the GlobalID and
									// posnr counts up: three such 068 lines give LineIDs 1, 2 and
									// 3.
									if (line.Contains(";"))
									{
										string[] array11 = line.Substring(3).Trim().Split(new char[] { ';' });
										try
										{
											posnr = System.Convert.ToInt32(array11[1]);
										}
										catch (System.Exception)
										{
											System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
											os.WriteLine(System.DateTime.Now.ToString() + ": Fehler in der ASCII-Datei. Die angegebene Positionsnummer (Segment 068-1) fehlt oder kann aufgrund einer falschen Eingabe nicht verarbeitet werden. Bitte verwenden Sie an dieser Stelle nur Ziffern oder verzichten Sie kommplett auf die Angabe.");
											os.Close();
											ex = false;
										}
										posglobalid = array11[0];
									}
									else
									{
										posglobalid = line.Substring(3).Trim();
										posnr++;
									}
									// If no 013 closed the document header in su028, the first
									// position closes it here.
									if (!v010)
									{
										su028 = su028 + "</rsm:ExchangedDocument>\r\n";
										su028 = su028 + "<rsm:SupplyChainTradeTransaction>\r\n";
										v010 = true;
									}

									su064 = su064 + "<ram:IncludedSupplyChainTradeLineItem>\r\n";
									su064 = su064 + "<ram:AssociatedDocumentLineDocument>\r\n";

									su064 = su064 + "<ram:LineID>" + posnr.ToString() + "</ram:LineID>\r\n"; // Position
									su064 = su064 + "</ram:AssociatedDocumentLineDocument>\r\n";
								}

								// These per-position values are cleared for the next position only
								// after the previous position has used them above.
								poslieferschein = "";
								su104 = "";
								su103 = "";
								su102 = "";
								su100 = "";
								posrabb = false;
								pcostst = 0;
							}
							else if (line.StartsWith("070"))
							{
								posbestellnr = "";
								// 070 carries the article number. If no 068 opened the current
								// position, 070 opens it itself: it does the same flush and header
								// work as 068, writes posnr + 1 as LineID, and then counts posnr
								// up.
								if (!posoffen)
								{
									if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
									{
										// Here the payment terms are built only when a 009 text
										// exists, and they contain only that text.
										if (!swzb && !su027.Equals(""))
										{
											su084 = su084 + "<ram:SpecifiedTradePaymentTerms>\r\n";
											su084 = su084 + "<ram:Description>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su027)) + "</ram:Description>\r\n";
											su084 = su084 + "</ram:SpecifiedTradePaymentTerms>\r\n";
											swzb = true;
										}
										// Builds the previous position's price as 068 does, except
										// that for a non-charge reason the gross price is always
										// written.
										if (!preisfertig)
										{
											preisfertig = true;
											su101 = "<ram:SpecifiedLineTradeAgreement>\r\n";
											if (!posbestellnr.Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
											{
												if (posbestellnr.Contains(";"))
												{
													su101 = su101 + "<ram:BuyerOrderReferencedDocument>\r\n";
													string[] array2 = posbestellnr.Split(new char[] { ';' });
													su101 = su101 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(array2[0]) + "</ram:IssuerAssignedID>\r\n";
													su101 = su101 + "<ram:LineID>" + System.Net.WebUtility.HtmlEncode(array2[1]) + "</ram:LineID>\r\n";
													su101 = su101 + "</ram:BuyerOrderReferencedDocument>\r\n";
												}
												else
												{
													su101 = su101 + "<ram:BuyerOrderReferencedDocument>\r\n";
													su101 = su101 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(posbestellnr) + "</ram:IssuerAssignedID>\r\n";
													su101 = su101 + "</ram:BuyerOrderReferencedDocument>\r\n";
													posbestellnr = "";
												}
											}
											if (su100.ToLower().Contains("zuschlag"))
											{
												su101 = su101 + "<ram:NetPriceProductTradePrice>\r\n";
												double ksum2 = System.Convert.ToDouble(einzelpreis.Replace('.', ',')) + pcostst / System.Convert.ToDouble(menge.Replace('.', ','));
												if (su102.StartsWith("100"))
												{
													su101 = su101 + "<ram:ChargeAmount>0.0000</ram:ChargeAmount>\r\n";
												} else
												{
													su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(ksum2.ToString(), 4) + "</ram:ChargeAmount>\r\n";
												}
												if (!basismenge.Equals("0"))
													su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
												su101 = su101 + "</ram:NetPriceProductTradePrice>\r\n";
												su101 = su101 + "</ram:SpecifiedLineTradeAgreement>\r\n";
												su080 = su080 + "<ram:SpecifiedTradeAllowanceCharge>\r\n";
												su080 = su080 + "<ram:ChargeIndicator><udt:Indicator>true</udt:Indicator></ram:ChargeIndicator>\r\n";
												su080 = su080 + "<ram:ActualAmount>" + edi4allmain.k2p(su103, 2) + "</ram:ActualAmount>\r\n";
												su080 = su080 + "<ram:ReasonCode>ZZZ</ram:ReasonCode>\r\n";
												su080 = su080 + "</ram:SpecifiedTradeAllowanceCharge>\r\n";
											}
											else
											{
												su101 = su101 + "<ram:GrossPriceProductTradePrice>\r\n";
												if (!su104.Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
												{
													su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(einzelpreis, 4) + "</ram:ChargeAmount>\r\n";
													su101 = su101 + "<ram:AppliedTradeAllowanceCharge>\r\n";
													if (su100.ToLower().Contains("zuschlag"))
													{
														su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>true</udt:Indicator></ram:ChargeIndicator>\r\n";
													}
													else
													{
														su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
													}
													if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
													{
														if (!su102.Equals(""))
														{
															su101 = su101 + "<ram:CalculationPercent>" + edi4allmain.k2p(su102, 2) + "</ram:CalculationPercent>\r\n";
														}
														else
														{
															su101 = su101 + "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
														}
													}
													su101 = su101 + "<ram:BasisAmount>" + edi4allmain.k2p(su104, 4) + "</ram:BasisAmount>\r\n";
													if (!su103.Equals(""))
													{
														double rsdx = System.Convert.ToDouble(su103.Replace('.', ',')) / System.Convert.ToDouble(menge.Replace('.', ','));
														su101 = su101 + "<ram:ActualAmount>" + edi4allmain.k2p(rsdx.ToString(), 4) + "</ram:ActualAmount>\r\n";
													}
													else
													{
														su101 = su101 + "<ram:ActualAmount>0.00</ram:ActualAmount>\r\n";
													}
													su101 = su101 + "<ram:Reason>" + System.Net.WebUtility.HtmlEncode(su100) + "</ram:Reason>\r\n";
													su101 = su101 + "</ram:AppliedTradeAllowanceCharge>\r\n";
												}
												else
												{
													su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(einzelpreis, 4) + "</ram:ChargeAmount>\r\n";
													if (!basismenge.Equals("0"))
														su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
												}
												su101 = su101 + "</ram:GrossPriceProductTradePrice>\r\n";
												su101 = su101 + "<ram:NetPriceProductTradePrice>\r\n";
												// With no 103 amount pcostst is zero, so the gross
												// and net ChargeAmount come from the same price.
												double ksum3 = System.Convert.ToDouble(einzelpreis.Replace('.', ',')) + pcostst / System.Convert.ToDouble(menge.Replace('.', ','));
												if (su102.StartsWith("100"))
												{
													su101 = su101 + "<ram:ChargeAmount>0.0000</ram:ChargeAmount>\r\n";
												} else
												{
													su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(ksum3.ToString(), 4) + "</ram:ChargeAmount>\r\n";
												}
												if (!basismenge.Equals("0"))
													su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
												su101 = su101 + "</ram:NetPriceProductTradePrice>\r\n";
												su101 = su101 + "</ram:SpecifiedLineTradeAgreement>\r\n";
											}
										}
										else if (posrabb)
										{
											su101 = su101 + "</ram:GrossPriceProductTradePrice>\r\n";
											su101 = su101 + "<ram:NetPriceProductTradePrice>\r\n";
											su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(einzelpreis, 4) + "</ram:ChargeAmount>\r\n";
											if (!basismenge.Equals("0"))
												su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
											su101 = su101 + "</ram:NetPriceProductTradePrice>\r\n";
											su101 = su101 + "</ram:SpecifiedLineTradeAgreement>\r\n";
										}
										if (posnr > 0)
										{
											su064 = su064 + sy + su101 + su083 + su080 + zeilensumme;
											su064 = su064 + "</ram:IncludedSupplyChainTradeLineItem>\r\n";
										}
										if (!v010)
										{
											su028 = su028 + "</rsm:ExchangedDocument>\r\n";
											su028 = su028 + "<rsm:SupplyChainTradeTransaction>\r\n";
											v010 = true;
										}
										su064 = su064 + "<ram:IncludedSupplyChainTradeLineItem>\r\n";
										su064 = su064 + "<ram:AssociatedDocumentLineDocument>\r\n";
										su064 = su064 + "<ram:LineID>" + (posnr + 1).ToString() + "</ram:LineID>\r\n"; // Position
										su064 = su064 + "</ram:AssociatedDocumentLineDocument>\r\n";
									}
									posnr++;
								}
								// The article number is the first field, and the full value also
								// goes to docv. posoffen is cleared so that a following 070 with
								// no 068 before it opens a new position.
								if (line.Contains(";"))
								{
									string[] array2 = line.Substring(3).Trim().Split(new char[] { ';' });
									artikelnr = array2[0];
								}
								else
									artikelnr = line.Substring(3).Trim();

								docv.Add(line.Substring(3).Trim());
								posoffen = false;
								poslieferschein = "";
								su104 = "";
								posrabb = false;
								sw068 = true;
							}
							else if (line.StartsWith("071"))
							{
								// The EAN stays in posean until the next 071 replaces it, and it
								// is written as BuyerAssignedID at each 086.
								posean = line.Substring(3).Trim();
								posara.Add(posean);
								eandoc.Add(line.Substring(3).Trim());
							}
							else if (line.StartsWith("072"))
							{
								// "072{" starts a brace text. If the same line also ends with "}",
								// the text is complete and handled at once. Otherwise the lines up
								// to the closing brace are gathered above and come back here as
								// one 072 line.
								if (line.StartsWith("072{"))
								{
									klammer = true;
									su079 = su079 + line.Substring(4) + "\r\n";
									if (!line.EndsWith("}"))
									{
										continue;
									}
								}

								// Braces become spaces. A value "name;description" is split at 086
								// into Name and Description.
								string su072 = line.Substring(3).Trim().Replace('}', ' ').Replace('{', ' ');
								su052 = su072.Replace('\0', ' ');

								// Deposit detection: a text containing pfand or leergut marks the
								// item, unless it also contains ohne or pfandfrei. The pfandfrei
								// test is needed because pfandfrei itself contains pfand. Example:
								// "Kasten Leergut" sets pfand, "Flasche pfandfrei" does not.
								if ((su052.ToLower().Contains("pfand") || su052.ToLower().Contains("leergut")) && !su052.ToLower().Contains("ohne") && !su052.ToLower().Contains("pfandfrei"))
								{
									pfand = true;
								}
								// vdoc and posara get the HTML-encoded text, with NUL characters
								// trimmed from its ends.
								vdoc.Add(WebUtility.HtmlEncode(su072).Trim('\0'));
								posara.Add(WebUtility.HtmlEncode(su072).Trim('\0'));
								su079 = "";
								klammer = false;
							}
							else if (line.StartsWith("073"))
							{
								// The unit is mapped by edi4allmain.mewahl, with C62 when the
								// result is empty. 099 maps it again for BilledQuantity.
								einheit = line.Substring(3).Trim();
								einheiten.Add(line.Substring(3).Trim());
								meinheit = edi4allmain.mewahl(einheit);
								if (meinheit.Equals(""))
									meinheit = "C62";
							}
							else if (line.StartsWith("081"))
							{
								preiseinheit = line.Substring(3).Trim();
							}
							else if (line.StartsWith("082"))
							{
								// The quantity is read by 086, 091 and 099, and is the divisor of
								// the per-unit allowance and net price.
								sw082 = true;
								menge = line.Substring(3).Trim();
								posara.Add(line.Substring(3).Trim());
								mengen.Add(line.Substring(3).Trim());
							}
							else if (line.StartsWith("084"))
							{
								// Free quantity. 099 writes it as ChargeFreeQuantity with the
								// billed unit.
								freimenge = line.Substring(3).Trim();
							}
							else if (line.StartsWith("085"))
							{
								// "085{" without a closing brace on the same line starts a
								// gathered text. "085{}" and one-line values are handled at once.
								// m085 becomes an extra Description at the next 086 and is then
								// cleared.
								if (!line.Contains("085{}") && line.StartsWith("085{") && !line.EndsWith("}"))
								{
									klammer85 = true;
									txto = txto + line.Substring(4) + "\r\n";
									continue;
								}
								string su085text = line.Substring(3).Trim().Replace('}', ' ').Replace('{', ' ');
								m085 = System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su085text));
								txto = "";
							}
							else if (line.StartsWith("086"))
							{
								// 086 closes the product part of a position. It checks the total
								// against the quantity and copies the 070, 071, 072 and 085 values
								// into sy, so within a position those segments must come first.
								su087 = line.Substring(3).Trim();
								posara.Add(line.Substring(3).Trim());
								posb.Add(line.Substring(3).Trim());

								string posean1 = "";
								string posean2 = "";
								// A zero quantity with a non-zero total fails the run. Both values
								// pass through edi4allmain.k2p with argument 2 before they are
								// compared. Example: quantity "0" with total "5.00".
								if (edi4allmain.k2p(menge, 2).Equals("0.00") && !edi4allmain.k2p(su087, 2).Equals("0.00"))
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Falsche Summenberechnung in Position " + posnr.ToString() + ". Menge (082) ist 0, aber Positionswert nicht.");
									os.Close();
									ex = false;
								}
								if (su052.Contains(";"))
								{
									string[] array2 = su052.Split(new char[] { ';' });
									posean1 = array2[0];
									posean2 = array2[1];
								}
								else
								{
									posean1 = su052;
								}
								sy = "<ram:SpecifiedTradeProduct>\r\n";
								// GlobalID (scheme 0160) takes the 068 identifier, or the 070
								// article number when 068 gave none.
								if (posglobalid.Equals(""))
									sy = sy + "<ram:GlobalID schemeID=\"0160\">" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(artikelnr)) + "</ram:GlobalID>\r\n";
								else
									sy = sy + "<ram:GlobalID schemeID=\"0160\">" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(posglobalid)) + "</ram:GlobalID>\r\n";
								sy = sy + "<ram:SellerAssignedID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(artikelnr)) + "</ram:SellerAssignedID>\r\n";
								if (!posean.Equals(""))
								{
									sy = sy + "<ram:BuyerAssignedID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(posean)) + "</ram:BuyerAssignedID>\r\n";
								}
								// After HTML encoding, the euro sign is replaced by the numeric
								// character reference &#8364;.
								sy = sy + "<ram:Name>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(posean1)).Replace("€", "&#8364;") + "</ram:Name>\r\n";
								if (!posean2.Equals(""))
								{
									sy = sy + "<ram:Description>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(posean2)).Replace("€", "&#8364;") + "</ram:Description>\r\n";
								}
								if (!m085.Equals(""))
								{
									sy = sy + "<ram:Description>" + m085.Replace("€", "&#8364;") + "</ram:Description>\r\n";
									m085 = "";
								}
								// A deposit item gets a product characteristic with the 072 text
								// and the value Leergut. pfand is then cleared for the next
								// position.
								if (pfand)
								{
									sy = sy + "<ram:ApplicableProductCharacteristic>\r\n";
									sy = sy + "<ram:Description>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(su052)).Replace("€", "&#8364;") + "</ram:Description>\r\n";
									sy = sy + "<ram:Value>Leergut</ram:Value>\r\n";
									sy = sy + "</ram:ApplicableProductCharacteristic>\r\n";
									pfand = false;
								}
								sy = sy + "</ram:SpecifiedTradeProduct>\r\n";
								sw086 = true;
							}
							else if (line.StartsWith("091"))
							{
								// 091 sets the price. preisfertig false marks that su101 still has
								// to be built, which happens at the next 068, 070 or 145.
								preisfertig = false;
								einzelpreis = line.Substring(3).Trim();
								posara.Add(line.Substring(3).Trim());
								netto.Add(line.Substring(3).Trim());

								sw091 = true;
								// The check runs only once an 086 has been seen in this run, so
								// for the first position 086 must come before 091.
								if (sw086)
								{
									basismenge = "0";
									// "price/base" gives a per-unit price. Example: "2.50/10" with
									// quantity 40 gives einzelpreis "2.50", basismenge "10",
									// preisjeeinheit 0.25 and an expected total of 10. A ";" after
									// the price cuts off the rest.
									if (einzelpreis.Contains("/"))
									{
										string[] array2 = einzelpreis.Split(new char[] { '/' });
										einzelpreis = array2[0];
										basismenge = array2[1];
										preisjeeinheit = (System.Convert.ToDouble(einzelpreis.Replace('.', ',')) / System.Convert.ToDouble(basismenge)).ToString();
									}
									if (einzelpreis.Contains(";"))
									{
										string[] array2 = einzelpreis.Split(new char[] { ';' });
										einzelpreis = array2[0];
									}

									double cdsum = 0;
									try
									{
										if (menge.EndsWith("-"))
											menge = "-" + menge.Substring(0, menge.Length - 1);
										if (einzelpreis.EndsWith("-"))
											einzelpreis = "-" + einzelpreis.Substring(0, einzelpreis.Length - 1);

										if (!basismenge.Equals("0"))
											cdsum = System.Convert.ToDouble(preisjeeinheit.Replace('.', ',')) * System.Convert.ToDouble(menge.Replace('.', ','));
										else
											cdsum = System.Convert.ToDouble(einzelpreis.Replace('.', ',')) * System.Convert.ToDouble(menge.Replace('.', ','));
										// Quantity times price is compared with the 086 total,
										// both passed through k2p with argument 2. A mismatch is
										// only recorded in posfehler; the next 068 or 145 reports
										// it, unless a 103 line clears it first.
										if (!edi4allmain.k2p(cdsum.ToString(), 2).Equals(edi4allmain.k2p(su087, 2)))
										{
											posfehler = System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Falsche Summenberechnung in Position " + posnr.ToString() + ". Menge (082) * Einzelpreis (091) ist ungleich Positionssumme (086).";
										}
									}
									catch (System.Exception x)
									{
										// A parse failure shows a message box with the exception
										// and records posfehler for this position.
										System.Windows.Forms.MessageBox.Show(x.ToString());
										posfehler = System.DateTime.Now.ToString() + ": Interne Positionsberechnung bei Position " + posnr.ToString() + " konnte nicht durchgeführt werden.";
									}
								}
							}
							else if (line.StartsWith("092"))
							{
								// 092 gives a line accounting account, taken untrimmed. The next
								// 099 appends it outside XRECHNUNG profiles.
								su033 = "<ram:ReceivableSpecifiedTradeAccountingAccount>\r\n";
								su033 = su033 + "<ram:ID>" + System.Net.WebUtility.HtmlEncode(line.Substring(3)) + "</ram:ID>\r\n";
								su033 = su033 + "</ram:ReceivableSpecifiedTradeAccountingAccount>\r\n";
							}
							else if (line.StartsWith("094"))
							{
								// 094 to 097 give the position's order number, order date,
								// delivery note number and delivery note date; 094 may read
								// "order;line". The price build uses 094 and 095, and 099 uses 096
								// and 097.
								posbestellnr = line.Substring(3).Trim();
							}
							else if (line.StartsWith("095"))
							{
								bestelldatum = line.Substring(3).Trim();
							}
							else if (line.StartsWith("096"))
							{
								poslieferschein = line.Substring(3).Trim();
							}
							else if (line.StartsWith("097"))
							{
								lieferscheindatum = line.Substring(3).Trim();
							}
							else if (line.StartsWith("099"))
							{
								// 099 reads "rate;category;reason". For invoices it builds the
								// line delivery part su083, the start of the line settlement su080
								// and the line totals. Within a position it therefore comes after
								// 082, 084, 086, 092, 096 and 097, and before the next 068, 070 or
								// 145.
								posmwst = line.Substring(3).Trim();
								sw099 = true;
								if (nachrart.Equals("ORDERS") && line.Substring(2, 2).Equals("LA"))
								{
									posmwst = line.Substring(5);
								}
								else if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
								{
									// BilledQuantity uses the 073 unit mapped again, with C62 by
									// default, and the quantity passed through k2p with argument
									// 4.
									su083 = "<ram:SpecifiedLineTradeDelivery>\r\n";
									string melösch = "";
									melösch = edi4allmain.mewahl(einheit);
									if (melösch == "")
									{
										melösch = "C62";
									}
									su083 = su083 + "<ram:BilledQuantity unitCode=\"" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(melösch)) + "\">" + edi4allmain.k2p(menge, 4) + "</ram:BilledQuantity>\r\n";
									if (!freimenge.Equals(""))
									{
										su083 = su083 + "<ram:ChargeFreeQuantity unitCode=\"" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(melösch)) + "\">" + edi4allmain.k2p(freimenge, 4) + "</ram:ChargeFreeQuantity>\r\n";
									}
								}

								// Outside XRECHNUNG profiles, a delivery note reference is added
								// when 096, 097 or poslieferzeile gave a value. Its LineID is the
								// second field of the 068 line.
								if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG") && (!poslieferschein.Equals("") || !lieferscheindatum.Equals("") || !poslieferzeile.Equals("")))
								{
									su083 = su083 + "<ram:DeliveryNoteReferencedDocument>\r\n";
									if (!poslieferschein.Equals(""))
									{
										su083 = su083 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(poslieferschein) + "</ram:IssuerAssignedID>\r\n";
									}
									su083 = su083 + "<ram:LineID>" + System.Net.WebUtility.HtmlEncode(posreferenz) + "</ram:LineID>\r\n";
									if (!lieferscheindatum.Equals(""))
									{
										su083 = su083 + "<ram:FormattedIssueDateTime>\r\n";
										su083 = su083 + "<qdt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(lieferscheindatum) + "</qdt:DateTimeString>\r\n";
										su083 = su083 + "</ram:FormattedIssueDateTime>\r\n";
									}
									su083 = su083 + "</ram:DeliveryNoteReferencedDocument>\r\n";
								}

								try
								{
									// When the third and fourth characters of the 099 value read
									// LA in any case, the value is split in the 028 layout into a
									// line-level ShipToTradeParty. A value shorter than four
									// characters throws here and is caught by the empty catch.
									if (posmwst.Substring(2, 2).ToUpper().Equals("LA"))
									{
										string[] array5 = posmwst.Split(new char[]
										{
											';'
										});
										try
										{
											su083 = su083 + "<ram:ShipToTradeParty>\r\n";
											string text3 = fuktionen.oem2ansi(array5[1]);
											if (!array5[2].Equals(""))
											{
												text3 = text3 + " " + fuktionen.oem2ansi(array5[2]);
											}
											su083 = su083 + "<ram:Name>" + System.Net.WebUtility.HtmlEncode(text3) + "</ram:Name>\r\n";
											su083 = su083 + "<ram:PostalTradeAddress>\r\n";
											su083 = su083 + "<ram:PostcodeCode>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array5[5])) + "</ram:PostcodeCode>\r\n";
											su083 = su083 + "<ram:LineOne>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array5[3])) + "</ram:LineOne>\r\n";
											su083 = su083 + "<ram:CityName>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array5[6])) + "</ram:CityName>\r\n";
											if (array5[4].Equals("D"))
											{
												su083 = su083 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array5[4])) + "E</ram:CountryID>\r\n";
											}
											else if (array5[4].Equals(""))
											{
												su083 = su083 + "<ram:CountryID>DE</ram:CountryID>\r\n";
											}
											else
											{
												su083 = su083 + "<ram:CountryID>" + System.Net.WebUtility.HtmlEncode(fuktionen.oem2ansi(array5[4])) + "</ram:CountryID>\r\n";
											}
											su083 = su083 + "</ram:PostalTradeAddress>\r\n";
											su083 = su083 + "</ram:ShipToTradeParty>\r\n";
										}
										catch (System.IndexOutOfRangeException)
										{
											System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
											os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Adressangaben der Segmentnummer 099 sind falsch aufgebaut.");
											os.Close();
											ex = false;
										}
									}
								}
								catch (System.Exception)
								{
								}
								// Adds the opening tag when su083 was not started above, as with
								// non-invoice kinds.
								if (!su083.Contains("<ram:SpecifiedLineTradeDelivery>"))
								{
									su083 = "<ram:SpecifiedLineTradeDelivery>" + su083;
								}
								su083 = su083 + "</ram:SpecifiedLineTradeDelivery>\r\n";
								string telv = "";
								string mcdv = "";

								// Category and reason come from the second and third fields.
								// Example: "19" gives category S and rate 19. "0" gives category E
								// with reason VATEX-EU-O. "0;AE" gives category AE and, outside
								// XRECHNUNG profiles, reason VATEX-EU-AE.
								if (line.Substring(3).Trim().Contains(";"))
								{
									string[] array11 = line.Substring(3).Trim().Split(new char[]
									{
										';'
									});
									posmwst = array11[0];
									telv = array11[1];
									try
									{
										mcdv = array11[2];
									}
									catch { }
								}
								else
									posmwst = line.Substring(3).Trim();
								su080 = "<ram:SpecifiedLineTradeSettlement>\r\n";
								su080 = su080 + "<ram:ApplicableTradeTax>\r\n";
								su080 = su080 + "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
								// An explicit category is written as given. Its reason is the
								// third field or, outside XRECHNUNG profiles, a default for AE, G,
								// K and E. A reason without a category is written alone. Only when
								// both are missing does the rate choose between E and S.
								if (!telv.Equals(""))
								{
									su080 = su080 + "<ram:CategoryCode>" + System.Net.WebUtility.HtmlEncode(telv.ToUpper()) + "</ram:CategoryCode>\r\n";
									if (!mcdv.Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
									{
										su080 = su080 + "<ram:ExemptionReasonCode>" + System.Net.WebUtility.HtmlEncode(mcdv.ToUpper()) + "</ram:ExemptionReasonCode>\r\n";
									} else if (telv.ToUpper().Equals("AE") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										su080 = su080 + "<ram:ExemptionReasonCode>VATEX-EU-AE</ram:ExemptionReasonCode>\r\n";
									else if (telv.ToUpper().Equals("G") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										su080 = su080 + "<ram:ExemptionReasonCode>VATEX-EU-G</ram:ExemptionReasonCode>\r\n";
									else if (telv.ToUpper().Equals("K") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										su080 = su080 + "<ram:ExemptionReasonCode>VATEX-EU-K</ram:ExemptionReasonCode>\r\n";
									else if (telv.ToUpper().Equals("E") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										su080 = su080 + "<ram:ExemptionReasonCode>VATEX-EU-O</ram:ExemptionReasonCode>\r\n";
								}
								else if (telv.Equals("") && !mcdv.Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
								{
									su080 = su080 + "<ram:ExemptionReasonCode>" + System.Net.WebUtility.HtmlEncode(mcdv.ToUpper()) + "</ram:ExemptionReasonCode>\r\n";
								}
								else if (edi4allmain.k2p(posmwst, 2).Equals("0.00") || edi4allmain.k2p(posmwst, 2).Equals("0"))
								{
									su080 = su080 + "<ram:CategoryCode>E</ram:CategoryCode>\r\n";
									su080 = su080 + "<ram:ExemptionReasonCode>VATEX-EU-O</ram:ExemptionReasonCode>\r\n";
								}
								else
									su080 = su080 + "<ram:CategoryCode>S</ram:CategoryCode>\r\n";
								su080 = su080 + "<ram:RateApplicablePercent>" + edi4allmain.k2p(posmwst.Trim(), 2) + "</ram:RateApplicablePercent>\r\n";
								su080 = su080 + "</ram:ApplicableTradeTax>\r\n";

								// An empty 086 total fails the run, but the LineTotalAmount below
								// is still written.
								if (su087.Equals(""))
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 086 ist leer.");
									os.Close();
									ex = false;
								}

								// zeilensumme holds the line total and closes the line settlement
								// opened in su080. A charge appended to su080 later by 068, 070 or
								// 145 still lands inside that settlement.
								zeilensumme = "<ram:SpecifiedTradeSettlementLineMonetarySummation>\r\n";
								zeilensumme = zeilensumme + "<ram:LineTotalAmount>" + edi4allmain.k2p(su087, 2) + "</ram:LineTotalAmount>\r\n";
								zeilensumme = zeilensumme + "</ram:SpecifiedTradeSettlementLineMonetarySummation>\r\n";
								if (!su033.Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
								{
									zeilensumme = zeilensumme + su033;
									su033 = "";
								}
								zeilensumme = zeilensumme + "</ram:SpecifiedLineTradeSettlement>\r\n";
							}
							else if (line.StartsWith("100"))
							{
								// Reason of a position allowance or charge. If it contains
								// zuschlag in any case, the 103 amount counts as a charge.
								su100 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("102"))
							{
								// Percentage of that allowance or charge. Outside XRECHNUNG
								// profiles it is written as CalculationPercent, and a value
								// starting with 100 sets the net price to zero.
								su102 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("103"))
							{
								// 103 clears a pending 091 mismatch, because the total then
								// includes the allowance or charge. Example: reason "Rabatt" with
								// 103 "1.20" subtracts 1.2 from pcostst, and reason "Zuschlag"
								// with 103 "3" adds 3. Several 103 lines in one position add up.
								posfehler = "";
								su103 = line.Substring(3).Trim();
								double rbrsum = System.Convert.ToDouble(su103.Replace('.', ','));
								if (!su100.ToLower().Contains("zuschlag"))
									rbrsum *= -1;

								pcostst += rbrsum;
							}
							else if (line.StartsWith("104") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
							{
								su104 = line.Substring(3).Trim();
								su104 = "";
							}
							else if (line.StartsWith("145"))
							{
								// 145 carries the grand total and ends the positions: it reports
								// any pending mismatch and builds the last position's price
								// agreement. The last position itself is appended after the loop.
								// A charge from 145 goes into su080, so the last position's 099
								// must come before 145.
								if (!posfehler.Equals(""))
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Falsche Summenberechnung in Position " + posnr.ToString() + ". Menge (082) * Einzelpreis (091) ist ungleich Positionssumme (086).");
									os.Close();
									ex = false;
									posfehler = "";
								}
								// The minus normalisation here also changes menge and einzelpreis
								// for the price build below.
								try
								{
									double cdsum2 = 0;
									if (menge.EndsWith("-"))
										menge = "-" + menge.Substring(0, menge.Length - 1);
									if (einzelpreis.EndsWith("-"))
										einzelpreis = "-" + einzelpreis.Substring(0, einzelpreis.Length - 1);

									if (!basismenge.Equals("0"))
									{
										try
										{
											cdsum2 = System.Convert.ToDouble(preisjeeinheit.Replace('.', ',')) * System.Convert.ToDouble(menge.Replace('.', ',')) + pcostst;
										}
										catch (System.Exception)
										{
										}
									}
									else
										cdsum2 = System.Convert.ToDouble(einzelpreis.Replace('.', ',')) * System.Convert.ToDouble(menge.Replace('.', ',')) + pcostst;
								}
								catch (System.Exception)
								{
									posfehler = System.DateTime.Now.ToString() + ": Interne Positionsberechnung bei Position " + posnr.ToString() + " konnte nicht durchgeführt werden.";
								}

								if (!preisfertig)
								{
									preisfertig = true;
									su101 = "<ram:SpecifiedLineTradeAgreement>\r\n";

									// Only here is the 095 order date added to the position's
									// order reference.
									if (!posbestellnr.Equals(""))
									{
										if (!posbestellnr.Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										{
											if (posbestellnr.Contains(";"))
											{
												su101 = su101 + "<ram:BuyerOrderReferencedDocument>\r\n";
												string[] array2 = posbestellnr.Split(new char[] { ';' });
												su101 = su101 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(array2[0]) + "</ram:IssuerAssignedID>\r\n";
												su101 = su101 + "<ram:LineID>" + System.Net.WebUtility.HtmlEncode(array2[1]) + "</ram:LineID>\r\n";
												if (!bestelldatum.Equals(""))
												{
													su101 = su101 + "<ram:FormattedIssueDateTime>\r\n";
													su101 = su101 + "<qdt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(bestelldatum) + "</qdt:DateTimeString>\r\n";
													su101 = su101 + "</ram:FormattedIssueDateTime>\r\n";
												}
												su101 = su101 + "</ram:BuyerOrderReferencedDocument>\r\n";
											}
											else
											{
												su101 = su101 + "<ram:BuyerOrderReferencedDocument>\r\n";
												su101 = su101 + "<ram:IssuerAssignedID>" + System.Net.WebUtility.HtmlEncode(posbestellnr) + "</ram:IssuerAssignedID>\r\n";
												if (!bestelldatum.Equals(""))
												{
													su101 = su101 + "<ram:FormattedIssueDateTime>\r\n";
													su101 = su101 + "<qdt:DateTimeString format=\"102\">" + edi4allmain.dat2jmt(bestelldatum) + "</qdt:DateTimeString>\r\n";
													su101 = su101 + "</ram:FormattedIssueDateTime>\r\n";
												}
												su101 = su101 + "</ram:BuyerOrderReferencedDocument>\r\n";
												posbestellnr = "";
											}
										}
									}
									if (!su104.Equals("") && !fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
									{
										su101 = su101 + "<ram:GrossPriceProductTradePrice>\r\n";
										su101 = su101 + "<ram:AppliedTradeAllowanceCharge>\r\n";
										if (su100.ToLower().Contains("zuschlag"))
										{
											su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>true</udt:Indicator></ram:ChargeIndicator>\r\n";
										}
										else
										{
											su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
										}
										if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
										{
											if (!su102.Equals(""))
											{
												su101 = su101 + "<ram:CalculationPercent>" + edi4allmain.k2p(su102, 2) + "</ram:CalculationPercent>\r\n";
											}
											else
											{
												su101 = su101 + "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
											}
										}
										su101 = su101 + "<ram:BasisAmount>" + edi4allmain.k2p(su104, 4) + "</ram:BasisAmount>\r\n";
										if (!su103.Equals(""))
										{
											double rsdsum2 = System.Convert.ToDouble(su103.Replace('.', ',')) / System.Convert.ToDouble(menge.Replace('.', ','));
											su101 = su101 + "<ram:ActualAmount>" + edi4allmain.k2p(rsdsum2.ToString(), 4) + "</ram:ActualAmount>\r\n";
										}
										else
										{
											su101 = su101 + "<ram:ActualAmount>0.00</ram:ActualAmount>\r\n";
										}
										su101 = su101 + "<ram:Reason>" + System.Net.WebUtility.HtmlEncode(su100) + "</ram:Reason>\r\n";
										su101 = su101 + "</ram:AppliedTradeAllowanceCharge>\r\n";
										su101 = su101 + "</ram:GrossPriceProductTradePrice>\r\n";
									}
									else
									{
										if (!su103.Equals(""))
										{
											if (su100.ToLower().Contains("zuschlag"))
											{
												su101 = su101 + "<ram:NetPriceProductTradePrice>\r\n";
												double ksum2 = System.Convert.ToDouble(einzelpreis.Replace('.', ',')) + pcostst / System.Convert.ToDouble(menge.Replace('.', ','));
												if (su102.StartsWith("100"))
												{
													su101 = su101 + "<ram:ChargeAmount>0.0000</ram:ChargeAmount>\r\n";
												} else
												{
													su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(ksum2.ToString(), 4) + "</ram:ChargeAmount>\r\n";
												}
												if (!basismenge.Equals("0"))
													su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
												su101 = su101 + "</ram:NetPriceProductTradePrice>\r\n";
												su101 = su101 + "</ram:SpecifiedLineTradeAgreement>\r\n";
												su080 = su080 + "<ram:SpecifiedTradeAllowanceCharge>\r\n";
												su080 = su080 + "<ram:ChargeIndicator><udt:Indicator>true</udt:Indicator></ram:ChargeIndicator>\r\n";
												su080 = su080 + "<ram:ActualAmount>" + edi4allmain.k2p(su103, 2) + "</ram:ActualAmount>\r\n";
												su080 = su080 + "<ram:ReasonCode>ZZZ</ram:ReasonCode>\r\n";
												su080 = su080 + "</ram:SpecifiedTradeAllowanceCharge>\r\n";
											}
											else
											{
												su101 = su101 + "<ram:GrossPriceProductTradePrice>\r\n";
												su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(einzelpreis, 4) + "</ram:ChargeAmount>\r\n";
												su101 = su101 + "<ram:AppliedTradeAllowanceCharge>\r\n";
												if (su100.ToLower().Contains("zuschlag"))
												{
													su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>true</udt:Indicator></ram:ChargeIndicator>\r\n";
												}
												else
												{
													su101 = su101 + "<ram:ChargeIndicator><udt:Indicator>false</udt:Indicator></ram:ChargeIndicator>\r\n";
												}
												if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
												{
													if (!su102.Equals(""))
													{
														su101 = su101 + "<ram:CalculationPercent>" + edi4allmain.k2p(su102, 2) + "</ram:CalculationPercent>\r\n";
													}
													else
													{
														su101 = su101 + "<ram:CalculationPercent>0.00</ram:CalculationPercent>\r\n";
													}
												}
												if (!su103.Equals(""))
												{
													double rsdx = System.Convert.ToDouble(su103.Replace('.', ',')) / System.Convert.ToDouble(menge.Replace('.', ','));
													su101 = su101 + "<ram:ActualAmount>" + edi4allmain.k2p(rsdx.ToString(), 4) + "</ram:ActualAmount>\r\n";
												}
												else
												{
													su101 = su101 + "<ram:ActualAmount>0.00</ram:ActualAmount>\r\n";
												}
												if (!fuktionen.profil.ToUpper().StartsWith("XRECHNUNG"))
												{
													su101 = su101 + "<ram:Reason>" + System.Net.WebUtility.HtmlEncode(su100) + "</ram:Reason>\r\n";
												}
												su101 = su101 + "</ram:AppliedTradeAllowanceCharge>\r\n";
												su101 = su101 + "</ram:GrossPriceProductTradePrice>\r\n";
												su101 = su101 + "<ram:NetPriceProductTradePrice>\r\n";
												double ksum2 = System.Convert.ToDouble(einzelpreis.Replace('.', ',')) + pcostst / System.Convert.ToDouble(menge.Replace('.', ','));
												if (su102.StartsWith("100"))
												{
													su101 = su101 + "<ram:ChargeAmount>0.0000</ram:ChargeAmount>\r\n";
												} else
												{
													su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(ksum2.ToString(), 4) + "</ram:ChargeAmount>\r\n";
												}
												if (!basismenge.Equals("0"))
													su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
												su101 = su101 + "</ram:NetPriceProductTradePrice>\r\n";
												su101 = su101 + "</ram:SpecifiedLineTradeAgreement>\r\n";
											}
										}
										else
										{
											su101 = su101 + "<ram:NetPriceProductTradePrice>\r\n";
											su101 = su101 + "<ram:ChargeAmount>" + edi4allmain.k2p(einzelpreis, 4) + "</ram:ChargeAmount>\r\n";
											if (!basismenge.Equals("0"))
												su101 = su101 + "<ram:BasisQuantity unitCode=\"" + meinheit + "\">" + basismenge + "</ram:BasisQuantity>\r\n";
											su101 = su101 + "</ram:NetPriceProductTradePrice>\r\n";
											su101 = su101 + "</ram:SpecifiedLineTradeAgreement>\r\n";
										}
									}
								}
								// The grand total is written as GrandTotalAmount and
								// DuePayableAmount, and it decides whether 148 replaces 149 as
								// LineTotalAmount.
								su145 = line.Substring(3).Trim();
								sw145 = true;
							}
							else if (line.StartsWith("148"))
							{
								// Optional line total. It is used as LineTotalAmount only when it
								// is non-empty and differs from the 145 grand total.
								su148 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("149"))
							{
								// Tax basis total. It is written as TaxBasisTotalAmount and by
								// default as LineTotalAmount, and it is the base of the final tax
								// check.
								su149 = line.Substring(3).Trim();
								sw149 = true;
							}
							else if (line.StartsWith("150"))
							{
								su150 = line.Substring(3).Trim();
							}
							else if (line.StartsWith("151"))
							{
								// Tax total. It is written as TaxTotalAmount with the currency and
								// compared with the sum of the 158 amounts in the final check.
								su151 = line.Substring(3).Trim();
								sw151 = true;
							}
							else if (line.StartsWith("156"))
							{
								// Tax rate for the next 160 breakdown. An empty rate is written as
								// 0.00, and a zero rate selects category E.
								su156 = line.Substring(3).Trim();
								sw156 = true;
							}
							else if (line.StartsWith("157"))
							{
								su157 = line.Substring(3).Trim();
								sw157 = true;
							}
							else if (line.StartsWith("158"))
							{
								// 158 reads "tax amount;category;reason" for the next 160. A line
								// without semicolons replaces only the amount, so category and
								// reason keep the values of the previous 158.
								try
								{
									if (line.Contains(";"))
									{
										string[] array11 = line.Substring(3).Trim().Split(new char[]
										{
											';'
										});
										su158 = array11[0];
										su158kat = array11[1];
										try
										{
											su158grund = array11[2];
										}
										catch { }
									}
									else
										su158 = line.Substring(3).Trim();
								}
								catch { }
								sw158 = true;
							}
							else if (line.StartsWith("160"))
							{
								try
								{
									// 160 carries the taxable base and writes one
									// ApplicableTradeTax breakdown into su114 with the 158 amount
									// and the 156 rate, so 156 and 158 must come before each 160.
									// Example: 156 "19", 158 "19.00", 160 "100.00" give category
									// S, rate 19, the k2p forms of base 100.00 and tax 19.00, and
									// add 19 to rsum. The category rules match 099 but have no
									// XRECHNUNG restriction.
									su114 = su114 + "<ram:ApplicableTradeTax>\r\n";
									su114 = su114 + "<ram:CalculatedAmount>" + edi4allmain.k2p(su158, 2) + "</ram:CalculatedAmount>\r\n";
									su114 = su114 + "<ram:TypeCode>VAT</ram:TypeCode>\r\n";
									su114 = su114 + "<ram:BasisAmount>" + edi4allmain.k2p(line.Substring(3).Trim(), 2) + "</ram:BasisAmount>\r\n";
									if (!su158kat.Equals(""))
									{
										su114 = su114 + "<ram:CategoryCode>" + System.Net.WebUtility.HtmlEncode(su158kat.ToUpper()) + "</ram:CategoryCode>\r\n";
										if (!su158grund.Equals(""))
										{
											su114 = su114 + "<ram:ExemptionReasonCode>" + System.Net.WebUtility.HtmlEncode(su158grund.ToUpper()) + "</ram:ExemptionReasonCode>\r\n";
										} else if (su158kat.ToUpper().Equals("AE"))
											su114 = su114 + "<ram:ExemptionReasonCode>VATEX-EU-AE</ram:ExemptionReasonCode>\r\n";
										else if (su158kat.ToUpper().Equals("G"))
											su114 = su114 + "<ram:ExemptionReasonCode>VATEX-EU-G</ram:ExemptionReasonCode>\r\n";
										else if (su158kat.ToUpper().Equals("K"))
											su114 = su114 + "<ram:ExemptionReasonCode>VATEX-EU-K</ram:ExemptionReasonCode>\r\n";
										else if (su158kat.ToUpper().Equals("E"))
											su114 = su114 + "<ram:ExemptionReasonCode>VATEX-EU-O</ram:ExemptionReasonCode>\r\n";
									}
									else if (su158kat.Equals("") && !su158grund.Equals(""))
									{
										su114 = su114 + "<ram:ExemptionReasonCode>" + System.Net.WebUtility.HtmlEncode(su158grund.ToUpper()) + "</ram:ExemptionReasonCode>\r\n";
									}
									else if (edi4allmain.k2p(su156, 2).Equals("0.00") || edi4allmain.k2p(su156, 2).Equals("0"))
									{
										su114 = su114 + "<ram:CategoryCode>E</ram:CategoryCode>\r\n";
										su114 = su114 + "<ram:ExemptionReasonCode>VATEX-EU-O</ram:ExemptionReasonCode>\r\n";
									}
									else
										su114 = su114 + "<ram:CategoryCode>S</ram:CategoryCode>\r\n";
									if (!su156.Equals(""))
									{
										su114 = su114 + "<ram:RateApplicablePercent>" + edi4allmain.k2p(su156, 2) + "</ram:RateApplicablePercent>\r\n";
									}
									else
									{
										su114 = su114 + "<ram:RateApplicablePercent>0.00</ram:RateApplicablePercent>\r\n";
									}
									su114 = su114 + "</ram:ApplicableTradeTax>\r\n";
									// rsum sums the 158 amounts for the comparison with 151. A
									// failure in this block is only written to the console, and
									// sw160 is still set.
									rsum = System.Convert.ToDouble(su158.Replace('.', ',')) + rsum;
								}
								catch (System.Exception e)
								{
									System.Console.WriteLine("Z1569 " + e.ToString());
								}

								sw160 = true;
								// preisfertig is cleared, so a later 068, 070 or 145 builds the
								// line agreement again from the current position's values.
								preisfertig = false;
							}
							else if (line.StartsWith("162"))
							{
								// Builds the header settlement from the parts read so far. For
								// invoices it is rebuilt after the loop, once the monetary
								// summation exists.
								su107 = "<ram:ApplicableHeaderTradeSettlement>\r\n" + su043 + su065 + su046 + su114 + periode + kopfzusatz + su085 + su084 + su048 + buchungskonto;
								su107 = su107 + "</ram:ApplicableHeaderTradeSettlement>\r\n";
							}
						}
					}

					// After the loop, each required segment that never appeared adds one
					// timestamped line to fehler. 067 counts as required only when a 065 amount
					// was given.
					string fehler = "";

					if (!sw002)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 002 (Belegnummer) fehlt.\r\n";
					}
					if (!sw003)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 003 (Belegdatum) fehlt.\r\n";
					}
					if (!sw028)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 028 fehlt.\r\n";
					}
					if (!sw051)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung der Datei '" + fuktionen.asciidatei + "'. Steuersatz der Rechnung unter Segmentnummer 051 fehlt.\r\n";
					}
					if (!sw067 && !zuabschlagbetrag.Equals(""))
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 067 (Steuersatz des Zu-/Abschlags) fehlt.\r\n";
					}
					if (!sw068)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 068 fehlt.\r\n";
					}
					if (!sw082)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 082 fehlt.\r\n";
					}
					if (!sw086)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 086 (Positionssumme) fehlt.\r\n";
					}
					if (!sw091)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 091 fehlt.\r\n";
					}
					if (!sw099)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 099 (Steuersatz der Position) fehlt.\r\n";
					}
					if (!sw145)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 145 fehlt.\r\n";
					}
					if (!sw149)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 149 fehlt.\r\n";
					}
					if (!sw151)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 151 fehlt.\r\n";
					}
					if (!sw156)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 156 fehlt.\r\n";
					}
					if (!sw157)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 157 fehlt.\r\n";
					}
					if (!sw158)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 158 fehlt.\r\n";
					}
					if (!sw160)
					{
						fehler = fehler + System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Segmentnummer 160 (steuerpflichtige Summe pro Steuersatz) fehlt.\r\n";
					}

					// The collected messages are logged, and fail the run, only while the static
					// document list is empty.
					if (!fehler.Equals("") && document.Count == 0)
					{
						System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
						os.WriteLine(fehler);
						os.Close();
						ex = false;
					}

					// Only invoice kinds get a body. For other kinds the file holds only the XML
					// declaration.
					if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
					{
						try
						{
							// Reading 149, 051 or 151 as numbers can throw. The catch below then
							// fails the run without writing the body.
							double rbptsum;
							if (!zuabschlagbetrag.Equals(""))
							{
								rbptsum = System.Convert.ToDouble(edi4allmain.k2p(su149, 4)) + System.Convert.ToDouble(edi4allmain.k2p(zuabschlagbetrag, 4));
							}
							else
							{
								rbptsum = System.Convert.ToDouble(su149);
							}
							// Tax check: a log entry is written only when 151 differs both from
							// the sum of the 158 amounts and from 149 times the 051 rate divided
							// by 100. This check does not clear ex. Example: 149 "100.00", 051
							// "19" and 151 "19.00" pass.
							double mwststp = System.Convert.ToDouble(su149.Replace('.', ',')) * System.Convert.ToDouble(System.Convert.ToDouble(su051.Replace('.', ','))) / 100;
							if (!edi4allmain.k2p(rsum.ToString(), 2).Equals(edi4allmain.k2p(su151, 2)))
							{
								if (!edi4allmain.k2p(mwststp.ToString(), 2).Equals(edi4allmain.k2p(su151, 2)))
								{
									System.IO.StreamWriter os = new System.IO.StreamWriter(System.Environment.CurrentDirectory + "\\error.log", true);
									os.WriteLine(System.DateTime.Now.ToString() + ": Fehler bei der Konvertierung '" + fuktionen.asciidatei + "'. Steuerbetrag in 151 ist falsch.");
									os.Close();
								}
							}

							// Monetary summation: the charge and allowance totals come from 067,
							// no prepayment is assumed, and the amount due equals the 145 grand
							// total.
							su048 = su048 + "<ram:SpecifiedTradeSettlementHeaderMonetarySummation>\r\n";
							if (su148.Equals("") || su148.Equals(su145))
							{
								su048 = su048 + "<ram:LineTotalAmount>" + edi4allmain.k2p(su149, 2) + "</ram:LineTotalAmount>\r\n";
							}
							else
							{
								su048 = su048 + "<ram:LineTotalAmount>" + edi4allmain.k2p(su148, 2) + "</ram:LineTotalAmount>\r\n";
							}
							su048 = su048 + "<ram:ChargeTotalAmount>" + edi4allmain.k2p(skpzsum.ToString(), 2) + "</ram:ChargeTotalAmount>\r\n";
							su048 = su048 + "<ram:AllowanceTotalAmount>" + edi4allmain.k2p(rbpzsum.ToString(), 2) + "</ram:AllowanceTotalAmount>\r\n";
							su048 = su048 + "<ram:TaxBasisTotalAmount>" + edi4allmain.k2p(su149, 2) + "</ram:TaxBasisTotalAmount>\r\n";
							su048 = su048 + "<ram:TaxTotalAmount currencyID=\"" + System.Net.WebUtility.HtmlEncode(waehrung) + "\">" + edi4allmain.k2p(su151, 2) + "</ram:TaxTotalAmount>\r\n";
							su048 = su048 + "<ram:GrandTotalAmount>" + edi4allmain.k2p(su145, 2) + "</ram:GrandTotalAmount>\r\n";
							su048 = su048 + "<ram:TotalPrepaidAmount>0.00</ram:TotalPrepaidAmount>\r\n";
							su048 = su048 + "<ram:DuePayableAmount>" + edi4allmain.k2p(su145, 2) + "</ram:DuePayableAmount>\r\n";
							su048 = su048 + "</ram:SpecifiedTradeSettlementHeaderMonetarySummation>\r\n";
							// su107 is rebuilt now that su048 holds the summation. Its order:
							// currency and creditor ID, invoicee, payment means, tax breakdown,
							// billing period, kopfzusatz, header allowances and charges, payment
							// terms, summation, accounting account.
							su107 = "<ram:ApplicableHeaderTradeSettlement>\r\n" + su043 + su065 + su046 + su114 + periode + kopfzusatz + su085 + su084 + su048 + buchungskonto;
							su107 = su107 + "</ram:ApplicableHeaderTradeSettlement>\r\n";
							// Output order: header and document (su028), su076, all line items,
							// header agreement, header delivery, header settlement, then the
							// closing tags.
							o1.Write(su028);
							o1.Write(su076);
							if (nachrart.Equals("INVOIC") || nachrart.Equals("GUTSCHRIFT"))
							{
								// The last position is appended here, since no later 068 or 070
								// flushed it.
								su064 = su064 + sy + su101 + su083 + su080 + zeilensumme;
								su064 = su064 + "</ram:IncludedSupplyChainTradeLineItem>\r\n";
							}
							o1.Write(su064);
							o1.Write(vereinbarung);
							o1.Write(su042);
							o1.Write(su107);
							o1.WriteLine("</rsm:SupplyChainTradeTransaction>");
							o1.WriteLine("</rsm:CrossIndustryInvoice>");
						}
						catch (System.Exception e)
						{
							System.Console.WriteLine("Z1569 " + e.ToString());
							ex = false;
						}
					}

					// The writer and stream are closed before the file is deleted or moved below.
					o1.Close();
					fs.Close();
					fs.Dispose();
					o1.Dispose();

					// No 001 line was read, so the partial file is deleted and an empty string
					// returned.
					if (nachrart.Equals(""))
					{
						System.IO.File.Delete(a);
						return "";
					}
					else if (ex)
						return a;
					else
					{
						// A failed run keeps its output, renamed to FEHLER and the timestamp.
						System.IO.File.Move(a, currentDir + "\\FEHLER" + timestamp + ".xml");
						return "";
					}
				}
				catch (System.IO.IOException)
				{
					if (nachrart.Equals(""))
					{
						System.IO.File.Delete(a);
					}
					return "";
				}
			}
			catch (System.IO.IOException)
			{
				return "";
			}
		}
		/// <summary>
		/// Reorders a "dd.mm.yyyy" string to "yyyy-mm-dd" using fixed character positions: 0-1 for
		/// the day, 3-4 for the month, 6-9 for the year. The separators are not checked, and
		/// anything after the year is dropped. Input shorter than ten characters, or null, gets the
		/// fixed fallback string from the catch.
		/// </summary>
		public static string jmt2xmldat(string dat_in)
		{
			string text = "";
			try
			{
				text = string.Concat(new string[]
				{
				dat_in.Substring(6, 4),
				"-",
				dat_in.Substring(3, 2),
				"-",
				dat_in.Substring(0, 2)
				});
			}
			catch (System.Exception)
			{
				text = "1970-01-01";
			}
			return text;
		}
		/// <summary>
		/// Maps the start of a payment word, compared in lower case, to a payment code: bar 10,
		/// scheck 20, karte 48, lastschrift 49, dauerauftrag 57, anything else 30. Example:
		/// "Lastschrift SEPA" gives 49. 052 treats 49 as direct debit and 48 as card. A null input
		/// throws, and the caller in 044 catches that.
		/// </summary>
		public static string zahlmittel(string input)
		{
			string text = "30";
			if (input.ToLower().StartsWith("bar"))
				text = "10";
			else if (input.ToLower().StartsWith("scheck"))
				text = "20";
			else if (input.ToLower().StartsWith("karte"))
				text = "48";
			else if (input.ToLower().StartsWith("lastschrift"))
				text = "49";
			else if (input.ToLower().StartsWith("dauerauftrag"))
				text = "57";
			return text;
		}
	}
}
