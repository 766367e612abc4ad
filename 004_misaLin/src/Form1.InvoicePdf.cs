/*
 * Converts a line-based text export of an invoice into a PDF with PDFsharp and saves it under a
 * timestamped name. ascKonverter reads the input once and routes each line by its three-character
 * tag into different stores: header fields in f, totals and payment terms in f2, per-position
 * columns indexed by a position counter, allowance rows in f27, and list arrays for document
 * conditions and tax details. It then draws in a fixed order: a left column counted by z1 and a
 * right column counted by z2, then a position table whose start depends on both columns, then
 * document conditions, totals, tax details and payment terms. A new page is added when running y
 * positions pass fixed thresholds, and every page break rebuilds the graphics object and all
 * formatters. The saved PDF can be opened afterwards after a delay.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PdfSharp.Drawing;
using PdfSharp.Drawing.Layout;
using PdfSharp.Pdf;

namespace misaLin
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Reads currentDir\data and writes one PDF into the folder held in xrechnungen, returning
        /// nothing. Lines that cannot be parsed are dropped without notice. A failing File.Open, or
        /// a non-numeric tax detail amount, leaves the method as an exception to the caller.
        /// </summary>
        private void ascKonverter(string currentDir, string data)
        {
            //Dokumenterstellung
            PdfSharp.Pdf.PdfDocument dokument = new PdfSharp.Pdf.PdfDocument();
            dokument.Info.Title = "Created with PDFsharp";
            XFont schriftart;
            XFont schriftart_2;
            XFont schriftart_fett;
            XFont schriftart_3;
            // Every page is created at 590 by 842 points. The same three lines appear again at
            // each of the three page breaks further down, so a size change has to be made in all
            // four places, and also in the hard-coded 590 of the header bar and the 555 of the row
            // separator.
            PdfPage blatt = dokument.AddPage();
            blatt.Height = 842;
            blatt.Width = 590;
            // zeichner and the three formatters are bound to the current page. After AddPage they
            // must all be recreated, otherwise text keeps going to the old page; each page break
            // below does this.
            XGraphics zeichner = XGraphics.FromPdfPage(blatt);
            // Top-left anchoring is passed along with the header labels. Horizontal placement
            // comes from the Alignment of the formatter that draws them, not from this format.
            XStringFormat f_rechts = new XStringFormat();
            f_rechts.LineAlignment = XLineAlignment.Near;
            f_rechts.Alignment = XStringAlignment.Near;
            XStringFormat f_right = new XStringFormat();
            f_right.Alignment = XStringAlignment.Far;
            f_right.LineAlignment = XLineAlignment.Far;

            // Three formatters share one graphics object: the plain one left-aligns ordinary text,
            // _2 right-aligns amounts, and _3 centres the table header labels.
            XTextFormatter textformattierer = new XTextFormatter(zeichner);
            XTextFormatter textformattierer_2 = new XTextFormatter(zeichner);
            textformattierer_2.Alignment = XParagraphAlignment.Right;
            XTextFormatter textformattierer_3 = new XTextFormatter(zeichner);
            textformattierer_3.Alignment = XParagraphAlignment.Center;

            // Four sizes are used: 10 pt body text, 8 pt small print, 12 pt bold headings and 9 pt
            // for table cells and detail lines.
            schriftart = new XFont("Arial", 10, XFontStyleEx.Regular);
            schriftart_2 = new XFont("Arial", 8, XFontStyleEx.Regular);
            schriftart_fett = new XFont("Arial", 12, XFontStyleEx.Bold);
            schriftart_3 = new XFont("Arial", 9, XFontStyleEx.Regular);
            // abstand is the base spacing in points. 0.75 × 20 = 15 pt is the left column's line
            // pitch, 0.5 × 20 = 10 pt is the right column's, and 2 × 20 = 40 pt is one unit of the
            // table row counter c.
            double abstand = 20;

            // versatz_oben is the top margin used on follow-up pages and when placing the table.
            // versatz_links is the left margin and the x origin of most text.
            int versatz_oben = 20;
            int versatz_links = 20;
            // y is the default height of text rectangles. m adds to the header bar's height, and a
            // is the gap added before each header column after the first.
            int y = 30;
            int m = 15;
            int a = 2;
            
            XSolidBrush grau = new XSolidBrush(XColors.LightGray);
            XSolidBrush grau_2 = new XSolidBrush(XColors.DarkGray);
            XPen linie = new XPen(XColors.Black);
            // With OpenOrCreate, a missing input becomes an empty file and yields a PDF with only
            // the fixed labels, rather than an exception. FileShare.None keeps the file locked
            // until the using block ends, which is after the PDF is saved and, if enabled, after
            // the viewer is started.
            FileStream data_pdfkonvertieren = File.Open(currentDir + "\\" + data, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            BufferedStream daten_pdfkonvertieren = new BufferedStream(data_pdfkonvertieren);
            // Disposing the reader also disposes the buffered stream and the file stream beneath
            // it, which releases the lock.
            using (StreamReader datei_pdfkonvertieren  = new StreamReader(daten_pdfkonvertieren, Encoding.UTF8))
            {
                // kopf[n] holds a column label and sit[n] its width in points. Both are set only
                // when a record for that column appears in some position, so absent columns take
                // no space in the table. kopf[4] and kopf[8] are never set here.
                string[] kopf = new string[22];
                string[] posdaten = new string[10];
                int[] sit = new int[18];
                string zeile = "";
                // i is the 1-based slot of the position being read and ends one past the last
                // position. i10 numbers positions for the fallback running number, i2 to i7 are
                // write indexes into the list arrays, i8 is the allowance row being filled, and i9
                // is one more than the number of finished positions.
                int i = 1;
                int i2 = 1;
                int i3 = 1;
                int i4 = 1;
                int i5 = 1;
                int i6 = 1;
                int i7 = 1;
                int i8 = 1;
                int i9 = 1;
                int i10 = 1;
                // Anzahl der Felder in der unformatierten XRechnung
                string[] f = new string[36];
                // f2 holds totals and payment terms keyed by tag. f3 to f19 and f_mwst are
                // per-position columns indexed by i with 150 slots, so positions beyond slot 149
                // throw on their first record and are dropped line by line.
                string[] f2 = new string[19];
                string[] f3 = new string[150];
                string[] f4 = new string[150];
                string[] f5 = new string[150];
                string[] f6 = new string[150];
                string[] f7 = new string[150];
                string[] f8 = new string[150];
                string[] f9 = new string[150];
                string[] f10 = new string[150];
                string[] f11 = new string[150];
                string[] f12 = new string[150];
                string[] f13 = new string[150];
                string[] f14 = new string[150];
                string[] f15 = new string[150];
                string[] f16 = new string[150];
                string[] f17 = new string[150];
                string[] f18 = new string[150];
                string[] f19 = new string[150];
                string[] f_mwst = new string[150];
                // The tax detail lists fill from index 1, so 29 entries fit; a thirtieth 156, 157
                // or 158 record throws and is dropped.
                string[] f20 = new string[30];
                string[] f21 = new string[30];
                string[] f22 = new string[30];
                string[] f23 = new string[150];
                string[] f24 = new string[150];
                string[] f25 = new string[150];
                string[] f26 = new string[150];
                // ausgabe collects the header text and ausgabe_2 a position description, each
                // spread over several lines.
                string ausgabe = "";
                string ausgabe_2 = "";
                // Rows 1 to 4 of f27 hold, per allowance, the position tag with the kind, the
                // percentage, the amount and the base. Row 0 and column 0 stay empty.
                string[,] f27 = new string[5, 150];
                
                // While a flag is set, lines with unknown tags are appended to the matching text
                // instead of being ignored.
                bool eingang_1 = false;
                bool eingang_2 = false;

                // Each line is a three-character tag followed by its value, which every case reads
                // with Substring(3).
                while ((zeile = datei_pdfkonvertieren.ReadLine()) != null)
                {
                    // A line shorter than three characters throws in Substring and is dropped by
                    // the empty catch below, even while a multi-line text is open. The same
                    // happens to a record that would overflow an array.
                    try
                    {
                        // Tags not listed fall to default, so any unrecognised line is treated as
                        // continuation text. Repeating a tag overwrites the earlier value, except
                        // where a list index advances.
                        switch (zeile.Substring(0, 3))
                        {
                            case "00A":
                                f[1] = zeile.Substring(3);
                                break;
                            case "00E":
                                f[2] = zeile.Substring(3);
                                break;
                            case "00K":
                                f[3] = zeile.Substring(3);
                                break;
                            case "00P":
                                f[4] = zeile.Substring(3);
                                break;
                            case "00R":
                                f[5] = zeile.Substring(3);
                                break;
                            case "00S":
                                f[6] = zeile.Substring(3);
                                break;
                            case "001":
                                f[7] = zeile.Substring(3);
                                break;
                            case "002":
                                f[8] = zeile.Substring(3);
                                break;
                            case "003":
                                f[9] = zeile.Substring(3).Replace('{', ' ').Replace('}', ' ').Trim(); //Belegdatum
                                break;
                            case "004":
                                f[10] = zeile.Substring(3);
                                break;
                            case "009":
                                f[35] = zeile.Substring(3); //Sonstige Angaben
                                break;
                            case "010"://Kopftext
                                // Each 010 line is appended without a separator. Lines with
                                // unknown tags are added in default with a space before them and
                                // keep their first three characters.
                                ausgabe += zeile.Substring(3);
                                eingang_1 = true;
                                break;
                            case "011":
                                f[12] = zeile.Substring(3);
                                break;
                            case "012":
                                f[13] = zeile.Substring(3);
                                break;
                            case "013":
                                f[14] = zeile.Substring(3);
                                break;
                            case "014":
                                f[15] = zeile.Substring(3);
                                break;
                            case "015":
                                f[16] = zeile.Substring(3);
                                break;
                            case "016":
                                f[17] = zeile.Substring(3);
                                break;
                            case "017":
                                f[18] = zeile.Substring(3);
                                break;
                            case "027":
                                f[34] = zeile.Substring(3);
                                break;
                            case "028":
                                // Finishes the header text collected since 010: '{' becomes a
                                // space and '}' a line break. For example, "A{B}C" becomes "A B"
                                // with "C" on the next line. If nothing was collected, f[11] keeps
                                // its earlier value.
                                if (!ausgabe.Equals(""))
                                    f[11] = ausgabe.Replace('{', ' ').Replace("}", Environment.NewLine);
                                eingang_1 = false;
                                f[19] = zeile.Substring(3);
                                break;
                            case "029":
                                f[20] = zeile.Substring(3);
                                break;
                            case "030":
                                f[21] = zeile.Substring(3);
                                break;
                            case "031":
                                f[22] = zeile.Substring(3);
                                break;
                            case "032":
                                f[23] = zeile.Substring(3);
                                break;
                            case "033":
                                f[24] = zeile.Substring(3);
                                break;
                            case "034":
                                f[25] = zeile.Substring(3);
                                break;
                            case "041":
                                f[26] = zeile.Substring(3);
                                break;
                            case "043":
                                f[27] = zeile.Substring(3);
                                break;
                            case "044":
                                f[28] = zeile.Substring(3);
                                break;
                            case "045":
                                f[29] = zeile.Substring(3);
                                break;
                            case "046":
                                f[30] = zeile.Substring(3);
                                break;
                            case "047":
                                f[31] = zeile.Substring(3);
                                break;
                            case "048":
                                f[32] = zeile.Substring(3);
                                break;
                            case "049":
                                f[33] = zeile.Substring(3);
                                break;
                            case "068":
                                // 068 fills the first two table columns. Field 0 goes to f3 and
                                // field 1 to f5, falling back to the running number from i10.
                                kopf[0] = "Positionsnr.";
                                kopf[1] = "GTIN";
                                string[] felder = zeile.Substring(3).Split(';');
                                try
                                {
                                    // Without a ';', felder[1] throws and the catch below falls back
                                    // to the running number, the same as for an empty field 1. For
                                    // example, the third such position shows "3".
                                    if (!felder[1].Equals(""))
                                        f5[i] = felder[1];
                                    else
                                        f5[i] = i10.ToString();
                                }
                                catch (Exception er)
                                {
                                    f5[i] = i10.ToString();
                                }
                                    
                                    
                                // Split returns at least one element, so felder[0] exists even for
                                // an empty value without ';'.
                                f3[i] =felder[0];
                                // Widths are written again on every matching record. The values
                                // are constant, so later writes leave them unchanged.
                                sit[0] = 60;
                                sit[1] = 80;
                                i10++;
                                break;
                            case "070":
                                kopf[2] = "Lieferantenartnr.";
                                f6[i] = zeile.Substring(3);
                                sit[2] = 80;
                                break;
                            case "071":
                                kopf[3] = "Kundenartnr.";
                                f8[i] = zeile.Substring(3);
                                sit[3] = 80;
                                break;
                            case "072":
                                // A value of exactly "1" is not stored. Any other value has its
                                // braces blanked and is trimmed. Drawing repeats the "1" test.
                                if (!zeile.Substring(3).Equals("1")){
                                    f7[i] = zeile.Substring(3).Replace('{',' ').Replace('}',' ').Trim();
                                }
                                break;
                            case "073":
                                kopf[5] = "ME";
                                f9[i] = zeile.Substring(3);
                                sit[5] = 40;
                                break;
                            case "082":
                                kopf[6] = "Menge";
                                f10[i] = zeile.Substring(3);
                                sit[6] = 50;
                                break;
                            case "084":
                                kopf[7] = "MoB";
                                f11[i] = zeile.Substring(3);
                                sit[7] = 50;
                                break;
                            case "085"://Art des Artikels (Kurzbeschreibung)
                                // 085 replaces rather than appends, so a new description starts
                                // here. Continuation lines are added in default until 091 takes
                                // the text.
                                ausgabe_2 = zeile.Substring(3);
                                eingang_2 = true;
                                break;
                            case "086":
                                kopf[9] = "Positionsbetrag";
                                f12[i] = zeile.Substring(3);
                                sit[9] = 95;
                                break;
                            case "087":
                                kopf[10] = "Zu-/Abschläge";
                                f13[i] = zeile.Substring(3);
                                sit[10] = 80;
                                break;
                            case "091":
                                // Moves the description into f4 for the current slot, with '{'
                                // turned into a space and '}' into a line break. The open flag is
                                // cleared only when text was collected.
                                if (!ausgabe_2.Equals(""))
                                {
                                    f4[i] = ausgabe_2.Replace('{', ' ').Replace("}", Environment.NewLine);
                                    eingang_2 = false;
                                }
                                kopf[11] = "Einzelpreis";
                                
                                // Only the part before the first ';' is kept as the unit price.
                                if (zeile.Substring(3).Contains(";"))
                                {
                                    felder = zeile.Substring(3).Split(';');
                                    f14[i] = felder[0];
                                }
                                else
                                    f14[i] = zeile.Substring(3);
                                
                                    
                                sit[11] = 45;
                                break;
                            case "094":
                                kopf[12] = "Bestellnr.";
                                f15[i] = zeile.Substring(3);
                                sit[12] = 60;
                                break;
                            case "095":
                                kopf[13] = "Bestelldatum";
                                f16[i] = zeile.Substring(3);
                                sit[13] = 70;
                                break;
                            case "096":
                                kopf[14] = "Auftragsnr.";
                                f17[i] = zeile.Substring(3);
                                sit[14] = 65;
                                break;
                            case "097":
                                kopf[15] = "Lieferscheinnr.";
                                f18[i] = zeile.Substring(3);
                                sit[15] = 80;
                                break;
                            case "098":
                                kopf[16] = "Lieferscheindatum";
                                f19[i] = zeile.Substring(3);
                                sit[16] = 80;
                                break;
                            case "099":
                                kopf[17] = "MwSt";
                                // As with the unit price, only the part before the first ';' is
                                // kept as the rate.
                                if (zeile.Substring(3).Contains(";"))
                                {
                                    felder = zeile.Substring(3).Split(';');
                                    f_mwst[i] = felder[0];
                                }
                                else
                                    f_mwst[i] = zeile.Substring(3);
                                sit[17] = 50;
                                // 099 closes a position: i moves to the next slot, so records read
                                // after it land in the next position. i9 moves with it and is used
                                // to tag the allowances that follow.
                                i++;
                                i9++;
                                break;
                            case "100"://Konditionsart

                                // Each allowance is tagged with the number of positions finished
                                // so far, i9 − 1, followed by ';' and the kind. For example, an
                                // allowance read after the second 099 gets tag 2 and is drawn
                                // under position 2.
                                f27[1, i8] = (i9-1).ToString()+";" + zeile.Substring(3);

                                break;
                            case "102"://Prozentsatz
                                f27[2, i8] = zeile.Substring(3);
                                break;
                            case "103"://Betrag
                                f27[3, i8] = zeile.Substring(3);
                                break;
                            case "104"://Grundlagebetrag
                                f27[4, i8] = zeile.Substring(3);
                                // 104 closes an allowance row. Any 100, 102 or 103 record seen
                                // again before it overwrites the same row.
                                i8++;
                                break;

                            case "051":
                                f2[1] = zeile.Substring(3);
                                break;
                            case "052":
                                f2[2] = zeile.Substring(3);
                                break;
                            case "053":
                                f2[3] = zeile.Substring(3);
                                break;
                            case "054":
                                f2[4] = zeile.Substring(3);
                                break;
                            case "055":
                                f2[5] = zeile.Substring(3);
                                break;
                            case "056":
                                f2[6] = zeile.Substring(3);
                                break;
                            case "057":
                                f2[7] = zeile.Substring(3);
                                break;
                            case "061":
                                f2[8] = zeile.Substring(3);
                                // 061, 063 and 065 keep only the latest value in f2, which just
                                // decides whether the conditions block is drawn. Every value is
                                // also appended to f24, f25 and f26 for the block's rows.
                                f24[i2] = zeile.Substring(3);
                                i2++;
                                break;
                            case "063":
                                f2[9] = zeile.Substring(3);
                                f25[i3] = zeile.Substring(3);
                                i3++;
                                break;
                            case "065":
                                f2[10] = zeile.Substring(3);
                                f26[i4] = zeile.Substring(3);
                                i4++;
                                break;
                            case "145":
                                f2[11] = zeile.Substring(3);
                                break;
                            case "148":
                                f2[12] = zeile.Substring(3);
                                break;
                            case "149":
                                f2[13] = zeile.Substring(3);
                                break;
                            case "150":
                                f2[14] = zeile.Substring(3);
                                break;
                            case "151":
                                f2[15] = zeile.Substring(3);
                                break;
                            case "156":
                                f2[16] = zeile.Substring(3);
                                // f2[16] only switches the tax details block on. f20, f21 and f22
                                // keep one entry per record from index 1, and the block pairs them
                                // by index.
                                f20[i5] = zeile.Substring(3);
                                i5++;
                                break;
                            case "157":
                                f2[17] = zeile.Substring(3);
                                f21[i6] = zeile.Substring(3);
                                i6++;
                                break;
                            case "158":
                                f2[18] = zeile.Substring(3);
                                f22[i7] = zeile.Substring(3);
                                i7++;
                                break;
                            default:
                                // Continuation lines are stored whole, first three characters
                                // included. If both flags are open, the line goes to both texts.
                                if (eingang_1)
                                {
                                    ausgabe = ausgabe + " " + zeile;
                                }
                                if (eingang_2)
                                {
                                    ausgabe_2 = ausgabe_2 + " " + zeile;
                                }
                                break;
                        }
                    }catch(Exception er)
                    {
                    }
                }

                //Absenderdaten

                double seite_2 = 0.75*abstand;
                // z1 counts lines in the left column and z2 in the right. Both start at 2, so the
                // first line sits at 2 × 15 = 30 pt.
                int z1 = 2, z2 = 2;
                
                textformattierer.DrawString("Rechnungssteller:", schriftart_3, XBrushes.Black, new XRect(versatz_links, (seite_2*z1), 0.5 * blatt.Width, y));
                z1++;
                // The sender block is drawn from the 043 record, one field per line except where
                // noted.
                if (f[27] != null)
                {
                    int f27a = 0;
                    // The address is split on ';'. Field 1 is the bold name, and fields 4, 5 and 6
                    // are drawn side by side on one line, 30 pt apart. A record with fewer than
                    // seven fields is filled up with empty fields first.
                    string[] absender = (f[27] + new string(';', Math.Max(0, 7 - f[27].Split(';').Length))).Split(';');
                    // Fields are matched by value, not by index. A field whose text equals field 1
                    // is also drawn bold, and one equal to field 4, 5 or 6 joins the shared line.
                    foreach (string feld in absender)
                    {
                        // For the name field, this test and the tests below both run. The name is
                        // excluded from the regular line and, when it differs from fields 4 to 6,
                        // is drawn only once.
                        if (absender[1] != null && !absender[1].Equals("") && feld.Equals(absender[1]))
                        {
                            textformattierer.DrawString(absender[1], schriftart_fett, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.4 * blatt.Width, y));
                            z1++;
                        }
                        if (!feld.Equals("") && !feld.Equals(absender[1]) && !feld.Equals(absender[4]) && !feld.Equals(absender[5]) && !feld.Equals(absender[6]))
                        {
                            textformattierer.DrawString(feld, schriftart_3, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links, y));
                            z1++;
                        }
                        else if (feld.Equals(absender[4]) || feld.Equals(absender[5]) || feld.Equals(absender[6]))
                        {
                            // For a seven-field record with every field filled, field 4 lands at x
                            // 20, field 5 at x 50 and field 6 at x 80, all on the current line.
                            // Empty padding fields can match empty fields 4 to 6 and also advance
                            // f27a.
                            textformattierer.DrawString(feld, schriftart_3, XBrushes.Black, new XRect(versatz_links+30*f27a, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links-70, y));
                            f27a++;
                        }
                        

                        // Once three shared fields are placed, every later iteration adds two
                        // lines. For a seven-field record this happens once, after field 6,
                        // leaving one blank line under the shared line.
                        if (f27a == 3)
                        {
                            z1++;
                            z1++;
                        }
                        // Reserves a second line for text longer than 40 characters, which the
                        // formatter may wrap inside the rectangle.
                        if (feld.Length > 40)
                        {
                            z1++;
                        }
                    }
                }
                    
                
                //Empfängerdaten links
                
                textformattierer.DrawString("Rechnungsempfänger:", schriftart_3, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, y));
                z1++;
                // The recipient block is drawn from the 028 record with the same field rules as
                // the sender, padded to seven fields so indexes 4 to 6 exist.
                if (f[19] != null)
                {
                    int f19a = 0;
                    string[] empfaenger = (f[19] + new string(';', Math.Max(0, 7 - f[19].Split(';').Length))).Split(';');
                    foreach (string feld in empfaenger)
                    {
                        if (empfaenger[1] != null && !empfaenger[1].Equals("") && feld.Equals(empfaenger[1]))
                        {
                            textformattierer.DrawString(empfaenger[1], schriftart_fett, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.4 * blatt.Width, y));
                            z1++;
                        }
                        if (!feld.Equals("") && !feld.Equals(empfaenger[1]) && !feld.Equals(empfaenger[4]) && !feld.Equals(empfaenger[5]) && !feld.Equals(empfaenger[6]))
                        {
                            // Unlike the sender block, lines here use the 10 pt font in rectangles
                            // only y × 0.5 = 15 pt high.
                            textformattierer.DrawString(feld, schriftart, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, (y*0.5)));
                            z1++;
                        }
                        else if (feld.Equals(empfaenger[4]) || feld.Equals(empfaenger[5]) || feld.Equals(empfaenger[6]))
                        {
                            textformattierer.DrawString(feld, schriftart, XBrushes.Black, new XRect(versatz_links + 30 * f19a, (seite_2 * z1), 0.5 * blatt.Width, (y * 0.5)));
                            f19a++;
                        }


                        if (f19a == 3)
                        {
                            z1++;
                            z1++;
                        }
                        if (feld.Length > 40)
                        {
                            z1++;
                        }
                    }
                }
                
                
                    // The customer number uses the label-and-value layout shared by the left
                    // column's pairs: label at x 20, value 70 pt to the right.
                    if (f[20] != null)
                    {
                        textformattierer.DrawString("Kundennr: ", schriftart_2, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links, y));
                        textformattierer.DrawString(f[20], schriftart_2, XBrushes.Black, new XRect(versatz_links + 70, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links-70, y));
                        z1++;
                    }

                // The block is shown when any of 046, 047 or 048 is present. f[30] and f[32] are
                // split on ';' with empty parts skipped, and f[31] is drawn as one line.
                if (f[30] != null || f[31] != null || f[32] != null)
                {
                    textformattierer.DrawString("Regulierer:", schriftart, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, y));
                    if (f[30] != null)
                    {
                        string[] regulierer = f[30].Split(';');
                        foreach (string feld in regulierer)
                        {
                            if (!feld.Equals(""))
                            {
                                textformattierer.DrawString(feld, schriftart, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, y));
                                z1++;
                            }
                        }
                    }
                    if (f[31] != null)
                    {
                        textformattierer.DrawString(f[31], schriftart, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, y));
                        z1++;
                    }
                    if (f[32] != null)
                    {
                        string[] regulierer = f[32].Split(';');
                        foreach (string feld in regulierer)
                        {
                            if (!feld.Equals(""))
                            {
                                textformattierer.DrawString(feld, schriftart, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, y));
                                z1++;
                            }
                        }
                    }
                }

                try
                {
                    // Inside this block the left column switches to a 10.2 pt pitch, and z1 is
                    // first pushed by 6. For example, with z1 = 10 the previous line was near 150
                    // pt, and after z1 += 6 the first contact line sits at 16 × 10.2 ≈ 163 pt.
                    seite_2 = 0.51 * abstand;

                if (f[21] != null)
                    {
                        z1 += 6;
                        string[] kontakt = f[21].Split(';');
                            
                        if (kontakt[0] != null && !kontakt[0].Equals(""))
                        {
                            textformattierer.DrawString("Ust.-ID: ", schriftart_2, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links, y));
                            textformattierer.DrawString(kontakt[0], schriftart_2, XBrushes.Black, new XRect(versatz_links + 70, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links-70, y));
                            z1++;
                        }
                            // String.Split never yields null elements, so testing the next index
                            // only matters when the record is short: it then throws, and the catch
                            // ends the block, skipping the z1 -= 7 below.
                            if (kontakt[2] != null && !kontakt[1].Equals(""))
                            {
                                textformattierer.DrawString("Ansprechpartner: ", schriftart_2, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links, y));
                                textformattierer.DrawString(kontakt[1], schriftart_2, XBrushes.Black, new XRect(versatz_links + 70, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links-70, y));
                                z1++;
                            }
                            if (kontakt[3] != null && !kontakt[2].Equals(""))
                            {
                                textformattierer.DrawString("Telefon: ", schriftart_2, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links, y));
                                textformattierer.DrawString(kontakt[2], schriftart_2, XBrushes.Black, new XRect(versatz_links + 70, (seite_2 * z1), 0.5 * blatt.Width -2*versatz_links-70, y));
                                z1++;
                            }

                        if (kontakt[4] != null && !kontakt[3].Equals(""))
                        {
                            textformattierer.DrawString("Fax: ", schriftart_2, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links, y));
                            textformattierer.DrawString(kontakt[3], schriftart_2, XBrushes.Black, new XRect(versatz_links + 70, (seite_2 * z1), 0.5 * blatt.Width -2*versatz_links-70, y));
                            z1++;
                        }
                        if (kontakt[5] != null && !kontakt[4].Equals(""))
                        {
                            textformattierer.DrawString("EMail: ", schriftart_2, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links, y));
                            textformattierer.DrawString(kontakt[4], schriftart_2, XBrushes.Black, new XRect(versatz_links + 70, (seite_2 * z1), 0.5 * blatt.Width-2*versatz_links-70, y));
                            z1++;
                        }
                    // On a normal run the net change to z1 is the number of contact lines minus
                    // one. For example, three lines give 10 + 6 + 3 − 7 = 12. The 15 pt pitch
                    // resumes right after the catch.
                    z1 -= 7;
                }
            }
                catch
                {
                }

                seite_2 = 0.75 * abstand;
                //Sonstige Daten (Verkäufer)

                if (f[24] != null)
                    {
                        // Seller details from 033 are drawn one non-empty part per line in the
                        // small font.
                        string[] verkaeufer = f[24].Split(';');
                        foreach (string feld in verkaeufer)
                        {
                            if (!feld.Equals(""))
                            {
                                textformattierer.DrawString(feld, schriftart_2, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, y));
                                z1++;
                            }
                        }
                    }

                //Empfängerdaten links
                if (f[22] != null)
                {
                    // The second recipient block is drawn from 031. Unlike the first one, it has
                    // no f22a == 3 step, and a single z1++ after the loop ends the block.
                    textformattierer.DrawString("Rechnungsempfänger:", schriftart_3, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, y));
                    z1++;
                    int f22a = 0;
                    string[] empfaenger = (f[22] + new string(';', Math.Max(0, 7 - f[22].Split(';').Length))).Split(';');
                    foreach (string feld in empfaenger)
                    {
                        if (empfaenger[1] != null && !empfaenger[1].Equals("") && feld.Equals(empfaenger[1]))
                        {
                            textformattierer.DrawString(empfaenger[1], schriftart_fett, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.4 * blatt.Width, y));
                            z1++;
                        }
                        if (!feld.Equals("") && !feld.Equals(empfaenger[1]) && !feld.Equals(empfaenger[4]) && !feld.Equals(empfaenger[5]) && !feld.Equals(empfaenger[6]))
                        {
                            textformattierer.DrawString(feld, schriftart, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, (y*0.5)));
                            z1++;
                        }
                        else if (feld.Equals(empfaenger[4]) || feld.Equals(empfaenger[5]) || feld.Equals(empfaenger[6]))
                        {
                            textformattierer.DrawString(feld, schriftart, XBrushes.Black, new XRect(versatz_links + 30 * f22a, (seite_2 * z1), 0.5 * blatt.Width, (y * 0.5)));
                            f22a++;
                        }


                        if (feld.Length > 40)
                        {
                            z1++;
                        }
                    }
                    z1++;
                }


                if (f[23] != null)
                    {
                        textformattierer.DrawString(f[23], schriftart, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, y));
                        z1++;
                    }

                    if (f[26] != null)
                    {
                        textformattierer.DrawString("GLN Endempfänger: " + f[26], schriftart, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.5 * blatt.Width, y));
                        z1++;
                    }
                z1++;
                // f[7] and f[8] are joined as value then value in parentheses. A missing part is
                // concatenated as empty, so " ()" is drawn when both are absent.
                textformattierer.DrawString(f[7] +" (" +f[8]+")", schriftart_fett, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1), 0.25*blatt.Width, y));
                z1++;


                

                    if (f[34] != null)
                    {
                        // Drawn 10 pt lower than the current line, across nearly the full page
                        // width.
                        textformattierer.DrawString(f[34], schriftart_2, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1)+10, blatt.Width- 15, y));
                        z1++;
                    }

                    if (f[11] != null)
                    {
                        textformattierer.DrawString(f[11], schriftart_2, XBrushes.Black, new XRect(versatz_links, (seite_2 * z1) + 10, blatt.Width - 15, y));
                        // Five lines are reserved for the header text because its drawn height is
                        // not measured.
                        z1+=5;
                    }


                //Lieferinformationen
                    textformattierer.DrawString("Lieferung:", schriftart_fett, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    z2++;

                    z2++;

                    z2++;
                    seite_2 = 0.5 * abstand;

                // The delivery block is drawn only when record 034 is present, and its lines are
                // split from f[25].
                if (f[25] != null)
                {
                    // The label sits at x 315 and the values 70 pt further right. Fields 4 to 6
                    // share a line at 30 pt steps as in the left blocks, and text longer than 30
                    // characters reserves an extra line.
                    textformattierer.DrawString("Lieferadresse:", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 70, y));
                    int f25a = 0;
                    string[] lieferadresse = (f[25] + new string(';', Math.Max(0, 7 - f[25].Split(';').Length))).Split(';');
                    foreach (string feld in lieferadresse)
                    {
                        if (!feld.Equals("") && !feld.Equals(lieferadresse[4]) && !feld.Equals(lieferadresse[5]) && !feld.Equals(lieferadresse[6]))
                        {
                            textformattierer.DrawString(feld, schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5*blatt.Width+70, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links-70, y));
                            z2++;
                        }
                        else if (feld.Equals(lieferadresse[4]) || feld.Equals(lieferadresse[5]) || feld.Equals(lieferadresse[6]))
                        {
                            textformattierer.DrawString(feld, schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70 + 30*f25a, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links - 70, y));
                            f25a++;
                        }


                        if (f25a == 3)
                        {
                            z2++;
                            z2++;
                        }
                        if (feld.Length > 30)
                        {
                            z2++;
                        }
                    }
                }
                    try
                    {
                        // Payment fields 0 to 6 from 044 are shown in fixed order with their
                        // labels, and empty fields are skipped. A record with fewer fields throws
                        // at the first missing index, and the catch ends the block early.
                        if (f[28] != null)
                        {
                            string[] zahlungsdaten = f[28].Split(';');
                                
                            if (zahlungsdaten[0] != null && !zahlungsdaten[0].Equals(""))
                            {
                                textformattierer.DrawString("Lieferantennr.: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                textformattierer.DrawString(zahlungsdaten[0], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                z2++;
                            }
                                if (zahlungsdaten[1] != null && !zahlungsdaten[1].Equals(""))
                                {
                                    textformattierer.DrawString("IBAN: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                    textformattierer.DrawString(zahlungsdaten[1], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                    z2++;
                                }
                                if (zahlungsdaten[2] != null && !zahlungsdaten[2].Equals(""))
                                {
                                    textformattierer.DrawString("BIC: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                    textformattierer.DrawString(zahlungsdaten[2], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                    z2++;
                                }

                            if (zahlungsdaten[3] != null && !zahlungsdaten[3].Equals(""))
                            {
                                textformattierer.DrawString("Leitweg-ID: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                textformattierer.DrawString(zahlungsdaten[3], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                z2++;
                            }
                            if (zahlungsdaten[4] != null && !zahlungsdaten[4].Equals(""))
                            {
                                textformattierer.DrawString("Zahlungsmittel: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                textformattierer.DrawString(zahlungsdaten[4], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                z2++;
                            }
                                if (zahlungsdaten[5] != null && !zahlungsdaten[5].Equals(""))
                                {
                                    textformattierer.DrawString("Mandatsreferenz: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                    textformattierer.DrawString(zahlungsdaten[5], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                    z2++;
                                }
                                if (zahlungsdaten[6] != null && !zahlungsdaten[6].Equals(""))
                                {
                                    textformattierer.DrawString("Gläubiger-ID: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                    textformattierer.DrawString(zahlungsdaten[6], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                    z2++;
                                }
                        }
                    }
                    catch
                    {
                    }

                    try
                    {
                        if (f[29] != null)
                        {
                            // Same scheme as the payment data, for fields 0 to 5 of 045.
                            string[] lieferantenkontakt = f[29].Split(';');
                                
                                    if (lieferantenkontakt[0] != null && !lieferantenkontakt[0].Equals(""))
                                    {
                                        textformattierer.DrawString("Ust.-ID(Lieferant): ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                        textformattierer.DrawString(lieferantenkontakt[0], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                        z2++;
                                    }
                                    if (lieferantenkontakt[1] != null && !lieferantenkontakt[1].Equals(""))
                                    {
                                        textformattierer.DrawString("Ust.-ID(Eigene): ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                        textformattierer.DrawString(lieferantenkontakt[1], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                        z2++;
                                    }
                                if (lieferantenkontakt[2] != null && !lieferantenkontakt[2].Equals(""))
                                {
                                    textformattierer.DrawString("Ansprechpartner: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                    textformattierer.DrawString(lieferantenkontakt[2], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                    z2++;
                                }
                                if (lieferantenkontakt[3] != null && !lieferantenkontakt[3].Equals(""))
                                {
                                    textformattierer.DrawString("Telefon: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                    textformattierer.DrawString(lieferantenkontakt[3], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                    z2++;
                                }
                                if (lieferantenkontakt[4] != null && !lieferantenkontakt[4].Equals(""))
                                {
                                    textformattierer.DrawString("Fax: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                    textformattierer.DrawString(lieferantenkontakt[4], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                    z2++;
                                }
                                if (lieferantenkontakt[5] != null && !lieferantenkontakt[5].Equals(""))
                                {
                                    textformattierer.DrawString("Email: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links, y));
                                    textformattierer.DrawString(lieferantenkontakt[5], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 70, (seite_2 * z2), 0.5 * blatt.Width - 2 * versatz_links - 70, y));
                                    z2++;
                                }
                        }
                    }
                    catch
                    {
                    }
                // One blank 10 pt line separates the contact data from the document dates.
                z2++;

                // Each pair draws its label at x 315 and its value 100 pt further right. z2
                // advances only when the value is present.
                if (f[9] != null)
                    {
                        textformattierer.DrawString("Belegdatum: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    }
                    if (f[9] != null)
                    {
                        textformattierer.DrawString(f[9], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, (seite_2 * z2), 0.5 * blatt.Width -2*versatz_links, y));
                        z2++;
                    }
                    if (f[10] != null)
                    {
                        textformattierer.DrawString("Lieferdatum: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    }
                    if (f[10] != null)
                    {
                        textformattierer.DrawString(f[10], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, (seite_2 * z2), 0.5 * blatt.Width -2*versatz_links, y));
                        z2++;
                    }

                    if (f[14] != null)
                    {
                        textformattierer.DrawString("Lieferscheinnr.: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    }
                    if (f[14] != null)
                    {
                        textformattierer.DrawString(f[14], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, (seite_2 * z2), 0.5 * blatt.Width -2*versatz_links, y));
                        z2++;
                    }

                    if (f[15] != null)
                    {
                        textformattierer.DrawString("Lieferscheindatum: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    }
                    if (f[15] != null)
                    {
                        textformattierer.DrawString(f[15], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, (seite_2 * z2), 0.5 * blatt.Width -2*versatz_links, y));
                        z2++;
                    }

                    if (f[16] != null)
                    {
                        textformattierer.DrawString("Rechnungslistennr.: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    }
                    if (f[16] != null)
                    {
                        textformattierer.DrawString(f[16], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, (seite_2 * z2), 0.5 * blatt.Width -2*versatz_links, y));
                        z2++;
                    }

                    if (f[17] != null)
                    {
                        textformattierer.DrawString("Rechnungslistendatum: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    }
                    if (f[17] != null)
                    {
                        textformattierer.DrawString(f[17], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, (seite_2 * z2), 0.5 * blatt.Width -2*versatz_links, y));
                        z2++;
                    }

                    if (f[18] != null)
                    {
                        textformattierer.DrawString("Abkommensnr.: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    }
                    if (f[18] != null)
                    {
                        textformattierer.DrawString(f[18], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, (seite_2 * z2), 0.5 * blatt.Width -2*versatz_links, y));
                        z2++;
                    }

                    if (f[12] != null)
                    {
                        textformattierer.DrawString("Kundenbestellnr.: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    }
                    if (f[12] != null)
                    {
                        textformattierer.DrawString(f[12], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, (seite_2 * z2), 0.5 * blatt.Width -2*versatz_links, y));
                        z2++;
                    }

                    if (f[13] != null)
                    {
                        textformattierer.DrawString("Bestelldatum: ", schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, (seite_2 * z2), 0.5 * blatt.Width-2*versatz_links, y));
                    }
                    if (f[13] != null)
                    {
                        textformattierer.DrawString(f[13], schriftart_2, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, (seite_2 * z2), 0.5 * blatt.Width -2*versatz_links, y));
                        z2++;
                    }


                    // The position table starts below whichever column reached further down, plus
                    // 100 pt. For example, z2 = 25 at 10 pt gives 20 + 250 = 270 and z1 = 20 at 15
                    // pt gives 320, so y1 = 420. z2 is converted with the right column's 10 pt
                    // pitch and z1 with the left column's 15 pt pitch.
                    double x1 = versatz_oben + (seite_2 * z2);
                    double x2 = versatz_oben + (0.75 * abstand * z1);
                    if (x1 > x2)
                    {
                        seite_2 = x1;
                    }
                    else
                    {
                        seite_2 = x2;
                    }

                    seite_2 = seite_2 + 100;


                    // c is the table's row counter in units of 2 × abstand = 40 pt and restarts at
                    // 0 on each new page. Steps of 0.5 add 20 pt.
                    double c = 0;

                    // h counts page breaks. While h is 0, row positions are offset by y1;
                    // afterwards they are offset by the top margin.
                    int h = 0;

                    // z1 is reused as the position counter for matching allowance tags. It starts
                    // at 1 and moves up once per position drawn.
                    z1 = 1;
                    // zi is the next unread allowance row in f27. It only moves forward, across
                    // all positions, so allowances are drawn only while their tags follow position
                    // order.
                    int zi = 1;
                    double y1 = seite_2;
                    //Positionen
                    for (int q = 0; q < i; q++)
                    {
                        // Passes with c == 0 draw the header instead of a position: the first
                        // pass, q = 0, whose slot is never filled, and the pass after a page
                        // break. Every pass recomputes the row top as 40 pt per unit of c.
                        seite_2 = 2 * abstand * c;
                        
                    if (c == 0)
                        {
                        // The first header sits at y1; a header on a later page sits at the 20 pt
                        // top margin.
                        if (q == 0)
                            seite_2 = seite_2 + y1;
                        else
                            seite_2 = seite_2 + versatz_oben;
                        // Dark bar 550 pt wide (590 minus both margins) and m + 15 = 30 pt high,
                        // covering both header rows.
                        zeichner.DrawRectangle(grau_2, versatz_links, seite_2, 590 - versatz_links * 2, (m + 0.75 * abstand));

                        int s = 0;
                        int s2 = 0;

                        // The first header row places its columns left to right at the running
                        // width sum s plus a. The data rows advance through the same columns in
                        // the same order, so both sequences must change together. For example,
                        // GTIN starts at 20 + 60 + 2 = 82 pt.
                        if (kopf[0]!= null)
                        {
                            textformattierer_3.DrawString(kopf[0], schriftart, XBrushes.White, new XRect(versatz_links, seite_2, sit[0], y), f_rechts);
                            s = s + sit[0];
                        }
                        if (kopf[1] != null)
                        {
                            textformattierer_3.DrawString(kopf[1], schriftart, XBrushes.White, new XRect(versatz_links + s + a, seite_2, sit[1], y), f_rechts);
                            s = s + sit[1];
                        }
                        if (kopf[2] != null)
                        {
                            textformattierer_3.DrawString(kopf[2], schriftart, XBrushes.White, new XRect(versatz_links + s + a, seite_2, sit[2], y), f_rechts);
                            s = s + sit[2];
                        }

                        if (kopf[6] != null)
                        {
                            textformattierer_3.DrawString(kopf[6], schriftart, XBrushes.White, new XRect(versatz_links + s + a, seite_2, sit[6], y), f_rechts);
                            s = s + sit[6];
                        }
                        if (kopf[5] != null)
                        {
                            textformattierer_3.DrawString(kopf[5], schriftart, XBrushes.White, new XRect(versatz_links + s + a, seite_2, sit[5], y), f_rechts);
                            s = s + sit[5];
                        }
                        if (kopf[11] != null)
                        {
                            textformattierer_3.DrawString(kopf[11], schriftart, XBrushes.White, new XRect(versatz_links + s + a, seite_2, sit[11], y), f_rechts);
                            s = s + sit[11];
                        }
                        // Amount and rate headers use the right-aligned formatter so they line up
                        // with the right-aligned values beneath them.
                        if (kopf[9] != null)
                        {
                            textformattierer_2.DrawString(kopf[9], schriftart, XBrushes.White, new XRect(versatz_links + s + a, seite_2, sit[9], y), f_rechts);
                            s = s + sit[9];
                        }
                        if (kopf[17] != null)
                        {
                            textformattierer_2.DrawString(kopf[17], schriftart, XBrushes.White, new XRect(versatz_links + s + a, seite_2, sit[17], y), f_rechts);
                            s = s + sit[17];
                        }

                        // The second header row, 15 pt lower, holds the secondary fields. It
                        // restarts at x 20 with its own running width s2.
                        if (kopf[3] != null)
                        {
                            textformattierer_3.DrawString(kopf[3], schriftart, XBrushes.White, new XRect(versatz_links, seite_2 + 0.75 * abstand, sit[3], y), f_rechts);
                            s2 = s2 + sit[3];
                        }
                        if (kopf[4] != null)
                        {
                            textformattierer_3.DrawString(kopf[4], schriftart, XBrushes.White, new XRect(versatz_links + s2 + a, seite_2 + 0.75 * abstand, sit[4], y), f_rechts);
                            s2 = s2 + sit[4];
                        }
                        if (kopf[7] != null)
                        {
                            textformattierer_3.DrawString(kopf[7], schriftart, XBrushes.White, new XRect(versatz_links + s2 + a, seite_2 + 0.75 * abstand, sit[7], y), f_rechts);
                            s2 = s2 + sit[7];
                        }

                        if (kopf[10] != null)
                        {
                            textformattierer_3.DrawString(kopf[10], schriftart, XBrushes.White, new XRect(versatz_links + s2 + a, seite_2 + 0.75 * abstand, sit[10], y), f_rechts);
                            s2 = s2 + sit[10];
                        }

                        if (kopf[12] != null)
                        {
                            textformattierer_3.DrawString(kopf[12], schriftart, XBrushes.White, new XRect(versatz_links + s2 + a, seite_2 + 0.75 * abstand, sit[12], y), f_rechts);
                            s2 = s2 + sit[12];
                        }
                        if (kopf[13] != null)
                        {
                            textformattierer_3.DrawString(kopf[13], schriftart, XBrushes.White, new XRect(versatz_links + s2 + a, seite_2 + 0.75 * abstand, sit[13], y), f_rechts);
                            s2 = s2 + sit[13];
                        }
                        if (kopf[14] != null)
                        {
                            textformattierer_3.DrawString(kopf[14], schriftart, XBrushes.White, new XRect(versatz_links + s2 + a, seite_2 + 0.75 * abstand, sit[14], y), f_rechts);
                            s2 = s2 + sit[14];
                        }
                        if (kopf[15] != null)
                        {
                            textformattierer_3.DrawString(kopf[15], schriftart, XBrushes.White, new XRect(versatz_links + s2 + a, seite_2 + 0.75 * abstand, sit[15], y), f_rechts);
                            s2 = s2 + sit[15];
                        }
                        if (kopf[16] != null)
                        {
                            textformattierer_3.DrawString(kopf[16], schriftart, XBrushes.White, new XRect(versatz_links + s2 + a, seite_2 + 0.75 * abstand, sit[16], y), f_rechts);
                            s2 = s2 + sit[16];
                        }

                        // The header takes 1.5 units, 60 pt, before the first data row.
                        c += 1.5;
                        }
                    else
                    {
                        
                        // On the first page rows are shifted by y1 − 20. With y1 = 420, the header
                        // is at 420 and the first row (c = 1.5) at 60 + 400 = 460.
                        if (h == 0)
                        {
                            seite_2 = seite_2 + y1 - versatz_oben;
                        }

                        // dritte_zeile records whether any secondary field was drawn, so the row
                        // can grow by one 15 pt line.
                        bool dritte_zeile = false;
                        // The main-line cursor starts at the left margin; the secondary line is
                        // indented to 40 pt.
                        int versatz_3zeile_1 = versatz_links;
                        int versatz_3zeile_2 = versatz_links * 2;

                        // Each cell is drawn at the cursor, and the cursor then moves by the
                        // column width. A missing value still moves the cursor when its column has
                        // a header, so later cells stay under their labels. Only the number column
                        // moves 20 pt less when empty.
                        if (f5[q] != null)
                        {
                            textformattierer.DrawString(f5[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_1+15, seite_2, sit[0]-15, y));
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[0];
                        }
                        else if (kopf[0] != null)
                        {
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[0]-20;
                        }

                        if (f3[q] != null)
                        {
                            textformattierer.DrawString(f3[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_1, seite_2, sit[1], y));
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[1];
                        }
                        else if (kopf[1] != null)
                        {
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[1];
                        }

                        if (f6[q] != null)
                        {
                            textformattierer.DrawString(f6[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_1+10, seite_2, sit[2], y));
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[2];
                        }
                        else if (kopf[2] != null)
                        {
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[2];
                        }


                        if (f10[q] != null)
                        {
                            textformattierer_2.DrawString(f10[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_1, seite_2, sit[6]-5, y));
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[6];
                        }
                        else if (kopf[6] != null)
                        {
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[6];
                        }

                        if (f9[q] != null)
                        {
                            textformattierer.DrawString(f9[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_1, seite_2, sit[5], y));
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[5];
                        }
                        else if (kopf[5] != null)
                        {
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[5];
                        }

                        // The unit price is drawn 25 pt into its column, and the cursor then moves
                        // by the unit price column's own width.
                        if (f14[q] != null)
                        {
                            textformattierer_2.DrawString(f14[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_1 + 25, seite_2, sit[5], y));
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[11];
                        }
                        else if (kopf[11] != null)
                        {
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[11];
                        }

                        if (f12[q] != null)
                        {
                            textformattierer_2.DrawString(f12[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_1, seite_2, sit[9], y));
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[9];
                        }
                        else if (kopf[9] != null)
                        {
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[9];
                        }

                        if (f_mwst[q] != null)
                        {
                            textformattierer_2.DrawString(f_mwst[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_1, seite_2, sit[9]*0.6, y));
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[17];
                        }
                        else if (kopf[17] != null)
                        {
                            versatz_3zeile_1 = versatz_3zeile_1 + sit[17];
                        }

                        //Zweite Zeile
                        if (f8[q] != null)
                        {
                            // Secondary fields go 15 pt below the main line, starting from the
                            // indented cursor.
                            textformattierer.DrawString(f8[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_2, seite_2 + 0.75 * abstand, sit[3], y));
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[3];
                            dritte_zeile = true;
                        }
                        else if (kopf[3] != null)
                        {
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[3];
                        }

                        if (f11[q] != null)
                        {
                            textformattierer_2.DrawString(f11[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_2, seite_2 + 0.75 * abstand, sit[7], y));
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[7];
                            dritte_zeile = true;
                        }
                        else if (kopf[7] != null)
                        {
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[7];
                        }

                        if (f13[q] != null)
                        {
                            textformattierer_2.DrawString(f13[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_2, seite_2 + 0.75 * abstand, sit[10], y));
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[10];
                            dritte_zeile = true;
                        }
                        else if (kopf[10] != null)
                        {
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[10];
                        }

                        if (f15[q] != null)
                        {
                            textformattierer.DrawString(f15[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_2, seite_2 + 0.75 * abstand, sit[12], y));
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[12];
                            dritte_zeile = true;
                        }
                        else if (kopf[12] != null)
                        {
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[12];
                        }

                        if (f16[q] != null)
                        {
                            textformattierer.DrawString(f16[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_2, seite_2 + 0.75 * abstand, sit[13], y));
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[13];
                            dritte_zeile = true;
                        }
                        else if (kopf[13] != null)
                        {
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[13];
                        }

                        if (f17[q] != null)
                        {
                            textformattierer.DrawString(f17[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_2, seite_2 + 0.75 * abstand, sit[14], y));
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[14];
                            dritte_zeile = true;
                        }
                        else if (kopf[14] != null)
                        {
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[14];
                        }

                        if (f18[q] != null)
                        {
                            textformattierer.DrawString(f18[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_2, seite_2 + 0.75 * abstand, sit[15], y));
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[15];
                            dritte_zeile = true;
                        }
                        else if (kopf[15] != null)
                        {
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[15];
                        }

                        if (f19[q] != null)
                        {
                            textformattierer.DrawString(f19[q], schriftart_3, XBrushes.Black, new XRect(versatz_3zeile_2, seite_2 + 0.75 * abstand, sit[16], y));
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[16];
                            dritte_zeile = true;
                        }
                        else if (kopf[16] != null)
                        {
                            versatz_3zeile_2 = versatz_3zeile_2 + sit[16];
                        }

                        // With secondary fields, the row top moves down 15 pt and c grows by half
                        // a unit, 20 pt, for the following rows.
                        if (dritte_zeile)
                        {
                            seite_2 = seite_2 + 0.75 * abstand;
                            c += 0.5;
                        }

                        // The 072 text goes below the row, 55 pt from the page edge and 320 pt
                        // wide.
                        if (f7[q] != null && !(f7[q].Equals("1")))
                        {
                            textformattierer.DrawString(f7[q], schriftart_3, XBrushes.Black, new XRect(versatz_links + 35, 0.75*versatz_oben + seite_2, 320, y));
                        }

                        // zi2 is the column of the next allowance cell; zi3 is the allowance line
                        // under this position.
                        int zi2 = 1;
                        int zi3 = 0;
                        // Allowances attach to the position whose number z1 equals the tag before
                        // the first ';'. The comparison is made on text, using z1.ToString().
                        if (f27[1, zi] != null)
                        {
                            string[] kondition = f27[1, zi].Split(';');
                            while (kondition[0].Equals(z1) || kondition[0] == z1.ToString())
                            {

                                // Each allowance adds half a unit, and the row top is recomputed
                                // from c like a data row, with 20 pt added only for the first one.
                                // On a later page with c = 2 before the loop, the first allowance
                                // lands at 40 × 2.5 + 20 = 120 pt and the second at 40 × 3 + 15 =
                                // 135 pt.
                                c += 0.5;
                                if (h == 0)
                                {
                                    seite_2 = 2 * abstand * c + y1 - versatz_oben;
                                }
                                else
                                {
                                    seite_2 = 2 * abstand * c;
                                }
                                if (zi3 == 0)
                                { seite_2 = seite_2 + versatz_oben; }
                                if (f27[1, zi] != null)
                                {
                                    // The kind is the text after the first ';' of the tagged
                                    // value, right-aligned in 75 pt. Percentage, amount and base
                                    // follow in 100 pt steps from x 120, and each step is taken
                                    // only when that value is present.
                                    textformattierer_2.DrawString(kondition[1], schriftart_3, XBrushes.Black, new XRect(versatz_links, seite_2 + zi3*0.75*abstand, 75, y));
                                }
                                if (f27[2, zi] != null)
                                {
                                    textformattierer.DrawString(f27[2, zi]+"%", schriftart_3, XBrushes.Black, new XRect(versatz_links+100*zi2, seite_2 + zi3 * 0.75 * abstand, 100, y));
                                    zi2 = zi2 + 1;
                                }
                                //Betrag
                                if (f27[3, zi] != null)
                                {
                                    textformattierer.DrawString(f27[3, zi] + "€", schriftart_3, XBrushes.Black, new XRect(versatz_links + 100 * zi2, seite_2 + zi3 * 0.75 * abstand, 100, y));
                                    zi2 = zi2 + 1;
                                }
                                //Grundlage
                                if (f27[4, zi] != null)
                                {
                                    textformattierer.DrawString(f27[4, zi] + "(Zu- oder Abschlagsbasis)", schriftart_3, XBrushes.Black, new XRect(versatz_links + 100 * zi2, seite_2 + zi3 * 0.75 * abstand, 150, y));
                                    zi2 = zi2 + 1;
                                }

                                i9++;
                                zi2 = 1;
                                zi++;
                                zi3++;

                                // The loop goes on while the next row carries the same position
                                // tag. "a" matches no position number and ends the loop once the
                                // rows run out.
                                if (f27[1, zi] != null)
                                {
                                    string[] naechste_kondition = f27[1, zi].Split(';');
                                    kondition[0] = naechste_kondition[0];
                                }
                                else
                                    kondition[0] = "a";
                            }

                        }
                        
                            

                            // z1 advances once per drawn position and not on header passes, so it
                            // equals the position number when the next row is matched.
                            z1++;
                        
                        // The description from 085 is drawn 35 pt below the row top at x 60, about
                        // 550 pt wide. The row top then moves 20 pt past its start, and c gains
                        // half a unit.
                        if (f4[q] != null)
                        {
                            // On the first page the row top is rebuilt from c, which by now
                            // includes any allowance steps. On later pages the current top is used
                            // as it is.
                            if (h == 0)
                            {
                                seite_2 = 2 * abstand * c + y1 - versatz_oben;
                                textformattierer.DrawString(f4[q], schriftart_2, XBrushes.Black, new XRect(3 * versatz_links, seite_2 + 1.75 * abstand, (blatt.Width - 2 * versatz_links), y));
                                seite_2 = 2 * abstand * c + y1;
                                c = c + 0.5;
                            }
                            else
                            {
                                textformattierer.DrawString(f4[q], schriftart_2, XBrushes.Black, new XRect(3 * versatz_links, seite_2 + 1.75 * abstand, (blatt.Width - 2 * versatz_links), y));
                                seite_2 = 2 * abstand * c + versatz_oben;
                                c = c + 0.5;
                            }

                        }


                        // The separator is drawn 33 pt below the row top (20 + 13), from x 15 to
                        // 575.
                        zeichner.DrawLine(linie, versatz_links - 5, (versatz_oben + seite_2 + 0.65 * abstand), versatz_links + 555, (versatz_oben + seite_2 + 0.65 * abstand));

                        // One full unit, 40 pt, separates this row from the next.
                        c = c + 1;

                        // When the row top reaches 700 pt a page is added, and the graphics object
                        // and formatters are rebuilt for it. h marks later pages, and stepping q
                        // back lets the next pass draw the header while the following position
                        // comes after it.
                        if (seite_2 >= 700)
                        {
                            blatt = dokument.AddPage();
                            blatt.Height = 842;
                            blatt.Width = 590;
                            zeichner = XGraphics.FromPdfPage(blatt);
                            textformattierer = new XTextFormatter(zeichner);
                            textformattierer_2 = new XTextFormatter(zeichner);
                            textformattierer_2.Alignment = XParagraphAlignment.Right;
                            textformattierer_3 = new XTextFormatter(zeichner);
                            textformattierer_3.Alignment = XParagraphAlignment.Center;
                            // c = 0 sends the next pass into the header branch at the 20 pt top
                            // margin.
                            c = 0;
                            schriftart = new XFont("Arial", 10, XFontStyleEx.Regular);
                            schriftart_2 = new XFont("Arial", 8, XFontStyleEx.Regular);
                            schriftart_fett = new XFont("Arial", 12, XFontStyleEx.Bold);
                            h++;
                            q--;

                        }
                    }
                    }
                    // The summary area begins 20 pt below the last row top. y2 keeps that height
                    // for the totals in the right half.
                    seite_2 = seite_2 + abstand;
                    double y2 = seite_2;
                    
                        // z1 and z2 are reused as line counters for the conditions block, at a 20
                        // pt pitch.
                        z1 = 2;
                        z2 = 2;
                    // f2[8] to f2[10] only hold the last 061, 063 or 065 value and act as the
                    // switch for this block.
                    if (f2[8] != null || f2[9] != null || f2[10] != null)
                        {
                            // The title lands at seite_2 + 40 because z1 starts at 2.
                            textformattierer.DrawString("Belegkonditionen", schriftart_fett, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * z1, 0.5 * blatt.Width, y));
                            z1++;

                            // Three centred 60 pt header cells at x 20, 85 and 145.
                            textformattierer_3.DrawString("Konditionsart", schriftart, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * z1, 60, y));
                            textformattierer_3.DrawString("Prozentsatz", schriftart, XBrushes.Black, new XRect(versatz_links + 65, seite_2 + abstand * z1, 60, y));
                            textformattierer_3.DrawString("Betrag", schriftart, XBrushes.Black, new XRect(versatz_links + 125, seite_2 + abstand * z1, 60, y));
                            z1++;
                            zeichner.DrawLine(linie, versatz_links, seite_2 + 1 * abstand * z1 - 5, versatz_links + 180, seite_2 + 1 * abstand * z1 - 5);
                            int i4a = 1;
                            // The loop runs once per slot of f24, 150 times. The row index i4a
                            // moves only after a row with an amount from f26. z2, starting from 2,
                            // adds one per non-empty f24 entry, and the dividers drawn after the
                            // loop span z2 lines ending at z1.
                            foreach (string test in f24)
                            {
                                if (f24[i4a] != null)
                                {
                                    // The kind goes left at x 20; percentage and amount are
                                    // right-aligned in 40 pt boxes at x 90 and x 150.
                                    textformattierer.DrawString(f24[i4a], schriftart_3, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * z1, 60, y));
                                }
                                if (f25[i4a] != null)
                                {
                                    textformattierer_2.DrawString(f25[i4a], schriftart_3, XBrushes.Black, new XRect(versatz_links + 70, seite_2 + abstand * z1, 40, y));
                                }
                                if (f26[i4a] != null)
                                {
                                    textformattierer_2.DrawString(f26[i4a], schriftart_3, XBrushes.Black, new XRect(versatz_links + 130, seite_2 + abstand * z1, 40, y));
                                    z1++;
                                    i4a++;
                                }
                                if (test != null && !test.Equals(""))
                                {
                                    z1++;
                                    z2++;
                                }
                            }
                            // Vertical dividers between kind, percentage and amount at x 85 and x
                            // 145.
                            zeichner.DrawLine(linie, versatz_links + 65, seite_2 + abstand * (z1 - z2), versatz_links + 65, seite_2 + abstand * (z1));
                            zeichner.DrawLine(linie, versatz_links + 125, seite_2 + abstand * (z1 - z2), versatz_links + 125, seite_2 + abstand * (z1));

                            z1++;
                        }

                    // Totals go in the right half, starting at the same y as the conditions block,
                    // one 20 pt line per z3.
                    seite_2 = y2;
                    int z3 = 1;
                    //Belegsumme
                    if (f2[12] != null)
                        {
                            // Each total draws its label at x 315 and its value right-aligned in a
                            // 70 pt box at x 415.
                            textformattierer.DrawString("Positionssumme: ", schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, seite_2 + abstand * z3, 0.5 * blatt.Width - 2 * versatz_links, y));
                            textformattierer_2.DrawString(f2[12], schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, seite_2 + abstand * z3, 70, y));
                            z3++;
                        }

                        if (f2[14] != null)
                        {
                            textformattierer.DrawString("Rabattsumme: ", schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, seite_2 + abstand * z3, 0.5 * blatt.Width - 2 * versatz_links, y));
                            textformattierer_2.DrawString(f2[14], schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, seite_2 + abstand * z3, 70, y));
                            z3++;
                        }

                        if (f2[13] != null)
                        {
                            textformattierer.DrawString("Summe ohne MwSt.: ", schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, seite_2 + abstand * z3, 0.5 * blatt.Width - 2 * versatz_links, y));
                            textformattierer_2.DrawString(f2[13], schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, seite_2 + abstand * z3, 70, y));
                            z3++;
                        }

                        // When a rate is present in f2[1] it appears in the label. The amount
                        // shown comes from f2[15] in both branches.
                        if (f2[1] != null )
                        {
                            textformattierer.DrawString("MwSt. (" + f2[1] + "%) zzgl.: ", schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, seite_2 + abstand * z3, 0.5 * blatt.Width - 2 * versatz_links, y));
                            textformattierer_2.DrawString(f2[15], schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, seite_2 + abstand * z3, 70, y));
                            z3++;
                        }
                        else if (f2[15] != null)
                        {
                            textformattierer.DrawString("MwSt. zzgl.: ", schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, seite_2 + abstand * z3, 0.5 * blatt.Width - 2 * versatz_links, y));
                            textformattierer_2.DrawString(f2[15], schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, seite_2 + abstand * z3, 70, y));
                            z3++;
                        }

                    zeichner.DrawLine(linie, versatz_links + 0.5 * blatt.Width, seite_2 + abstand * z3 - 5, blatt.Width - versatz_links, seite_2 + abstand * z3 - 5);

                    // With f2[2] present, the label is regular text with that value in
                    // parentheses; otherwise the label is bold.
                    if (f2[2] != null)
                        {
                            textformattierer.DrawString("Gesamtbetrag: (" + f2[2] + ") ", schriftart, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, seite_2 + abstand * z3, 0.5 * blatt.Width - 2 * versatz_links, 2*y));
                        }
                        else
                        {
                            textformattierer.DrawString("Gesamtbetrag: ", schriftart_fett, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width, seite_2 + abstand * z3, 0.5 * blatt.Width - 2 * versatz_links, 2*y));
                        }
                        // z3 advances in both branches, so the next block measures from below the
                        // total line.
                        if (f2[11] != null)
                        {
                            textformattierer_2.DrawString(f2[11], schriftart_fett, XBrushes.Black, new XRect(versatz_links + 0.5 * blatt.Width + 100, seite_2 + abstand * z3, 70, y));
                            z3++;
                        }
                        else
                        z3++;

                // seite_2 now points below the totals, while z1 still holds the conditions block's
                // line count. The tax details therefore start at seite_2 + 20 × z1.
                seite_2 = seite_2 + abstand * z3;

                // Past 650 pt a new page is started, and the tax details begin at the top margin
                // with z1 = 0.
                if (seite_2 >= 650)
                {
                    blatt = dokument.AddPage();
                    blatt.Height = 842;
                    blatt.Width = 590;
                    zeichner = XGraphics.FromPdfPage(blatt);
                    textformattierer = new XTextFormatter(zeichner);
                    textformattierer_2 = new XTextFormatter(zeichner);
                    textformattierer_2.Alignment = XParagraphAlignment.Right;
                    textformattierer_3 = new XTextFormatter(zeichner);
                    textformattierer_3.Alignment = XParagraphAlignment.Center;
                    schriftart = new XFont("Arial", 10, XFontStyleEx.Regular);
                    schriftart_2 = new XFont("Arial", 8, XFontStyleEx.Regular);
                    schriftart_fett = new XFont("Arial", 12, XFontStyleEx.Bold);
                    h++;
                    seite_2 = versatz_oben;
                    z1 = 0;
                }

                int z4 = 0;
                if (f2[16] != null)
                    {
                        textformattierer.DrawString("Steuerdetails:", schriftart_fett, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * z1, 0.5 * blatt.Width, y));
                        z1++;
                        // z4 runs along with the foreach, so test is f20[z4] and the matching
                        // values are f21[z4] and f22[z4]. Entry 0 is never written and is skipped.
                        foreach (string test in f20)
                        {
                            if (test != null)
                            { 
                                if (!test.Equals(""))
                                {
                                    string result5 = "";
                                    double result4 = 0;
                                    // Base plus tax is parsed with the current culture's number
                                    // format, and the last two characters are shown after a comma.
                                    // For example, "1000" + "190" = 1190 gives "11,90". Amounts
                                    // with a decimal separator are scaled to cents first, and the
                                    // sum is padded to at least three digits.
                                    result4 = Convert.ToDouble(f22[z4]) + Convert.ToDouble(f21[z4]);
                                    if ((f22[z4] + f21[z4]).Contains(System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator))
                                        result4 = result4 * 100;
                                    string betrag_text = Math.Round(result4).ToString("000");
                                    int res = betrag_text.Length;
                                    // Cutting before the last two digits gives the whole and
                                    // hundredths parts. The three-digit padding keeps Substring1
                                    // at least one character long, so 5 prints as "0,05".
                                    string Substring1 = betrag_text.Substring(0, res - 2);
                                    string Substring2 = betrag_text.Substring(res - 2);
                                    // The text shows the 157 value, then the 156 value in
                                    // parentheses, then a plus sign and the 158 value, as read
                                    // from the file. The computed sum follows after the equals
                                    // sign.
                                    result5 = f21[z4] + " (" + f20[z4] + ")  + " + f22[z4];
                                    textformattierer.DrawString(result5, schriftart_3, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * z1, 150, y));
                                    textformattierer.DrawString("=", schriftart_3, XBrushes.Black, new XRect(150, seite_2 + abstand * z1, 10, y));
                                    textformattierer_2.DrawString(Substring1 + "," + Substring2, schriftart_3, XBrushes.Black, new XRect(150 + versatz_links, seite_2 + abstand * z1, 70, y));
                                    z1++;
                                }
                            }
                            z4++;
                        }
                        // A rule is drawn above the sum column, with the grand total from f2[11]
                        // beneath it.
                        zeichner.DrawLine(linie, 150, seite_2 + abstand * z1 -0.25*abstand, 240, seite_2 + abstand * z1 - 0.25 * abstand);
                        textformattierer.DrawString("Gesamtbetrag: ", schriftart, XBrushes.Black, new XRect(110, seite_2 + abstand * z1, 40, y));
                        if (f2[11] != null)
                        {
                            textformattierer_2.DrawString(f2[11], schriftart, XBrushes.Black, new XRect(150 + versatz_links, seite_2 + abstand * z1, 70, y));
                            z1++;
                        }
                    }
                // udg continues below whichever block is taller, tax details or totals, plus one
                // line.
                int udg;
                if (z3 < z1)
                {
                    udg = z1;
                }
                else
                {
                    udg = z3;
                }
                udg++;
                    // If the closing texts would start past 750 pt, they move to a new page and
                    // begin at the top margin with udg = 0.
                    double check3 = seite_2 + abstand * udg;
                    if (check3 > 750)
                    {
                        blatt = dokument.AddPage();
                        blatt.Height = 842;
                        blatt.Width = 590;
                        zeichner = XGraphics.FromPdfPage(blatt);
                        textformattierer = new XTextFormatter(zeichner);
                        textformattierer_2 = new XTextFormatter(zeichner);
                        textformattierer_2.Alignment = XParagraphAlignment.Right;
                        textformattierer_3 = new XTextFormatter(zeichner);
                        textformattierer_3.Alignment = XParagraphAlignment.Center;
                        schriftart = new XFont("Arial", 10, XFontStyleEx.Regular);
                        schriftart_2 = new XFont("Arial", 8, XFontStyleEx.Regular);
                        schriftart_fett = new XFont("Arial", 12, XFontStyleEx.Bold);
                        h++;
                        z1 = 1;
                        seite_2 = versatz_oben;
                        udg = 0;
                    }

                    // The free text from 009 is drawn first, across the full width between the
                    // margins.
                    if (f[35] != null)
                {
                    textformattierer.DrawString(f[35], schriftart, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * udg, (blatt.Width - 2 * versatz_links), y));
                    udg++;
                }

                // Payment terms are built from f2[3] to f2[7]. The discount sentence uses the full
                // form with percentage, else the form without percentage, else the one without a
                // date.
                if (f2[3] != null && f2[4] != null)
                {
                    textformattierer.DrawString("Zahlung ohne Abzug innerhalb " + f2[3] + " Tagen bis zum " + f2[4] + ".", schriftart, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * udg, (blatt.Width - 2 * versatz_links), y));
                    udg++;
                }
                if (f2[5] != null && f2[6] != null && f2[7] != null)
                {
                    textformattierer.DrawString("Zahlungsbedingung mit Abzug von " + f2[7] + "% innerhalb " + f2[5] + " Tagen bis zum " + f2[6] + ".", schriftart, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * udg, (blatt.Width - 2 * versatz_links), y));
                    udg++;
                }
                else if (f2[5] != null && f2[6] != null)
                {
                    textformattierer.DrawString("Zahlung mit Abzug innerhalb " + f2[5] + " Tagen bis zum " + f2[6] + ".", schriftart, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * udg, (blatt.Width - 2 * versatz_links), y));
                    udg++;
                }
                else if (f2[5] != null)
                {
                    textformattierer.DrawString("Zahlung mit Abzug innerhalb " + f2[5] + " Tagen", schriftart, XBrushes.Black, new XRect(versatz_links, seite_2 + abstand * udg, (blatt.Width - 2 * versatz_links), y));
                    udg++;
                }
                    dokument.Close();
                // The file name is the current time down to hundredths of a second, so two
                // conversions within the same hundredth target the same file.
                string dokumentenname = (System.DateTime.Now.ToString("yyyyMMddHHmmssff"));
                // The output folder is created on first use.
                if (!Directory.Exists(xrechnungen)) {
                    Directory.CreateDirectory(xrechnungen);
                }

                dokument.Save(xrechnungen + "\\" + dokumentenname + ".pdf");

                // Thread.Sleep blocks the calling thread for 6000 ms before the PDF is handed to
                // the shell, which opens it with its associated program. The input file stays
                // locked during the wait because this is still inside the using block.
                if (pdf_öffnen)
                {
                    Thread.Sleep(6000);
                    Process pdf = new Process{StartInfo = new ProcessStartInfo(xrechnungen + "\\" + dokumentenname + ".pdf"){UseShellExecute = true}};
                    pdf.Start();
                }
            }
        }
    }
}
