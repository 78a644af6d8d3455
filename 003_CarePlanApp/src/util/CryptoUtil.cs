/*
 * Signs a file's SHA-512 digest as an enveloped XML signature, decrypts streams whose AES key is
 * wrapped with a certificate's RSA key, and selects office certificates from a certificate store.
 * The public Sign hashes the stream into a small XML document, and the private overload appends
 * the signature element to its root. Decrypt reads two zero-terminated Base64 records (the wrapped
 * key, then the IV) before streaming the rest through AES. The certificate searches read the
 * replaceable X509Store property and check each candidate with BuildCertChain.
 */
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

using NLog;

namespace CarePlanApp.util
{
    public static class CryptoUtil
    {
        private static readonly ILogger log = NLogAdapter.GetCurrentClassLogger();

        /// <summary>
        /// Lets the searches read a certificate collection other than the user's store; the
        /// searches dispose it after use.
        /// </summary>
        public interface IX509Store : IDisposable
        {
            X509Certificate2Collection Certificates { get; }
        }
        public class DefaultX509Store : IX509Store
        {
            /// <summary>
            /// Built with only a location, so it refers to the current user's personal (My) store;
            /// the constructor opens it read-only.
            /// </summary>
            private X509Store _x509Store = new(StoreLocation.CurrentUser);

            public X509Certificate2Collection Certificates => _x509Store.Certificates;

            public DefaultX509Store()
            {
                _x509Store.Open(OpenFlags.ReadOnly);
            }
            public void Dispose()
            {
                _x509Store.Dispose();
            }
        }
        private class UTF8StringWriter : StringWriter
        {
            // デフォルトが UTF-16 なのでUTF-8 を返すように上書き
            public override Encoding Encoding { get { return Encoding.UTF8; } }
        }

        /// <summary>
        /// Store assigned through X509Store; while null, the default store is used.
        /// </summary>
        private static IX509Store? _x509Store;
        public static IX509Store X509Store
        {
            set
            {
                _x509Store = value;
            }
            // Without an assigned store, every read opens a new DefaultX509Store, which the caller
            // is expected to dispose.
            get
            {
                if (_x509Store != null)
                {
                    return _x509Store;
                }
                return new DefaultX509Store();
            }
        }

        /// <summary>
        /// Hashes the stream from its current position to the end and returns signed XML shaped as
        /// DOCUMENT &gt; FILE (Base64 digest) plus Signature. Only the digest is embedded, not the
        /// file bytes.
        /// </summary>
        public static string Sign(X509Certificate2 certificate, Stream file)
        {

            string xml;
            // Reports UTF-8 so the declaration written by WriteStartDocument names UTF-8 instead
            // of the StringWriter default.
            using (var textWriter = new UTF8StringWriter())
            {
                var stringWriterSettings = new XmlWriterSettings
                {
                    OmitXmlDeclaration = false,
                    Encoding = Encoding.UTF8
                };

                using (var writer = XmlWriter.Create(textWriter, stringWriterSettings))
                {
                    writer.WriteStartDocument();
                    // Line break after the declaration; PreserveWhitespace below keeps it when the
                    // text is reloaded, so the signed content matches the serialized output.
                    writer.WriteWhitespace("\r\n");
                    writer.WriteStartElement("DOCUMENT");
                    using (var sha = System.Security.Cryptography.SHA512.Create())
                    {
                        writer.WriteElementString("FILE", Convert.ToBase64String(sha.ComputeHash(file)));
                    }
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                xml = textWriter.ToString();
            }


            var doc = new XmlDocument
            {
                PreserveWhitespace = true
            };
            doc.LoadXml(xml);
            return Sign(certificate, doc);
        }
        /// <summary>
        /// Signs the whole document. The empty Uri references the entire document, and the
        /// enveloped transform removes the Signature element from the digest, so appending it
        /// afterwards leaves the signature valid.
        /// </summary>
        private static string Sign(X509Certificate2 certificate, XmlDocument xmlDoc)
        {
            var keyInfo = new KeyInfo();
            // WholeChain puts the signer and its chain certificates into KeyInfo so a verifier can
            // rebuild the chain.
            var keyInfoX509Data = new KeyInfoX509Data(certificate, X509IncludeOption.WholeChain);
            keyInfo.AddClause(keyInfoX509Data);

            var sg = new SignedXml(xmlDoc)
            {
                SigningKey = certificate.GetRSAPrivateKey(),
                KeyInfo = keyInfo,
                SignedInfo =
                {
                    CanonicalizationMethod = SignedXml.XmlDsigExcC14NWithCommentsTransformUrl,
                    SignatureMethod = SignedXml.XmlDsigRSASHA512Url,
                }
            };

            var reference = new Reference
            {
                DigestMethod = EncryptedXml.XmlEncSHA512Url,
                Uri = "",
            };
            var env = new XmlDsigEnvelopedSignatureTransform();
            reference.AddTransform(env);
            sg.AddReference(reference);
            sg.ComputeSignature();
            XmlElement signature = sg.GetXml();
            // Imported into this document and appended as the last child of the root element.
            xmlDoc.DocumentElement!.AppendChild(xmlDoc.ImportNode(signature, true));

            using var sw = new StringWriter();
            using (var xw = new XmlTextWriter(sw))
            {
                xmlDoc.WriteTo(xw);
            }
            return sw.ToString();
        }

        public static void Decrypt(X509Certificate2 certificate, Stream @in, Stream @out)
        {
            var key = certificate.GetRSAPrivateKey() ?? throw new Exception("not RSA certificate or without private key.");

            // The key record is read before the IV record from the same stream, so the order of
            // these ReadRecord calls fixes the stream format.
            var decryptedKey = key.Decrypt(ReadRecord(@in), RSAEncryptionPadding.Pkcs1);

            using var alg = Aes.Create().CreateDecryptor(decryptedKey, ReadRecord(@in));
            // Starts reading just after the second record's terminator, so everything after it is
            // treated as ciphertext.
            using var cryptoStream = new CryptoStream(@in, alg, CryptoStreamMode.Read);
            cryptoStream.CopyTo(@out);
        }

        /// <summary>
        /// Reads bytes up to a zero byte or end of stream and consumes the terminator. An empty
        /// record decodes to an empty array; non-Base64 content makes FromBase64String throw
        /// FormatException.
        /// </summary>
        private static byte[] ReadRecord(Stream @in)
        {
            var sb = new StringBuilder();
            int c;
            while ((c = @in.ReadByte()) >= 0)
            {
                if (c == 0)
                {
                    break;
                }
                sb.Append((char)c);
            }
            return Convert.FromBase64String(sb.ToString());
        }

        /// <summary>
        /// Keeps certificates that have a private key, are valid now (both bounds inclusive), name
        /// an accepted OU, carry office_number as the 10-character ID (case-sensitive), and build a
        /// chain. Results are sorted by serial number read as hex, largest first: "1F" (31) comes
        /// before "0A" (10).
        /// </summary>
        public static List<X509Certificate2> FindCertificates(string office_number)
        {
            // 有効期間開始日
            var now = DateTime.Now;
            // Needs text on both sides of ", OU=...,", so the OU cannot be the first or last part
            // of the subject.
            var subjectDNPattern = new Regex(
                    /// 識別名（DN：Distinguished Name）がCarePlanJigyousho（居宅）、またはKaigoJigyousho（介護保険施設等）で始まる
                    @".+, OU=(CarePlanJigyousho|KaigoJigyousho), .+");
            // Group 2 is the 10 letters or digits after the OID and is compared with
            // office_number. For "CN=x, OID.0.9.2342.19200300.100.1.1=AB12345678, O=y" it is
            // "AB12345678". Mono writes the same attribute as "UID=AB12345678".
            var subjectOIDPattern = new Regex(
                    /// OID.0.9.2342.19200300.100.1.1の値が入っている
                    @"((?:OID\.0\.9\.2342\.19200300\.100\.1\.1|UID)|.+, (?:OID\.0\.9\.2342\.19200300\.100\.1\.1|UID))=([0-9a-zA-Z]{10})(|, .+)");
            // The store is disposed when the method returns; ToList runs the query before that.
            using var store = X509Store;
            return (from X509Certificate2 cert in store.Certificates
                    where cert.HasPrivateKey   // 秘密鍵が利用できる
                     && 0 >= cert.NotBefore.CompareTo(now)     // 有効期間開始日が現在時刻よりも過去の日付
                    && cert.NotAfter.CompareTo(now) >= 0     // 有効期間終了日が現在時刻よりも未来の日付
                    && subjectDNPattern.IsMatch(cert.Subject)     // 識別名（DN：Distinguished Name）がCarePlanJigyousho（居宅）、またはKaigoJigyousho（介護保険施設等）で始まる
                    && subjectOIDPattern.IsMatch(cert.Subject)     // OID.0.9.2342.19200300.100.1.1の値が入っている
                    && subjectOIDPattern.Match(cert.Subject).Groups[2].Value.Equals(office_number) // 事業所等記号コードが一致する
                    && BuildCertChain(cert)
                    orderby BigInteger.Parse(cert.SerialNumber, System.Globalization.NumberStyles.HexNumber) descending
                    select cert).ToList();            // 有効期限が最新のものを返す
        }
        /// <summary>
        /// Same filters and ordering as FindCertificates without the NotBefore/NotAfter check, so
        /// expired or not-yet-valid certificates are also returned.
        /// </summary>
        public static List<X509Certificate2> FindCertificatesWithoutEffectiveDate(string office_number)
        {
            var subjectDNPattern = new Regex(
                    /// 識別名（DN：Distinguished Name）がCarePlanJigyousho（居宅）、またはKaigoJigyousho（介護保険施設等）で始まる
                    @".+, OU=(CarePlanJigyousho|KaigoJigyousho), .+");
            var subjectOIDPattern = new Regex(
                    /// OID.0.9.2342.19200300.100.1.1の値が入っている
                    @"((?:OID\.0\.9\.2342\.19200300\.100\.1\.1|UID)|.+, (?:OID\.0\.9\.2342\.19200300\.100\.1\.1|UID))=([0-9a-zA-Z]{10})(|, .+)");
            using var store = X509Store;
            return (from X509Certificate2 cert in store.Certificates
                    where cert.HasPrivateKey   // 秘密鍵が利用できる
                     && subjectDNPattern.IsMatch(cert.Subject)     // 識別名（DN：Distinguished Name）がCarePlanJigyousho（居宅）、またはKaigoJigyousho（介護保険施設等）で始まる
                     && subjectOIDPattern.IsMatch(cert.Subject)     // OID.0.9.2342.19200300.100.1.1の値が入っている
                     && subjectOIDPattern.Match(cert.Subject).Groups[2].Value.Equals(office_number) // 事業所等記号コードが一致する
                     && BuildCertChain(cert)
                    orderby BigInteger.Parse(cert.SerialNumber, System.Globalization.NumberStyles.HexNumber) descending
                    select cert).ToList();            // 有効期限が最新のものを返す
        }

        // 確認はルート証明書が信頼された状態のみ実施
        private static bool BuildCertChain(X509Certificate2 cert)
        {
            // Revocation is not checked. Build returns false when no chain to a trusted root
            // forms, and any exception is logged as a warning and counted as failure.
            try
            {

                var chain = new X509Chain()
                {
                    ChainPolicy = new X509ChainPolicy
                    {
                        RevocationMode = X509RevocationMode.NoCheck,
                    }
                };
                return chain.Build(cert);
            }
            catch (Exception e)
            {
                log.Warn(e.Message);
                return false;
            }
        }
    }
}
