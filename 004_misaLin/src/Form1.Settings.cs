/*
 * Holds the shared, process-wide settings of the main form as public static fields, so any code in
 * the program can read or change them without a form instance. Each field starts with a fixed
 * default. The file paths are put together once, when the type is first initialised, from the
 * working directory at that moment.
 */
using System;
using System.IO.Compression;
using System.Xml.XPath;
using System.Xml.Schema;
using System.Text.Encodings.Web;
using System.IO.Packaging;
using System.Net.Mail;
using System.Security.Cryptography.X509Certificates;
using System.Reflection.PortableExecutable;
using System.Net.Mime;
using System.Security.Authentication;
using System.Security.Cryptography;

using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using System.Security.AccessControl;

using ICSharpCode.SharpZipLib.Zip;
using System.Drawing.Imaging;
using System.Windows.Forms;
using MySqlConnector;
using MimeKit;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Net.Pop3;
using MailKit.Security;
using HtmlAgilityPack;
using DocumentFormat.OpenXml.VariantTypes;
using Microsoft.WindowsAPICodePack.Dialogs;
using System.Net.Sockets;
using MailKit.Net.Imap;
using HtmlDocument = HtmlAgilityPack.HtmlDocument;
using System.Web;
using System.Text.Json;

namespace misaLin
{
    public partial class Form1 : Form
    {
        public static int merk = 0;
        public static bool markieren = true;
        public static bool pdf_öffnen = true;
        public static string version = "01.1.025";
        /// <summary>
        /// The path depends on Environment.CurrentDirectory at type initialisation. If the process
        /// starts from another folder, the config file, mail folder and incoming folder all move
        /// with it. Later directory changes do not update these values.
        /// </summary>
        public static string configPath = Environment.CurrentDirectory + "\\config.ini";
        public static string emails = Environment.CurrentDirectory + "\\emls";
        public static string xrechnungen = Environment.CurrentDirectory + "\\Incoming";
        public static bool mariadb = false;
        public static bool mysql = false;
        public static bool links = false;
        public static bool convert = false;
        public static bool b2x = false;
        public static bool libreoffice = false;
        public static bool pdfa = false;
        public static bool pdfOCR = false;
        public static bool mdn = false;
        public static bool cc = false;
        /// <summary>
        /// ssl is the only feature flag here that defaults to true. All the others start false
        /// until something sets them.
        /// </summary>
        public static bool ssl = true;
        public static bool venabled = false;
        public static bool testkz = false;
        public static String anhangliste = "";

        /// <summary>
        /// Holds 32 symbols: the lowercase letters a to z followed by the digits 2 to 7. A five-bit
        /// value from 0 to 31 can index it directly, so 0 maps to 'a' and 31 maps to '7'.
        /// </summary>
        static readonly char[] Base32Alphabet = "abcdefghijklmnopqrstuvwxyz234567".ToCharArray();
    }
}
