/*
 * Turns an XML e-invoice into the coded text file rechnung.asc. The XML bytes come from a plain
 * file (xmlextract) or from a PDF attachment with one of two fixed names (extract,
 * extractLowLevel). In both cases they land in rawXML, which parse reads, so a loader or setMeta
 * must run before parse. parse walks a namespace-aware DOM by local name and turns chosen values
 * into lines that begin with a code such as "001" or "148". Header, item and total lines gather in
 * separate lists that are sorted and written in batches, so file order follows those flush points
 * and the sort, not the XML order.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;
using org.apache.pdfbox.pdmodel.common.filespecification;
using org.apache.pdfbox.pdmodel.common;
using org.apache.pdfbox.pdmodel;


namespace PDFA3
{
    /// <summary>
    /// Holds the loaded XML and the line lists for one conversion. The lists are instance fields,
    /// so they keep their contents between the steps of parse and are emptied only where parse
    /// clears them.
    /// </summary>
    class xrechnung2asc
    {


        private String foreignReference;
        /// <summary>
        /// Set to true only by extractLowLevel when it finds one of its two attachment names;
        /// loading through xmlextract or setMeta leaves it unchanged.
        /// </summary>
        private bool containsMeta = false;
        /// <summary>
        /// UTF-8 bytes of the invoice XML. Null until xmlextract, extractLowLevel or setMeta fills
        /// it; parse, getMeta, getRawXML and canParse all read it.
        /// </summary>
        private byte[] rawXML = null;

        /// <summary>
        /// Header lines, each a three-character code (or a code plus "a") followed by values. They
        /// are sorted and written at each AllowanceCharge and at the start of each InvoiceLine.
        /// </summary>
        private ArrayList kopfara = new ArrayList();
        /// <summary>
        /// Item lines for the InvoiceLine being read. They are flushed, sorted, when the next line
        /// starts, at a line-level AllowanceCharge, and once after the last line.
        /// </summary>
        private ArrayList posara = new ArrayList();
        /// <summary>
        /// Total lines with codes 145, 148, 149, 150 and 151. They are sorted and written once at
        /// the end, where their values also decide whether the subtotal lines follow.
        /// </summary>
        private ArrayList sumara = new ArrayList();

		private ArrayList posara_68 = new ArrayList();
		private ArrayList posara_70 = new ArrayList();
		private ArrayList posara_72 = new ArrayList();
		private ArrayList posara_82 = new ArrayList();
		private ArrayList posara_86 = new ArrayList();
		private ArrayList posara_91 = new ArrayList();
		private ArrayList posara_99 = new ArrayList();
		/// <summary>
		/// Subtotal values are kept apart from sumara so they can be written grouped by index.
		/// Entry j of each list comes from the j-th TaxSubtotal only while every subtotal supplies
		/// each value exactly once. sumara_158 holds tax amounts, sumara_157 taxable amounts and
		/// sumara_156 percentages.
		/// </summary>
		private ArrayList sumara_158 = new ArrayList();
		private ArrayList sumara_157 = new ArrayList();
		private ArrayList sumara_156 = new ArrayList();
		/// <summary>
		/// Written alongside the other subtotal lists at the end; an index past its end throws, and
		/// the per-line catch there skips that line.
		/// </summary>
		private ArrayList sumara_160 = new ArrayList();

		/// <summary>
		/// Loads the invoice XML from a plain file. The bytes are decoded as UTF-8 and re-encoded
		/// through setMeta, so any invalid UTF-8 sequence is stored as the encoding's replacement
		/// character. containsMeta is not touched, so ContainsMeta stays false on this path unless
		/// extractLowLevel ran before.
		/// </summary>
		public void xmlextract(String filename)
        {
            // Throws if the file is missing or unreadable; nothing here catches it.
            FileStream fs1 = File.OpenRead(filename);
            byte[] x = ReadWholeArray(fs1);
            rawXML = x;
            setMeta(System.Text.Encoding.UTF8.GetString(rawXML));
        }

        /// <summary>
        /// Reads data from a stream until the end is reached. The
        /// data is returned as a byte array. An IOException is
        /// thrown if any of the underlying IO calls fail.
        /// </summary>
        /// <param name="stream">The stream to read data from</param>
        public static byte[] ReadWholeArray(Stream stream)
        {
            // Sizes the buffer from Length, so the stream must support seeking; a non-seekable
            // stream throws NotSupportedException here. The read starts at the current position,
            // so a stream that was already partly read ends early and fails below.
            byte[] data = new byte[stream.Length];
            int offset = 0;
            int remaining = data.Length;
            // Read may return fewer bytes than asked for, so the loop keeps advancing offset until
            // the buffer is full.
            while (remaining > 0)
            {
                int read = stream.Read(data, offset, remaining);
                // A zero return before the buffer is full means the stream ended early. For
                // example, Length 100 with reads of 60 and then 0 raises the exception with 40
                // bytes left.
                if (read <= 0)
                    throw new EndOfStreamException
                        (String.Format("End of stream reached with {0} bytes left to read", remaining));
                remaining -= read;
                offset += read;
            }
            return data;
        }


        /// <summary>
        /// Opens a PDF by path through the Java stream classes and hands it to extractLowLevel.
        /// Java IOExceptions, including a missing file, are printed and swallowed, so callers learn
        /// of success only through ContainsMeta or getRawXML.
        /// </summary>
        public void extract(String pdfFilename)
        {
            try
            {
                extractLowLevel(new java.io.BufferedInputStream(new java.io.FileInputStream(pdfFilename)));
            }
            catch (java.io.IOException e)
            {
                e.printStackTrace();
            }
        }

        /// <summary>
        /// Loads the PDF, reads the names in its embedded-files tree and copies the attachment
        /// named "ZUGFeRD-invoice.xml" or the second fixed name into rawXML. If both are present,
        /// the one handled last overwrites rawXML, and containsMeta is true either way. The
        /// document is closed on every path, and load errors reach the caller as IOException.
        /// </summary>
        public void extractLowLevel(java.io.InputStream pdfStream)
        {
            org.apache.pdfbox.pdmodel.PDDocument pdDocument = null;
            try
            {
                // Loading may fail with IOException if the document is a broken PDF
                pdDocument = org.apache.pdfbox.pdmodel.PDDocument.load(pdfStream);
                // Embedded files are reached through the catalog's name dictionary; a PDF without
                // attachments yields a null tree below.
                org.apache.pdfbox.pdmodel.PDDocumentNameDictionary documentCatalog = new org.apache.pdfbox.pdmodel.PDDocumentNameDictionary(pdDocument.getDocumentCatalog());
                org.apache.pdfbox.pdmodel.PDEmbeddedFilesNameTreeNode efTree = documentCatalog.getEmbeddedFiles();

                // Document may contain no embedded resources
                if (efTree == null)
                {
                    // Immediately close the document. This releases the locked file handle.
                    pdDocument.close();
                    // The finally block still runs after this return and closes again; any
                    // IOException from that close is ignored there.
                    return;
                }


                // Get all names in document
                object[] efKeys = efTree.getNames().keySet().toArray();

                // Keys come back as objects and are cast to string by the foreach; only names held
                // directly by this tree node are visited.
                foreach (string strKey in efKeys)
                {

                    // The match is exact and case-sensitive; any other attachment is ignored.
                    if (strKey.Equals("ZUGFeRD-invoice.xml") || strKey.Equals("lanrera_QUOTES.xml"))
                    {
                        containsMeta = true;
                        // The cast requires the tree entry to be a complex file specification,
                        // otherwise it throws.
                        org.apache.pdfbox.pdmodel.common.filespecification.PDComplexFileSpecification spec =
                           (org.apache.pdfbox.pdmodel.common.filespecification.PDComplexFileSpecification)efTree.getNames().get(strKey);

                        // Get the actual embedded file
                        PDEmbeddedFile ef = spec.getEmbeddedFile();


                        // getByteArray returns the attachment's decoded stream content, which then
                        // goes through the same UTF-8 round trip as in xmlextract.
                        rawXML = ef.getByteArray();
                        setMeta(System.Text.Encoding.UTF8.GetString(rawXML));
                    }
                }
            }
            catch (java.io.IOException x)
            {
                // Rethrown to the caller after the finally block below has closed the document.
                throw x;
            }
            finally
            {
                // Close the document if opened. This releases the locked file handle.
                try
                {
                    // Errors from close are ignored so they cannot replace an exception already on
                    // its way out.
                    if (pdDocument != null)
                    {
                        pdDocument.close();
                    }
                }
                catch (java.io.IOException)
                {
                    // ignore
                }
            }
        }


        /// <summary>
        /// Converts rawXML into rechnung.asc in the current directory. Blocks run in a fixed order:
        /// header and party data, delivery and payment data, allowance charges, tax totals,
        /// monetary totals and finally invoice lines. Each block searches the whole document by
        /// local name in any namespace. Values are trimmed text content, and child elements are
        /// matched by lowercased local name, some exactly and some by prefix. Setup failures are
        /// only printed and execution goes on, so a failed parse surfaces later as a null
        /// reference.
        /// </summary>
        public void parse()
		{
			javax.xml.parsers.DocumentBuilderFactory factory = null;
			javax.xml.parsers.DocumentBuilder builder = null;
			org.w3c.dom.Document doc = null;

			factory = javax.xml.parsers.DocumentBuilderFactory.newInstance();
			// Namespace awareness is needed for getElementsByTagNameNS and for getLocalName, which
			// returns null on nodes from a parser that is not namespace aware, so every local-name
			// test below would fail without it.
			factory.setNamespaceAware(true);

			try
			{
				// These settings turn off external entities, external DTD loading, XInclude and
				// entity expansion. If one setFeature call throws, the calls after it in this
				// block are skipped and the exception is only printed.
				factory.setFeature("http://xml.org/sax/features/external-general-entities", false);
				factory.setFeature("http://xml.org/sax/features/external-parameter-entities", false);
				factory.setFeature("http://apache.org/xml/features/nonvalidating/load-external-dtd", false);
				factory.setXIncludeAware(false);
				factory.setExpandEntityReferences(false);
			}
			catch (javax.xml.parsers.ParserConfigurationException pce)
			{
				pce.printStackTrace();
			}

			try
			{
				// If this fails, the exception is printed and builder stays null, so the parse
				// call below throws.
				builder = factory.newDocumentBuilder();
			}
			catch (javax.xml.parsers.ParserConfigurationException pce)
			{
				pce.printStackTrace();
			}

			try
			{
				// rawXML must be set before parse is called; a null array makes this constructor
				// throw.
				java.io.InputStream inputByteArray = new java.io.ByteArrayInputStream(rawXML);
				// Malformed XML is printed and leaves doc null, which makes the first lookup after
				// the output file is opened throw.
				doc = builder.parse(inputByteArray);
			}
			catch (org.xml.sax.SAXException e)
			{
				e.printStackTrace();
			}
			catch (java.io.IOException i)
			{
				i.printStackTrace();
			}
		    
            // Creates or overwrites rechnung.asc with append set to false, using a backslash as
            // the separator and StreamWriter's default UTF-8 encoding. Lines are buffered, and
            // Close at the end flushes the rest.
            StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + "\\rechnung.asc", false);

			// Two fixed lines open the file, before any header record.
			sw.WriteLine("00E");
			sw.WriteLine("00P");
            // The "*" namespace argument matches Invoice in any namespace. Only direct children of
            // each Invoice are examined below, so nested elements such as a party's ID do not
            // produce 002 lines.
            org.w3c.dom.NodeList nlInvoice = doc.getElementsByTagNameNS("*", "Invoice");
			for (int invoice = 0; invoice < nlInvoice.getLength(); invoice++)
			{
				org.w3c.dom.Node nInvoice = nlInvoice.item(invoice);
				org.w3c.dom.NodeList nodesInvoice = nInvoice.getChildNodes();
				for (int i = 0; i < nodesInvoice.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesInvoice.item(i);
					// Text and comment nodes have no local name, which the null test filters out;
					// lowercasing makes the name match case-insensitive.
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("invoicetypecode"))
					{
						String typecode = node.getTextContent().Trim();
						// Known type codes become German labels and any other code passes through
						// unchanged, so "380" gives "001Rechnung" while "393" gives "001393".
						switch (typecode)
						{
							case "326":
								typecode = "Teilrechnung";
								break;
							case "380":
								typecode = "Rechnung";
								break;
							case "384":
								typecode = "Korrigierte Rechnung";
								break;
							case "389":
								typecode = "Selbst ausgestellte Rechnung";
								break;
							case "381":
								typecode = "Gutschrift";
								break;
							case "875":
								typecode = "Abschlagsrechnung Bau";
								break;
							case "876":
								typecode = "Teilabrechnung Bau";
								break;
							case "877":
								typecode = "Rechnung Bau";
								break;
						}
						
						kopfara.Add("001" + typecode);
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("id"))
					{
						kopfara.Add("002" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("issuedate"))
					{
						kopfara.Add("003" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("duedate"))
					{
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("documentcurrencycode"))
					{
						kopfara.Add("052" + node.getTextContent().Trim());
					}
					// BuyerReference shares code 011 with the order reference lines below, so
					// after sorting they sit together, ordered by their text.
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("buyerreference"))
					{
						kopfara.Add("011" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("note"))
					{
						// Notes are wrapped in braces, e.g. "010{Text}", and an empty note still
						// yields "010{}". The same 010 code is also used for the attachment lines
						// below.
						kopfara.Add("010{" + node.getTextContent().Trim() + "}");
					}
				}
			}
			// nlInvoice is reused for each lookup. Every lookup scans the whole document, so an
			// element with this local name is matched wherever it sits.
			nlInvoice = doc.getElementsByTagNameNS("*", "OrderReference");
			for (int ilrefnode = 0; ilrefnode < nlInvoice.getLength(); ilrefnode++)
			{
				org.w3c.dom.Node nilrefnode = nlInvoice.item(ilrefnode);
				org.w3c.dom.NodeList nodeslrf = nilrefnode.getChildNodes();
				for (int i = 0; i < nodeslrf.getLength(); i++)
				{
					org.w3c.dom.Node node = nodeslrf.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("id"))
					{
						// Both ID and SalesOrderID give an 011 line, so one OrderReference holding
						// both yields two lines.
						kopfara.Add("011" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("salesorderid"))
					{
						kopfara.Add("011" + node.getTextContent().Trim());
					}
				}
			}
			nlInvoice = doc.getElementsByTagNameNS("*", "BillingReference");
			for (int sRechnung = 0; sRechnung < nlInvoice.getLength(); sRechnung++)
			{
				org.w3c.dom.Node nSRechnung = nlInvoice.item(sRechnung);
				org.w3c.dom.NodeList nodesSRechnung = nSRechnung.getChildNodes();
				for (int i = 0; i < nodesSRechnung.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesSRechnung.item(i);
					// Only InvoiceDocumentReference children are read; their ID gives 021 and
					// their IssueDate gives 022.
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("invoicedocumentreference"))
					{
						org.w3c.dom.NodeList invoiceDocRef = node.getChildNodes();
						for (int c = 0; c < invoiceDocRef.getLength(); c++)
						{
							org.w3c.dom.Node nic = invoiceDocRef.item(c);
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("id"))
							{
								kopfara.Add("021" + nic.getTextContent().Trim());
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("issuedate"))
							{
								kopfara.Add("022" + nic.getTextContent().Trim());
							}
						}
					}
				}
			}

			nlInvoice = doc.getElementsByTagNameNS("*", "DespatchDocumentReference");
			for (int deliveryNote = 0; deliveryNote < nlInvoice.getLength(); deliveryNote++)
			{
				org.w3c.dom.Node nDeliveryNote = nlInvoice.item(deliveryNote);
				org.w3c.dom.NodeList nodesDeliveryNote = nDeliveryNote.getChildNodes();
				for (int i = 0; i < nodesDeliveryNote.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesDeliveryNote.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("id")) 
					{
						// Each ID under any DespatchDocumentReference adds its own 013 line, so
						// several despatch references give several lines.
						kopfara.Add("013" + node.getTextContent().Trim());
					}
				}
			}

			nlInvoice = doc.getElementsByTagNameNS("*", "ReceiptDocumentReference");
			for (int deliveryNote = 0; deliveryNote < nlInvoice.getLength(); deliveryNote++)
			{
				org.w3c.dom.Node nDeliveryNote = nlInvoice.item(deliveryNote);
				org.w3c.dom.NodeList nodesDeliveryNote = nDeliveryNote.getChildNodes();
				for (int i = 0; i < nodesDeliveryNote.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesDeliveryNote.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("id"))
					{
					}
				}
			}

			nlInvoice = doc.getElementsByTagNameNS("*", "OriginatorDocumentReference");
			for (int deliveryNote = 0; deliveryNote < nlInvoice.getLength(); deliveryNote++)
			{
				org.w3c.dom.Node nDeliveryNote = nlInvoice.item(deliveryNote);
				org.w3c.dom.NodeList nodesDeliveryNote = nDeliveryNote.getChildNodes();
				for (int i = 0; i < nodesDeliveryNote.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesDeliveryNote.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("id"))
					{
					}
				}
			}

			nlInvoice = doc.getElementsByTagNameNS("*", "ContractDocumentReference");
			for (int deliveryNote = 0; deliveryNote < nlInvoice.getLength(); deliveryNote++)
			{
				org.w3c.dom.Node nDeliveryNote = nlInvoice.item(deliveryNote);
				org.w3c.dom.NodeList nodesDeliveryNote = nDeliveryNote.getChildNodes();
				for (int i = 0; i < nodesDeliveryNote.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesDeliveryNote.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("id"))
					{
					}
				}
			}

			nlInvoice = doc.getElementsByTagNameNS("*", "AdditionalDocumentReference");
			for (int additionalDocumentReference = 0; additionalDocumentReference < nlInvoice.getLength(); additionalDocumentReference++)
			{
				// Collects a description or attachment data and is reset after each emitted line.
				String fileName = "";
				org.w3c.dom.Node nAdditionalDocumentReference = nlInvoice.item(additionalDocumentReference);
				org.w3c.dom.NodeList nodesAdditionalDocumentReference = nAdditionalDocumentReference.getChildNodes();
				for (int i = 0; i < nodesAdditionalDocumentReference.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesAdditionalDocumentReference.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("id"))
					{
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("documenttypecode"))
					{
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("documentdescription"))
					{
						fileName = node.getTextContent().Trim();
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("attachment"))
					{
						org.w3c.dom.NodeList attachment = node.getChildNodes();
						for (int j = 0; j < attachment.getLength(); j++)
						{
							org.w3c.dom.Node email = attachment.item(j);
							if (email.getLocalName() != null && email.getLocalName().ToLower().Equals("embeddeddocumentbinaryobject"))
							{
								// Each EmbeddedDocumentBinaryObject adds ";" plus its full trimmed
								// text, so the attachment data itself lands in the line.
								fileName = fileName + ";" + email.getTextContent().Trim();
							}
						}
					}
					// This test runs after every child, not once per reference, so a description
					// is emitted as soon as it is read. Description and attachment data therefore
					// always end up on separate 010 lines. For example, DocumentDescription "Plan"
					// followed by an Attachment holding data D gives "010Plan" and then "010;D".
					if (!fileName.Equals(""))
					{
						kopfara.Add("010" + fileName);
						fileName = "";
					}
				}
			}

			nlInvoice = doc.getElementsByTagNameNS("*", "ProjectReference");
			for (int itemDetails = 0; itemDetails < nlInvoice.getLength(); itemDetails++)
			{
				org.w3c.dom.Node nItemDetails = nlInvoice.item(itemDetails);
				org.w3c.dom.NodeList nodesItemDetails = nItemDetails.getChildNodes();
				for (int i = 0; i < nodesItemDetails.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesItemDetails.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("id"))
					{
					}
				}
			}

			// One supplier block runs per AccountingSupplierParty. All fields start empty for
			// each, so a missing element leaves an empty slot rather than a value from an earlier
			// party.
			nlInvoice = doc.getElementsByTagNameNS("*", "AccountingSupplierParty");
			for (int supplier = 0; supplier < nlInvoice.getLength(); supplier++)
			{
				// supRef and supFax are not assigned below; their slots are written empty and keep
				// the later fields at fixed positions.
				String supRef = "";
				String supName = "";
				String supStreet = "";
				String supPost = "";
				String supCity = "";
				String supCountry = "";
				String supVAT = "";
				String supTAX = "";
				String supCompanyId = "";
				String supEmail = "";
				String supContact = "";
				String supTelephone = "";
				String supFax = "";
				String supidt = "";
				org.w3c.dom.Node nSupplier = nlInvoice.item(supplier);
				org.w3c.dom.NodeList nodesSupplier = nSupplier.getChildNodes();
				// Only the Party child is walked. Inside it, each child's own children are read by
				// the branch that matches that child's local name.
				for (int i = 0; i < nodesSupplier.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesSupplier.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("party"))
					{
						org.w3c.dom.NodeList party = node.getChildNodes();
						for (int c = 0; c < party.getLength(); c++)
						{
							org.w3c.dom.Node nic = party.item(c);
							org.w3c.dom.NodeList nodesnic = nic.getChildNodes();
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().StartsWith("endpointid"))
							{
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("partyidentification"))
							{
								for (int d = 0; d < nodesnic.getLength(); d++)
								{
									org.w3c.dom.Node sic = nodesnic.item(d);
									// An identifier is taken only when its element local name
									// starts with "id" and its schemeID attribute contains
									// "0088". An ID element without that scheme does not match.
									if (sic.getLocalName() != null && sic.getLocalName().ToLower().StartsWith("id") && ((org.w3c.dom.Element)sic).getAttribute("schemeID").Contains("0088"))
									{
										// When several IDs carry that scheme, the last one read
										// wins.
										supidt = sic.getTextContent().Trim();
									}
								}
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("partyname"))
							{
								for (int e = 0; e < nodesnic.getLength(); e++)
								{
									org.w3c.dom.Node pic = nodesnic.item(e);
									// Every child whose name starts with "name" is appended
									// without a separator, so two names "A" and "B" give "AB".
									if (pic.getLocalName() != null && pic.getLocalName().ToLower().StartsWith("name"))
									{
										supName = supName + pic.getTextContent().Trim();
									}
								}
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("postaladdress"))
							{
								for (int f = 0; f < nodesnic.getLength(); f++)
								{
									org.w3c.dom.Node aic = nodesnic.item(f);
									// Prefix matching still tells StreetName apart from
									// AdditionalStreetName, which starts differently; the last
									// StreetName wins.
									if (aic.getLocalName() != null && aic.getLocalName().ToLower().StartsWith("streetname"))
									{
										supStreet = aic.getTextContent().Trim();
									}
									if (aic.getLocalName() != null && aic.getLocalName().ToLower().StartsWith("cityname"))
									{
										supCity = aic.getTextContent().Trim();
									}
									if (aic.getLocalName() != null && aic.getLocalName().ToLower().StartsWith("postalzone"))
									{
										supPost = aic.getTextContent().Trim();
									}
									// The "country" prefix also lets through an element such as
									// CountrySubentity, but without an IdentificationCode child
									// its loop changes nothing.
									if (aic.getLocalName() != null && aic.getLocalName().ToLower().StartsWith("country"))
									{
										org.w3c.dom.NodeList cntrylist = aic.getChildNodes();
										for (int cc = 0; cc < cntrylist.getLength(); cc++)
										{
											org.w3c.dom.Node cntry = cntrylist.item(cc);
											if (cntry.getLocalName() != null && cntry.getLocalName().ToLower().StartsWith("identificationcode"))
											{
												supCountry = cntry.getTextContent().Trim();
											}
										}
									}

								}
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("partytaxscheme"))
							{
								for (int g = 0; g < nodesnic.getLength(); g++)
								{
									org.w3c.dom.Node tx = nodesnic.item(g);
									// CompanyID must be read before its TaxScheme sibling, because
									// the scheme test below copies whatever supCompanyId holds at
									// that moment.
									if (tx.getLocalName() != null && tx.getLocalName().ToLower().StartsWith("companyid"))
									{
										supCompanyId = tx.getTextContent().Trim();
									}
									if (tx.getLocalName() != null && tx.getLocalName().ToLower().StartsWith("taxscheme"))
									{
										org.w3c.dom.NodeList txschmlist = tx.getChildNodes();
										for (int opi = 0; opi < txschmlist.getLength(); opi++)
										{
											org.w3c.dom.Node txschm = txschmlist.item(opi);
											if (txschm.getLocalName() != null && txschm.getLocalName().ToLower().StartsWith("id"))
											{
												// The scheme ID picks the slot by exact,
												// case-sensitive text: "VAT" copies into supVAT,
												// "TAX" into supTAX, and anything else is dropped.
												// With two PartyTaxScheme blocks, VAT with id V and
												// TAX with id T, supVAT ends as V and supTAX as T.
												if (txschm.getTextContent().Trim().Equals("VAT"))
												{
													supVAT = supCompanyId;
												}
												else if (txschm.getTextContent().Trim().Equals("TAX"))
												{
													supTAX = supCompanyId;
												}
											}
										}
									}
								}
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("contact"))
							{
								for (int h = 0; h < nodesnic.getLength(); h++)
								{
									org.w3c.dom.Node cnt = nodesnic.item(h);
									// Contact name, phone and e-mail each keep the last matching
									// child.
									if (cnt.getLocalName() != null && cnt.getLocalName().ToLower().StartsWith("name"))
									{
										supContact = cnt.getTextContent().Trim();
									}
									if (cnt.getLocalName() != null && cnt.getLocalName().ToLower().StartsWith("telephone"))
									{
										supTelephone = cnt.getTextContent().Trim();
									}
									if (cnt.getLocalName() != null && cnt.getLocalName().ToLower().StartsWith("electronicmail"))
									{
										supEmail = cnt.getTextContent().Trim();
									}
								}
							}
						}
					}
				}
				kopfara.Add("043" + supidt + ";" + supName + ";" + supRef + ";" + supStreet + ";" + supCountry + ";" + 
					supPost + ";" + supCity);
				kopfara.Add("045" + supVAT + ";" + supContact + ";" + supTelephone + ";" + supFax + ";" + supEmail + ";"
					+ supTAX);
			}

			// Runs parallel to the supplier block, with codes 028 and 030 for the same two field
			// layouts.
			nlInvoice = doc.getElementsByTagNameNS("*", "AccountingCustomerParty");
			for (int customer = 0; customer < nlInvoice.getLength(); customer++)
			{
				String custRef = "";
				String custName = "";
				String custStreet = "";
				String custPost = "";
				String custCity = "";
				String custCountry = "";
				String custVAT = "";
				String custTAX = "";
				String custCompanyId = "";
				String email = "";
				String contact = "";
				String telephone = "";
				String fax = "";
				String custidt = "";
				org.w3c.dom.Node nCustomer = nlInvoice.item(customer);
				org.w3c.dom.NodeList nodesCustomer = nCustomer.getChildNodes();
				for (int i = 0; i < nodesCustomer.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesCustomer.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("party"))
					{
						org.w3c.dom.NodeList party = node.getChildNodes();
						for (int c = 0; c < party.getLength(); c++)
						{
							org.w3c.dom.Node nic = party.item(c);
							org.w3c.dom.NodeList nodesnic = nic.getChildNodes();
							// Unlike in the supplier block, the customer EndpointID is written at
							// once as its own 029 line, holding the element's whole trimmed text.
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().StartsWith("endpointid"))
							{
								kopfara.Add("029" + nic.getTextContent().Trim());
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("partyidentification"))
							{
								for (int d = 0; d < nodesnic.getLength(); d++)
								{
									org.w3c.dom.Node sic = nodesnic.item(d);
									if (sic.getLocalName() != null && sic.getLocalName().ToLower().StartsWith("id") && ((org.w3c.dom.Element)sic).getAttribute("schemeID").Contains("0088"))
									{
										custidt = sic.getTextContent().Trim();
									}
								}
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("partyname"))
							{
								for (int e = 0; e < nodesnic.getLength(); e++)
								{
									org.w3c.dom.Node pic = nodesnic.item(e);
									if (pic.getLocalName() != null && pic.getLocalName().ToLower().StartsWith("name"))
									{
										custName = custName + pic.getTextContent().Trim();
									}
								}
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("postaladdress"))
							{
								for (int f = 0; f < nodesnic.getLength(); f++)
								{
									org.w3c.dom.Node aic = nodesnic.item(f);
									if (aic.getLocalName() != null && aic.getLocalName().ToLower().StartsWith("streetname"))
									{
										custStreet = aic.getTextContent().Trim();
									}
									if (aic.getLocalName() != null && aic.getLocalName().ToLower().StartsWith("cityname"))
									{
										custCity = aic.getTextContent().Trim();
									}
									if (aic.getLocalName() != null && aic.getLocalName().ToLower().StartsWith("postalzone"))
									{
										custPost = aic.getTextContent().Trim();
									}
									if (aic.getLocalName() != null && aic.getLocalName().ToLower().StartsWith("country"))
									{
										org.w3c.dom.NodeList cntrylist = aic.getChildNodes();
										for (int cc = 0; cc < cntrylist.getLength(); cc++)
										{
											org.w3c.dom.Node cntry = cntrylist.item(cc);
											if (cntry.getLocalName() != null && cntry.getLocalName().ToLower().StartsWith("identificationcode"))
											{
												custCountry = cntry.getTextContent().Trim();
											}
										}
									}

								}
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("partytaxscheme"))
							{
								for (int g = 0; g < nodesnic.getLength(); g++)
								{
									org.w3c.dom.Node tx = nodesnic.item(g);
									if (tx.getLocalName() != null && tx.getLocalName().ToLower().StartsWith("companyid"))
									{
										custCompanyId = tx.getTextContent().Trim();
									}
									if (tx.getLocalName() != null && tx.getLocalName().ToLower().StartsWith("taxscheme"))
									{
										org.w3c.dom.NodeList txschmlist = tx.getChildNodes();
										for (int opi = 0; opi < txschmlist.getLength(); opi++)
										{
											org.w3c.dom.Node txschm = txschmlist.item(opi);
											if (txschm.getLocalName() != null && txschm.getLocalName().ToLower().StartsWith("id"))
											{
												if (txschm.getTextContent().Trim().Equals("VAT"))
												{
													custVAT = custCompanyId;
												}
												else if (txschm.getTextContent().Trim().Equals("TAX"))
												{
													custTAX = custCompanyId;
												}
											}
										}
									}
								}
							}
							if (nic.getLocalName() != null && nic.getLocalName().ToLower().Equals("contact"))
							{
								for (int h = 0; h < nodesnic.getLength(); h++)
								{
									org.w3c.dom.Node cnt = nodesnic.item(h);
									if (cnt.getLocalName() != null && cnt.getLocalName().ToLower().StartsWith("name"))
									{
										contact = cnt.getTextContent().Trim();
									}
									if (cnt.getLocalName() != null && cnt.getLocalName().ToLower().StartsWith("telephone"))
									{
										telephone = cnt.getTextContent().Trim();
									}
									if (cnt.getLocalName() != null && cnt.getLocalName().ToLower().StartsWith("electronicmail"))
									{
										email = cnt.getTextContent().Trim();
									}
								}
							}
						}
					}
				}
				kopfara.Add("028" + custidt + ";" + custName + ";" + custRef + ";" + custStreet + ";" + custCountry + ";" + custPost + ";" + custCity);
				kopfara.Add("030" + custVAT + ";" + contact + ";" + telephone + ";" + fax +";" + email + ";" + custTAX);
			}
			nlInvoice = doc.getElementsByTagNameNS("*", "PayeeParty");
			for (int invparty = 0; invparty < nlInvoice.getLength(); invparty++)
			{
				org.w3c.dom.Node niv = nlInvoice.item(invparty);
				org.w3c.dom.NodeList nodesiv = niv.getChildNodes();
				for (int i = 0; i < nodesiv.getLength(); i++)
				{
					// Reset for each PayeeParty child, so the 046 line gets only what its
					// PartyName child adds.
					String partyname = "";
					org.w3c.dom.Node node = nodesiv.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("partyidentification"))
					{
						org.w3c.dom.NodeList partyidn = node.getChildNodes();
						for (int j = 0; j < partyidn.getLength(); j++)
						{
							org.w3c.dom.Node id = partyidn.item(j);
							org.w3c.dom.NodeList idlist = id.getChildNodes();
							if (id.getLocalName() != null && id.getLocalName().ToLower().StartsWith("id"))
							{
								partyname = partyname + id.getTextContent().Trim();
							}
						}
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("partyname"))
					{
						org.w3c.dom.NodeList partynm = node.getChildNodes();
						for (int j = 0; j < partynm.getLength(); j++)
						{
							org.w3c.dom.Node nm = partynm.item(j);
							org.w3c.dom.NodeList nmlist = nm.getChildNodes();
							if (nm.getLocalName() != null && nm.getLocalName().ToLower().StartsWith("name"))
							{
								partyname = partyname + ";" + nm.getTextContent().Trim();
							}
						}
						// Each name is preceded by ";", so a PartyName with a single name N gives
						// "046;N".
						kopfara.Add("046" + partyname);
					}
				}
			}

			// One pair of 043a and 045a lines is written per TaxRepresentativeParty, using the
			// supplier field layouts. Only street, city, postcode, country and the VAT and TAX ids
			// are filled here; the other slots stay empty.
			nlInvoice = doc.getElementsByTagNameNS("*", "TaxRepresentativeParty");
			for (int trepparty = 0; trepparty < nlInvoice.getLength(); trepparty++)
			{
				String trepname = "";
				String trepref = "";
				String trepstreet = "";
				String trepcity = "";
				String trepcountry = "";
				String trepposcode = "";
				String trepvat = "";
				String trepidt = "";
				String trepemail = "";
				String trepctnm = "";
				String trepcompanyid = "";
				String trepphone = "";
				String trepfax = "";
				String treptax = "";
				org.w3c.dom.Node nTRepParty = nlInvoice.item(trepparty);
				org.w3c.dom.NodeList nodesreprt = nTRepParty.getChildNodes();
				for (int i = 0; i < nodesreprt.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesreprt.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("partyname"))
					{
						org.w3c.dom.NodeList partyName = node.getChildNodes();
						for (int j = 0; j < partyName.getLength(); j++)
						{
							org.w3c.dom.Node name = partyName.item(j);
							org.w3c.dom.NodeList nmlist = name.getChildNodes();
							if (name.getLocalName() != null && name.getLocalName().ToLower().StartsWith("name"))
							{
							}
						}
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("postaladdress"))
					{
						org.w3c.dom.NodeList trepad = node.getChildNodes();
						for (int j = 0; j < trepad.getLength(); j++)
						{
							org.w3c.dom.Node ad = trepad.item(j);
							if (ad.getLocalName() != null && ad.getLocalName().ToLower().StartsWith("streetname"))
							{
								trepstreet = ad.getTextContent().Trim();
							}
							if (ad.getLocalName() != null && ad.getLocalName().ToLower().StartsWith("cityname"))
							{
								trepcity = ad.getTextContent().Trim();
							}
							if (ad.getLocalName() != null && ad.getLocalName().ToLower().StartsWith("postalzone"))
							{
								trepposcode = ad.getTextContent().Trim();
							}
							if (ad.getLocalName() != null && ad.getLocalName().ToLower().StartsWith("country"))
							{
								org.w3c.dom.NodeList adlist = ad.getChildNodes();
								for (int p = 0; p < adlist.getLength(); p++)
								{
									org.w3c.dom.Node pcountry = adlist.item(p);
									if (pcountry.getLocalName() != null && pcountry.getLocalName().ToLower().StartsWith("identificationcode"))
									{
										trepcountry = pcountry.getTextContent().Trim();
									}
								}
							}
						}
					}
					// As in the party blocks above, CompanyID must come before TaxScheme for its
					// value to be copied.
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("partytaxscheme"))
					{
						org.w3c.dom.NodeList parVAT = node.getChildNodes();
						for (int j = 0; j < parVAT.getLength(); j++)
						{
							org.w3c.dom.Node vat = parVAT.item(j);
							if (vat.getLocalName() != null && vat.getLocalName().ToLower().StartsWith("companyid"))
							{
								trepcompanyid = vat.getTextContent().Trim();
							}
							if (vat.getLocalName() != null && vat.getLocalName().ToLower().StartsWith("taxscheme"))
							{
								org.w3c.dom.NodeList vatlist = vat.getChildNodes();
								for (int p = 0; p < vatlist.getLength(); p++)
								{
									org.w3c.dom.Node vati = vatlist.item(p);
									if (vati.getLocalName() != null && vati.getLocalName().ToLower().StartsWith("id"))
									{
										if (vati.getTextContent().Trim().Equals("VAT"))
										{
											trepvat = trepcompanyid;
										}
										else if (vati.getTextContent().Trim().Equals("TAX"))
										{
											treptax = trepcompanyid;
										}
									}
								}
							}
						}
					}
				}
				kopfara.Add("043a" + trepidt + ";" + trepname + ";" + trepref + ";" + trepstreet + ";" + trepcountry + ";" +
				trepposcode + ";" + trepcity);
				kopfara.Add("045a" + trepvat + ";" + trepctnm + ";" + trepphone + ";" + trepfax + ";" + trepemail + ";" +
				treptax);
			}
			// Matches only elements named exactly Delivery, anywhere in the document, so a
			// Delivery inside an InvoiceLine also adds 004 and 034 lines to the header batch.
			nlInvoice = doc.getElementsByTagNameNS("*", "Delivery");
			for (int itemsaleshipment = 0; itemsaleshipment < nlInvoice.getLength(); itemsaleshipment++)
			{
				String deliveryPartnerCode = "";
				String deliveryName = "";
				String deliveryName2 = "";
				String deliveryAdress = "";
				String deliveryCountryCode = "";
				String deliveryZip = "";
				String deliveryCity = "";
				String deliveryAdressCode = "";
				org.w3c.dom.Node nItemSaleShipmnt = nlInvoice.item(itemsaleshipment);
				org.w3c.dom.NodeList nodesItemSaleShipmnt = nItemSaleShipmnt.getChildNodes();
				for (int i = 0; i < nodesItemSaleShipmnt.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesItemSaleShipmnt.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("actualdeliverydate"))
					{
						// ActualDeliveryDate is written at once as its own 004 line.
						kopfara.Add("004" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("deliverylocation"))
					{
						org.w3c.dom.NodeList deliveryloc = node.getChildNodes();
						for (int j = 0; j < deliveryloc.getLength(); j++)
						{
							org.w3c.dom.Node loc = deliveryloc.item(j);
							org.w3c.dom.NodeList loclist = loc.getChildNodes();
							if (loc.getLocalName() != null && loc.getLocalName().ToLower().StartsWith("id"))
							{
								// DeliveryLocation's ID becomes the partner code, the first field
								// of the 034 line.
								deliveryPartnerCode = loc.getTextContent().Trim();
							}
							if (loc.getLocalName() != null && loc.getLocalName().ToLower().Equals("address"))
							{
								for (int addtag = 0; addtag < loclist.getLength(); addtag++)
								{
									org.w3c.dom.Node adrs = loclist.item(addtag);
									if (adrs.getLocalName() != null && adrs.getLocalName().ToLower().StartsWith("streetname"))
									{
										deliveryAdress = adrs.getTextContent().Trim();
									}
									if (adrs.getLocalName() != null && adrs.getLocalName().ToLower().StartsWith("cityname"))
									{
										deliveryCity = adrs.getTextContent().Trim();
									}
									if (adrs.getLocalName() != null && adrs.getLocalName().ToLower().StartsWith("postalzone"))
									{
										deliveryZip = adrs.getTextContent().Trim();
									}
									if (adrs.getLocalName() != null && adrs.getLocalName().ToLower().StartsWith("country"))
									{
										org.w3c.dom.NodeList cuntrylist = adrs.getChildNodes();
										for (int cunt = 0; cunt < cuntrylist.getLength(); cunt++)
										{
											org.w3c.dom.Node cntry = cuntrylist.item(cunt);
											if (cntry.getLocalName() != null && cntry.getLocalName().ToLower().StartsWith("identificationcode"))
											{
												deliveryCountryCode = cntry.getTextContent().Trim();
											}
										}
									}
								}
							}
						}
					}

					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("deliveryparty"))
					{
						org.w3c.dom.NodeList deliveryPartyList = node.getChildNodes();
						for (int j = 0; j < deliveryPartyList.getLength(); j++)
						{
							org.w3c.dom.Node dParty = deliveryPartyList.item(j);
							org.w3c.dom.NodeList dPartylist = dParty.getChildNodes();
							if (dParty.getLocalName() != null && dParty.getLocalName().ToLower().Equals("partyname"))
							{
								for (int addtag = 0; addtag < dPartylist.getLength(); addtag++)
								{
									org.w3c.dom.Node partyName = dPartylist.item(addtag);
									if (partyName.getLocalName() != null && partyName.getLocalName().ToLower().StartsWith("name"))
									{
										// Only the delivery party name is read; deliveryName2 and
										// deliveryAdressCode are not assigned, so the third 034
										// field is written empty.
										deliveryName = partyName.getTextContent().Trim();
									}
								}
							}
						}
					}
				}
				// Layout: code;name;name2;street;country;zip;city.
				kopfara.Add("034" + deliveryPartnerCode + ";" + deliveryName + ";" + deliveryName2 + ";" + deliveryAdress + ";" + deliveryCountryCode + ";" +
					deliveryZip + ";" + deliveryCity);
			}
			// One 044 line is written per PaymentMeans. The code is followed directly by ";",
			// giving "044;account;branch", or "044;;" when no account is given.
			nlInvoice = doc.getElementsByTagNameNS("*", "PaymentMeans");
			for (int pMeans = 0; pMeans < nlInvoice.getLength(); pMeans++)
			{
				String payThrough = "";
				String bankAddressInd = "";
				org.w3c.dom.Node nPayMeans = nlInvoice.item(pMeans);
				org.w3c.dom.NodeList nodesnPayMeans = nPayMeans.getChildNodes();
				for (int i = 0; i < nodesnPayMeans.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesnPayMeans.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("paymentmeanscode"))
					{
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("paymentid"))
					{
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("payeefinancialaccount"))
					{
						org.w3c.dom.NodeList financeAccount = node.getChildNodes();
						for (int j = 0; j < financeAccount.getLength(); j++)
						{
							org.w3c.dom.Node fAcc = financeAccount.item(j);
							org.w3c.dom.NodeList fAccList = fAcc.getChildNodes();
							if (fAcc.getLocalName() != null && fAcc.getLocalName().ToLower().StartsWith("id"))
							{
								// The prefix "id" takes the account ID, and the last one wins.
								payThrough = fAcc.getTextContent().Trim();
							}
							if (fAcc.getLocalName() != null && fAcc.getLocalName().ToLower().StartsWith("name"))
							{
							}
							if (fAcc.getLocalName() != null && fAcc.getLocalName().ToLower().Equals("financialinstitutionbranch"))
							{
								for (int l = 0; l < fAccList.getLength(); l++)
								{
									org.w3c.dom.Node fBranch = fAccList.item(l);
									if (fBranch.getLocalName() != null && fBranch.getLocalName().ToLower().StartsWith("id"))
									{
										bankAddressInd = fBranch.getTextContent().Trim();
									}
								}
							}
						}
					}
				}
				kopfara.Add("044;" + payThrough + ";" + bankAddressInd);
			}

			nlInvoice = doc.getElementsByTagNameNS("*", "PaymentTerms");
			for (int payTerm = 0; payTerm < nlInvoice.getLength(); payTerm++)
			{
				org.w3c.dom.Node nPayMeans = nlInvoice.item(payTerm);
				org.w3c.dom.NodeList nodesnPayMeans = nPayMeans.getChildNodes();
				for (int i = 0; i < nodesnPayMeans.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesnPayMeans.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("note"))
					{
						// Every Note under any PaymentTerms gives a braced 009 line, e.g.
						// "009{Text}".
						kopfara.Add("009{" + node.getTextContent().Trim() + "}");
					}
				}
			}

			// AllowanceCharge is looked up document-wide, so line-level allowances are counted
			// too. Each one first sorts and writes the pending header lines, then adds its reason
			// as 061, which waits for the next flush. With two allowances, the header is written
			// at the first, the first reason at the second, and the second reason at the first
			// InvoiceLine.
			nlInvoice = doc.getElementsByTagNameNS("*", "AllowanceCharge");
			for (int allowance = 0; allowance < nlInvoice.getLength(); allowance++)
			{
				// Sorting uses ArrayList's default comparer, which compares strings by the current
				// culture; the leading codes put the lines in code order within this batch.
				kopfara.Sort();
				int l = kopfara.Count;
				for (int j = 0; j < l; j++)
				{
					sw.WriteLine(kopfara[j]);
				}
				// Clearing after writing keeps each header line from being written twice.
				kopfara.Clear();

				org.w3c.dom.Node nAllowance = nlInvoice.item(allowance);
				org.w3c.dom.NodeList nodesAllowance = nAllowance.getChildNodes();
				for (int i = 0; i < nodesAllowance.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesAllowance.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("allowancechargereason"))
					{
						kopfara.Add("061" + node.getTextContent().Trim());
					}
				}
			}

			// TAXTOTAL
			nlInvoice = doc.getElementsByTagNameNS("*", "TaxTotal");
			// This counter is shared across all TaxTotal elements in the document. Each direct
			// TaxAmount child raises it by one, and TaxSubtotal children are read only once it is
			// above 0. For example, a first TaxTotal holding one TaxAmount raises the counter to
			// 1, so 151 is written and its subtotals are read.
			int carsnInTaxSubtotal = 0;
			// TaxTotal is searched document-wide. A TaxSubtotal listed before any TaxAmount is
			// skipped, since the counter is still 0 at that point.
			for (int taxTotal = 0; taxTotal < nlInvoice.getLength(); taxTotal++)
			{
				org.w3c.dom.Node taxt = nlInvoice.item(taxTotal);
				org.w3c.dom.NodeList nodestaxt = taxt.getChildNodes();
				for (int i = 0; i < nodestaxt.getLength(); i++)
				{
					org.w3c.dom.Node node = nodestaxt.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("taxamount"))
					{
						// Counting happens before the test, so after the first TaxAmount the
						// counter is at least 1.
						carsnInTaxSubtotal++;
						if(carsnInTaxSubtotal == 1) sumara.Add("151" + node.getTextContent().Trim());
					}
					// Once any TaxAmount has been seen the counter stays above 0. Every later
					// TaxSubtotal is therefore read, including those of a second TaxTotal, whose
					// own TaxAmount does not produce another 151 line.
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("taxsubtotal") && carsnInTaxSubtotal>0)
					{
						org.w3c.dom.NodeList taxSU = node.getChildNodes();
						for (int j = 0; j < taxSU.getLength(); j++)
						{
							org.w3c.dom.Node nTaxSu = taxSU.item(j);
							org.w3c.dom.NodeList SUlist = nTaxSu.getChildNodes();
							// TaxableAmount and TaxAmount differ at the fifth letter, so the two
							// prefix tests never catch the same child.
							if (nTaxSu.getLocalName() != null && nTaxSu.getLocalName().ToLower().StartsWith("taxableamount"))
							{
								sumara_157.Add("157" + nTaxSu.getTextContent().Trim());
							}
							if (nTaxSu.getLocalName() != null && nTaxSu.getLocalName().ToLower().StartsWith("taxamount"))
							{
								sumara_158.Add("158" + nTaxSu.getTextContent().Trim());
							}
							if (nTaxSu.getLocalName() != null && nTaxSu.getLocalName().ToLower().Equals("taxcategory"))
							{
								for (int k = 0; k < SUlist.getLength(); k++)
								{
									org.w3c.dom.Node TaxCat = SUlist.item(k);
									if (TaxCat.getLocalName() != null && TaxCat.getLocalName().ToLower().StartsWith("id"))
									{
									}
									// Each Percent in the category adds a 156 entry. A subtotal
									// without Percent adds none, which shifts the index pairing
									// used when the subtotals are written.
									if (TaxCat.getLocalName() != null && TaxCat.getLocalName().ToLower().StartsWith("percent"))
									{
										sumara_156.Add("156" + TaxCat.getTextContent().Trim());
									}
								}
							}
						}
					}
					// This runs after the subtotal test above, so it only affects later siblings
					// when the counter is still at 1.
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("taxsubtotal") && carsnInTaxSubtotal == 1) carsnInTaxSubtotal++;
				}
			}
			// LEGALMONETARYTOTAL
			nlInvoice = doc.getElementsByTagNameNS("*", "LegalMonetaryTotal");
			// Only LineExtensionAmount (148), TaxExclusiveAmount (149), AllowanceTotalAmount (150)
			// and PayableAmount (145) are taken; other monetary totals give no line.
			for (int legalmonetarytotal = 0; legalmonetarytotal < nlInvoice.getLength(); legalmonetarytotal++)
			{
				org.w3c.dom.Node legalmoney = nlInvoice.item(legalmonetarytotal);
				org.w3c.dom.NodeList nodeslegalmoney = legalmoney.getChildNodes();
				for (int i = 0; i < nodeslegalmoney.getLength(); i++)
				{
					org.w3c.dom.Node node = nodeslegalmoney.item(i);

					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("lineextensionamount"))
					{
						sumara.Add("148" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("taxexclusiveamount"))
					{
						sumara.Add("149" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("allowancetotalamount"))
					{
						sumara.Add("150" + node.getTextContent().Trim());
					}                                                    
					else if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("allowancetotalamount"))
					{
						sumara.Add("150" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("payableamount"))
					{
						sumara.Add("145" + node.getTextContent().Trim());
					}
				}
			}
			// LINES
			nlInvoice = doc.getElementsByTagNameNS("*", "InvoiceLine");
			// Each line first writes the pending header lines and the previous line's items, both
			// sorted, so every InvoiceLine's records form their own sorted block.
			for (int itemLine = 0; itemLine < nlInvoice.getLength(); itemLine++)
			{
				// Holds the line's ID so that the first 068 record of the item can carry it; only
				// the line's direct ID child sets it.
				String idt = "";
				kopfara.Sort();
				int l = kopfara.Count;
				for (int j = 0; j < l; j++)
				{
					sw.WriteLine(kopfara[j]);
				}
				kopfara.Clear();

				posara.Sort();
				int k = posara.Count;
				for (int j = 0; j < k; j++)
				{
					sw.WriteLine(posara[j]);
				}
				posara.Clear();

				org.w3c.dom.Node nItemLine = nlInvoice.item(itemLine);
				org.w3c.dom.NodeList nodesItemLine = nItemLine.getChildNodes();
				for (int i = 0; i < nodesItemLine.getLength(); i++)
				{
					org.w3c.dom.Node node = nodesItemLine.item(i);
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("id"))
					{
						idt = node.getTextContent().Trim();
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("note"))
					{
						posara.Add("085{" + node.getTextContent().Trim() + "}");
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("invoicedquantity"))
					{
						// Only the text is taken, so the quantity's unitCode attribute is not
						// written.
						posara.Add("082" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("lineextensionamount"))
					{
						posara.Add("086" + node.getTextContent().Trim());
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("invoiceperiod"))
					{
						org.w3c.dom.NodeList ilp = node.getChildNodes();
						for (int j = 0; j < ilp.getLength(); j++)
						{
							org.w3c.dom.Node ilpelem = ilp.item(j);
							org.w3c.dom.NodeList iclp = ilpelem.getChildNodes();
							if (ilpelem.getLocalName() != null && ilpelem.getLocalName().ToLower().StartsWith("startdate"))
							{
							}
							if (ilpelem.getLocalName() != null && ilpelem.getLocalName().ToLower().StartsWith("enddate"))
							{
							}
						}
					}
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("orderlinereference"))
					{
						org.w3c.dom.NodeList lr = node.getChildNodes();
						for (int j = 0; j < lr.getLength(); j++)
						{
							org.w3c.dom.Node lrelem = lr.item(j);
							org.w3c.dom.NodeList clr = lrelem.getChildNodes();
							if (lrelem.getLocalName() != null && lrelem.getLocalName().ToLower().StartsWith("lineid"))
							{
								// Each LineID under OrderLineReference gives an 094 line.
								posara.Add("094" + lrelem.getTextContent().Trim());
							}
						}
					}

					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("documentreference"))
					{
						org.w3c.dom.NodeList dr = node.getChildNodes();
						for (int j = 0; j < dr.getLength(); j++)
						{
							org.w3c.dom.Node drelem = dr.item(j);
							org.w3c.dom.NodeList cdr = drelem.getChildNodes();
							if (drelem.getLocalName() != null && drelem.getLocalName().ToLower().StartsWith("startdate"))
							{
							}
							if (drelem.getLocalName() != null && drelem.getLocalName().ToLower().StartsWith("enddate"))
							{
							}
						}
					}

					// ALLOWANCE and/or CHARGE for aggregate element
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("allowancecharge"))
					{
						// Writes the line's records gathered so far before the allowance fields,
						// so one InvoiceLine can span several sorted blocks. For the children
						// InvoicedQuantity, LineExtensionAmount, AllowanceCharge, Item and Price,
						// the first block holds 082 and 086. The second holds 100 and 103 mixed,
						// by sort, with 072, 091 and 099.
						posara.Sort();
						int n = posara.Count;
						for (int j = 0; j < n; j++)
						{
							sw.WriteLine(posara[j]);
						}
						posara.Clear();

						org.w3c.dom.NodeList nAllowanceCharge = node.getChildNodes();
						for (int j = 0; j < nAllowanceCharge.getLength(); j++)
						{
							org.w3c.dom.Node node2 = nAllowanceCharge.item(j);
							org.w3c.dom.NodeList nAllowanceChargelist = node2.getChildNodes();
							// ReasonCode is tested first because its name also starts with
							// "allowancechargereason"; the else keeps the code from being written
							// as a 100 reason.
							if (node2.getLocalName() != null && node2.getLocalName().ToLower().StartsWith("allowancechargereasoncode"))
							{
							}
							else if (node2.getLocalName() != null && node2.getLocalName().ToLower().StartsWith("allowancechargereason"))
							{
								posara.Add("100" + node2.getTextContent().Trim());
							}
							// The prefix "amount" takes Amount but not BaseAmount.
							if (node2.getLocalName() != null && node2.getLocalName().ToLower().StartsWith("amount"))
							{
								posara.Add("103" + node2.getTextContent().Trim());
							}

						}

					}

					// ITEM
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("item"))
					{
						org.w3c.dom.NodeList it = node.getChildNodes();
						for (int j = 0; j < it.getLength(); j++)
						{
							org.w3c.dom.Node item = it.item(j);
							org.w3c.dom.NodeList il = item.getChildNodes();
							// Description, Name and, under Price, BaseQuantity all use code 072,
							// so after sorting they appear together, ordered by text.
							if (item.getLocalName() != null && item.getLocalName().ToLower().StartsWith("description"))
							{
								posara.Add("072" + item.getTextContent().Trim());
							}
							if (item.getLocalName() != null && item.getLocalName().ToLower().StartsWith("name"))
							{
								posara.Add("072" + item.getTextContent().Trim());
							}
							// Buyer ids give 071, seller ids 070 and standard ids 068, with one
							// line per matching ID child.
							if (item.getLocalName() != null && item.getLocalName().ToLower().Equals("buyersitemidentification"))
							{
								for (int k2 = 0; k2 < il.getLength(); k2++)
								{
									org.w3c.dom.Node buyersitemidentification = il.item(k2);
									if (buyersitemidentification.getLocalName() != null && buyersitemidentification.getLocalName().ToLower().StartsWith("id"))
									{
										posara.Add("071" + buyersitemidentification.getTextContent().Trim());
									}
								}
							}
							if (item.getLocalName() != null && item.getLocalName().ToLower().Equals("sellersitemidentification"))
							{
								for (int k2 = 0; k2 < il.getLength(); k2++)
								{
									org.w3c.dom.Node sellersitemidentification = il.item(k2);
									if (sellersitemidentification.getLocalName() != null && sellersitemidentification.getLocalName().ToLower().StartsWith("id"))
									{
										posara.Add("070" + sellersitemidentification.getTextContent().Trim());
									}
								}
							}
							if (item.getLocalName() != null && item.getLocalName().ToLower().Equals("standarditemidentification"))
							{
								for (int k2 = 0; k2 < il.getLength(); k2++)
								{
									org.w3c.dom.Node standarditemidentification = il.item(k2);
									if (standarditemidentification.getLocalName() != null && standarditemidentification.getLocalName().ToLower().StartsWith("id"))
									{
										// The line ID is appended only to the first 068 entry and
										// then cleared, so line ID "1" with item id "X" gives
										// "068X;1" and a second id gives just "068" plus that id.
										// If the line's ID child comes after Item, idt is still
										// empty here.
										posara.Add("068" + standarditemidentification.getTextContent().Trim() + ";" + idt);
										idt = ""; 
									}
								}
							}
							if (item.getLocalName() != null && item.getLocalName().ToLower().Equals("origincountry"))
							{
								for (int k2 = 0; k2 < il.getLength(); k2++)
								{
									org.w3c.dom.Node origincountry = il.item(k2);
									if (origincountry.getLocalName() != null && origincountry.getLocalName().ToLower().StartsWith("identificationcode"))
									{
									}
								}
							}
							if (item.getLocalName() != null && item.getLocalName().ToLower().Equals("classifiedtaxcategory"))
							{
								for (int k2 = 0; k2 < il.getLength(); k2++)
								{
									org.w3c.dom.Node classifiedtaxcategory = il.item(k2);
									if (classifiedtaxcategory.getLocalName() != null && classifiedtaxcategory.getLocalName().ToLower().StartsWith("percent"))
									{
										// Each Percent of the item's tax category gives a 099
										// line.
										posara.Add("099" + classifiedtaxcategory.getTextContent().Trim());
									}
								}
							}
                            if(item.getLocalName() != null && item.getLocalName().ToLower().Equals("additionalitemproperty"))
                            {
                                for(int k2 = 0; k2 < il.getLength(); k2++)
                                {
                                    org.w3c.dom.Node additionalitemproperty =il.item(k2);
                                    if(additionalitemproperty.getLocalName() != null && additionalitemproperty.getLocalName().ToLower().StartsWith("name"))
                                    {
                                    }
                                    if(additionalitemproperty.getLocalName() != null && additionalitemproperty.getLocalName().ToLower().StartsWith("value"))
                                    {
                                    }
                                }
                            }
                                                            
						}
					}

					// PRICE
					if (node.getLocalName() != null && node.getLocalName().ToLower().Equals("price"))
					{
						org.w3c.dom.NodeList prc = node.getChildNodes();
						for (int j = 0; j < prc.getLength(); j++)
						{
							org.w3c.dom.Node price = prc.item(j);
							org.w3c.dom.NodeList prclist = price.getChildNodes();
							if (price.getLocalName() != null && price.getLocalName().ToLower().StartsWith("priceamount"))
							{
								// PriceAmount gives 091, while BaseQuantity below reuses 072.
								posara.Add("091" + price.getTextContent().Trim());
							}
							if (price.getLocalName() != null && price.getLocalName().ToLower().StartsWith("basequantity"))
							{
								posara.Add("072" + price.getTextContent().Trim());
							}
							if (price.getLocalName() != null && price.getLocalName().ToLower().Equals("standarditemidentification"))
							{
								for(int k2 = 0; k2 < prclist.getLength(); k2++)
								{
									org.w3c.dom.Node prcIdt = prclist.item(k2);
									if (prcIdt.getLocalName() != null && prcIdt.getLocalName().ToLower().StartsWith("id"))
									{
										// IDs found under Price give 068 without the line ID
										// suffix.
										posara.Add("068" + prcIdt.getTextContent().Trim());
									}
								}
								
							}
							if (price.getLocalName() != null && price.getLocalName().ToLower().Equals("origincountry"))
							{
								for (int k2 = 0; k2 < prclist.getLength(); k2++)
								{
									org.w3c.dom.Node prcCountry = prclist.item(k2);
									if (prcCountry.getLocalName() != null && prcCountry.getLocalName().ToLower().StartsWith("identificationcode"))
									{
									}
								}
							}
							if (price.getLocalName() != null && price.getLocalName().ToLower().Equals("classifiedtaxcategory"))
							{
								for (int k2 = 0; k2 < prclist.getLength(); k2++)
								{
									org.w3c.dom.Node prcClassTax = prclist.item(k2);
									if (prcClassTax.getLocalName() != null && prcClassTax.getLocalName().ToLower().StartsWith("percent"))
									{
										posara.Add("099" + prcClassTax.getTextContent().Trim());
									}
								}
							}
							if (price.getLocalName() != null && price.getLocalName().ToLower().Equals("additionalitemproperty"))
							{
								for (int k2 = 0; k2 < prclist.getLength(); k2++)
								{
									org.w3c.dom.Node prcItmExt = prclist.item(k2);
									if (prcItmExt.getLocalName() != null && prcItmExt.getLocalName().ToLower().StartsWith("name"))
									{
									}
									if (prcItmExt.getLocalName() != null && prcItmExt.getLocalName().ToLower().StartsWith("value"))
									{
									}
								}
								
							}
						}
					}
				}
			}
			// Writes the last line's block, which the loop flushes only when a following line
			// starts. With no InvoiceLine at all, header lines not already flushed by an
			// AllowanceCharge are not written.
			posara.Sort();
			int kl = posara.Count;
			for (int j = 0; j < kl; j++)
			{
				sw.WriteLine(posara[j]);
			}


			//sumara sorting and Taxtotal subtotal check
			bool subtotalCheck = true;
            // Sorting puts 145, 148, 149, 150 and 151 in that order. a149 is therefore known
            // before 150 and 151 are compared with it, while 145 and 148 are never compared.
            sumara.Sort();
			int m = sumara.Count;
			string a149 = "";
			string a151 = "";
			string a156 = "";
			for (int j = 0; j < m; j++)
            {
                if (sumara[j].ToString().StartsWith("149"))
                {
                    a149 = sumara[j].ToString();
                }
                if (sumara[j].ToString().StartsWith("151"))
                {
                    a151 = sumara[j].ToString();
                }
                // sumara holds no 156 entries, so the else-if branches decide. They compare the
                // text after the three-character code: 149 "100.00" with 150 "100.00" clears
                // subtotalCheck, while "100.00" against "100.0" does not.
                if (sumara[j].ToString().StartsWith("156"))
                {
                    a156 = sumara[j].ToString();
                } else if (!a149.Equals("") && a149.Substring(3).Equals(sumara[j].ToString().Substring(3)) && !sumara[j].ToString().StartsWith("149"))
                {
                    subtotalCheck = false;
                } else if (!a151.Equals("") && a151.Substring(3).Equals(sumara[j].ToString().Substring(3)) && !sumara[j].ToString().StartsWith("151"))
                {
                    subtotalCheck = false;
                } else { }
                // Every total line is written, whatever the check decides.
                sw.WriteLine(sumara[j]);
			}
			// Writes the subtotal groups by index, driven by the count of 157 entries: two
			// subtotals give 156, 157 and 158 for the first, then the same three for the second. A
			// missing entry at an index throws ArgumentOutOfRangeException, and the empty catch
			// turns that into a skipped line.
			if(subtotalCheck)
			{
				for (int j = 0; j < sumara_157.Count; j++)
				{
					try{sw.WriteLine(sumara_156[j]);}catch (Exception){}
					try{sw.WriteLine(sumara_157[j]);}catch (Exception){}
					try{sw.WriteLine(sumara_158[j]);}catch (Exception){}
					try{sw.WriteLine(sumara_160[j]);}catch (Exception){}
				}
			}

			// Close flushes the buffered lines and releases the file; it is reached only when no
			// exception occurred above.
			sw.Close();
		}

		public void setForeignReference(String foreignReference)
        {
            this.foreignReference = foreignReference;
        }

        /// <summary>
        /// Reports only whether extractLowLevel found a named attachment, not whether rawXML holds
        /// anything.
        /// </summary>
        public bool ContainsMeta()
        {
            return containsMeta;
        }

        public void setMeta(String meta)
        {
            // Replaces rawXML with the UTF-8 bytes of the given text; a null argument makes
            // GetBytes throw.
            rawXML = System.Text.Encoding.UTF8.GetBytes(meta);
        }

        public String getMeta()
        {
            // Decodes rawXML as UTF-8, or returns null when nothing has been loaded.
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
            // Returns the stored array itself, so any change a caller makes to it shows up in
            // later parse and getMeta calls.
            return rawXML;
        }

        /// <summary>
        /// Uses a plain text search, not parsing. It returns true when the text contains
        /// "cbc:CustomizationID" with that exact prefix, or "UBLVersionID" anywhere, including
        /// inside a comment or a value. Null or empty content gives false.
        /// </summary>
        public bool canParse()
        {
            String content = getMeta();

            if (content == null || content.Length == 0)
                return false;

            if (content.Contains("cbc:CustomizationID") || content.Contains("UBLVersionID"))
                return true;

            return false;
        }
    }
}
