/*
 * Starts the Windows Forms application and gathers helpers for mail handling: blacklist reading,
 * OpenPGP key loading, MimeKit signing, encryption, verification and decryption, and
 * password-protected zip creation and extraction. Main refuses to start while another process of
 * the same name runs, installs the LiberationFontResolver, then runs Form1. The PGP helpers read
 * key files with BouncyCastle, and MyGnuPGContext opens the file named by Form1.pgpprivate when
 * constructed, so that field must hold a readable key file path before any context is created.
 * zip_decrypt writes only entries whose resolved path stays inside the target folder.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using MimeKit;
using MimeKit.Cryptography;
using MailKit;
using MailKit.Net;
using HtmlAgilityPack;
using System.IO.Compression;
using ICSharpCode.SharpZipLib.Zip;
using DocumentFormat.OpenXml;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Utilities;
using Microsoft.VisualBasic;
using PdfSharp;
using Microsoft.Win32;
using System.Web;
using Microsoft.WindowsAPICodePack.Shell;

namespace misaLin
{
    static class Program
    {
        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // GetProcessesByName includes the current process, so a count above one means
                // another instance is already running; any exception while checking is treated the
                // same way and also exits.
                Process[] pprocess = Process.GetProcessesByName("dordevex-eMail-Client");
                if (pprocess.Length > 1)
                {
                    MessageBox.Show("rentarix BASICS kann nicht gestartet werden, da das Programm bereits einmal gestartet ist. Bei weiteren Fragen wenden Sie sich an Ihren Systemadministrator");
                    Environment.Exit(0);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                MessageBox.Show("rentarix BASICS kann nicht gestartet werden, da das Programm bereits einmal gestartet ist. Bei weiteren Fragen wenden Sie sich an Ihren Systemadministrator");
                Environment.Exit(0);
            }
            WindowsFonts.LiberationFontResolver.Install();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // Application.Run blocks until Form1 closes, so the font resolver and visual styles
            // must be set up before this call.
            Application.Run(new Form1());
        }
    }
    class Settings
    {
        /// <summary>
        /// MimeKit OpenPGP context whose GetPasswordForKey returns the same passphrase for every
        /// secret key, so MimeKit gets the passphrase from this method.
        /// </summary>
        public class MyGnuPGContext : GnuPGContext
        {
            public MyGnuPGContext()
            {
                // A missing or unreadable file at Form1.pgpprivate makes GetPgpSecretKey rethrow,
                // so constructing the context fails before any signing or encryption starts.
                var secretkey = GetPgpSecretKey(Form1.pgpprivate, "PGP_PASSPHRASE_PLACEHOLDER");
            }

            protected override string GetPasswordForKey(PgpSecretKey key)
            {
                return "PGP_PASSPHRASE_PLACEHOLDER";
            }
        }
        /// <summary>
        /// Reads blacklist.txt from the current working directory line by line; a missing file
        /// simply returns without any message.
        /// </summary>
        public static void readBlacklist()
        {
            try
            {
                FileInfo fi = new(Path.Join(Environment.CurrentDirectory, "blacklist.txt"));
                if (!fi.Exists)
                {
                    return;
                }
                using StreamReader reader = fi.OpenText();

                {
                    string s = "";
                    string part = "";
                    while ((s = reader.ReadLine()) != null)
                    {
                        try
                        {
                            // Lines whose trimmed text starts with # are comments and are skipped.
                            if (s.Trim().StartsWith("#"))
                            {
                                //das ist ein Kommentar, also überspringen
                            }
                            else if (s.Contains("["))
                            {
                                // Any line containing [ switches the current section, stored
                                // trimmed and lower-case without brackets, e.g. "[ FileType ]"
                                // becomes "filetype".
                                part = s.Trim().Replace("[", "").Replace("]", "").Trim().ToLower();
                            }
                            else if (part == "filetype" && s.Trim() != "")
                            {
                                continue;
                            }
                            else if (part == "domain" && s.Trim() != "")
                            {
                                continue;
                            }
                            else if (s.Trim() != "")
                            {
                                continue;
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing line is reported and reading moves on to the next line, so
                            // one bad line does not stop the rest.
                            MessageBox.Show("Fehler beim Verarbeiten der Zeile " + s + ". Fehler: " + ex.Message);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Schwerer Fehler beim auslesen der blacklist.txt: " + ex.ToString());
            }
        }
        public static bool checkDomain(string domain)
        {
            try
            {

            }
            catch (Exception ex)
            {
                MessageBox.Show("Fehler beim suchen der Domain " + domain + " in der Liste mit dem Fehler: " + ex.Message);
            }
            return false;
        }
        /// <summary>
        /// Looks up the secret key by id in the bundle and unlocks it with the passphrase; an
        /// unknown id returns null, while handling of a wrong passphrase is left to
        /// ExtractPrivateKey.
        /// </summary>
        static PgpPrivateKey FindSecretKey(PgpSecretKeyRingBundle pgpSec, long keyId, char[] pass)
        {
            PgpSecretKey pgpSecKey = pgpSec.GetSecretKey(keyId);
            if (pgpSecKey == null)
                return null;

            return pgpSecKey.ExtractPrivateKey(pass);
        }
        /// <summary>
        /// Strips the ASCII armor, loads the whole key into memory as a public key ring bundle and
        /// returns the first key of the first ring, or null if that ring holds no keys.
        /// </summary>
        public static PgpPublicKey GetPgpPubKey(string publicKeyFilePath)
        {
            using (var publicKeyStream = File.OpenRead(publicKeyFilePath))
            {
                using (var ascStream = new ArmoredInputStream(publicKeyStream))
                {
                    try
                    {
                        byte[] keyBytes = Org.BouncyCastle.Utilities.IO.Streams.ReadAll(ascStream);

                        using (Stream newKeyStream = new MemoryStream(keyBytes))
                        {
                            PgpPublicKeyRingBundle publicKeyRings = new PgpPublicKeyRingBundle(newKeyStream);

                            PgpPublicKeyRing pgpKeyRing = publicKeyRings.GetKeyRings().OfType<PgpPublicKeyRing>().FirstOrDefault();

                            if (pgpKeyRing != null)
                            {
                                return pgpKeyRing.GetPublicKeys().OfType<PgpPublicKey>().FirstOrDefault();
                            }
                            else
                            {
                                // A file that parses but contains no public key ring is reported
                                // as InvalidOperationException rather than returning null.
                                throw new InvalidOperationException("No public key ring found in the specified key file.");
                            }
                        }
                    }
                    catch (PgpException ex)
                    {
                        // Parse and IO errors are logged to the console and rethrown unchanged, so
                        // callers still see the original failure.
                        Console.WriteLine("Error reading the key file: " + ex.Message);
                        throw;
                    }
                    catch (IOException ex)
                    {
                        Console.WriteLine("IO error reading the key file: " + ex.Message);
                        throw;
                    }
                }
            }
        }
        /// <summary>
        /// GetDecoderStream accepts both armored and binary key files; the ring's master secret key
        /// is unlocked, with a null passphrase treated as empty.
        /// </summary>
        public static PgpPrivateKey GetPgpPrivateKey(string privateKeyFilePath, string passphrase)
        {
            try
            {
                PgpSecretKeyRing pgpSecretKeyRing;
                using (FileStream fileStream = new FileStream(privateKeyFilePath, FileMode.Open))
                {
                    pgpSecretKeyRing = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(fileStream));
                }
                PgpSecretKey pgpSecretKey = pgpSecretKeyRing.GetSecretKey();

                PgpPrivateKey pgpPrivateKey = pgpSecretKey.ExtractPrivateKey((passphrase ?? String.Empty).ToCharArray());
                return pgpPrivateKey;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading PGP private key from file: " + ex.Message);
                throw;
            }
        }
        /// <summary>
        /// Reads the key file the same way as GetPgpPrivateKey but returns the secret key still
        /// locked; errors are logged and rethrown.
        /// </summary>
        public static PgpSecretKey GetPgpSecretKey(string privateKeyFilePath, string passphrase)
        {
            try
            {
                PgpSecretKeyRing pgpSecretKeyRing;
                using (FileStream fileStream = new FileStream(privateKeyFilePath, FileMode.Open))
                {
                    pgpSecretKeyRing = new PgpSecretKeyRing(PgpUtilities.GetDecoderStream(fileStream));
                }
                PgpSecretKey pgpSecretKey = pgpSecretKeyRing.GetSecretKey();
                return pgpSecretKey;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading PGP private key from file: " + ex.Message);
                throw;
            }
        }
        public class OpenPGPExamples
        {
            public void RegisterMyGnuPGeContext()
            {
                // Registering lets MimeKit create MyGnuPGContext whenever it needs an OpenPGP
                // context itself, as Decrypt and Verify below do without passing one.
                CryptographyContext.Register(typeof(MyGnuPGContext));
            }
            public void Encrypt(MimeMessage message)
            {
                // Encrypts to every mailbox in To, so the context must find a public key for each
                // recipient or the call throws.
                using (var ctx = new MyGnuPGContext())
                {
                    // encrypt the body
                    message.Body = MultipartEncrypted.Encrypt(ctx, message.To.Mailboxes, message.Body);
                }
            }
            public static MimeEntity Decrypt(MimeMessage message)
            {
                // A body that is not MultipartEncrypted is returned unchanged, so callers receive
                // a usable entity either way.
                if (message.Body is MultipartEncrypted encrypted)
                {
                    return encrypted.Decrypt();
                }

                // The body was not encrypted...
                return message.Body;
            }

            public void Sign(MimeMessage message)
            {
                using (var ctx = new MyGnuPGContext())
                {
                    // get the sender
                    var sender = message.From.Mailboxes.FirstOrDefault();

                    // sign the body
                    message.Body = MultipartSigned.Create(ctx, sender, DigestAlgorithm.Sha256, message.Body);
                }
            }
            /// <summary>
            /// Overload that signs with the given key instead of looking one up by sender address.
            /// </summary>
            public void Sign(MimeMessage message, PgpSecretKey key)
            {
                using (var ctx = new MyGnuPGContext())
                {
                    // sign the body
                    message.Body = MultipartSigned.Create(ctx, key, DigestAlgorithm.Sha256, message.Body);
                }
            }
            /// <summary>
            /// Returns true only when the body is MultipartSigned, carries at least one signature
            /// and every signature verifies; the first invalid or unverifiable signature returns
            /// false at once.
            /// </summary>
            public static bool Verify(MimeMessage message)
            {
                if (message.Body is MultipartSigned signed)
                {
                    // Stays false for a signed part without signatures, so that case is rejected
                    // as unverified.
                    bool any = false;
                    foreach (var sig in signed.Verify())
                    {
                        try
                        {
                            var valid = sig.Verify();
                            if (!valid)
                                return false;
                            any = true;
                        }
                        catch (DigitalSignatureVerifyException)
                        {
                            // A digital signature verification exception can occur if
                            // the key used to sign the message was expired or revoked
                            // at the time the message was signed.
                            return false;
                        }
                    }
                    return any;
                }
                return false;
            }
        }
        /// <summary>
        /// Writes each file as an entry named by file name only into a new zip at target, at
        /// compression level 9 and protected by password; an existing target is overwritten, and a
        /// missing file throws after earlier entries have already been written.
        /// </summary>
        public static void zip_encrypt(string target, List<FileInfo> files, string password)
        {
            using (var fileStreamOut = new FileStream(target, FileMode.Create))
            {
                using (var zipStream = new ZipOutputStream(fileStreamOut))
                {
                    zipStream.SetLevel(9);
                    zipStream.Password = password;
                    foreach (FileInfo fileInfo in files)
                    {

                        if (!fileInfo.Exists) throw new Exception("Datei " + fileInfo.Name + " existiert nicht");
                        var newEntry = new ZipEntry(fileInfo.Name);
                        // The entry time is the moment of zipping, not the file's own timestamp.
                        newEntry.DateTime = DateTime.Now;
                        zipStream.PutNextEntry(newEntry);

                        using (var fileStreamIn = fileInfo.OpenRead())
                        {
                            fileStreamIn.CopyTo(zipStream);
                        }

                        zipStream.CloseEntry();

                    }
                }
            }
        }
        /// <summary>
        /// Extracts each entry of a password-protected zip into target, creating the folder when
        /// needed, and returns an HTML fragment with one line and link per written entry.
        /// </summary>
        public static string zip_decrypt(FileInfo zip, string password, string target)
        {
            string returnstring = "";
            using ZipInputStream fileStreamIn = new ZipInputStream(zip.OpenRead());

            fileStreamIn.Password = password;
            
            if (!Directory.Exists(target))
            {
                Directory.CreateDirectory(target);
            }
            string baseDir = Path.GetFullPath(target);
            // The prefix ends in a separator so a sibling folder such as C:\out2 does not pass the
            // check for C:\out.
            string basePrefix = baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()) || baseDir.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                ? baseDir
                : baseDir + Path.DirectorySeparatorChar;
            ZipEntry entry = fileStreamIn.GetNextEntry();
            while (entry != null)
            {
                // Resolving .. segments first lets the prefix test catch entries that would land
                // outside target, e.g. ..\x.txt; such entries are skipped without notice.
                string destPath = Path.GetFullPath(Path.Combine(baseDir, entry.Name));
                if (!destPath.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    entry = fileStreamIn.GetNextEntry();
                    continue;
                }

                using (var fileStreamOut = new FileStream(destPath, FileMode.Create))
                {
                    fileStreamIn.CopyTo(fileStreamOut);
                    // The link is built from the current directory plus messages\anhang and the
                    // entry name, not from target, so it points at the extracted file only when
                    // target is that folder.
                    returnstring += "entpackter Inhalt: " + entry.Name + " - <a href=\"" + Environment.CurrentDirectory + "\\messages\\anhang\\" + entry.Name + "\">" + Environment.CurrentDirectory + "\\messages\\anhang\\" + entry.Name + "</a><br>";
                }

                entry = fileStreamIn.GetNextEntry();
            }
            return returnstring;
        }
    }
}
