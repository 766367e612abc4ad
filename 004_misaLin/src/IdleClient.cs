/*
 * Watches one IMAP inbox and passes each incoming mail on for sending. RunAsync connects and works
 * through the messages already there. It then loops: WaitForNewMessagesAsync idles, or polls with
 * NOOP, until the CountChanged handler sets messagesArrived and cancels the idle token, and
 * FetchMessageSummariesAsync then handles the new messages. A message is saved as .eml, its
 * Autocrypt key may be stored under Certs and recorded in the SQLite whitelist, and a PGP body is
 * decrypted with the configured private key before the result goes to email.sendMail. Protocol and
 * I/O errors lead to ReconnectAsync and a retry, and Exit cancels the shared token that ends the
 * loops.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Data.SQLite;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;
namespace misaLin
{
  
    /// <summary>
    /// Holds one ImapClient and two token sources. cancel lives as long as the object and is fired
    /// only by Exit. done is recreated for each IDLE and is the handle OnCountChanged uses to end
    /// it early.
    /// </summary>
    class IdleClient : IDisposable
    {
        readonly string host;
        readonly string username;
        readonly string password;
        readonly SecureSocketOptions sslOptions;
        readonly int port;
        /// <summary>
        /// Its Count is the index the fetch starts at and the baseline OnCountChanged compares
        /// against. OnMessageExpunged removes entries at expunged indexes.
        /// </summary>
        readonly List<IMessageSummary> messages;
        readonly ImapClient client;
        CancellationTokenSource cancel;
        /// <summary>
        /// Non-null only while an IDLE command runs, hence the null-conditional cancel in
        /// OnCountChanged.
        /// </summary>
        CancellationTokenSource done;
        FetchRequest request;
        /// <summary>
        /// Set by OnCountChanged and cleared by IdleAsync after a fetch; this is how an event
        /// during IDLE turns into a fetch.
        /// </summary>
        bool messagesArrived;

        public IdleClient(string host, int port, SecureSocketOptions sslOptions, string username, string password)
        {
            // Raw protocol traffic is logged to standard error.
            client = new ImapClient(new ProtocolLogger(Console.OpenStandardError()));
            // UniqueId is requested so each summary carries the UID that GetMessage and AddFlags
            // use.
            request = new FetchRequest(MessageSummaryItems.Full | MessageSummaryItems.UniqueId);
            messages = new List<IMessageSummary>();
            // Created once and never replaced, so after Exit every later call that passes this
            // token ends at once.
            cancel = new CancellationTokenSource();

            this.sslOptions = sslOptions;
            this.username = username;
            this.password = password;
            this.host = host;
            this.port = port;
        }

        /// <summary>
        /// Restores a usable session step by step. It connects only if disconnected and logs in
        /// only if not authenticated, and the inbox is reopened read-write only together with a new
        /// login, which AddFlags and Expunge need. Failures other than cancellation are shown in a
        /// message box and swallowed, so callers carry on after them.
        /// </summary>
        async Task ReconnectAsync()
        {


            try
            {
                if (!client.IsConnected)
                    await client.ConnectAsync(host, port, sslOptions, cancel.Token);

                if (!client.IsAuthenticated)
                {
                    await client.AuthenticateAsync(username, password, cancel.Token);
                    await client.Inbox.OpenAsync(FolderAccess.ReadWrite, cancel.Token);
                }

            }
            // Closing cancels a connect or login, also inside the TLS handshake; the caller ends on it.
            catch (Exception) when (cancel.IsCancellationRequested)
            {
                throw;
            }
            catch (AuthenticationException)
            {
                MessageBox.Show("Fehler bei der Anmeldung am eigenen E-Mail-Postfach. \r\nÜberprüfen Sie Ihre Login Daten");
            }
            catch (TimeoutException t)
            {
                MessageBox.Show("Timeout \r\n\r\n\r\n" + t.ToString());
            }
            catch (System.Net.Sockets.SocketException )
            {
                MessageBox.Show("Die Verbindung zum eigenen E-Mail-Postfach wurde verweigert. \r\nÜberprüfen Sie die Einstellungen des hinterlegten E-Mail-Servers");
            }
            catch (Exception feh)
            {
                MessageBox.Show("Überprüfen Sie die hinterlegten EMail - Einstellungen \r\n\r\n\r\nMailFehler: " + feh.ToString());
            }
        }

        async Task FetchMessageSummariesAsync(bool print)
        {
            IMailFolder trash = client.GetFolder(SpecialFolder.Trash);
            int i = 0;

                while (true)
            {
                try
                {
                    // Fetches from the first uncached index to the end of the folder (-1 means the
                    // last message); i tracks the same position for messages without a UID.
                    int startIndex = messages.Count;

                    i = startIndex;

                    var fetched = client.Inbox.Fetch(startIndex, -1, request, cancel.Token);
                    foreach (var message in fetched)
                    {
                        try
                        {
                            MimeMessage messageF;
                            // A UID of 0 means none was reported, so the sequence index i is used
                            // instead.
                            if (message.UniqueId.Id != 0)
                            {
                                messageF = client.Inbox.GetMessage(message.UniqueId, default(CancellationToken), null);
                            }
                            else
                            {
                                messageF = client.Inbox.GetMessage(i, default(CancellationToken), null);
                            }
                            string filebetreff = Regex.Replace(messageF.Subject ?? "", @"[//:*?""<>|]", "");
                            if (!Directory.Exists(Environment.CurrentDirectory + "/tmp/eml/"))
                                Directory.CreateDirectory(Environment.CurrentDirectory + "/tmp/eml/");

                            // Sixteen digits down to hundredths of a second name both saved copies
                            // and the later _decrypt file, which ties the three together.
                            string timestamp = DateTime.Now.ToString("yyyyMMddHHmmssff");
                            messageF.WriteTo(Environment.CurrentDirectory + "/tmp/eml/" + timestamp + ".eml");
                            // archive/in is not created here, so it must exist, or WriteTo throws
                            // and the message ends in the general catch below.
                            messageF.WriteTo(Environment.CurrentDirectory + "/archive/in/" + timestamp + ".eml");

                            HeaderList headList = messageF.Headers;
                            string mailcert = "";
                            string mailadr = "";
                            foreach (var header in headList)
                            {
                                if (header.ToString().Contains("Autocrypt"))
                                {
                                    mailadr = header.Value;
                                    mailcert = header.Value;
                                    
                                    int start = mailcert.IndexOf("keydata=");
                                    mailcert = mailcert.Substring(start + 8).Trim();
                                    start = mailadr.IndexOf("addr=");
                                    mailadr = mailadr.Substring(start + 5);
                                    int end = mailadr.IndexOf(";");
                                    mailadr = mailadr.Substring(0, end);
                                }
                            }
                                // Line endings are made CRLF so the blank-line searches below can
                                // look for \r\n\r\n.
                                string inputData = Regex.Replace(messageF.Body.ToString(), "\r?\n", "\r\n");
                            // A PGP/MIME wrapper is recognised by this text. The block after the
                            // next blank line, up to the following blank line, is treated as
                            // Base64 and decoded as UTF-8; if any step throws, the body is
                            // restored unchanged.
                            if (inputData.Contains("OpenPGP encrypted message"))
                            {
                                string input_merk = inputData;
                                try
                                {
                                    int start = inputData.IndexOf("OpenPGP encrypted message");
                                    inputData = inputData.Substring(start);
                                    start = inputData.IndexOf("\r\n\r\n");
                                    inputData = inputData.Substring(start + 4);
                                    int end = inputData.IndexOf("\r\n\r\n");
                                    inputData = inputData.Substring(0, end);
                                    byte[] bytes = Convert.FromBase64String(inputData);
                                    inputData = Encoding.UTF8.GetString(bytes);
                                }
                                catch (Exception)
                                {
                                    inputData = input_merk;
                                }

                            }
                            string partcert = "";
                            // The lookup matches the whole From header string, not a bare address.
                            // With several rows the last zertifikat read wins, and with none
                            // partcert stays empty.
                            using (var connection1a = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                            {
                                connection1a.Open();
                                SQLiteCommand cmd2 = new SQLiteCommand("SELECT zertifikat FROM whitelist Where mfrom = @mfrom", connection1a);
                                cmd2.Parameters.AddWithValue("@mfrom", messageF.From?.ToString());
                                SQLiteDataReader dbreader2 = cmd2.ExecuteReader();

                                if (dbreader2.HasRows)
                                {
                                    while (dbreader2.Read())
                                    {
                                        partcert = dbreader2.GetString(dbreader2.GetOrdinal("zertifikat"));
                                    }
                                }
                                connection1a.Close();
                            }
                            string partcert_inh = "";
                            if (!partcert.Equals(""))
                            {
                                using (StreamReader sr = new StreamReader(Environment.CurrentDirectory + "/Certs/" + partcert))
                                {
                                    partcert_inh = sr.ReadToEnd();
                                }
                                byte[] MailBytes = Encoding.ASCII.GetBytes(partcert_inh);

                                // The stored certificate is dropped only when the helper reports a
                                // negative expiry and the mail brings its own Autocrypt key, so
                                // the block below replaces it.
                                if (CryptoHelper.GetExpirationDateFromAscFile(MailBytes) < 0 && !mailcert.Equals(""))
                                {
                                    partcert = "";
                                }
                            }

                                // An Autocrypt key is saved only when no certificate remains, the
                                // resulting file name stays directly inside Certs, and addr equals
                                // one of the From addresses, so a mail cannot store a key under
                                // another sender's address.
                                if (partcert.Equals("") && !mailadr.Equals("") && IsInCertsFolder("OpenPGP_" + mailadr + ".asc") && messageF.From != null && messageF.From.Mailboxes.Any(mb => string.Equals(mb.Address, mailadr, StringComparison.OrdinalIgnoreCase)))
                            {

                                // Overwrites any earlier file with an armored public key block
                                // around the raw keydata.
                                using (StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + "/Certs/OpenPGP_" + mailadr + ".asc"))
                                {
                                    sw.WriteLine("-----BEGIN PGP PUBLIC KEY BLOCK-----");
                                    sw.WriteLine();
                                    sw.WriteLine(mailcert);
                                    sw.WriteLine("-----END PGP PUBLIC KEY BLOCK-----");
                                }
                                using (var connection1a = new SQLiteConnection("Data Source=" + Form1.sqlite_pfad))
                                {
                                    connection1a.Open();
                                    SQLiteCommand cmd2 = new SQLiteCommand("UPDATE whitelist Set zertifikat = @zertifikat WHERE mfrom = @mfrom", connection1a);
                                    cmd2.Parameters.AddWithValue("@zertifikat", "OpenPGP_" + mailadr + ".asc");
                                    cmd2.Parameters.AddWithValue("@mfrom", messageF.From?.ToString());
                                    int rows = cmd2.ExecuteNonQuery();

                                    // No whitelist row matched this sender; the key file stays on
                                    // disk and the failure is logged.
                                    if (rows == 0)
                                    {
                                        using (StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + "\\log\\email.log", true))
                                        {
                                            sw.WriteLine(DateTime.Now.ToString() + " - Zertifikat von Benutzer '" + messageF.From.ToString() + "' konnte nicht hinzugefügt werden.");
                                        }
                                    }
                                }
                                partcert = "OpenPGP_" + mailadr + ".asc";
                            }
                            if (inputData.Contains("BEGIN PGP MESSAGE"))
                            {
                                // Cuts out the armored block. 26 is the 25-character end marker
                                // plus one, so an end index of 100 keeps 126 characters; the
                                // marker must be followed by at least one more character.
                                int start = inputData.IndexOf("-----BEGIN PGP MESSAGE-----");
                                inputData = inputData.Substring(start);
                                int end = inputData.IndexOf("-----END PGP MESSAGE-----");
                                inputData = inputData.Substring(0, end + 26);
                                string keyData = "";
                                string decrypt_subject = messageF.Subject ?? "";

                                bool decrypt = false;
                                bool dec_subject = false;
                                // Without a configured private key nothing is decrypted, and the
                                // armored text itself is written to the _decrypt file.
                                if (!Form1.pgpprivate.Equals(""))
                                {
                                    try
                                    {
                                        using (StreamReader sr = new StreamReader(Form1.pgpprivate))
                                        {
                                            keyData = sr.ReadToEnd();
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        MessageBox.Show("Das eigene private PGP Zertifikat konnte unter " + Form1.pgpprivate + " nicht gefunden wurden");
                                        // Leaves the foreach, so the rest of this batch is
                                        // skipped, and the break after the loop then ends the
                                        // retry loop as well.
                                        break;
                                    }

                                    byte[] keyBytes = Encoding.ASCII.GetBytes(keyData);
                                    string decrypted = CryptoHelper.DecryptPgpData(inputData, keyBytes, Form1.pgppassw, null);

                                    // When the decrypted content has its own headers, its Subject
                                    // line is used; that line must end in CRLF.
                                    if (decrypted.Contains("Subject:"))
                                    {
                                        decrypt_subject = decrypted;

                                        start = decrypt_subject.IndexOf("Subject:");
                                        decrypt_subject = decrypt_subject.Substring(start + 8).Trim();
                                        end = decrypt_subject.IndexOf("\r\n");
                                        decrypt_subject = decrypt_subject.Substring(0, end);
                                        dec_subject = true;
                                    }

                                    inputData = decrypted;
                                    decrypt = true;
                                }



                                // Writes a header-and-body text that MimeMessage.Load can read.
                                // The outer headers are prepended unless the decrypted content
                                // already supplies its own Subject.
                                using (StreamWriter sw = new StreamWriter(Environment.CurrentDirectory + "/tmp/eml/" + timestamp + "_decrypt.eml"))
                                {
                                    if (!decrypt || !dec_subject)
                                    {
                                        sw.WriteLine("Subject: " + decrypt_subject);
                                        sw.WriteLine("From: " + messageF.From.ToString());
                                        sw.WriteLine("To: " + messageF.To.ToString());
                                        sw.WriteLine("Message-ID: " + messageF.MessageId.ToString());
                                        sw.WriteLine("References: " + messageF.References.ToString());
                                    }

                                    sw.WriteLine(inputData);
                                }

                            }
                            try
                            {
                                // When this file exists and parses, the decrypted message replaces
                                // the original for sending; a parse failure keeps the original.
                                if (File.Exists(Environment.CurrentDirectory + "/tmp/eml/" + timestamp + "_decrypt.eml"))
                                    messageF = MimeMessage.Load(Environment.CurrentDirectory + "/tmp/eml/" + timestamp + "_decrypt.eml");
                            }
                            catch (Exception)
                            { }


                            // email.fail is read before sendMail runs, so it holds the value left
                            // by earlier processing; the original is flagged deleted only when it
                            // is false.
                            if (!email.fail)
                                client.Inbox.AddFlags(message.UniqueId, MessageFlags.Deleted, true);
                            // EXPUNGE removes every message flagged deleted in the inbox and can
                            // raise MessageExpunged and CountChanged while this loop runs.
                            client.Inbox.Expunge();
                            email.sendMail(messageF, timestamp);
                            i++;

                        }
                        catch (System.ArgumentNullException ane)
                        {
                            // i still advances so the index fallback stays aligned with the
                            // fetched list.
                            MessageBox.Show("Fehler beim auslesen der Mail: " + ane.ToString());
                            i++;
                        }
                        catch (Exception cc)
                        {
                            MessageBox.Show("Fehler beim auslesen oder versenden der Mail: " + cc.ToString());
                            i++;
                            // Skips the reset of email.fail below, so the flag carries over to the
                            // next message.
                            continue;
                        }

                        // Reached after a message completes or after an ArgumentNullException.
                        email.fail = false;
                    }
                    // The batch is done, or a key read failed; the retry loop ends.
                    break;
                }
                catch (ImapProtocolException)
                {
                    // After reconnecting, the loop fetches again from messages.Count.
                    await ReconnectAsync();
                }
                catch (IOException)
                {
                    await ReconnectAsync();
                }
            }
        }

        private static bool IsInCertsFolder(string fileName)
        {
            try
            {
                string certsDir = Path.GetFullPath(Path.Combine(Environment.CurrentDirectory, "Certs"));
                string fullPath = Path.GetFullPath(Path.Combine(certsDir, fileName));
                return string.Equals(Path.GetDirectoryName(fullPath), certsDir, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Waits once for server activity. It uses IDLE when the server advertises it and otherwise
        /// waits a minute and sends NOOP, which lets the server report count changes. Protocol and
        /// I/O errors trigger a reconnect and another wait, and cancellation propagates to the
        /// caller.
        /// </summary>
        async Task WaitForNewMessagesAsync()
        {
            while (true)
            {
                try
                {

                    if (client.Capabilities.HasFlag(ImapCapabilities.Idle))
                    {
                        // The timeout ends IDLE after seven minutes so it is reissued regularly;
                        // OnCountChanged can end it sooner.
                        done = new CancellationTokenSource(new TimeSpan(0, 7, 0));
                        try
                        {
                            await client.IdleAsync(done.Token, cancel.Token);
                        }
                        finally
                        {
                            // Cleared in finally so OnCountChanged never cancels a disposed
                            // source.
                            done.Dispose();
                            done = null;
                        }
                    }
                    else
                    {
                        await Task.Delay(new TimeSpan(0, 1, 0), cancel.Token);
                        await client.NoOpAsync(cancel.Token);
                    }
                    break;
                }
                catch (ImapProtocolException)
                {
                    await ReconnectAsync();
                }
                catch (IOException)
                {
                    await ReconnectAsync();
                }
            }
        }

        /// <summary>
        /// Repeats wait-then-fetch until cancel is requested. A cancellation surfacing from either
        /// call ends the loop.
        /// </summary>
        async Task IdleAsync()
        {
            do
            {
                try
                {
                    await WaitForNewMessagesAsync();

                    if (messagesArrived)
                    {
                        await FetchMessageSummariesAsync(true);
                        messagesArrived = false;
                    }
                }
                catch (OperationCanceledException)
                {
                    break;
                }
            } while (!cancel.IsCancellationRequested);
        }

        /// <summary>
        /// Handles the backlog first, then idles until Exit. Cancellation during the first connect
        /// or fetch disconnects and returns. An SslHandshakeException only gets here once cancel is
        /// set, because ReconnectAsync otherwise handles it with a message box.
        /// </summary>
        public async Task RunAsync()
        {
            try
            {
                await ReconnectAsync();
                await FetchMessageSummariesAsync(false);
            }
            catch (OperationCanceledException)
            {
                await client.DisconnectAsync(true);
                return;
            }
            catch (SslHandshakeException sslhe)
            {
                if (sslhe.InnerException != null)
                {
                    try
                    {
                        // The cast throws when the inner exception is of another type, which shows
                        // that error; either way the client is disconnected when an inner
                        // exception exists.
                        OperationCanceledException inner = (OperationCanceledException)sslhe.InnerException;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("Fehler beim typcast: " + ex.ToString());
                    }

                    await client.DisconnectAsync(true);
                }

                return;
            }
            var inbox = client.Inbox;
            // Handlers are attached only after the backlog is handled and are removed in reverse
            // order before disconnecting.
            inbox.CountChanged += OnCountChanged;
            inbox.MessageExpunged += OnMessageExpunged;
            inbox.MessageFlagsChanged += OnMessageFlagsChanged;

            await IdleAsync();

            inbox.MessageFlagsChanged -= OnMessageFlagsChanged;
            inbox.MessageExpunged -= OnMessageExpunged;
            inbox.CountChanged -= OnCountChanged;

            await client.DisconnectAsync(true);
        }

        void OnCountChanged(object sender, EventArgs e)
        {
            var folder = (ImapFolder)sender;

            // Example: the folder reports 3 and the cache holds 0, so 3 messages count as new. The
            // flag and the cancel of done end the current IDLE so IdleAsync fetches them.
            if (folder.Count > messages.Count)
            {
                var arrived = folder.Count - messages.Count;

                if (arrived > 1)
                    Console.WriteLine("/t{0} new messages have arrived.", arrived);
                else
                    Console.WriteLine("/t1 new message has arrived.");

                messagesArrived = true;

                done?.Cancel();
            }
        }

        void OnMessageExpunged(object sender, MessageEventArgs e)
        {
            // Removes the cached summary at the expunged index so later indexes keep matching
            // server sequence numbers; indexes beyond the cache are only logged.
            var folder = (ImapFolder)sender;

            if (e.Index < messages.Count)
            {
                var message = messages[e.Index];
                messages.RemoveAt(e.Index);
            }
            else
            {
                Console.WriteLine("{0}: message #{1} has been expunged.", folder, e.Index);
            }
        }

        void OnMessageFlagsChanged(object sender, MessageFlagsChangedEventArgs e)
        {
            var folder = (ImapFolder)sender;
            Console.WriteLine("{0}: flags have changed for message #{1} ({2}).", folder, e.Index, e.Flags);
        }

        /// <summary>
        /// Fires the shared token; whatever wait or fetch is running ends, and RunAsync then
        /// unhooks the handlers and disconnects.
        /// </summary>
        public void Exit()
        {
            cancel.Cancel();
        }

        /// <summary>
        /// done is not disposed here, since it is disposed after each IDLE.
        /// </summary>
        public void Dispose()
        {
            

            client.Dispose();
            cancel.Dispose();
        }
    }
}
