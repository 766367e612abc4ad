/*
 * Wraps BouncyCastle OpenPGP for decrypting messages with a secret key ring, encrypting files to a
 * public key, inspecting public keys and checking clear-signed text. Decryption takes a byte
 * array, a string or a file, turns it into streams and passes it to the stream overload of
 * DecryptPgpData. That overload walks the packet sequence: encrypted data list, then optionally
 * compressed data, then an optional one-pass signature list, then literal data. Verification
 * rebuilds the signed text line by line, so its line helpers must keep the same canonical form
 * that signed the text: trailing whitespace dropped and lines joined by CRLF.
 */
using Org.BouncyCastle.Bcpg;
using Org.BouncyCastle.Bcpg.OpenPgp;
using Org.BouncyCastle.Security;
using System.IO.Compression;
using System.Text;

namespace misaLin
{
    class bcclass { }
    public static class CryptoHelper
    {
        /// <summary>
        /// Writes the text with the StreamWriter's default UTF-8 encoding. The writer is flushed
        /// but not disposed, so the MemoryStream stays open. Position is rewound to 0 so the caller
        /// reads from the start.
        /// </summary>
        public static Stream GetStream(string stringData)
        {
            MemoryStream stream = new();
            StreamWriter writer = new(stream);
            writer.Write(stringData);
            writer.Flush();
            stream.Position = 0;
            return stream;
        }
        /// <summary>
        /// Reads the whole file into memory, so armored or binary input are both accepted by the
        /// decoder stream downstream.
        /// </summary>
        public static string DecryptPgpDataFile(string inputFilePath, byte[] decryptKey, string password)
        {
            byte[] inputdata = File.ReadAllBytes(inputFilePath);
            return DecryptPgpBytes(inputdata, decryptKey, password);
        }
        public static string DecryptPgpData(string inputData, byte[] decryptKey, string password, Encoding encoding = null)
        {
            //The encoding needs to be the same used to encrypt. If there is no encoding specified it will be defaultet to UTF8.
            encoding ??= Encoding.UTF8;
            byte[] inputdata = encoding.GetBytes(inputData);
            return DecryptPgpBytes(inputdata, decryptKey, password);
        }

        /// <summary>
        /// Passes null for the public key stream, so decryption here relies only on the secret key
        /// ring. Both MemoryStreams are disposed once the decrypted string is built.
        /// </summary>
        public static string DecryptPgpBytes(byte[] inputData, byte[] keyData, string pass)
        {
            string returndata;
            using (MemoryStream stream = new(inputData))
            using (MemoryStream privateKey = new(keyData))
            {
                returndata = DecryptPgpData(stream, privateKey, pass, null);
            }
            return returndata;
        }
        /// <summary>
        /// Returns the decrypted literal text; returns a fixed message when no matching secret key
        /// exists, and an empty string after any exception (also setting email.fail and showing the
        /// exception in a message box).
        /// </summary>
        public static string DecryptPgpData(Stream inputStream, Stream privateKeyStream, string passPhrase, Stream publicKeyStream)
        {
            string outp;
            try
            {
                //Init the objects
                PgpObjectFactory pgpFactoryObject = new(PgpUtilities.GetDecoderStream(inputStream));
                // GetDecoderStream detects ASCII armor, so the key ring may be armored or binary.
                PgpSecretKeyRingBundle pgpSecretKeyRingBundle = new(PgpUtilities.GetDecoderStream(privateKeyStream));

                //Get the encrypted object from the gpg stream.
                PgpObject pgpEncryptedObj = pgpFactoryObject?.NextPgpObject();

                // An empty input stream yields a null object here.
                if (pgpEncryptedObj == null)
                {
                    PgpException pgpException = new("The PGP Object is null");
                    throw pgpException;
                }

                PgpEncryptedDataList pgpEncryptedDataList;
                // The first packet may be something other than the list (for example a marker
                // packet); in that case the next object is taken and cast, and a failed cast ends
                // in the catch block.
                if (pgpEncryptedObj is PgpEncryptedDataList pgpEncryptedList1)
                {
                    pgpEncryptedDataList = pgpEncryptedList1;
                }
                else
                {
                    pgpEncryptedDataList = (PgpEncryptedDataList)pgpFactoryObject.NextPgpObject();
                }

                if (pgpEncryptedDataList == null)
                {
                    PgpException pgpException = new("The PGP Encrypted Data is null");
                    throw pgpException;
                }

                //Get the private key. Normally there is only one.
                PgpPrivateKey pgpPrivateKey = null;
                PgpPublicKeyEncryptedData pgpPublicKeyEncryptedData = null;
                // Each recipient entry is cast to public-key encrypted data. The first entry whose
                // key id is found in the secret ring wins. If several recipients match, later ones
                // are never tried.
                foreach (PgpEncryptedData curPgpEncrypted in pgpEncryptedDataList.GetEncryptedDataObjects())
                {
                    var pgpTempPublicKey = (PgpPublicKeyEncryptedData)curPgpEncrypted;
                    pgpPrivateKey = FindSecretKey(pgpSecretKeyRingBundle, pgpTempPublicKey.KeyId, passPhrase.ToCharArray());

                    if (pgpPrivateKey != null)
                    {
                        pgpPublicKeyEncryptedData = pgpTempPublicKey;
                        break;
                    }
                }

                // No recipient key id was present in the secret ring. A line is appended to
                // log\email.log under the current directory. The returned message string looks
                // like ordinary output, so callers can only tell it apart by comparing text.
                if (pgpPrivateKey == null)
                {
                    using System.IO.StreamWriter sw = new(Environment.CurrentDirectory + "\\log\\email.log", true, Encoding.Default);
                    sw.WriteLine(DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss").Trim() + " - Inhalt konnte nicht entschlüsselt werden, da die E-Mail mit einem unbekannten Zertifikat verschlüsselt wurde");
                    return "Inhalt konnte nicht entschlüsselt werden";
                }

                PgpObjectFactory pgpFact = null;
                //Get the data stream.
                using (Stream clear = pgpPublicKeyEncryptedData.GetDataStream(pgpPrivateKey))
                {
                    // The decrypted stream holds the next packet layer: compressed data, literal
                    // data or a one-pass signature list.
                    pgpFact = new PgpObjectFactory(clear);

                    PgpObject message = pgpFact.NextPgpObject();
                    //If data contains compressed data, deflate it. Most of the gpgs compresses their data before sending it.
                    if (message is PgpCompressedData)
                    {
                        PgpCompressedData pgpCompressedData = (PgpCompressedData)message;
                        PgpObjectFactory pgpfactory = null;

                        using (Stream compDataStream = pgpCompressedData.GetDataStream())
                        {
                            pgpfactory = new PgpObjectFactory(compDataStream);
                            message = pgpfactory.NextPgpObject();
                            //If the first object is signature list, skip it and continue reading the next package.
                            if (message is PgpOnePassSignatureList)
                            {
                                message = pgpfactory.NextPgpObject();
                                PgpLiteralData Literal;
                                Literal = (PgpLiteralData)message;

                                using Stream unc = Literal.GetInputStream();
                                outp = GetString(unc);
                                // The integrity check is placed after GetString because the
                                // modification detection code can only be verified after the
                                // literal stream has been read to its end.
                                CheckIntegrity(pgpPublicKeyEncryptedData);

                            }
                            else //If it isnt, just continue with the content.
                            {
                                PgpLiteralData Literal;

                                Literal = (PgpLiteralData)message;
                                using Stream unc = Literal.GetInputStream();
                                outp = GetString(unc);
                                CheckIntegrity(pgpPublicKeyEncryptedData);
                            }
                        }
                    }
                    else
                    {
                        if (message is PgpLiteralData)  //Above explained. If data is not gziped.
                        {
                            PgpLiteralData pgpLiteralData = (PgpLiteralData)message;
                            using Stream unc = pgpLiteralData.GetInputStream();
                            outp = GetString(unc);
                            CheckIntegrity(pgpPublicKeyEncryptedData);
                        }
                        else  //Same as above
                        {
                            // Uncompressed signed message: skip the one-pass signature list and
                            // read the literal from the outer factory. Any other packet type is
                            // rejected below.
                            if (message is PgpOnePassSignatureList)
                            {
                                message = pgpFact.NextPgpObject();
                                PgpLiteralData Literal;
                                Literal = (PgpLiteralData)message;
                                using (Stream unc = Literal.GetInputStream())
                                {
                                    outp = GetString(unc);
                                    CheckIntegrity(pgpPublicKeyEncryptedData);
                                }
                                return outp;
                            }
                            PgpException pgpex = new("Message is not a simple encrypted file - type unknown.");
                            throw pgpex;
                        }
                    }

                }
                return outp;
            }
            catch (Exception Except)
            {
                email.fail = true;
                System.Windows.Forms.MessageBox.Show(Except.ToString());
                return "";
            }
        }
        /// <summary>
        /// Compresses the file with ZIP into a literal data packet in memory first, then encrypts
        /// those bytes with CAST5 to the first encryption-capable key. withIntegrityCheck adds a
        /// modification detection code, and armor controls ASCII armoring of the output.
        /// </summary>
        public static void EncryptPgpFile(string inputFilePath, string outputFilePath, byte[] publicKeyData, bool armor = true, bool withIntegrityCheck = true)
        {
            //read public key
            using (Stream publicKeyStream = new MemoryStream(publicKeyData))
            {
                PgpPublicKey encKey = ReadPublicKey(publicKeyStream);

                using MemoryStream bOut = new();
                PgpCompressedDataGenerator comData = new(CompressionAlgorithmTag.Zip);
                PgpUtilities.WriteFileToLiteralData(comData.Open(bOut), PgpLiteralData.Binary, new FileInfo(inputFilePath));
                // Closing the compressor finishes the compressed packet. bOut is complete only
                // after this, so ToArray must follow the Close.
                comData.Close();

                PgpEncryptedDataGenerator cPk = new(SymmetricKeyAlgorithmTag.Cast5, withIntegrityCheck, new SecureRandom());
                cPk.AddMethod(encKey);
                byte[] bytes = bOut.ToArray();

                using Stream outputStream = File.Create(outputFilePath);
                if (armor)
                {
                    using ArmoredOutputStream armoredOutputStream = new(outputStream);
                    // WriteStream disposes the encryption stream, which finishes the encrypted
                    // packet before the armored stream is disposed at the end of its using scope.
                    WriteStream(cPk.Open(armoredOutputStream, bytes.Length), ref bytes);
                }
                else
                {
                    WriteStream(cPk.Open(outputStream, bytes.Length), ref bytes);
                }
            }
        }
        /// <summary>
        /// Returns null when the key id is absent from the bundle. An exception from
        /// ExtractPrivateKey, such as one raised by a wrong passphrase, propagates to the caller's
        /// catch.
        /// </summary>
        private static PgpPrivateKey FindSecretKey(PgpSecretKeyRingBundle pgpSec, long keyId, char[] pass)
        {
            PgpSecretKey pgpSecKey = pgpSec.GetSecretKey(keyId);
            if (pgpSecKey == null)
            {
                return null;
            }
            return pgpSecKey.ExtractPrivateKey(pass);
        }
        /// <summary>
        /// Scans rings and keys in bundle order and returns the first key usable for encryption,
        /// which may be a subkey. It throws ArgumentException if there is none.
        /// </summary>
        private static PgpPublicKey ReadPublicKey(Stream inputStream)
        {
            inputStream = PgpUtilities.GetDecoderStream(inputStream);
            PgpPublicKeyRingBundle pgpPub = new(inputStream);

            foreach (PgpPublicKeyRing keyRing in pgpPub.GetKeyRings())
            {
                foreach (PgpPublicKey k in keyRing.GetPublicKeys())
                {
                    if (k.IsEncryptionKey)
                    {
                        return k;
                    }
                }
            }

            ArgumentException argEx = new("Can't find encryption key in key ring.");
            throw argEx;
        }

        /// <summary>
        /// Returns the algorithm name of the last key visited across all rings. If the bundle has
        /// no keys, it returns the empty string.
        /// </summary>
        public static string GetPublicAlgorythm(byte[] publicKeyData)
        {
            string algorythm = "";
            using (Stream publicKeyStream = new MemoryStream(publicKeyData))
            {
                Stream inputStream = PgpUtilities.GetDecoderStream(publicKeyStream);
                PgpPublicKeyRingBundle pgpPub = new(inputStream);
                foreach (PgpPublicKeyRing keyRing in pgpPub.GetKeyRings())
                {
                    foreach (PgpPublicKey k in keyRing.GetPublicKeys())
                    {
                        algorythm = k.Algorithm.ToString();
                    }
                }
            }

            return algorythm;
        }

        /// <summary>
        /// Looks only at the first key of the first ring and returns at once. It returns 0 when the
        /// key never expires, -1 when it has expired (DateTime.CompareTo yields -1, 0 or 1), and
        /// otherwise 1, not a number of days. Example: a key created two days ago with 86400 valid
        /// seconds expired a day ago, so CompareTo gives -1 and -1 is returned.
        /// </summary>
        public static int GetExpirationDateFromAscFile(byte[] publicKeyData)
        {
            try
            {
                using Stream publicKeyStream = new MemoryStream(publicKeyData);
                Stream inputStream = PgpUtilities.GetDecoderStream(publicKeyStream);
                PgpPublicKeyRingBundle pgpPub = new(inputStream);
                int ExpirationDaysLeft = 1;
                foreach (PgpPublicKeyRing keyRing in pgpPub.GetKeyRings())
                {
                    foreach (PgpPublicKey k in keyRing.GetPublicKeys())
                    {
                        //return a smaller number if PublicKey is expired. 
                        int validSec = Convert.ToInt32(k.GetValidSeconds());
                        DateTime expirationDate = k.CreationTime.AddSeconds(Convert.ToDouble(validSec));
                        int compareD = expirationDate.CompareTo(DateTime.Now);
                        if (validSec == 0)  //Expire never
                        {
                            ExpirationDaysLeft = validSec;
                        }
                        else if (compareD < 0)  //Already Expired
                        {
                            ExpirationDaysLeft = compareD;
                        }
                        else
                        {
                        }
                        return ExpirationDaysLeft;
                    }
                }
            }
            catch (Exception) { }

            // This line is reached for an empty bundle or after any exception in the try block.
            ArgumentException argEx = new("Can't find encryption key in key ring.");
            throw argEx;
        }
        private static string GetString(Stream inputStream)
        {
            string texteingabe;
            // UTF-8 is used unless a byte order mark says otherwise. leaveOpen is true, so the
            // caller's using statement closes the literal stream.
            using (StreamReader sr = new(inputStream, Encoding.UTF8, true, 1024, true))
            {
                texteingabe = sr.ReadToEnd();
            }
            return texteingabe;
        }
        private static void CheckIntegrity(PgpPublicKeyEncryptedData encryptedData)
        {
            // Messages without integrity protection pass unchecked. Only protected messages whose
            // MDC fails are rejected.
            if (encryptedData.IsIntegrityProtected() && !encryptedData.Verify())
            {
                throw new PgpException("Message failed integrity check.");
            }
        }
        /// <summary>
        /// Disposing the stream writes the final bytes of the packet, so the wrapped PGP stream
        /// must not be used after this call.
        /// </summary>
        private static void WriteStream(Stream inputStream,
                                ref byte[] dataBytes)
        {
            using (Stream outputStream = inputStream)
            {
                outputStream.Write(dataBytes, 0, dataBytes.Length);
            }
        }

        /// <summary>
        /// Verifies a clear-signed armored message against the first signature in it. Cleartext
        /// lines are collected with trailing whitespace removed and joined by Environment.NewLine.
        /// That text is then hashed line by line with CRLF between lines and no separator after the
        /// last line. The collected text is returned on success, and any failure throws.
        /// </summary>
        private static string VerifyFile(Stream inputStream, Stream keyIn)
        {
            ArmoredInputStream aIn = new(inputStream);
            MemoryStream output2 = new();
            MemoryStream bOut = new();

            //Get Lines
            int lookAhead = ReadInputLine(bOut, aIn);
            byte[] lineSep = LineSeparator;

            // IsClearText stays true while the armored reader is inside the cleartext section, so
            // the loop stops at the signature armor.
            if (lookAhead != -1 && aIn.IsClearText())
            {
                byte[] line = bOut.ToArray();
                output2.Write(line, 0, GetLengthWithoutSeparatorOrTrailingWhitespace(line));
                output2.Write(lineSep, 0, lineSep.Length);

                while (lookAhead != -1 && aIn.IsClearText())
                {
                    lookAhead = ReadInputLine(bOut, lookAhead, aIn);

                    line = bOut.ToArray();
                    output2.Write(line, 0, GetLengthWithoutSeparatorOrTrailingWhitespace(line));
                    output2.Write(lineSep, 0, lineSep.Length);
                }
            }
            else if (lookAhead != -1)
            {
                byte[] line = bOut.ToArray();
                output2.Write(line, 0, GetLengthWithoutSeparatorOrTrailingWhitespace(line));
                output2.Write(lineSep, 0, lineSep.Length);
            }

            output2.Flush();

            // Only the first signature is checked. A signer key that is missing from keyIn makes
            // verification fail.
            PgpPublicKeyRingBundle pgpRings = new(keyIn);

            PgpObjectFactory pgpFact = new(aIn);
            PgpSignatureList p3 = (PgpSignatureList)pgpFact.NextPgpObject();
            PgpSignature firstSig = p3[0];
            PgpPublicKey key = pgpRings.GetPublicKey(firstSig.KeyId);

            if (key == null)
            {
                throw new Exception("Can't verify the message signature.");
            }
            firstSig.InitVerify(key);
            output2.Seek(0, SeekOrigin.Begin);
            StreamReader emailtextreader = new(output2);
            string EmailContent = emailtextreader.ReadToEnd();

            output2.Seek(0, SeekOrigin.Begin);
            Stream aOut2 = output2;


            // Rehash example: collected text "a\r\nb\r\n" gives "a", then CRLF plus "b". The final
            // separator contributes nothing because lookAhead is -1 after "b".
            lookAhead = ReadInputLine(bOut, aOut2);

            ProcessLine(firstSig, bOut.ToArray());

            if (lookAhead != -1)
            {
                do
                {
                    lookAhead = ReadInputLine(bOut, lookAhead, aOut2);
                    firstSig.Update((byte)'\r');
                    firstSig.Update((byte)'\n');
                    ProcessLine(firstSig, bOut.ToArray());
                }
                while (lookAhead != -1);
            }

            aOut2.Close();
            if (firstSig.Verify())
            {
                return EmailContent;
            }
            else
            {
                throw new Exception("Can't verify the message signature.");
            }
        }

        /// <summary>
        /// Clears bOut and fills it with the next line, including its line ending. It returns the
        /// byte after that ending, or -1 when the stream ends first.
        /// </summary>
        private static int ReadInputLine(
            MemoryStream bOut,
            Stream fIn)
        {
            bOut.SetLength(0);
            int lookAhead = -1;
            int ch;

            while ((ch = fIn.ReadByte()) >= 0)
            {
                bOut.WriteByte((byte)ch);
                if ((char)ch is '\r' or '\n')
                {
                    lookAhead = ReadPassedEol(bOut, ch, fIn);
                    break;
                }
            }

            return lookAhead;
        }

        /// <summary>
        /// Treats CR followed by LF as one line ending by also consuming the LF. It returns the
        /// byte after the ending, or -1 at end of stream.
        /// </summary>
        private static int ReadPassedEol(
         MemoryStream bOut,
         int lastCh,
         Stream fIn)
        {
            int lookAhead = fIn.ReadByte();

            if (lastCh == '\r' && lookAhead == '\n')
            {
                bOut.WriteByte((byte)lookAhead);
                lookAhead = fIn.ReadByte();
            }

            return lookAhead;
        }
        /// <summary>
        /// Trailing spaces, tabs and line endings are excluded from the hash. An all-whitespace
        /// line adds nothing.
        /// </summary>
        private static void ProcessLine(
            PgpSignature sig,
            byte[] line)
        {
            int length = GetLengthWithoutWhiteSpace(line);
            if (length > 0)
            {
                sig.Update(line, 0, length);
            }
        }
        /// <summary>
        /// Updates the generator with the trimmed line but writes the full line, ending included,
        /// to the output.
        /// </summary>
        private static void ProcessLine(
            Stream aOut,
            PgpSignatureGenerator sGen,
            byte[] line)
        {
            int length = GetLengthWithoutWhiteSpace(line);
            if (length > 0)
            {
                sGen.Update(line, 0, length);
            }
            aOut.Write(line, 0, line.Length);
        }

        /// <summary>
        /// Example: "ab \r\n" gives 2. An empty or all-whitespace line gives 0.
        /// </summary>
        private static int GetLengthWithoutSeparatorOrTrailingWhitespace(
            byte[] line)
        {
            int end = line.Length - 1;

            while (end >= 0 && IsWhiteSpace(line[end]))
            {
                end--;
            }

            return end + 1;
        }

        private static bool IsLineEnding(byte b)
        {
            return b is (byte)'\r' or (byte)'\n';
        }

        private static int GetLengthWithoutWhiteSpace(byte[] line)
        {
            int end = line.Length - 1;

            while (end >= 0 && IsWhiteSpace(line[end]))
            {
                end--;
            }

            return end + 1;
        }

        private static bool IsWhiteSpace(byte b)
        {
            return IsLineEnding(b) || b is (byte)'\t' or (byte)' ';
        }

        /// <summary>
        /// Like the other ReadInputLine overload, but starts from a byte already read. lookAhead
        /// must not be -1 on entry, because it would be written to bOut as 0xFF.
        /// </summary>
        private static int ReadInputLine(
        MemoryStream bOut,
        int lookAhead,
        Stream fIn)
        {
            bOut.SetLength(0);

            int ch = lookAhead;

            do
            {
                bOut.WriteByte((byte)ch);
                if (ch is '\r' or '\n')
                {
                    lookAhead = ReadPassedEol(bOut, ch, fIn);
                    break;
                }
            }
            while ((ch = fIn.ReadByte()) >= 0);

            // The stream ended without a line ending, so there is no next byte to return.
            if (ch < 0)
            {
                lookAhead = -1;
            }

            return lookAhead;
        }

        /// <summary>
        /// Builds a new array on each access from the platform newline, which is CRLF on Windows.
        /// </summary>
        private static byte[] LineSeparator => Encoding.ASCII.GetBytes(Environment.NewLine);
    }
}
