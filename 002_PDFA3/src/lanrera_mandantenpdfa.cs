/*
 * Copies a user-chosen PDF to a target path, loads the copy with PDFBox, attaches XMP metadata
 * that declares PDF/A part 3 with conformance level U, and saves the result over the copy. Form1
 * drives this flow. Two file dialogs fill the path boxes and the convert button copies the file.
 * Then loadPDFA3 stores the parsed document in the doc field, makeDocPDFA3compliant reads that
 * field to build the metadata, and export saves it, so loading must come first. edi4allmain stands
 * apart as a set of static string helpers that reformat dates and decimals and map unit names to
 * short unit codes.
 */
using PDFA3;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using org.apache.pdfbox.pdmodel;
namespace PDFA3
{
    /// <summary>
    /// Stateless static converters that share no fields with each other or with Form1.
    /// </summary>
    class edi4allmain
    {
        
        /// <summary>
        /// Converts a date string to yyyyMMdd by checking which separator it contains and the index
        /// where that separator first occurs. It returns from the first branch that fits; input
        /// without '.', '-' or '/' comes back unchanged.
        /// </summary>
        public static string dat2jmt(string dat_in)
        {
            int add_ze = 0;
            string dat_out = "";
            string ztpl = "";
            string[] tpl = dat_in.Split(';');
            if (dat_in.Contains("."))                     // JJJJMMTT;HHMM
            {
                // Day-first with a four-digit year: "05.03.2024" takes the year from index 6, the
                // month from 3 and the day from 0, giving "20240305".
                if (dat_in.Length > 8 && dat_in.IndexOf('.') == 2) { dat_out = dat_in.Substring(6, 4) + dat_in.Substring(3, 2) + dat_in.Substring(0, 2); return dat_out; }
                // An eight-character day-first form keeps its two-digit year as is, so "05.03.24"
                // gives "240305".
                if (dat_in.Length == 8 && dat_in.IndexOf('.') == 2) { dat_out = dat_in.Substring(6, 2) + dat_in.Substring(3, 2) + dat_in.Substring(0, 2); return dat_out; }
                // A year-first input is assumed to be yyyy.MM.dd, e.g. "2024.03.05" gives
                // "20240305".
                if (dat_in.Length > 8 && dat_in.IndexOf('.') == 4) { dat_out = dat_in.Substring(0, 4) + dat_in.Substring(5, 2) + dat_in.Substring(8, 2); return dat_out; }
                if (dat_in.Length == 8 && dat_in.IndexOf('.') == 4) { dat_out = "20" + dat_in.Substring(0, 2) + dat_in.Substring(5, 2) + dat_in.Substring(8, 4); return dat_out; }
            }
            else if (dat_in.Contains("-"))                     // JJJJMMTT;HHMM
            {
                // Same positions as the dotted form, so "05-03-2024" gives "20240305".
                if (dat_in.Length > 8 && dat_in.IndexOf('-') == 2) { dat_out = dat_in.Substring(6, 4) + dat_in.Substring(3, 2) + dat_in.Substring(0, 2); return dat_out; }
                if (dat_in.Length == 8 && dat_in.IndexOf('-') == 2) { dat_out = dat_in.Substring(6, 2) + dat_in.Substring(3, 2) + dat_in.Substring(0, 2); return dat_out; }
                // Year-first form: "2024-03-05" gives "2024"+"03"+"05" = "20240305".
                if (dat_in.Length > 8 && dat_in.IndexOf('-') == 4) { dat_out = dat_in.Substring(0, 4) + dat_in.Substring(5, 2) + dat_in.Substring(8, 2); return dat_out; }
                if (dat_in.Length == 8 && dat_in.IndexOf('-') == 2) { dat_out = "20" + dat_in.Substring(0, 2) + dat_in.Substring(3, 2) + dat_in.Substring(7, 4); return dat_out; }
            }
            else if (dat_in.Contains("/"))                     // JJJJMMTT;HHMM
            {
                // Slash forms are handled only when longer than eight characters; "05/03/2024" and
                // "2024/03/05" both give "20240305".
                if (dat_in.Length > 8 && dat_in.IndexOf('/') == 2) { dat_out = dat_in.Substring(6, 4) + dat_in.Substring(3, 2) + dat_in.Substring(0, 2); return dat_out; }
                if (dat_in.Length > 8 && dat_in.IndexOf('/') == 4) { dat_out = dat_in.Substring(0, 4) + dat_in.Substring(5, 2) + dat_in.Substring(8, 2); return dat_out; }
            }
            else
            {
                // Digits-only input such as "20240305" is taken as already converted.
                return dat_in;
            }
            // Everything from here runs only when a separator was found but none of the length and
            // index patterns above matched.
            if (dat_in.ToUpper().Equals("KW")) { return dat_out; }
            if (dat_in.Contains(";")) { ztpl = tpl[1]; if (ztpl.Length == 6) { add_ze = 2; } else add_ze = 1; }
            // From here only the date part before any ';' is reformatted.
            dat_in = tpl[0];
            if (dat_in.Contains("."))                     // JJJJMMTT;HHMM
            {
                // A single-digit day gets a leading zero, so "5.03.2024" (first '.' at index 1)
                // becomes "05.03.2024" and lines up with the positions used below.
                if (dat_in.IndexOf('.') == 1) { dat_in = "0" + dat_in; }
                if (dat_in.IndexOf('.') == 5) { dat_in = dat_in.Substring(3) + "0" + dat_in.Substring(4); }
                // The year is rebuilt from its two digits at index 6 plus the last two, so
                // "05.03.2024" gives "20"+"24"+"03"+"05" = "20240305". An eight-character form
                // instead gets the century "20" prefixed.
                if (dat_in.Length > 8) { dat_out = dat_in.Substring(6, 2) + dat_in.Substring(dat_in.Length - 2) + dat_in.Substring(3, 2) + dat_in.Substring(0, 2); }
                else { dat_out = "20" + dat_in.Substring(dat_in.Length - 2) + dat_in.Substring(3, 2) + dat_in.Substring(0, 2); }
            }
            else
            {
                if (dat_in.Contains("-"))                 // JJJJMMTT;HHMM
                {
                }
                else  // ohne Trennzeichen
                {
                    if (dat_in.Length > 8)
                    {
                        if (dat_in.IndexOf('-') == 4) { dat_out = dat_in.Substring(6, 2) + dat_in.Substring(dat_in.Length - 2) + dat_in.Substring(3, 2) + dat_in.Substring(0, 2); }
                        else
                        {
                            dat_out = dat_in.Substring(dat_in.Length - 4) + dat_in.Substring(5, 2) + dat_in.Substring(8, 2);
                        }
                    }
                    else { dat_out = "20" + dat_in.Substring(0, 2) + dat_in.Substring(3, 2) + dat_in.Substring(dat_in.Length - 2); }
                }
            }

            return dat_out;
        }
        
        /// <summary>
        /// Normalises a decimal string to a fixed number of places with '.' as the decimal point.
        /// '.' is first turned into ',' so that "1.5" and "1,5" both parse with the comma-decimal
        /// format below. nkomma 2, 3 or 4 picks that many places; any other value rounds to a whole
        /// number.
        /// </summary>
        public static string k2p(string asc_in, int nkomma)
        {
            decimal myd1;
            try
            {
                // A null input throws here and is caught below, which writes "Z207" and the
                // exception to the console and returns "".
                if (asc_in.Contains('.')) { asc_in = asc_in.Replace('.', ','); }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Z207 " + ex.ToString());

                return "";
            }
            // Trim allows surrounding spaces; text that does not parse, such as "abc", yields "".
            if (decimal.TryParse(asc_in.Trim(), System.Globalization.NumberStyles.Number, new System.Globalization.NumberFormatInfo { NumberDecimalSeparator = ",", NumberGroupSeparator = "." }, out myd1))
            {
                // String.Format uses the current culture, so any ',' in the result is swapped for
                // '.'; "1,5" with nkomma 2 gives "1.50".
                if (nkomma == 2) return String.Format("{0:0.00}", myd1).Replace(',', '.');
                else if (nkomma == 3) return String.Format("{0:0.000}", myd1).Replace(',', '.');
                else if (nkomma == 4) return String.Format("{0:0.0000}", myd1).Replace(',', '.');
                else return String.Format("{0:0}", myd1).Replace(',', '.');
            }
            else return "";
        }
        
        /// <summary>
        /// Maps a unit or package name, abbreviated or spelled out in German or English, to a short
        /// unit code such as KGM, LTR or XCT. Matching ignores case through ToUpper but does not
        /// trim, so " KG" is unknown. Unknown names give "C62", and a null input throws at ToUpper.
        /// </summary>
        public static string mewahl(string me_in)
        {
            string me_out = "";


            me_in = me_in.ToUpper();
            // The chain stops at the first match, so a name listed under two codes, such as "BE",
            // takes the earlier one ("XBE").
            if (me_in.Equals("BH") || me_in.Equals("BD") || me_in.Equals("BUND")) { me_out = "XBH"; }
            else if (me_in.Equals("BG") || me_in.Equals("BT") || me_in.Equals("BTL") || me_in.Equals("BEUTEL")) { me_out = "XBG"; }
            else if (me_in.Equals("DS") || me_in.Equals("DOSE") || me_in.Equals("DISPLAY")) { me_out = "XTN"; }
            else if (me_in.Equals("KH") || me_in.Equals("KASTEN HOLZ")) { me_out = "X4C"; }
            else if (me_in.Equals("CA")) { me_out = "XCA"; }
            else if (me_in.Equals("DISPLAY")) { me_out = "XDY"; }
            else if (me_in.Equals("SL") || me_in.Equals("SCHALE")) { me_out = "XPU"; }
            else if (me_in.Equals("TF") || me_in.Equals("TAFEL")) { me_out = "XPG"; }
            else if (me_in.Equals("SD") || me_in.Equals("SPRÜHDOSE")) { me_out = "XAE"; }
            else if (me_in.Equals("SG") || me_in.Equals("STANGE")) { me_out = "XRD"; }
            else if (me_in.Equals("BJ") || me_in.Equals("EI") || me_in.Equals("EIMER")) { me_out = "XBJ"; }
            else if (me_in.Equals("BA") || me_in.Equals("TROMMEL") || me_in.Equals("TO") || me_in.Equals("TL") || me_in.Equals("FASS") || me_in.Equals("FA") || me_in.Equals("FÄSSER")) { me_out = "XBA"; }
            else if (me_in.Equals("BO") || me_in.Equals("FL") || me_in.Equals("BOTTLE") || me_in.Equals("BOTTLES") || me_in.Equals("FLASCHE") || me_in.Equals("FLASCHEN")) { me_out = "XBO"; }
            else if (me_in.Equals("BOTTLE, PROTECTED CYLINDRICAL")) { me_out = "XBQ"; }
            else if (me_in.Equals("BOTTLE, NON-PROTECTED, BULBOUS")) { me_out = "XBS"; }
            else if (me_in.Equals("BOTTLE, PROTECTED, BULBOUS")) { me_out = "XBV"; }
            else if (me_in.Equals("G") || me_in.Equals("GRM") || me_in.Equals("GRAMM")) { me_out = "GRM"; }
            else if (me_in.Equals("MG") || me_in.Equals("MRM") || me_in.Equals("MILLIGRAMM")) { me_out = "MGM"; }
            else if (me_in.Equals("L") || me_in.Equals("LT") || me_in.Equals("LIT") || me_in.Equals("LTR") || me_in.Equals("LITER")) { me_out = "LTR"; }
            else if (me_in.Equals("CL") || me_in.Equals("CENTLITER")) { me_out = "CLT"; }
            else if (me_in.Equals("G/L") || me_in.Equals("GRAMM/LITER") || me_in.Equals("GRAMM PRO LITER")) { me_out = "GL"; }
            else if (me_in.Equals("BE") || me_in.Equals("GEBINDE")) { me_out = "XBE"; }
            else if (me_in.Equals("CI") || me_in.Equals("KN") || me_in.Equals("KANISTER")) { me_out = "XCI"; }
            else if (me_in.Equals("KG") || me_in.Equals("KGM") || me_in.Equals("KILOGRAMM")) { me_out = "KGM"; }
            else if (me_in.Equals("KM") || me_in.Equals("KTM") || me_in.Equals("KILOMETER")) { me_out = "KMT"; }
            else if (me_in.Equals("BX") || me_in.Equals("BOX")) { me_out = "XBX"; }
            else if (me_in.Equals("BE") || me_in.Equals("CUP") || me_in.Equals("BECHER")) { me_out = "XCU"; }
            else if (me_in.Equals("GL") || me_in.Equals("GLAS")) { me_out = "XGR"; }
            else if (me_in.Equals("KST") || me_in.Equals("KISTE")) { me_out = "XBC"; }
            else if (me_in.Equals("NZ") || me_in.Equals("NETZ")) { me_out = "XNT"; }
            else if (me_in.Equals("PO") || me_in.Equals("PORTION")) { me_out = "PTN"; }
            else if (me_in.Equals("PP") || me_in.Equals("PORTIONSPACKUNG")) { me_out = "XPP"; }
            else if (me_in.Equals("BK") || me_in.Equals("KORB") || me_in.Equals("KÖRBE")) { me_out = "XBK"; }
            else if (me_in.Equals("CT") || me_in.Equals("KA") || me_in.Equals("SC") || me_in.Equals("SCHACHTEL") || me_in.Equals("KART") || me_in.Equals("KARTON") || me_in.Equals("KARTONS") || me_in.Equals("EINZELKARTON")) { me_out = "XCT"; }
            else if (me_in.Equals("CQ") || me_in.Equals("KARTUSCHE") || me_in.Equals("KARTUSCHEN")) { me_out = "XCQ"; }
            else if (me_in.Equals("DAY") || me_in.Equals("DAYS") || me_in.Equals("TAG") || me_in.Equals("TAGE") || me_in.Equals("TG")) { me_out = "DAY"; }
            else if (me_in.Equals("H") || me_in.Equals("HOUR") || me_in.Equals("STD") || me_in.Equals("STUNDE") || me_in.Equals("STUNDEN")) { me_out = "HUR"; }
            else if (me_in.Equals("MIN") || me_in.Equals("MINUTE") || me_in.Equals("MINUTEN") || me_in.Equals("MINUTES")) { me_out = "MIN"; }
            else if (me_in.Equals("S") || me_in.Equals("SEC") || me_in.Equals("SEK") || me_in.Equals("SECOND") || me_in.Equals("SEKUNDE")) { me_out = "SEC"; }
            else if (me_in.Equals("MTQ") || me_in.Equals("M³") || me_in.Equals("M3") || me_in.Equals("KUBIKMETER") || me_in.Equals("CBM")) { me_out = "MTQ"; }
            else if (me_in.Equals("CMQ") || me_in.Equals("QCM") || me_in.Equals("CM³") || me_in.Equals("CM3") || me_in.Equals("CCM") || me_in.Equals("KUBIKZENTIMETER")) { me_out = "CMQ"; }
            else if (me_in.Equals("M") || me_in.Equals("MTR") || me_in.Equals("LFD MTR") || me_in.Equals("MET") || me_in.Equals("METER") || me_in.Equals("LFM") || me_in.Equals("LAUFENDER METER")) { me_out = "MTR"; }
            else if (me_in.Equals("ML") || me_in.Equals("MLT") || me_in.Equals("MLTR") || me_in.Equals("MILLILITER")) { me_out = "MLT"; }
            else if (me_in.Equals("MMT") || me_in.Equals("MM") || me_in.Equals("MILLIMETER")) { me_out = "MMT"; }
            else if (me_in.Equals("MC") || me_in.Equals("MIKROMETER") || me_in.Equals("MICROMETER") || me_in.Equals("MIKE")) { me_out = "MC"; }
            else if (me_in.Equals("PR") || me_in.Equals("PAAR") || me_in.Equals("PAIR") || me_in.Equals("PAARE")) { me_out = "PR"; }
            else if (me_in.Equals("PF") || me_in.Equals("PL") || me_in.Equals("PAL") || me_in.Equals("PALETTE") || me_in.Equals("PALETTEN") || me_in.Equals("EUP")) { me_out = "XPF"; }
            else if (me_in.Equals("PK") || me_in.Equals("PCK")) { me_out = "XPK"; }
            else if (me_in.Equals("PA") || me_in.Equals("PG") || me_in.Equals("PACK") || me_in.Equals("PACKUNG") || me_in.Equals("PACKUNGEN") || me_in.Equals("PÄCKCHEN") || me_in.Equals("PG.")) { me_out = "XPA"; }
            else if (me_in.Equals("PC") || me_in.Equals("PAK") || me_in.Equals("PAKET")) { me_out = "PC"; }
            else if (me_in.Equals("CMK") || me_in.Equals("QCM") || me_in.Equals("CM²") || me_in.Equals("CM2") || me_in.Equals("QUADRATZENTIMETER")) { me_out = "CMK"; }
            else if (me_in.Equals("MTK") || me_in.Equals("QM") || me_in.Equals("M²") || me_in.Equals("M2") || me_in.Equals("QUADRATMETER")) { me_out = "MTK"; }
            else if (me_in.Equals("RG") || me_in.Equals("RNG") || me_in.Equals("RING")) { me_out = "XRG"; }
            else if (me_in.Equals("RO") || me_in.Equals("RL") || me_in.Equals("ROL") || me_in.Equals("ROLLE") || me_in.Equals("ROLLEN")) { me_out = "XRO"; }
            else if (me_in.Equals("KT") || me_in.Equals("SATZ")) { me_out = "XKT"; }
            else if (me_in.Equals("SA") || me_in.Equals("SK") || me_in.Equals("SACK")) { me_out = "XSA"; }
            else if (me_in.Equals("SET")) { me_out = "SET"; }
            else if (me_in.Equals("RD") || me_in.Equals("STG") || me_in.Equals("STANGE")) { me_out = "CRD"; }
            else if (me_in.Equals("TNE") || me_in.Equals("T") || me_in.Equals("TON") || me_in.Equals("TONNE")) { me_out = "TNE"; }
            else if (me_in.Equals("DR") || me_in.Equals("TRO") || me_in.Equals("TROMMEL")) { me_out = "CDR"; }
            else if (me_in.Equals("TU") || me_in.Equals("TUB") || me_in.Equals("TB") || me_in.Equals("TUBE")) { me_out = "XTU"; }
            else if (me_in.Equals("CMT") || me_in.Equals("CM") || me_in.Equals("ZENTIMETER")) { me_out = "CMT"; }
            else if (me_in.Equals("DMT") || me_in.Equals("DM") || me_in.Equals("DEZIMETER")) { me_out = "DMT"; }
            else if (me_in.Equals("%") || me_in.Equals("PROZENT") || me_in.Equals("PERCENT") || me_in.Equals("PER CENT") || me_in.Equals("PROZ.")) { me_out = "XP1"; }
            else if (me_in.Equals("°C") || me_in.Equals("GRAD CELSIUS") || me_in.Equals("GRAD")) { me_out = "CEL"; }
            else if (me_in.Equals("KJ") || me_in.Equals("KJOULE") || me_in.Equals("KILOJOULE")) { me_out = "KJO"; }
            else if (me_in.Equals("KCAL") || me_in.Equals("KCALORIE") || me_in.Equals("KILOCALORIE")) { me_out = "KCL"; }
            else if (me_in.Equals("KARAT") || me_in.Equals("CARAT")) { me_out = "CTM"; }
            else { me_out = "C62"; }
            return me_out;
        }
        
        /// <summary>
        /// Turns a date back into day-first dotted form. "2024-03-05" takes the day at 8, the month
        /// at 5 and the year at 0 to give "05.03.2024". Without '-' the input is read as yyyyMMdd,
        /// so "20240305" also gives "05.03.2024". Strings shorter than the positions used throw
        /// ArgumentOutOfRangeException from Substring.
        /// </summary>
        public static string jmt2dat(string dat_in)
        {
            string dat_out = "";

            if (dat_in.Contains("-")) { dat_out = dat_in.Substring(8, 2) + "." + dat_in.Substring(5, 2) + "." + dat_in.Substring(0, 4); }
            else
            {
                dat_out = dat_in.Substring(6, 2) + "." + dat_in.Substring(4, 2) + "." + dat_in.Substring(0, 4);
            }
            return dat_out;
        }
    }
    /// <summary>
    /// Window with source and target path boxes and a convert button; it holds the loaded
    /// PDDocument between loading, building the metadata and saving.
    /// </summary>
    public class Form1 : System.Windows.Forms.Form
    {
        /// <summary>
        /// Set by loadPDFA3 and read by makeDocPDFA3compliant and export; it stays null until a
        /// load succeeds.
        /// </summary>
        private org.apache.pdfbox.pdmodel.PDDocument doc;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button3;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.TextBox textBox2;
        /// <summary>
        /// Written as the pdfaid conformance value alongside part 3.
        /// </summary>
        private string conformanceLevel = "U";
        /// <summary>
        /// Appended into the producer string that goes into both the info dictionary and the XMP.
        /// </summary>
        private string versionStr = "1.3.0";
        private System.ComponentModel.IContainer components = null;
        public Form1()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Fills textBox1 with the source PDF; cancelling the dialog leaves the box unchanged.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*";
            if (dlg.ShowDialog() == DialogResult.OK) textBox1.Text = dlg.FileName;
        }
        private void button3_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            // Turned off so that a target file that does not exist yet can be named.
            dlg.CheckFileExists = false;
            dlg.Filter = "pdf files (*.pdf)|*.pdf|All files (*.*)|*.*";
            if (dlg.ShowDialog() == DialogResult.OK) textBox2.Text = dlg.FileName;
        }
        private void button2_Click(object sender, EventArgs e)
        {
            // Overwrites the target if it exists. All later steps load and save the copy, so the
            // source file is not written to.
            File.Copy(textBox1.Text, textBox2.Text, true);
            using (StreamReader sr = new StreamReader(textBox1.Text))
            { }
            pdftoa3 p3 = new pdftoa3();
            // The creator is the logged-in Windows user name, and the metadata is built on the
            // copy at textBox2's path.
            PDFmakeA3compliant(textBox2.Text, "lanrera GmbH", Environment.UserName, true);
            // Saves over the same path the document was loaded from. An exception in any step
            // leaves the handler before the message is shown.
            export(textBox2.Text);
            System.Windows.Forms.MessageBox.Show("fertig");
        }
        /// <summary>
        /// Loads from a file name, then builds the metadata on the loaded document.
        /// </summary>
        public org.apache.pdfbox.pdmodel.PDDocumentCatalog PDFmakeA3compliant(string filename, string producer, string creator, bool attachZugferdHeaders)
        {

            // If loading fails, the error is written to error.log and passed on, so no metadata
            // is built.
            loadPDFA3(filename);
            return makeDocPDFA3compliant(producer, creator, attachZugferdHeaders);
        }
        /// <summary>
        /// Stream variant that buffers the whole stream into memory before loading.
        /// </summary>
        public org.apache.pdfbox.pdmodel.PDDocumentCatalog PDFmakeA3compliant(java.io.InputStream file, string producer, string creator, bool attachZugferdHeaders)
        {
            /*
                * Do to the fact that PDFBox only loads the head and not a complete document
                * a workaround is needed and the content stream is buffered to a
                * byte array.
                */
            java.io.ByteArrayOutputStream bos = new java.io.ByteArrayOutputStream();
            byte[] buffer = new byte[1024];
            int len;
            // Java's read returns -1 at end of stream, so the loop copies chunks of up to 1024
            // bytes until then.
            while (!((len = file.read(buffer)) < 0))
                bos.write(buffer, 0, len);
            byte[] data = bos.toByteArray();
            java.io.InputStream firstStream = new java.io.ByteArrayInputStream(data);
            java.io.InputStream laterStream = new java.io.ByteArrayInputStream(data);

            // Loads the buffered bytes read above into the document field.
            loadPDFA3(firstStream);
            return makeDocPDFA3compliant(producer, creator, attachZugferdHeaders);
        }
        /// <summary>
        /// Replaces the catalog's metadata with a fresh XMP packet and the document information
        /// dictionary with a new one. Both carry the same producer and creator/author, because
        /// PDF/A expects the two to agree. For example, producer "P" becomes "P" followed by the
        /// fixed suffix ending in "1.3.0)". It works on the doc field, so a load must have run
        /// first.
        /// </summary>
        private org.apache.pdfbox.pdmodel.PDDocumentCatalog makeDocPDFA3compliant(string producer, string creator, bool attachZugferdHeaders)
        {
            // Append the version at the end of the PDF producer
            string versionedProducer = producer + " (via mustangproject.org " + this.versionStr + ")";
            //Now proceed with the work that is required to add the data


            org.apache.pdfbox.pdmodel.PDDocumentCatalog docCatalog = doc.getDocumentCatalog();

            // A new metadata stream is attached, so any XMP already in the PDF is dropped, not
            // merged.
            org.apache.pdfbox.pdmodel.common.PDMetadata metadata = new org.apache.pdfbox.pdmodel.common.PDMetadata(doc);
            docCatalog.setMetadata(metadata);


            org.apache.jempbox.xmp.XMPMetadata xmp = new org.apache.jempbox.xmp.XMPMetadata();
            org.apache.jempbox.xmp.pdfa.XMPSchemaPDFAId id = new org.apache.jempbox.xmp.pdfa.XMPSchemaPDFAId(xmp);
            // Every schema gets the same empty rdf:about, since the XMP descriptions in one packet
            // must share that value.
            id.setAbout("");
            xmp.addSchema(id);
            org.apache.jempbox.xmp.XMPSchemaDublinCore dcXmp = xmp.addDublinCoreSchema();
            dcXmp.addCreator(creator);
            dcXmp.setAbout("");
            org.apache.jempbox.xmp.XMPSchemaBasic xmpBasic = xmp.addBasicSchema();
            xmpBasic.setAbout("");
            xmpBasic.setCreatorTool(creator);
            // The creation date is the moment of conversion, not the source file's date.
            xmpBasic.setCreateDate(java.util.Calendar.getInstance());
            // A new info object replaces the old one, so fields such as the title are not carried
            // over from the source.
            org.apache.pdfbox.pdmodel.PDDocumentInformation info = new org.apache.pdfbox.pdmodel.PDDocumentInformation();
            info.setProducer(versionedProducer);
            info.setAuthor(creator);
            doc.setDocumentInformation(info);

            org.apache.jempbox.xmp.XMPSchemaPDF pdfaSchema = xmp.addPDFSchema();
            pdfaSchema.setProducer(versionedProducer);
            pdfaSchema.setAbout("");
            // Declares PDF/A-3 at the level held in conformanceLevel, "U" by default.
            id.setConformance(this.conformanceLevel);
            id.setPart(new java.lang.Integer(3));
            // The extension schema is added only when the caller asks for it; button2 passes true.
            if (attachZugferdHeaders) {
                this.addZugferdXMP(xmp);
            }

            // and finally add all of that to the PDDocumentCatalog
            metadata.importXMPMetadata(xmp);

            // The catalog is returned to the caller; the changes already live in doc and reach
            // disk only through export.
            return docCatalog;
        }
        /// <summary>
        /// Loads from a path. On IOException it appends a timestamped line to error.log in the
        /// current working directory and rethrows, so the caller does not go on with an unloaded
        /// document. Other exception types pass through unlogged.
        /// </summary>
        public void loadPDFA3(string filename)
        {
            try
            {
                doc = org.apache.pdfbox.pdmodel.PDDocument.load(filename);
            }
            catch (java.io.IOException ex)
            {
                StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + "\\error.log", true);
                sw.WriteLine(DateTime.Now.ToString() + ": Fehler PDF kann nicht geladen werden - " + ex.ToString());
                sw.Close();
                // A bare throw keeps the original stack trace.
                throw;

            }
        }
        /// <summary>
        /// On IOException this only prints the stack trace and returns normally, leaving doc at its
        /// previous value, which may be null.
        /// </summary>
        public void loadPDFA3(java.io.InputStream file)
        {
            try
            {
                doc = org.apache.pdfbox.pdmodel.PDDocument.load(file);
            }
            catch (java.io.IOException ex)
            {
                ex.printStackTrace();
            }

        }
        /// <summary>
        /// Adds one more schema, an instance of pdftoa3.XMPSchemaPDFAExtensions bound to the same
        /// metadata object, with the same empty rdf:about as the others.
        /// </summary>
        private void addZugferdXMP(org.apache.jempbox.xmp.XMPMetadata metadata)
        {
            pdftoa3.XMPSchemaPDFAExtensions pdfaExtensionSchema = new pdftoa3.XMPSchemaPDFAExtensions(metadata);
            pdfaExtensionSchema.setAbout("");
            metadata.addSchema(pdfaExtensionSchema);
        }
        /// <summary>
        /// Saves the document held in the field; any exception, including a null field, is
        /// passed on to the caller.
        /// </summary>
        public void export(string ZUGFeRDfilename)
        {
            try
            {
                // Writes the whole document to the given path, replacing any file there.
                this.doc.save(ZUGFeRDfilename);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// components is never assigned by InitializeComponent, so it stays null and only the base
        /// disposal runs here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Creates the two path boxes with a browse button beside each (button1 for the source,
        /// button3 for the target) and button2, labelled "umwandeln", which runs the conversion.
        /// The Click wiring here is the only link from the buttons to their handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.button3 = new System.Windows.Forms.Button();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(589, 50);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            this.button1.Text = "button1";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // button2
            // 
            this.button2.Location = new System.Drawing.Point(436, 188);
            this.button2.Name = "button2";
            this.button2.Size = new System.Drawing.Size(75, 23);
            this.button2.TabIndex = 1;
            this.button2.Text = "umwandeln";
            this.button2.UseVisualStyleBackColor = true;
            this.button2.Click += new System.EventHandler(this.button2_Click);
            // 
            // button3
            // 
            this.button3.Location = new System.Drawing.Point(589, 93);
            this.button3.Name = "button3";
            this.button3.Size = new System.Drawing.Size(75, 23);
            this.button3.TabIndex = 2;
            this.button3.Text = "button3";
            this.button3.UseVisualStyleBackColor = true;
            this.button3.Click += new System.EventHandler(this.button3_Click);
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(139, 53);
            this.textBox1.Name = "textBox1";
            this.textBox1.Size = new System.Drawing.Size(418, 20);
            this.textBox1.TabIndex = 3;
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(139, 95);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(418, 20);
            this.textBox2.TabIndex = 4;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(701, 246);
            this.Controls.Add(this.textBox2);
            this.Controls.Add(this.textBox1);
            this.Controls.Add(this.button3);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Name = "Form1";
            this.Text = "Form1";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
