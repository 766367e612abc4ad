/*
 * Runs the misaLin program end to end against loopback IMAP and SMTP servers, whose ports come
 * from IMAP_PORT and SMTP_PORT. Install must run first: it builds a fresh working folder,
 * config.ini, the rentarix and zb databases and empty mailboxes, and resets Form1's static
 * settings before Programm constructs a Form1. Mail, Anhang and Senden build mails and send them
 * from the partner account. Bis waits for a condition while pumping the message loop, and Post
 * waits for a mail to reach a mailbox. Programm records every message box and, in a finally block,
 * stops the program's IDLE clients and tasks, so nothing carries over to the next test.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Net.Smtp;
using MailKit.Search;
using MailKit.Security;
using MimeKit;
using misaLin;
using Xunit;
using static Tests.Suite;

namespace Tests
{
    /// <summary>
    /// 004_misaLin's mail jobs against the loopback mail servers of tests/mailservers/start.sh (README: Mail servers
    /// for 004): the program as it starts (Form1, one IDLE client per row of table email), mails sent by another
    /// account, and what the servers and the store hold afterwards.
    /// </summary>
    public class MailFlowTests
    {

        /// <summary>
        /// The three accounts on the loopback servers. Each account's password is the part of its
        /// address before '@', which Imap relies on.
        /// </summary>
        const string Ich = "misalin@localhost", Partner = "partner@localhost", Kunde = "kunde@localhost";
        /// <summary>
        /// The ports default to 10143 and 10025 when the variables are unset. A non-numeric value
        /// makes int.Parse throw while the class is being initialized.
        /// </summary>
        static readonly int ImapPort = int.Parse(Environment.GetEnvironmentVariable("IMAP_PORT") ?? "10143");
        static readonly int SmtpPort = int.Parse(Environment.GetEnvironmentVariable("SMTP_PORT") ?? "10025");
        // The EICAR anti-virus test string, in two halves so that this file itself is not flagged.
        static readonly string Eicar = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR" + "-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";

        // 004's working folder as the README lays it out, pointed at the loopback servers; fresh mailboxes.
        static WorkDir Install(string venabled = "false")
        {
            // The folders the program expects. CreateDirectory also creates the parents of nested
            // entries such as Outgoing/Ablage.
            var w = new WorkDir();
            foreach (string d in new[] { "archive/in", "archive/out", "messages/anhang", "messages/tempas2", "messages/out_mail",
                "Quarantaene", "log", "Certs", "emls", "Incoming", "Outgoing/Ablage", "Outgoing/Fehler", "Outgoing/xrechnung", "Outgoing/Anhang" })
                Directory.CreateDirectory(w.File(d));
            // smtp, mailport and euser point sending at the loopback SMTP server as this account.
            // venabled is the only setting a caller picks; the virus test passes "true".
            File.WriteAllLines(w.File("config.ini"), new[] { "vorschau=true", "markieren=true", "emails=" + w.File("emls"),
                "xrechnungen=" + w.File("Incoming"), "pdf_öffnen=false", "sqlite_pfad=" + w.File("zb.sqlite"), "links=false", "pgppublic=misalin.pub.asc",
                "pgpprivate=misalin.sec.asc", "pgppassw=misalinpgp", "smtp=127.0.0.1", "mailport=" + SmtpPort, "euser=" + Ich, "epassw=misalin",
                "mailbetreff=Ihre Unterlagen", "mailinhalt=Anbei Ihre Unterlagen", "mdn=false", "venabled=" + venabled });
            // The program's key pair is copied in under the file names that pgppublic and
            // pgpprivate give.
            foreach (string k in new[] { "misalin.pub.asc", "misalin.sec.asc" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, k), w.File(k));
            // Both databases get their schema from the .sql files beside the test assembly. The
            // placeholders @0, @1 and so on take the values after the statement, in order.
            Sql("rentarix.sqlite", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "rentarix.sql")));
            Sql("zb.sqlite", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "zb.sql")));
            // The single email row points IMAP at the loopback port, logging in as this account
            // with its password.
            Sql("zb.sqlite", "INSERT INTO email (id, email, imap, port, user, passw) VALUES (1, @0, '127.0.0.1', @1, @0, 'misalin')", Ich, ImapPort);
            // Static settings are read once per process: each test is a new start.
            Form1.configPath = w.File("config.ini");
            Form1.emails = w.File("emls");
            Form1.xrechnungen = w.File("Incoming");
            Form1.links = Form1.venabled = Form1.mdn = Form1.testkz = false;
            // 003's tests register CodePagesEncodingProvider for the whole process; its Windows build can't answer
            // Encoding.GetEncoding(0) under Mono, which SharpZipLib (004's zip unpacking) asks. 004's process has none.
            typeof(EncodingProvider).GetField("s_providers", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            // Messages left from earlier tests are flagged deleted and expunged. An empty inbox is
            // skipped, since there is nothing to flag.
            foreach (string u in new[] { Ich, Partner, Kunde })
                using (var c = Imap(u))
                {
                    c.Inbox.Open(FolderAccess.ReadWrite);
                    if (c.Inbox.Count > 0) { c.Inbox.AddFlags(UniqueIdRange.All, MessageFlags.Deleted, true); c.Inbox.Expunge(); }
                }
            return w;
        }

        static void Partnerzeile(string spalten = "", params object[] werte) =>
            Sql("zb.sqlite", "INSERT INTO whitelist (mfrom, code, active" + spalten + ") VALUES (@0, 12345, 1" + string.Concat(werte.Select((_, i) => ", @" + (i + 1))) + ")",
                new object[] { Partner }.Concat(werte).ToArray());

        /// <summary>
        /// Opens an unencrypted connection and logs in using the address's local part as the
        /// password. The caller disposes the client.
        /// </summary>
        static ImapClient Imap(string user)
        {
            var c = new ImapClient();
            c.Connect("127.0.0.1", ImapPort, SecureSocketOptions.None);
            c.Authenticate(user, user.Split('@')[0]);
            return c;
        }

        /// <summary>
        /// From the partner to this account. The body is multipart/mixed: the plain text comes
        /// first, then the attachments in the order given.
        /// </summary>
        static MimeMessage Mail(string betreff, string text, params MimeEntity[] anhaenge)
        {
            var m = new MimeMessage();
            m.From.Add(MailboxAddress.Parse(Partner));
            m.To.Add(MailboxAddress.Parse(Ich));
            m.Subject = betreff;
            var teile = new Multipart("mixed") { new TextPart("plain") { Text = text } };
            foreach (var a in anhaenge) teile.Add(a);
            m.Body = teile;
            return m;
        }

        /// <summary>
        /// A base64 octet-stream attachment carrying a file name; the program saves attachments
        /// under that name, as the zip test shows.
        /// </summary>
        static MimePart Anhang(string name, byte[] daten) => new MimePart("application", "octet-stream")
        {
            Content = new MimeContent(new MemoryStream(daten)), ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
            ContentTransferEncoding = ContentEncoding.Base64, FileName = name,
        };

        /// <summary>
        /// Logs in to the loopback SMTP server as the partner, whatever From the message itself
        /// carries.
        /// </summary>
        static void Senden(MimeMessage m)
        {
            using var c = new SmtpClient();
            c.Connect("127.0.0.1", SmtpPort, SecureSocketOptions.None);
            c.Authenticate(Partner, "partner");
            c.Send(m);
            c.Disconnect(true);
        }

        // Pumps the message loop (the IDLE clients continue on it) until the condition holds, at most sekunden.
        static bool Bis(Func<bool> bedingung, int sekunden = 30)
        {
            // pruefen starts at MinValue, so the condition is checked on the first pass. After a
            // false result the next check waits 250 ms, while events are still pumped every 20 ms.
            var ende = DateTime.Now.AddSeconds(sekunden);
            for (var pruefen = DateTime.MinValue; DateTime.Now < ende; Thread.Sleep(20))
            {
                Application.DoEvents();
                if (DateTime.Now < pruefen) continue;
                if (bedingung()) return true;
                pruefen = DateTime.Now.AddMilliseconds(250);
            }
            // One last check after the deadline, so a condition met during the final sleep still
            // counts.
            return bedingung();
        }

        // The newest mail in the mailbox whose subject holds teil, waiting for it.
        static MimeMessage Post(string user, string teil, int sekunden = 30)
        {
            MimeMessage mail = null;
            Bis(() =>
            {
                // Every check opens a new connection, so it sees mails delivered since the
                // previous check. The last matching uid is taken as the newest mail.
                using var c = Imap(user);
                c.Inbox.Open(FolderAccess.ReadOnly);
                var uids = c.Inbox.Search(SearchQuery.SubjectContains(teil));
                return uids.Count > 0 && (mail = c.Inbox.GetMessage(uids.Last())) != null;
            }, sekunden);
            // Fails the test, naming the subject and mailbox, when nothing arrived within the time
            // allowed.
            Assert.True(mail != null, "keine Mail '" + teil + "' an " + user);
            return mail;
        }

        /// <summary>
        /// Reads a single scalar, such as a count(*) or a column value, as a long.
        /// </summary>
        static long Anzahl(string db, string sql, params object[] werte) => Convert.ToInt64(Sql(db, sql, werte));

        // Runs the program from its start with the message boxes answered; at the end its IDLE clients stop.
        static List<string> Programm(Action<Form1> job) => Dialogs.Answer(() =>
        {
            // form stays null if the constructor throws; the finally block still stops whatever
            // clients were started, and the ?. skips Dispose.
            Form1 form = null;
            try
            {
                form = new Form1();
                job(form);
            }
            finally
            {
                // The email class keeps its clients and tasks in private static lists, which
                // reflection reaches.
                const BindingFlags s = BindingFlags.NonPublic | BindingFlags.Static;
                // Exit is called on every client, working over a copy of the list.
                foreach (IdleClient c in ((List<IdleClient>)typeof(email).GetField("clients", s).GetValue(null)).ToList()) c.Exit();
                var tasks = ((List<System.Threading.Tasks.Task>)typeof(email).GetField("tasks", s).GetValue(null)).ToList();
                // Waits at most 10 seconds for the tasks, then disconnects and disposes the form.
                Bis(() => tasks.All(t => t.IsCompleted), 10);
                email.disconnect();
                form?.Dispose();
            }
        });

        static string[] Liste(Form1 form)
        {
            // button2 reloads the list. The third column of each row is what the tests compare
            // with mail subjects.
            Priv.Call(form, "button2_Click", null, EventArgs.Empty);
            return Priv.Get<ListView>(form, "listmessage").Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray();
        }

        [Fact]
        public void UnbekannterAbsenderKommtInQuarantaeneUndWirdMitDemCodeFreigegeben()
        {
            using var w = Install();
            var boxen = Programm(form =>
            {
                // An unknown sender: the program answers with a code, keeps the mail in
                // Quarantaene and in mailliste, archives the raw copy, and stores nothing in eml.
                var angebot = Mail("Angebot 17", "Guten Tag, das Angebot.");
                angebot.Date = new DateTimeOffset(2025, 3, 1, 10, 0, 0, TimeSpan.FromHours(1));
                Senden(angebot);
                var antwort = Post(Partner, "Angebot 17 - Authentifizierungscode");
                // The code is the one in the partner's whitelist row, which is still inactive. The
                // answer's subject carries it followed by a space.
                string code = Sql("zb.sqlite", "SELECT code FROM whitelist WHERE mfrom = @0 AND active = 0", Partner).ToString();
                Assert.Contains("Authentifizierungscode " + code + " ", antwort.Subject);
                Assert.Equal("NoReply@localhost", antwort.From.Mailboxes.Single().Address);
                Assert.Contains(antwort.Attachments, a => a.ContentType.MimeType == "application/pgp-keys");
                Assert.Equal("Angebot 17", Sql("zb.sqlite", "SELECT betreff FROM mailliste"));
                Assert.Contains("das Angebot", File.ReadAllText(Directory.GetFiles(w.File("Quarantaene")).Single()));
                Assert.Single(Directory.GetFiles(w.File("archive/in")));
                Assert.Equal(0, Anzahl("rentarix.sqlite", "SELECT count(*) FROM eml"));

                // A reply bearing that subject activates the row, empties the quarantine and
                // stores both the released mail and the reply, which gives two eml rows.
                Senden(Mail("AW: " + antwort.Subject, "Hier ist der Code."));
                Assert.True(Bis(() => Anzahl("rentarix.sqlite", "SELECT count(*) FROM eml") == 2));
                Assert.Equal(1L, Anzahl("zb.sqlite", "SELECT active FROM whitelist WHERE mfrom = @0", Partner));
                Assert.Equal(0, Anzahl("zb.sqlite", "SELECT count(*) FROM mailliste"));
                Assert.Empty(Directory.GetFiles(w.File("Quarantaene")));
                Assert.Contains("das Angebot", File.ReadAllText(w.File("emls/Angebot 17.eml")));
                // The released mail keeps its own date, the answer its own.
                Assert.Contains("01 Mar 2025 10:00:00 +0100", Sql("rentarix.sqlite", "SELECT maildate FROM eml WHERE betreff = 'Angebot 17'").ToString());
                // The reply is stored under a subject starting "AW Angebot 17", without the colon,
                // and keeps its own sending date.
                Assert.DoesNotContain("Mar 2025", Sql("rentarix.sqlite", "SELECT maildate FROM eml WHERE betreff LIKE 'AW Angebot 17%'").ToString());
                // The released mail also appears in the list after a refresh.
                Assert.Contains("Angebot 17", Liste(form));
            });
            Assert.Empty(boxen);
        }

        [Fact]
        public void AutomatischeAntwortSchaltetNurDenAntwortendenFrei()
        {
            using var w = Install();
            // The answer another installation sends to our mail, from the NoReply address of its domain; the same text
            // from a third address vouches for nobody.
            MimeMessage Antwort(string von)
            {
                // The code 55555 in the subject is not one the program issued. The body quotes our
                // mail's From, To and Subject lines, naming the partner as its recipient.
                var m = Mail("Angebot 17 - Authentifizierungscode 55555 - bitte bei Ihrer Rückmeldung mit angeben", "");
                m.From.Clear();
                m.From.Add(MailboxAddress.Parse(von));
                m.Body = new TextPart("html") { Text = "Vielen Dank für Ihre Nachricht:<br><br>From: " + Ich + "<br>To: " + Partner + "<br>Subject: Angebot 17<br>", ContentTransferEncoding = ContentEncoding.EightBit };
                return m;
            }
            var boxen = Programm(form =>
            {
                // Sent from a third address, the answer is treated like any unknown sender's mail:
                // it is quarantined and answered with a code, and the partner gets no whitelist
                // row.
                Senden(Antwort(Kunde));
                Post(Kunde, "Authentifizierungscode");
                Assert.Equal(0, Anzahl("zb.sqlite", "SELECT count(*) FROM whitelist WHERE mfrom = @0", Partner));
                Assert.Single(Directory.GetFiles(w.File("Quarantaene")));

                // The same answer from the NoReply address activates a whitelist row for the
                // partner, and one stored eml row names the partner as sender.
                Senden(Antwort("NoReply@localhost"));
                Assert.True(Bis(() => Anzahl("zb.sqlite", "SELECT count(*) FROM whitelist WHERE mfrom = @0 AND active = 1", Partner) == 1));
                Assert.True(Bis(() => Anzahl("rentarix.sqlite", "SELECT count(*) FROM eml WHERE von = @0", Partner) == 1));
            });
            Assert.Empty(boxen);
        }

        [Fact]
        public void BeendenWaehrendDesVerbindensZeigtKeinenFehler()
        {
            using var w = Install();
            // A server that takes the connection and never greets.
            var stumm = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            // Port 0 picks a free port. The email row is repointed to it, so the IDLE client
            // connects and then waits for a greeting that never comes.
            stumm.Start();
            Sql("zb.sqlite", "UPDATE email SET port = @0", ((System.Net.IPEndPoint)stumm.LocalEndpoint).Port);
            // Pending turns true once the client has connected. Programm then stops it
            // mid-connect, and no error box may be recorded.
            var boxen = Programm(form => Assert.True(Bis(() => stumm.Pending(), 10)));
            stumm.Stop();
            Assert.Empty(boxen);
        }

        [Fact]
        public void MailEinesFreigeschaltetenAbsendersWirdMitAnhaengenGespeichertUndQuittiert()
        {
            using var w = Install();
            // The partner's row carries the zip password and mdn = 1, which asks for a read
            // receipt.
            Partnerzeile(", zippassw, mdn", "geheim", 1);
            var zip = new MemoryStream();
            // A password-protected zip with one entry. IsStreamOwner = false keeps the
            // MemoryStream open, so ToArray still works after the zip stream is disposed.
            using (var z = new ZipOutputStream(zip) { Password = "geheim", IsStreamOwner = false })
            {
                z.PutNextEntry(new ZipEntry("lieferschein.txt"));
                var daten = Encoding.UTF8.GetBytes("Lieferschein 88");
                z.Write(daten, 0, daten.Length);
            }
            var boxen = Programm(form =>
            {
                Senden(Mail("Rechnung 88", "Anbei Rechnung und Lieferschein.", Anhang("rechnung.pdf", Encoding.ASCII.GetBytes("%PDF-1.4 Rechnung 88")), Anhang("belege.zip", zip.ToArray())));
                // The .eml is named after the subject and appears once the mail has been handled.
                Assert.True(Bis(() => File.Exists(w.File("emls/Rechnung 88.eml"))));
                Assert.Equal("%PDF-1.4 Rechnung 88", File.ReadAllText(w.File("messages/anhang/rechnung.pdf")));
                Assert.True(File.Exists(w.File("messages/anhang/belege.zip")));
                // The zip is saved as it came and is also unpacked with the row's password into
                // the same folder.
                Assert.Equal("Lieferschein 88", File.ReadAllText(w.File("messages/anhang/lieferschein.txt")));
                var gespeichert = MimeMessage.Load(w.File("emls/Rechnung 88.eml"));
                Assert.Contains("Rechnung und Lieferschein", gespeichert.HtmlBody);
                // The stored mail gets an extra anhang.html part that lists the attachments and,
                // for a zip, what it contained.
                var teil = gespeichert.BodyParts.OfType<MimePart>().Single(t => t.FileName == "anhang.html");
                var html = new MemoryStream();
                teil.Content.DecodeTo(html);
                string liste = Encoding.UTF8.GetString(html.ToArray());
                Assert.Contains("rechnung.pdf", liste);
                Assert.Contains("entpackter Inhalt: lieferschein.txt", liste);
                Assert.Equal(Partner, Sql("rentarix.sqlite", "SELECT von FROM eml WHERE betreff = 'Rechnung 88'"));
                Assert.Contains("Rechnung 88", Liste(form));
                // The read receipt goes back to the partner with the original subject in its own.
                Assert.Contains("Empfangsbestätigung für eine Nachricht", Post(Partner, "Empfangsbestätigung (angezeigt) - Rechnung 88").HtmlBody);
            });
            Assert.Empty(boxen);
        }

        [Fact]
        public void MailOhneBetreffUndMitLinkWirdGespeichert()
        {
            using var w = Install();
            // links=true goes into config.ini before Programm starts, because Form1 reads the file
            // when it is constructed.
            File.WriteAllText(w.File("config.ini"), File.ReadAllText(w.File("config.ini")).Replace("links=false", "links=true"));
            Partnerzeile();
            var boxen = Programm(form =>
            {
                var ohne = Mail("", "Ganz ohne Betreff.");
                // Removing the header leaves no Subject at all, not an empty one. The mail is
                // still stored and is the only file in emls.
                ohne.Headers.Remove(HeaderId.Subject);
                Senden(ohne);
                Assert.True(Bis(() => Anzahl("rentarix.sqlite", "SELECT count(*) FROM eml") == 1));
                Assert.Contains("Ganz ohne Betreff", File.ReadAllText(Directory.GetFiles(w.File("emls")).Single()));

                // A link is led through the web server with its whole target as one parameter.
                var link = Mail("Newsletter 9", "");
                // The &amp; in the href is the encoded form of &.
                link.Body = new TextPart("html") { Text = "<p>Bitte <a href=\"https://example.org/a?x=1&amp;y=2\">hier</a> klicken.</p>" };
                Senden(link);
                Assert.True(Bis(() => File.Exists(w.File("emls/Newsletter 9.eml"))));
                // The target is decoded and then URL-encoded as a whole: x=1&y=2 becomes
                // x%3D1%26y%3D2, so it reaches /link as a single parameter.
                Assert.Contains("<a href=\"/link?link=https%3A%2F%2Fexample.org%2Fa%3Fx%3D1%26y%3D2\">hier</a>", MimeMessage.Load(w.File("emls/Newsletter 9.eml")).HtmlBody);
            });
            Assert.Empty(boxen);
        }

        [Fact]
        public void MailEinesAbsendersMitNdrGehtAlsUnzustellbarZurueck()
        {
            using var w = Install();
            // ndr = 1 on the partner's row makes the program bounce that sender's mails.
            Partnerzeile(", ndr", 1);
            var boxen = Programm(form =>
            {
                Senden(Mail("Werbung 5", "Kaufen Sie jetzt."));
                // The bounce says the user is unknown, and the mail reaches neither the eml table
                // nor emls.
                Assert.Contains("User unknown", Post(Partner, "Mail delivery failed").HtmlBody);
                Assert.Equal(0, Anzahl("rentarix.sqlite", "SELECT count(*) FROM eml"));
                Assert.Empty(Directory.GetFiles(w.File("emls")));
            });
            Assert.Empty(boxen);
        }

        [Fact]
        public void VerschluesselteMailWirdEntschluesseltUndDerAutocryptSchluesselGespeichert()
        {
            using var w = Install();
            Partnerzeile();
            // PGP/MIME as a mail program writes it: the inner part encrypted to our public key.
            var innen = new TextPart("plain") { Text = "Die Kontonummer ist 4242." };
            // The inner MIME part is written out and encrypted to our public key, so only the
            // program's private key can open it.
            innen.WriteTo(w.File("innen.txt"));
            CryptoHelper.EncryptPgpFile(w.File("innen.txt"), w.File("innen.asc"), File.ReadAllBytes(w.File("misalin.pub.asc")));
            var mail = Mail("Vertraulich 3", "");
            // multipart/encrypted, with the version control part first and the encrypted payload
            // second.
            mail.Body = new Multipart("encrypted")
            {
                new MimePart("application", "pgp-encrypted") { Content = new MimeContent(new MemoryStream(Encoding.ASCII.GetBytes("Version: 1\n"))) },
                new MimePart("application", "octet-stream") { Content = new MimeContent(File.OpenRead(w.File("innen.asc"))), ContentDescription = "OpenPGP encrypted message", FileName = "encrypted.asc" },
            };
            // Autocrypt keydata is the base64 of the binary key, so the armor is stripped by
            // reading the file through ArmoredInputStream.
            using (var armor = new Org.BouncyCastle.Bcpg.ArmoredInputStream(File.OpenRead(Path.Combine(AppContext.BaseDirectory, "partner.pub.asc"))))
            {
                var key = new MemoryStream();
                armor.CopyTo(key);
                mail.Headers.Add(HeaderId.Autocrypt, "addr=" + Partner + "; keydata=" + Convert.ToBase64String(key.ToArray()));
            }
            var boxen = Programm(form =>
            {
                Senden(mail);
                Assert.True(Bis(() => File.Exists(w.File("emls/Vertraulich 3.eml"))));
                // The stored .eml holds the decrypted text.
                Assert.Contains("Kontonummer ist 4242", File.ReadAllText(w.File("emls/Vertraulich 3.eml")));
                // The key from the Autocrypt header is saved in Certs as OpenPGP_ followed by the
                // address, and that file name is written into the partner's row.
                Assert.Equal("OpenPGP_partner@localhost.asc", Sql("zb.sqlite", "SELECT zertifikat FROM whitelist WHERE mfrom = @0", Partner));
                Assert.Equal(0, CryptoHelper.GetExpirationDateFromAscFile(File.ReadAllBytes(w.File("Certs/OpenPGP_partner@localhost.asc"))));
            });
            Assert.Empty(boxen);
        }

        [Fact]
        public void VersandauftraegeAusOutgoingGehenPerSmtpHinaus()
        {
            using var w = Install();
            Lanrera(w.Path);
            // The layout of the README: 003 writes its orders into the lower-case outgoing, a link to Outgoing.
            Process.Start("ln", "-s Outgoing " + w.File("outgoing")).WaitForExit();
            // Orders written to the lower-case outgoing are the files in Outgoing. The partner's
            // key in Certs, named in its row, makes the first order go out encrypted.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "partner.pub.asc"), w.File("Certs/partner.pub.asc"));
            Partnerzeile(", zertifikat", "partner.pub.asc");
            // Another partner whose address holds the recipient's: its key is not taken.
            File.Copy(w.File("misalin.pub.asc"), w.File("Certs/ex.pub.asc"));
            // The Ex row's address contains the partner's address. The mail is later decrypted
            // with the partner's own secret key, which shows the Ex key was not used.
            Sql("zb.sqlite", "INSERT INTO whitelist (mfrom, code, active, zertifikat) VALUES ('Ex <ex" + Partner + ">', 1, 1, 'ex.pub.asc')");
            File.WriteAllText(w.File("Outgoing/Anhang/lieferschein.txt"), "Lieferschein 7");
            // 003's order: recipient, attachment, subject, text, ZIP password.
            File.WriteAllLines(w.File("outgoing/20250301_100000.asc"), new[] { "00E" + Partner, "00D" + w.File("outgoing/Anhang/lieferschein.txt"),
                "00HIhr Lieferschein", "00L<p>Guten Tag, anbei der Lieferschein.</p>", "00Zgeheim" });
            // An invoice order: the PDF (00F) gets its ZUGFeRD XML from lanrera; the recipient has no key.
            var pdf = new PdfSharp.Pdf.PdfDocument();
            // A one-page PDF for the invoice order to name through 00F.
            pdf.AddPage();
            pdf.Save(w.File("rechnung.pdf"));
            // Rechnung is a private static field of PdfA3Tests, read by reflection. Its lines
            // after the first are appended to the invoice order.
            var rechnung = (string[])typeof(PdfA3Tests).GetField("Rechnung", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The invoice order: 00F names the PDF and 00P the profile. The recipient has no key,
            // so this mail goes out in plain form.
            File.WriteAllLines(w.File("Outgoing/20250301_100001.asc"), new[] { "00E" + Kunde, "00HIhre Rechnung", "00Frechnung.pdf", "00PZUGFERD22" }.Concat(rechnung.Skip(1)));
            // An order whose attachment does not exist; it must end in Outgoing/Fehler with a log
            // entry.
            File.WriteAllLines(w.File("Outgoing/20250301_100002.asc"), new[] { "00E" + Kunde, "00D" + w.File("fehlt.pdf"), "00HFehlt" });
            // mailliste.txt holds SQL that the directory check runs against zb.sqlite before
            // deleting the file.
            File.WriteAllText(w.File("mailliste.txt"), "INSERT INTO empfaenger (mail) VALUES ('neu@localhost')\n");
            // Files of the working folder written after lanrera's zip, as the database is: newer than the zip.
            foreach (string f in Directory.GetFiles(w.Path))
                File.SetLastWriteTime(f, DateTime.Now.AddHours(1));

            var boxen = Programm(form =>
            {
                // verzeichnischeck is called directly rather than waiting for it to run on its
                // own.
                Priv.Call(form, "verzeichnischeck", null, EventArgs.Empty);
                // Sent orders move to Ablage and the failed one to Fehler. Only the two sent mails
                // are archived in archive/out.
                Assert.Equal(new[] { "20250301_100000.asc", "20250301_100001.asc" }, Directory.GetFiles(w.File("Outgoing/Ablage")).Select(Path.GetFileName).OrderBy(n => n));
                Assert.Equal("20250301_100002.asc", Path.GetFileName(Directory.GetFiles(w.File("Outgoing/Fehler")).Single()));
                Assert.Contains("fehlt.pdf' nicht existiert", File.ReadAllText(w.File("log/email_versand.log")));
                Assert.Equal(2, Directory.GetFiles(w.File("archive/out")).Length);
                Assert.Equal(1L, Anzahl("zb.sqlite", "SELECT count(*) FROM empfaenger WHERE mail = 'neu@localhost'"));
                Assert.False(File.Exists(w.File("mailliste.txt")));

                var verschluesselt = Post(Partner, "Ihr Lieferschein");
                // The second part of the encrypted body is the armored payload, decrypted here
                // with the partner's secret key and passphrase.
                var teil = (MimePart)((Multipart)verschluesselt.Body)[1];
                var text = new StreamReader(teil.Content.Open()).ReadToEnd();
                var klar = MimeEntity.Load(new MemoryStream(Encoding.UTF8.GetBytes(CryptoHelper.DecryptPgpData(text,
                    File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "partner.sec.asc")), "partnerpgp"))));
                // Inside, the attachment travels as a zip protected with the order's 00Z password.
                var zip = ((Multipart)klar).OfType<MimePart>().Single(p => p.FileName?.EndsWith(".zip") == true);
                var inhalt = new MemoryStream();
                zip.Content.DecodeTo(inhalt);
                inhalt.Position = 0;
                using (var z = new ZipInputStream(inhalt) { Password = "geheim" })
                {
                    Assert.Equal("lieferschein.txt", z.GetNextEntry().Name);
                    Assert.Equal("Lieferschein 7", new StreamReader(z).ReadToEnd());
                }

                var klartext = Post(Kunde, "Ihre Rechnung");
                var anhang = new MemoryStream();
                ((MimePart)klartext.Attachments.Single()).Content.DecodeTo(anhang);
                // The plain invoice mail's single attachment is the PDF, whose bytes now name an
                // embedded factur-x.xml.
                Assert.Contains("factur-x.xml", Encoding.ASCII.GetString(anhang.ToArray()));
            });
            Assert.Empty(boxen);
        }

        [Fact]
        public void VerbindungstestSendetDieTestmailUeberDenServer()
        {
            using var w = Install();
            // The connection test sends the mail held in Testmail.eml in the working folder.
            File.Copy(Path.Combine(AppContext.BaseDirectory, "Testmail.eml"), w.File("Testmail.eml"));
            var boxen = Programm(form =>
            {
                using var postfach = new postfaecher();
                // postfaecher's test button is invoked directly on a form that is never shown.
                Priv.Call(postfach, "btnmailtest_Click", null, EventArgs.Empty);
                // The test mail comes back from the server as a new sender's mail; the program answers it with the code,
                // fetches that answer at once (so the test reads the stored copy) and shows it after "Aktualisieren".
                Assert.True(Bis(() => Liste(form).Any(b => b.StartsWith("Verbindungstest - Authentifizierungscode 4711"))));
                // The stored answer quotes the original test mail's header lines, sent from this
                // account to itself.
                Assert.Contains("From: misalin@localhost<br>To: misalin@localhost<br>Subject: Verbindungstest<br>",
                    File.ReadAllText(Directory.GetFiles(w.File("emls"), "Verbindungstest*.eml").Single()));
            });
            // The first recorded box announces the test, and a later one confirms that the mail
            // was sent.
            Assert.Equal(new[] { "Verbindungstest wird gestartet" }, boxen.Take(1).Select(b => b.Split('|')[1]));
            Assert.Contains(boxen, b => b.Contains("E-Mail wurde versendet"));
        }

        [Fact]
        public void VirenpruefungMeldetDieMarkierteMailUndLaesstDieSaubereDurch()
        {
            // venabled=true switches the virus check on for this test only.
            using var w = Install("true");
            // Windows Defender's place, relative to the working folder here; the stand-in hands on to clamscan.
            string platform = w.File("C:/ProgramData/Microsoft/Windows Defender/Platform/4.18.0");
            // The scanner is looked up under this platform path, which here sits relative to the
            // working folder.
            Directory.CreateDirectory(platform);
            foreach (string f in new[] { "mpcmdrun.exe", "eicar.ndb" })
                File.Copy(Path.Combine(AppContext.BaseDirectory, f), Path.Combine(platform, f));
            // The copied program must be executable for the check to run it.
            Process.Start("chmod", "+x \"" + Path.Combine(platform, "mpcmdrun.exe") + "\"").WaitForExit();
            Partnerzeile();
            var boxen = Programm(form =>
            {
                // The clean mail passes the check and is stored as usual.
                Senden(Mail("Sauber 1", "Nichts Schlimmes."));
                Assert.True(Bis(() => File.Exists(w.File("emls/Sauber 1.eml"))));
                Senden(Mail("Markiert 2", "Siehe Anhang.", Anhang("test.com", Encoding.ASCII.GetBytes(Eicar))));
                // Fetched (archive/in) and handled (tmp/eml emptied): neither the marked mail nor its attachment is kept.
                Assert.True(Bis(() => Directory.GetFiles(w.File("archive/in")).Length == 2 && Directory.GetFiles(w.File("tmp/eml")).Length == 0));
                // Once both mails sit in archive/in and tmp/eml is empty, the marked mail has been
                // handled, and neither it nor its attachment is kept.
                Assert.False(File.Exists(w.File("emls/Markiert 2.eml")));
                Assert.False(File.Exists(w.File("messages/anhang/test.com")));
            });
            // Exactly one box is recorded: the scanner's report on the marked attachment.
            Assert.Single(boxen);
            Assert.Contains("Der Virenscanner hat ein Problem mit der Datei", boxen[0]);
        }
    }
}
