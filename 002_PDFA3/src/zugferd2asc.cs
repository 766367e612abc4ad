/*
 * Converts invoice XML into the line-based text file rechnung.asc in the current directory, where
 * every line starts with a three-digit record code. The XML comes either from a plain file via
 * xmlextract or from files embedded in a PDF via extract and extractLowLevel, which use PDFBox;
 * canParse checks the text for invoice markers. parse then builds a DOM with the Java XML parser
 * and walks one element family after another, adding coded strings to the field lists. It writes
 * sorted header records, then header charges, then positions aligned by index across the posara
 * lists, then sorted totals and, when the totals check passes, the per-tax breakdown. The lists
 * and the pos flag are fields that nothing clears, so each parse call on the same instance adds to
 * what earlier calls collected.
 */
using System;
using System.IO;
using System.Windows.Forms;
using System.Xml.XPath;

using javax.xml;
using javax.xml.parsers;
using javax.xml.transform;
using javax.xml.transform.dom;
using javax.xml.transform.stream;
using org.w3c.dom;
using org.w3c.dom.@ls;
using org.xml.sax;

using java.io;

using org.apache.pdfbox.cos;
using org.apache.pdfbox.exceptions;
using org.apache.pdfbox;
using org.apache.pdfbox.pdfparser;
using org.apache.pdfbox.pdmodel;
using org.apache.pdfbox.pdmodel.common.filespecification;
using org.apache.pdfbox.pdmodel.common;

using System.Collections;


using PDFA3;
namespace PDFA3
{
	/// <summary>
	/// Holds the extracted XML bytes and every record list from the extraction call through parse;
	/// the lists are never reset, so one instance serves one conversion.
	/// </summary>
	class zugferd2asc
	{
	    /// <summary>
	    /// Set by setForeignReference; no other member shown here reads it.
	    /// </summary>
	    private String foreignReference;

	    /// <summary>
	    /// Becomes true once extractLowLevel meets at least one embedded file; xmlextract leaves it
	    /// unchanged. Read through ContainsMeta.
	    /// </summary>
	    private bool containsMeta = false;
	    /// <summary>
	    /// The invoice XML as UTF-8 bytes, null until an extraction or setMeta call; parse and
	    /// parse_quotes feed it straight to the XML parser, so one of those must run first.
	    /// </summary>
	    private byte[] rawXML = null;
               
        /// <summary>
        /// Header records, each a three-digit code followed by its value; parse sorts this list
        /// before writing, so the order in which entries are added does not reach the file.
        /// </summary>
        private ArrayList kopfara = new ArrayList();
        private ArrayList posara = new ArrayList();
        /// <summary>
        /// Header charge and allowance values, one list per code; they are written by index, so
        /// entry i of each list lands in the same output group.
        /// </summary>
        private ArrayList kopfara_61 = new ArrayList();
        private ArrayList kopfara_63 = new ArrayList();
        private ArrayList kopfara_64 = new ArrayList();
        private ArrayList kopfara_65 = new ArrayList();
        private ArrayList kopfara_67 = new ArrayList();
        /// <summary>
        /// Position values, one list per code; the output loop writes entry i from every list as
        /// one block, so a value missing from one list shifts all its later entries onto other
        /// positions.
        /// </summary>
        private ArrayList posara_68 = new ArrayList();
        private ArrayList posara_70 = new ArrayList();
        private ArrayList posara_71 = new ArrayList();
        private ArrayList posara_72 = new ArrayList();
        private ArrayList posara_82 = new ArrayList();
        private ArrayList posara_84 = new ArrayList();
        private ArrayList posara_85 = new ArrayList();
        private ArrayList posara_86 = new ArrayList();
        private ArrayList posara_91 = new ArrayList();
        private ArrayList posara_96 = new ArrayList();
        private ArrayList posara_99 = new ArrayList();
        /// <summary>
        /// Per-tax breakdown values by code, written by index and only when the totals check
        /// passes.
        /// </summary>
        private ArrayList sumara_158 = new ArrayList();
        private ArrayList sumara_157 = new ArrayList();
        private ArrayList sumara_156 = new ArrayList();
        private ArrayList sumara_160 = new ArrayList();
        private ArrayList sumara_161 = new ArrayList();
        /// <summary>
        /// Document total records; sorted before writing and scanned to decide whether the
        /// breakdown is written.
        /// </summary>
        private ArrayList sumara = new ArrayList();
        /// <summary>
        /// Chooses where delivery dates go: false sends them to header record 004, true to
        /// posara_96 as 097. parse sets it only after the delivery-date step has run, so that step
        /// sees the value a previous call left, false on a new instance.
        /// </summary>
        private bool pos = false;

        /// <summary>
        /// Loads a plain XML file into rawXML. The bytes are decoded as UTF-8 and re-encoded by
        /// setMeta, so rawXML ends up holding the UTF-8 form of the decoded text, with invalid byte
        /// sequences replaced by the replacement character.
        /// </summary>
        public void xmlextract(string filename)
        {
            FileStream f = System.IO.File.OpenRead(filename);
            byte[] totalBytes = ReadWholeArray(f);
            f.Close();
            rawXML = totalBytes;
            setMeta(System.Text.Encoding.UTF8.GetString(rawXML));

        }
        /// <summary>
        /// Reads exactly stream.Length bytes in a loop, because one Read call may return fewer
        /// bytes than asked for. Example: for a 10-byte stream whose first Read returns 6,
        /// remaining becomes 4 and offset 6, and the next Read fills bytes 6 to 9. The stream must
        /// support Length, so a non-seekable stream fails before any read.
        /// </summary>
        public static byte[] ReadWholeArray(Stream stream)
        {
            byte[] data = new byte[stream.Length];
            int offset = 0;
            int remaining = data.Length;
            while (remaining > 0)
            {
                int read = stream.Read(data, offset, remaining);
                // A Read returning 0 before the buffer is full means the stream ended early; the
                // message reports how many bytes were still missing.
                if (read <= 0)
                    throw new EndOfStreamException
                        (String.Format("End of stream reached with {0} bytes left to read", remaining));
                remaining -= read;
                offset += read;
            }
            return data;
        }
        /// <summary>
        /// Opens the PDF through Java streams and hands it to extractLowLevel. A Java IOException
        /// from opening, loading or reading is printed and swallowed, so the caller gets no error
        /// and must check ContainsMeta or getMeta.
        /// </summary>
        public void extract(String pdfFilename)
        {
            try
            {
                extractLowLevel(new BufferedInputStream(new FileInputStream(pdfFilename)));
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }
        }
        /// <summary>
        /// Loads the PDF with PDFBox and copies each embedded file from the catalog's name
        /// dictionary into rawXML. With several embedded files each one overwrites the previous, so
        /// only the last visited remains; without an embedded-files tree the method returns with
        /// rawXML and containsMeta unchanged.
        /// </summary>
        public void extractLowLevel(InputStream pdfStream)
        {
            PDDocument doc = null;
            try
            {
                doc = PDDocument.load(pdfStream);

                PDDocumentNameDictionary documentNameDictionary = new PDDocumentNameDictionary(doc.getDocumentCatalog());
                PDEmbeddedFilesNameTreeNode efTree = documentNameDictionary.getEmbeddedFiles();
                if (efTree == null) { doc.close(); return; }
                // The keys are copied to an array first; the foreach casts each one to string.
                Object[] eft = efTree.getNames().keySet().toArray();
                foreach (string filenameObj in eft)
                {
                    containsMeta = true;
                    // Each name is looked up again in the tree and cast to a complex file
                    // specification to reach its embedded stream.
                    PDComplexFileSpecification fileSpec = (PDComplexFileSpecification)efTree.getNames().get(filenameObj);
                    PDEmbeddedFile ef = fileSpec.getEmbeddedFile();
                    rawXML = ef.getByteArray();
                    // Round-trips the bytes through a UTF-8 string, as xmlextract does.
                    setMeta(System.Text.Encoding.UTF8.GetString(rawXML));
                }
            }
            catch (java.io.IOException e)
            {
                
                // Rethrows so the caller receives the error after the finally block has closed the
                // document.
                throw e;
            }
            finally
            {
                // Errors while closing are ignored so they cannot replace an exception already on
                // its way out.
                try
                {
                    if (doc != null)
                    {
                        doc.close();
                    }
                }
                catch (java.io.IOException)
                {
                }
            }
        }
        /// <summary>
        /// Parses rawXML and collects only the ExchangedDocument header values into kopfara: 001
        /// for name and type label, 002 for id, 010 for content in braces. Nothing is written here;
        /// the entries stay in kopfara and are written by a later parse call on the same instance.
        /// </summary>
        public void parse_quotes()
        {
            DocumentBuilderFactory domFactory = null;
            DocumentBuilder builder = null;
            Document doc = null;

            domFactory = DocumentBuilderFactory.newInstance();
            // Namespace awareness is required because every lookup below matches by local name
            // under the wildcard namespace *, and getLocalName gives null for nodes from a parser
            // that is not namespace aware.
            domFactory.setNamespaceAware(true);
            try
            {
                // This parser feature makes any DOCTYPE declaration a parse error, so no DTD is
                // processed. If the feature is rejected, the exception is printed and builder
                // stays null.
                domFactory.setFeature("http://apache.org/xml/features/disallow-doctype-decl", true);
                builder = domFactory.newDocumentBuilder();
            }
            catch (javax.xml.parsers.ParserConfigurationException e)
            {
                e.printStackTrace();
            }
            try
            {               
                // The parser reads the UTF-8 bytes of rawXML directly; a SAX or IO error is
                // printed and leaves doc null.
                InputStream s_in = new ByteArrayInputStream(rawXML);
                doc = builder.parse(s_in);
            }
            catch (SAXException e)
            {
                e.printStackTrace();
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }


            // Matches ExchangedDocument elements in any namespace and at any depth; only their
            // direct children are inspected, compared by lower-cased local name.
            NodeList nList = doc.getElementsByTagNameNS("*", "ExchangedDocument");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("name"))
					{
						kopfara.Add("001" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("typecode"))
					{
						// The type code is mapped to a label stored under 001; any code outside
						// the listed ones, including an empty one, also yields Rechnung. A
						// document with both a name and a type code child therefore gets two 001
						// entries.
						String suchwert = suche.getTextContent().Trim();
						if(suchwert.Equals("380")) 
							kopfara.Add("001Rechnung");
						else if(suchwert.Equals("381")) 
							kopfara.Add("001Gutschrift");
						else if(suchwert.Equals("384")) 
							kopfara.Add("001Warengutschrift");
						else if(suchwert.Equals("83")) 
							kopfara.Add("001Wertgutschrift");
						else if(suchwert.Equals("326")) 
							kopfara.Add("001Teilrechung");
						else if(suchwert.Equals("389")) 
							kopfara.Add("001Self billed Invoic");
						else 
							kopfara.Add("001Rechnung");
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("id"))
					{
						kopfara.Add("002" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("content"))
					{
						kopfara.Add("010{" + suche.getTextContent().Trim() + "}");
					}
				}
			}
		}
		/// <summary>
		/// Runs the full conversion: parses rawXML, fills the field lists section by section and
		/// finally writes rechnung.asc. Each section searches the whole document with
		/// getElementsByTagNameNS, so an element name used at header and at line level feeds both
		/// into the same list. rawXML must be set beforehand; parse errors are only printed.
		/// </summary>
		public void parse()
		{
            DocumentBuilderFactory domFactory = null;
            DocumentBuilder builder = null;
            Document doc = null;

            domFactory = DocumentBuilderFactory.newInstance();
            domFactory.setNamespaceAware(true);
            try
            {
                domFactory.setFeature("http://apache.org/xml/features/disallow-doctype-decl", true);
                builder = domFactory.newDocumentBuilder();
            }
            catch (javax.xml.parsers.ParserConfigurationException e)
            {
                e.printStackTrace();
            }
            try
            {               
                InputStream s_in = new ByteArrayInputStream(rawXML);
                doc = builder.parse(s_in);
            }
            catch (SAXException e)
            {
                e.printStackTrace();
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }

            // Opened with append false, so each run replaces rechnung.asc in the current working
            // directory; it stays open until the end of the method.
            System.IO.StreamWriter file = new System.IO.StreamWriter(Environment.CurrentDirectory + "\\rechnung.asc", false);

            NodeList nList = doc.getElementsByTagNameNS("*", "ExchangedDocument");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("name"))
					{
						kopfara.Add("001" + suche.getTextContent().Trim());
					}
					// Same code-to-label mapping as in parse_quotes.
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("typecode"))
					{
						String suchwert = suche.getTextContent().Trim();
						if(suchwert.Equals("380")) kopfara.Add("001Rechnung");
						else if(suchwert.Equals("381")) kopfara.Add("001Gutschrift");
						else if(suchwert.Equals("384")) kopfara.Add("001Warengutschrift");
						else if(suchwert.Equals("83")) kopfara.Add("001Wertgutschrift");
						else if(suchwert.Equals("326")) kopfara.Add("001Teilrechung");
						else if(suchwert.Equals("389")) kopfara.Add("001Self billed Invoic");
						else kopfara.Add("001Rechnung");
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("id"))
					{
						kopfara.Add("002" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("issuedatetime"))
					{
						// The date text is read as eight characters YYYYMMDD and rearranged to
						// DD.MM.YYYY; a value shorter than eight characters makes Substring throw,
						// and nothing in parse catches it.
						String zwo = suche.getTextContent().Trim();
						zwo = zwo.Substring(6,2) + "." + zwo.Substring(4,2) + "." + zwo.Substring(0,4);
						kopfara.Add("003" + zwo);
					}		
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("includednote"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int k = 0; k <  zw2.getLength(); k++)
						{
							Node zheche = zw2.item(k);

							if(zheche.getLocalName() != null && zheche.getLocalName().ToLower().Equals("content"))
							{
									kopfara.Add("010{" + suche.getTextContent().Trim() + "}");
							}
						}
					}
				}
			}
            nList = doc.getElementsByTagNameNS("*", "BillingSpecifiedPeriod");
            for (int i = 0; i < nList.getLength(); i++)
            {
				String zeit = "";
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("startdatetime"))
					{
						zeit = suche.getTextContent().Trim();
						zeit = zeit.Substring(6,2) + "." + zeit.Substring(4,2) + "." + zeit.Substring(0,4);
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("enddatetime"))
					{
						zeit = zeit + ";" + suche.getTextContent().Substring(6,2) + "." + suche.getTextContent().Substring(4,2) + "." + suche.getTextContent().Substring(0,4).Trim();
					}
				}
			}
			//Datum HEader
            nList = doc.getElementsByTagNameNS("*", "ActualDeliverySupplyChainEvent");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("occurrencedatetime"))
					{

						NodeList zw2 = suche.getChildNodes();
						for (int k = 0; k <  zw2.getLength(); k++)
						{
							Node zheche = zw2.item(k);

							// With pos false the occurrence date becomes header record 004 in
							// DD.MM.YYYY form; with pos true the raw text goes to posara_96 as
							// 097.
							if(zheche.getLocalName() != null && zheche.getLocalName().ToLower().Equals("datetimestring"))
							{
								if(pos) posara_96.Add("097" + zheche.getTextContent());
								else 
								{
									kopfara.Add("004" + zheche.getTextContent().Substring(6,2) + "." + zheche.getTextContent().Substring(4,2) + "." + zheche.getTextContent().Substring(0,4));
								}
							}
						}
					}
				}
			}
            nList = doc.getElementsByTagNameNS("*", "SpecifiedTradePaymentTerms");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					// Description becomes 009; the due date is split at T and only the part before
					// it is passed to edi4allmain.jmt2dat for record 054.
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("description"))
					{
						kopfara.Add("009" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("duedatedatetime"))
					{
						String[] st2 = suche.getTextContent().Trim().Split('T');
						kopfara.Add("054" + edi4allmain.jmt2dat(st2[0]));
					}
				}
			}

			//Bestellung B->A
			nList = doc.getElementsByTagNameNS("*", "ApplicableHeaderTradeAgreement");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					// Buyer order, delivery note and contract references map to 011, 013 and 017,
					// each taken from the issuerassignedid child of its referenced document.
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("buyerorderreferenceddocument"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh2wispa = zw2.item(h);
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("issuerassignedid"))
							{
								kopfara.Add("011" + zh2wispa.getTextContent());
							}
						}
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("deliverynotereferenceddocument"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh2wispa = zw2.item(h);
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("issuerassignedid"))
							{
								kopfara.Add("013" + zh2wispa.getTextContent());
							}
						}
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("contractreferenceddocument"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh2wispa = zw2.item(h);
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("issuerassignedid"))
							{
								kopfara.Add("017" + zh2wispa.getTextContent());
							}
						}
					}
				}
			}
			//Lieferschein B->A
			nList = doc.getElementsByTagNameNS("*", "ApplicableHeaderTradeDelivery");
            for (int i = 0; i < nList.getLength(); i++)
            {
            	// pos is set false here, after the delivery-date section has already read it.
            	// Delivery-note and contract references in this section use the same 013 and 017
            	// codes as the agreement section, so a reference present in both places yields two
            	// entries.
            	pos = false;
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("deliverynotereferenceddocument"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh2wispa = zw2.item(h);
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("issuerassignedid"))
							{
								kopfara.Add("013" + zh2wispa.getTextContent());
							}
						}
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("contractreferenceddocument"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh2wispa = zw2.item(h);
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("issuerassignedid"))
							{
								kopfara.Add("017" + zh2wispa.getTextContent());
							}
						}
					}
				}
			}			
			// Käufer
			nList = doc.getElementsByTagNameNS("*", "BuyerTradeParty");
			// These buyer strings live outside the loop, so with several BuyerTradeParty elements
			// a value missing from a later one keeps the earlier element's value; only the address
			// parts are reset per element.
			String buyerData = "";
			String buyerContact = "";
			String buyerPhone = "";
			String buyerEmail = "";
			String buyerTaxId = "";
            for (int i = 0; i < nList.getLength(); i++)
            {
				String buyerPostcode = "";
				String buyerStreet = "";
				String buyerCity = "";
				String buyerCountry = "";
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					// A direct id child becomes its own 029 record; globalid starts buyerData and
					// name appends ;name; to it.
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("id"))
					{
						kopfara.Add("029" + suche.getTextContent().Trim());
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("globalid"))
					{
						buyerData = suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("name"))
					{
						buyerData = buyerData + ";" + suche.getTextContent().Trim() + ";";
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("definedtradecontact"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);

							// Inside the contact, personname overrides departmentname when it
							// comes later; phone and e-mail take the whole text content of their
							// elements, including that of any children.
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("departmentname"))
							{
								buyerContact = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("personname"))
							{
								buyerContact = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("telephoneuniversalcommunication"))
							{
								buyerPhone = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("emailuriuniversalcommunication"))
							{
								buyerEmail = zheli.getTextContent().Trim();
							}
						}
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("postaltradeaddress"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);

							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("postcodecode"))
							{
								buyerPostcode = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("lineone"))
							{
								buyerStreet = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("cityname"))
							{
								buyerCity = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("countryid"))
							{
								buyerCountry = zheli.getTextContent().Trim();
							}
						}
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("uriuniversalcommunication"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);

							// A uriid under uriuniversalcommunication also goes to buyerEmail and
							// overrides the contact e-mail when it comes later.
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("uriid"))
							{
								buyerEmail = zheli.getTextContent().Trim();
							}
						}
					}
		
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("specifiedtaxregistration"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);

							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("id"))
							{
								buyerTaxId = zheli.getTextContent().Trim();
							}
						}
					}
				}
				// Fixed field order globalid;name;;street;country;postcode;city. Example: globalid
				// G, name N, street S, country C, postcode P and city T give 028G;N;;S;C;P;T.
				buyerData = buyerData + ";" + buyerStreet + ";" + buyerCountry + ";" + buyerPostcode + ";" + buyerCity;
				kopfara.Add("028" + buyerData);

				// Record 030 is taxid;contact;phone;;email, with an empty field between phone and
				// e-mail.
				String sStringMain = buyerTaxId + ";" + buyerContact + ";" + buyerPhone + ";;" + buyerEmail;
				kopfara.Add("030" + sStringMain);
 
			}
					
			// Rechnungsempfänger
			nList = doc.getElementsByTagNameNS("*", "InvoiceeTradeParty");
			String invoiceeData = "";
            for (int i = 0; i < nList.getLength(); i++)
            {
				String invoiceePostcode = "";
				String invoiceeCity = "";
				String invoiceeStreet = "";
				String invoiceeCountry = "";
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					// A direct id child of the invoicee becomes its own 032 record.
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("id"))
					{
						kopfara.Add("032" + suche.getTextContent().Trim());
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("globalid"))
					{
						invoiceeData = suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("name"))
					{
						invoiceeData = invoiceeData + ";" + suche.getTextContent().Trim() + ";";
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("postaltradeaddress"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("postcodecode"))
							{
								invoiceePostcode = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("lineone"))
							{
								invoiceeStreet = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("cityname"))
							{
								invoiceeCity = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("countryid"))
							{
								invoiceeCountry = zheli.getTextContent().Trim();
							}
						}
					}
				}
				// Same layout as the buyer record, written as 031; invoiceeData is declared
				// outside the loop, so without a globalid a later invoicee starts from the
				// previous one's text.
				invoiceeData = invoiceeData + ";" + invoiceeStreet + ";" + invoiceeCountry + ";" + invoiceePostcode + ";" + invoiceeCity;
				kopfara.Add("031" + invoiceeData);
			}

			// Lieferempfänger
			nList = doc.getElementsByTagNameNS("*", "ShipToTradeParty");
			String shipToData = "";
            for (int i = 0; i < nList.getLength(); i++)
            {
				String shipToPostcode = "";
				String shipToStreet = "";
				String shipToCity = "";
				String shipToCountry = "";
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("globalid"))
					{
						shipToData = suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("name"))
					{
						shipToData = shipToData + ";" + suche.getTextContent().Trim() + ";";
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("postaltradeaddress"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("postcodecode"))
							{
								shipToPostcode = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("lineone"))
							{
								shipToStreet = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("cityname"))
							{
								shipToCity = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("countryid"))
							{
								shipToCountry = zheli.getTextContent().Trim();
							}
						}
					}
				}
				// Same layout again, written as 034; the ship-to party has no id record.
				shipToData = shipToData + ";" + shipToStreet + ";" + shipToCountry + ";" + shipToPostcode + ";" + shipToCity;
				kopfara.Add("034" + shipToData);
			}

			// Verkäufer
			nList = doc.getElementsByTagNameNS("*", "SellerTradeParty");
			// Seller strings live outside the loop and keep their values across several
			// SellerTradeParty elements.
			String sellerData = "";
			String sellerEmail = "";
			String sellerPhone = "";
			String sellerBank = "";
			String sellerTax = "";
			String sellerContact = "";
            for (int i = 0; i < nList.getLength(); i++)
            {
				String sellerPostcode = "";
				String sellerCity = "";
				String sellerStreet = "";
				String sellerCountry = "";
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("globalid"))
					{
						sellerData = suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("name"))
					{
						sellerData = sellerData + ";" + suche.getTextContent().Trim() + ";";
					}

					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("definedtradecontact"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("departmentname"))
							{
								sellerContact = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("personname"))
							{
								sellerContact = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("telephoneuniversalcommunication"))
							{
								sellerPhone = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("emailuriuniversalcommunication"))
							{
								sellerEmail = zheli.getTextContent().Trim();
							}
						}
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("postaltradeaddress"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("postcodecode"))
							{
								sellerPostcode = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("lineone"))
							{
								sellerStreet = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("cityname"))
							{
								sellerCity = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("countryid"))
							{
								sellerCountry = zheli.getTextContent().Trim();
							}
						}
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("id"))
					{
						// A direct id child is used twice: here as the start of sellerBank, which
						// later heads record 044, and below appended after ;; to sellerTax.
						sellerBank = suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("specifiedtaxregistration"))
					{
						// specifiedtaxregistration overwrites sellerTax with its whole text, so an
						// id read before it is lost from 045 while one read after it is kept.
						sellerTax = suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("id"))
					{
						sellerTax = sellerTax + ";;" + suche.getTextContent().Trim();
					}
				}
				// Record 045 becomes tax;;id;contact;phone;;email; record 043 uses the same
				// address layout as the buyer.
				sellerTax = sellerTax + ";" + sellerContact + ";" + sellerPhone + ";;" + sellerEmail;
				sellerData = sellerData + ";" + sellerStreet + ";" + sellerCountry + ";" + sellerPostcode + ";" + sellerCity;
				kopfara.Add("043" + sellerData);
				kopfara.Add("045" + sellerTax);
			}

			// Frachtführer
			nList = doc.getElementsByTagNameNS("*", "ShipFromTradeParty");
			String shipFromData = "";
            for (int i = 0; i < nList.getLength(); i++)
            {
				String shipFromCity = "";
				String shipFromPostcode = "";
				String shipFromStreet = "";
				String shipFromCountry = "";
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("globalid"))
					{
						shipFromData = suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("name"))
					{
						shipFromData = shipFromData + ";" + suche.getTextContent().Trim() + ";";
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("definedtradecontact"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("departmentname"))
							{
								// Department names from the contact and from a direct child are
								// both appended with a semicolon, so they add extra fields before
								// the address part.
								shipFromData = shipFromData + ";" + zheli.getTextContent().Trim();
							}
						}
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("departmentname"))
					{
						shipFromData = shipFromData + ";" + suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("postaltradeaddress"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("postcodecode"))
							{
								shipFromPostcode = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("lineone"))
							{
								shipFromStreet = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("linetwo"))
							{
								// linetwo is appended to the street with no separator, so lineone
								// A and linetwo B give AB.
								shipFromStreet += zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("cityname"))
							{
								shipFromCity = zheli.getTextContent().Trim();
							}
							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("countryid"))
							{
								shipFromCountry = zheli.getTextContent().Trim();
							}
						}
					}
				}
				shipFromData = shipFromData + ";" + shipFromStreet + ";" + shipFromCountry + ";" + shipFromPostcode + ";" + shipFromCity;
				// Ship-from records use code 049 with the same trailing address layout.
				kopfara.Add("049" + shipFromData);
			}

			// Zahlungsanweisung IBAN
			nList = doc.getElementsByTagNameNS("*", "PayeePartyCreditorFinancialAccount");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("ibanid"))
					{
						// IBAN values are appended to sellerBank with a semicolon; each one found
						// adds another field.
						sellerBank = sellerBank + ";" + suche.getTextContent().Trim();
					}
				}
			}
			// Zahlungsanweisung BIC
			nList = doc.getElementsByTagNameNS("*", "PayeeSpecifiedCreditorFinancialInstitution");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("bicid"))
					{
						sellerBank = sellerBank + ";" + suche.getTextContent().Trim();
					}
				}
				kopfara.Add("044" + sellerBank);
			}

			// Projektreferent
			nList = doc.getDocumentElement().getElementsByTagNameNS("*", "SpecifiedProcuringProject");
            for (int i = 0; i < nList.getLength(); i++)
            {
				String projectId = "";
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("id"))
					{
						projectId = suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("name"))
					{
						// The 027 record pairs the name with the project id read before it; an id
						// that follows the name is not included.
						kopfara.Add("027" + suche.getTextContent().Trim() + ";" + projectId);
					}
				}
			}
			// Währungscode
			nList = doc.getDocumentElement().getElementsByTagNameNS("*", "InvoiceCurrencyCode");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);
				// Currency codes at any depth each add a 052 entry.
				kopfara.Add("052" + node.getTextContent().Trim());
			}
			// Buchungstext
			nList = doc.getElementsByTagNameNS("*", "SpecifiedTradePaymentTerms");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("duedatedatetime"))
					{
						// The second pass over SpecifiedTradePaymentTerms adds the converted due
						// date only if the first pass has not already added it.
						String dueDate = "054" + edi4allmain.jmt2dat(suche.getTextContent().Trim().Split('T')[0]);
						// Contains compares exact strings, so an identical 054 entry from the
						// first pass prevents a duplicate.
						if (!kopfara.Contains(dueDate)) kopfara.Add(dueDate);
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("applicabletradepaymentdiscountterms"))
					{
						NodeList zwf = suche.getChildNodes();
						for (int k = 0; k <  zwf.getLength(); k++)
						{
							Node zheli = zwf.item(k);

							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("basisperiodmeasure"))
							{
								// Discount terms add 055 for the basis period and 057 for the
								// percentage; several discount terms give several of each.
								kopfara.Add("055" + zheli.getTextContent().Trim());
							}

							if(zheli.getLocalName() != null && zheli.getLocalName().ToLower().Equals("calculationpercent"))
							{
								kopfara.Add("057" + zheli.getTextContent().Trim());
							}
						}
					}
				}
			}
			// Skonto Zeilenrabatt
			nList = doc.getElementsByTagNameNS("*", "SpecifiedTradeAllowanceCharge");
            // Matches allowance and charge elements at every depth, header and line level alike.
            // An element missing one of the children leaves that list shorter, so index-based
            // output pairs later values with another charge's.
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("reason"))
					{
						kopfara_61.Add("061" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("actualamount"))
					{
						kopfara_65.Add("065" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("basisamount"))
					{
						kopfara_64.Add("064" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("calculationpercent"))
					{
						kopfara_63.Add("063" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("categorytradetax"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh = zw2.item(h);
							if (zh.getLocalName() != null && zh.getLocalName().ToLower().Equals("rateapplicablepercent"))
							{
								kopfara_67.Add("067" + zh.getTextContent().Trim());
							}
						}
					}
				}
			}
			// Speditionskosten
			nList = doc.getElementsByTagNameNS("*", "SpecifiedLogisticsServiceCharge");
            // Logistics charges feed the same 061, 065 and 067 lists as allowances, after them,
            // and add no 063 or 064 value.
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("description"))
					{
						kopfara_61.Add("061" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("appliedamount"))
					{
						kopfara_65.Add("065" + suche.getTextContent().Trim());
					}

					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("categorytradetax"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh = zw2.item(h);
							if (zh.getLocalName() != null && zh.getLocalName().ToLower().Equals("rateapplicablepercent"))
							{
								kopfara_67.Add("067" + zh.getTextContent().Trim());
							}
						}
					}
				}
			}

			// Positionen
			nList = doc.getDocumentElement().getElementsByTagNameNS("ShipToTradeParty", "PostalTradeAddress");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);
				posara_99.Add("099" + node.getTextContent().Trim());
			}
			// lineId stays empty, so every 068 entry ends with a semicolon.
			String lineId = "";
			// Line notes go to posara_85 as 085 in braces, the same list that product descriptions
			// use below.
			nList = doc.getElementsByTagNameNS("*", "AssociatedDocumentLineDocument");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);
				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("includednote"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int k = 0; k <  zw2.getLength(); k++)
						{
							Node zheche = zw2.item(k);

							if(zheche.getLocalName() != null && zheche.getLocalName().ToLower().Equals("content"))
							{
								posara_85.Add("085{" + suche.getTextContent().Trim() + "}");
							}
						}
					}
				}
			}

			nList = doc.getElementsByTagNameNS("*", "SpecifiedTradeProduct");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);
				String buyerArticle = "";

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("globalid"))
					{
						posara_68.Add("068" + suche.getTextContent().Trim() + ";" + lineId);
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("buyerassignedid"))
					{
						// Eindeutige Artikelnummer des Käufers
						buyerArticle = "071" + suche.getTextContent().Trim();
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("sellerassignedid"))
					{
						// Eindeutige Artikelnummer des Verkäufers
						posara_70.Add("070" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("name"))
					{
						posara_72.Add("072{" + suche.getTextContent().Trim() + "}");
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("description"))
					{
						// Product descriptions share posara_85 with the line notes added above, so
						// notes come first in that list and its indexes need not follow the
						// product order.
						posara_85.Add("085{" + suche.getTextContent().Trim() + "}");
					}
				}
				// One entry per product, empty when it has no buyer article number.
				posara_71.Add(buyerArticle);
			}

			nList = doc.getDocumentElement().getElementsByTagNameNS("*", "SpecifiedLineTradeDelivery");
            for (int i = 0; i < nList.getLength(); i++)
            {

				Node node = nList.item(i);
				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);

					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("billedquantity"))
					{
						// Billed and charge-free quantities add 082 and 084; a line without a
						// charge-free quantity leaves posara_84 shorter than the line count.
						posara_82.Add("082" + suche.getTextContent().Trim());
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("chargefreequantity"))
					{
						posara_84.Add("084" + suche.getTextContent().Trim());
					}
				}
			}

			nList = doc.getDocumentElement().getElementsByTagNameNS("*", "SpecifiedTradeSettlementLineMonetarySummation");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);
				// Takes the whole text of each line summation, so child amounts are joined with
				// the whitespace between them; only the ends are trimmed.
				posara_86.Add("086" + node.getTextContent().Trim());
			}

			// Declared outside the loop, so a line without its own tax element repeats the
			// previous line's values; a line adds nothing only while no rate has been seen yet.
			String taxRate = "";
			String taxCategory = "";
			String exemptionReason = "";
			nList = doc.getElementsByTagNameNS("*", "SpecifiedLineTradeSettlement");
			// Any exception in this section ends it silently, keeping the entries added so far.
			try
			{
				for (int i = 0; i < nList.getLength(); i++)
				{
					Node node = nList.item(i);
					NodeList zw = node.getChildNodes();
					for (int j = 0; j <  zw.getLength(); j++)
					{
						Node suche = zw.item(j);
						if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("applicabletradetax"))
						{
							NodeList zw2 = suche.getChildNodes();
							for (int h = 0; h <  zw2.getLength(); h++)
							{
								Node zh2wispa = zw2.item(h);
								if(zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("rateapplicablepercent"))
								{
									taxRate = zh2wispa.getTextContent().Trim();
								}
								zh2wispa = zw2.item(h);
								if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("categorycode"))
								{
									taxCategory = zh2wispa.getTextContent().Trim();
								}
								zh2wispa = zw2.item(h);
								if(zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("exemptionreasoncode"))
								{
									exemptionReason = zh2wispa.getTextContent().Trim();
								}
							}
						}
					}
					// Example: rate R, category K and no exemption code give 099R;K;.
					if(!taxRate.Equals(""))posara_99.Add("099" + taxRate + ";" + taxCategory + ";" + exemptionReason);
				}
			}
			catch(Exception) {}
			nList = doc.getElementsByTagNameNS("*", "SpecifiedLineTradeAgreement");
            for (int i = 0; i < nList.getLength(); i++)
            {
            	// Set true for the delivery-date step, which reads it only in a later parse call.
            	pos = true;
				Node node = nList.item(i);

				String netPrice = "";
				String grossPrice = "";
				String orderReference = "";
				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("grosspriceproducttradeprice"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh2wispa = zw2.item(h);
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("chargeamount"))
							{
								// Each price is amount or amount/basisquantity. Example: charge
								// amount 12.50 and basis quantity 10 give 12.50/10.
								grossPrice = zh2wispa.getTextContent().Trim();
							}
							zh2wispa = zw2.item(h);
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("basisquantity"))
							{
								grossPrice = grossPrice + "/" + zh2wispa.getTextContent().Trim();
							}
						}
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("netpriceproducttradeprice"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh2wispa = zw2.item(h);
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("chargeamount"))
							{
								netPrice = zh2wispa.getTextContent().Trim();
							}
							zh2wispa = zw2.item(h);
							if(zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("basisquantity"))
							{
								netPrice = netPrice + "/" + zh2wispa.getTextContent().Trim();
							}
						}
					}
					suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("buyerorderreferenceddocument"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh2wispa = zw2.item(h);
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("issuerassignedid"))
							{
								orderReference = zh2wispa.getTextContent().Trim();
							}
							if (zh2wispa.getLocalName() != null && zh2wispa.getLocalName().ToLower().Equals("lineid"))
							{
								orderReference = orderReference + ";" + zh2wispa.getTextContent().Trim();
							}
						}
					}
				}

				// 091 is net;gross and is added once per line agreement even when both are empty;
				// 096 appears only when an order reference was found, so posara_96 can be shorter
				// than the line count.
				posara_91.Add("091" + netPrice + ";" + grossPrice);
				if(!orderReference.Equals("")) posara_96.Add("096" + orderReference);
			}

            // Amounts are parsed with the invariant culture, so they need a dot as decimal
            // separator; the exact text 0.00 is skipped, while 0 or 0.0 are still parsed.
            double totalCharges = 0;
			nList = doc.getElementsByTagNameNS("*", "SpecifiedTradeSettlementHeaderMonetarySummation");
			for (int i = 0; i < nList.getLength(); i++)
			{
				Node node = nList.item(i);
				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++){
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && (suche.getLocalName().ToLower().Equals("chargetotalamount")))
					{
						if(!suche.getTextContent().Trim().Equals("0.00")) totalCharges = System.Convert.ToDouble(suche.getTextContent().Trim(), System.Globalization.CultureInfo.InvariantCulture);
					}
					if(suche.getLocalName() != null && (suche.getLocalName().ToLower().Equals("allowancetotalamount")))
					{
						// Record 150 is added only for a non-zero allowance total and includes the
						// charge total only if that element came first. Example: charges 10.00
						// then allowances 2.50 give 7.5, formatted with the current culture's
						// currency format; any € sign becomes a space and is trimmed.
						if(!suche.getTextContent().Trim().Equals("0.00")) 
						{
							totalCharges = totalCharges - System.Convert.ToDouble(suche.getTextContent().Trim(), System.Globalization.CultureInfo.InvariantCulture);
							sumara.Add("150" + totalCharges.ToString("C").Replace('€', ' ').Trim());
						}
						
					}
					if(suche.getLocalName() != null && (suche.getLocalName().ToLower().Equals("linetotalamount")))
					{
						// Line total, tax basis, tax total and grand total become 148, 149, 151
						// and 145; the sort below puts 145 first.
						sumara.Add("148" + suche.getTextContent().Trim());
					}
					if(suche.getLocalName() != null && (suche.getLocalName().ToLower().Equals("taxbasistotalamount")))
					{
						sumara.Add("149" + suche.getTextContent().Trim());
					}
					if(suche.getLocalName() != null && (suche.getLocalName().ToLower().Equals("taxtotalamount")))
					{
						sumara.Add("151" + suche.getTextContent().Trim());
					}
					if(suche.getLocalName() != null && (suche.getLocalName().ToLower().Equals("grandtotalamount")))
					{
						sumara.Add("145" + suche.getTextContent().Trim());
					}
				}

			}
			// Matches tax elements at header and line level alike, so line rates and amounts also
			// enter the breakdown lists.
			nList = doc.getElementsByTagNameNS("*", "ApplicableTradeTax");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("calculatedamount"))
					{
						sumara_158.Add("158" + suche.getTextContent().Trim());
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("linetotalbasisamount"))
					{
						sumara_157.Add("157" + suche.getTextContent().Trim());
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("rateapplicablepercent"))
					{
						sumara_156.Add("156" + suche.getTextContent().Trim());
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("basisamount"))
					{
						sumara_160.Add("160" + suche.getTextContent().Trim());
					}
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("allowancechargebasisamount"))
					{
						sumara_161.Add("161" + suche.getTextContent().Trim());
					}
				}
			}
			
			// Bestellung Pos  S->E
			nList = doc.getElementsByTagNameNS("*", "IncludedSupplyChainTradeLineItem");
            for (int i = 0; i < nList.getLength(); i++)
            {
				Node node = nList.item(i);

				NodeList zw = node.getChildNodes();
				for (int j = 0; j <  zw.getLength(); j++)
				{
					Node suche = zw.item(j);
					if(suche.getLocalName() != null && suche.getLocalName().ToLower().Equals("associateddocumentlinedocument"))
					{
						NodeList zw2 = suche.getChildNodes();
						for (int h = 0; h <  zw2.getLength(); h++)
						{
							Node zh2wispa = zw2.item(h);
							posara.Add("011" + zh2wispa.getTextContent().Trim());
						}
					}
				}
			}
			// Comparer.Default compares the strings by the current culture; because every entry
			// starts with a three-digit code, entries group by code, for example all 001 before
			// 002, and within a code by their text.
			kopfara.Sort();
			int intara = kopfara.Count;
			for(int indexara = 0; indexara < intara; indexara++)
			{
				file.WriteLine(kopfara[indexara]);
			}
			// The bound is the length of the longest header list, and indexes past a shorter
			// list's end are swallowed by the empty catch blocks.
			for (int laufa = 0; laufa < Math.Max(Math.Max(kopfara_61.Count, kopfara_63.Count), Math.Max(Math.Max(kopfara_64.Count, kopfara_65.Count), kopfara_67.Count)); laufa++)
			{
				try
				{
					file.WriteLine(kopfara_61[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(kopfara_63[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(kopfara_64[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(kopfara_65[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(kopfara_67[laufa]);
				}
				catch (Exception) {}
			}
			// Runs once per IncludedSupplyChainTradeLineItem, the last list held in nList. For
			// index i it writes entry i of each position list in fixed code order, and a list too
			// short for i is skipped by its empty catch; empty posara_71 entries are not written.
			for (int laufa = 0; laufa < nList.getLength(); laufa++)
			{
				try
				{
					file.WriteLine(posara_68[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(posara_70[laufa]);
				}
				catch (Exception) {}
				try
				{
					if (!posara_71[laufa].Equals("")) file.WriteLine(posara_71[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(posara_72[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(posara_82[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(posara_84[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(posara_85[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(posara_86[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(posara_91[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(posara_96[laufa]);
				}
				catch (Exception) {}
				try
				{
					file.WriteLine(posara_99[laufa]);
				}
				catch (Exception) {}
			}
			// gleichara starts true and turns false when another total has the same amount as the
			// tax basis 149 or the tax total 151. As the list is sorted, only entries after 149 or
			// 151 are compared with them. Example: 149100.00 then 151100.00; at 151 the text after
			// the code, 100.00, equals 149's, so the breakdown is skipped.
			Boolean gleichara = true;
			sumara.Sort();
			intara = sumara.Count;
			String mwert = "";
			String mwertniedri = "";
			String mwertase = "";
			for(int indexara = 0; indexara < intara; indexara++)
			{
				if(sumara[indexara].ToString().StartsWith("149")) mwert = sumara[indexara].ToString();
				if(sumara[indexara].ToString().StartsWith("151")) mwertase = sumara[indexara].ToString();
				if(sumara[indexara].ToString().StartsWith("156")) mwertniedri = sumara[indexara].ToString();
				else
				{
					if( (!mwert.Equals("")) && (mwert.Substring(3).Equals(sumara[indexara].ToString().Substring(3))) 
						&& (sumara[indexara].ToString().StartsWith("149") == false))
					{
						gleichara = false;
					}
					else if ( (!mwertase.Equals("")) && (mwertase.Substring(3).Equals(sumara[indexara].ToString().Substring(3))) 
								&& (sumara[indexara].ToString().StartsWith("151") == false))
					{
						gleichara = false;
					}
					else 
					{
						
					}
				}

				// Every total is written whatever the check decides.
				file.WriteLine(sumara[indexara]);
			}
			
			// richtige Position eindeutig rausfischen
			// Keine Lösung bei mehreren Steuerposten
			if(gleichara == true)
			{
				// Bound by the count of 157 entries; extra entries in longer lists such as 156 or
				// 160 are not written, and shorter lists are skipped by the catches.
				for (int laufara = 0; laufara < sumara_157.Count; laufara++)
				{
					try
					{
						file.WriteLine(sumara_156[laufara]);
					}
					catch (Exception) {}
					try
					{
						file.WriteLine(sumara_157[laufara]);
					}
					catch (Exception) {}
					try
					{
						file.WriteLine(sumara_158[laufara]);
					}
					catch (Exception) {}
					try
					{
						file.WriteLine(sumara_160[laufara]);
					}
					catch (Exception) {}
					try
					{
						file.WriteLine(sumara_161[laufara]);
					}
					catch (Exception) {}
				}

			}
			// Closing flushes the buffered writer; the file is complete only after this.
			file.Close();
		}
		public void setForeignReference(String foreignReference)
		{
            // Only stores the value; nothing shown here uses it.
            this.foreignReference = foreignReference;
		}
		/// <summary>
		/// True only after extractLowLevel has found embedded files.
		/// </summary>
		public bool ContainsMeta() { return containsMeta; }

	
		public void setMeta(String meta)
		{
			// Replaces rawXML with the UTF-8 bytes of the string; a null string makes GetBytes
			// throw ArgumentNullException.
			rawXML = System.Text.Encoding.UTF8.GetBytes(meta);
		}
		
		/**
		 Returns the XML instream as a String
		 */
		public String getMeta()
		{
	        // Null means nothing has been extracted or set yet; otherwise the bytes are decoded as
	        // UTF-8 on every call.
	        if (rawXML == null)
	        {
	          return null;
	        }
			else
			{
				return System.Text.Encoding.UTF8.GetString(rawXML);
			}
		}
		public byte[] getRawXML()
		{
	        // Returns the field array itself, so changes the caller makes to it show up in later
	        // parse calls.
	        return rawXML;
		}
		public bool canParse()
		{
			String meta = getMeta();
			// Requires non-empty text containing one of the marker names. ExchangedDocumentContext
			// is contained in both longer Specified forms, so any text containing it passes, as
			// does CrossIndustryInvoice alone; the XML itself is not parsed here.
			return (meta != null && meta.Length>0 && ((meta.Contains("SpecifiedExchangedDocumentContext") || meta.Contains("ExchangedDocumentContext") || meta.Contains("SpecifiedCIExchangedDocumentContext")) || meta.Contains("CrossIndustryInvoice")));
		}
    }
}
