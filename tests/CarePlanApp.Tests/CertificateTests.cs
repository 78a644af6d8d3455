/*
 * Exercises the certificate paths of the native API against a throwaway database and test
 * certificates, both created in the fields and released in Dispose. The send test packs a
 * registered attachment into a zip, verifies the XML signature with the office certificate and
 * compares the signed FILE value with a SHA-512 hash of the zip bytes. The receive test builds a
 * zip shaped like a received one and wraps it with Encrypt. It then checks what B0010 registers,
 * and that a key not matching the office certificate is refused. The last test checks which
 * certificates are found for the office and what information is reported for each one.
 */
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Text.Json;
using System.Xml;
using CarePlanApp.common;
using CarePlanApp.util;
using CarePlanApp.web;
using CarePlanAppCommon.batch;

namespace CarePlanApp.Tests;

/// <summary>
/// Signing, decryption and certificate information with a test CA and office certificate.
/// </summary>
public sealed class CertificateTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own database and
    /// certificates.
    /// </summary>
    private readonly TestDatabase db = new();
    private readonly TestCertificates certificates = new();

    public CertificateTests()
    {
        UserInfo.Current = new UserInfo("user01", string.Empty);
    }

    public void Dispose()
    {
        // Disposed in the reverse order of creation: certificates first, then the database.
        certificates.Dispose();
        db.Dispose();
    }

    [Fact]
    public void SendPackageIsSignedWithTheOfficeCertificate()
    {
        var api = db.NativeAPI;
        BaseController.InvokeRequest("/AP_SEND_01", new WebRequest());
        // Clears earlier attachments so that the package holds only the one registered next; the
        // content is passed as Base64 of its bytes.
        api.B0048_添付ファイルクリア();
        api.B0033_添付ファイル登録("note.pdf", Convert.ToBase64String(Encoding.UTF8.GetBytes("note")));

        api.B0008_zip化_署名付与(TestCertificates.Office, "0987654321", "note.pdf", "メッセージ");
        // Reading Zipファイル hands the package over and leaves the property empty, as the next assert
        // shows, so the bytes are kept once in zip.
        var zip = api.Zipファイル;
        Assert.Empty(api.Zipファイル);
        using (var archive = new ZipArchive(new MemoryStream(zip)))
        {
            // Besides the attachment, the package carries send_detail_information.json. Names are
            // sorted ordinally so that entry order does not matter.
            Assert.Equal(new[] { "note.pdf", "send_detail_information.json" }, archive.Entries.Select(entry => entry.Name).OrderBy(name => name, StringComparer.Ordinal));
        }
        // a folder named with a trailing separator is packed with whole entry names
        var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "sub")).Parent!.FullName;
        File.WriteAllText(Path.Combine(folder, "sub", "a.txt"), "a");
        // Zip圧縮 returns the path of the zip it wrote. The subdirectory gets an entry of its own
        // (sub/) next to its file.
        using (var archive = ZipFile.OpenRead(AP_FC003.Zip圧縮(folder + Path.DirectorySeparatorChar)))
        {
            Assert.Equal(["sub/", "sub/a.txt"], archive.Entries.Select(entry => entry.FullName));
        }
        Directory.Delete(folder, true);

        // PreserveWhitespace keeps the exact text the signature was computed over, so the
        // signature still verifies.
        var document = new XmlDocument { PreserveWhitespace = true };
        document.LoadXml(api.電子署名);
        var signed = new SignedXml(document);
        signed.LoadXml((XmlElement)document.GetElementsByTagName("Signature")[0]!);
        // With verifySignatureOnly set to true, only the signature is checked against the first
        // certificate found for the office, not its chain.
        Assert.True(signed.CheckSignature(CryptoUtil.FindCertificates(TestCertificates.Office)[0], true));
        using var sha = SHA512.Create();
        // FILE holds the Base64 SHA-512 of the zip bytes, so the signature covers that exact
        // package.
        Assert.Equal(Convert.ToBase64String(sha.ComputeHash(zip)), document.GetElementsByTagName("FILE")[0]!.InnerText);

        // without a certificate of the sending office there is no signature
        var error = Assert.Throws<BatchError>(() => api.B0008_zip化_署名付与("9999999999", "0987654321", "note.pdf", ""));
        Assert.Equal("署名に使用する証明書が見つかりませんでした。", error.ErrorMessage);
    }

    [Fact]
    public void SentDraftIsWrittenWithItsAttachments()
    {
        db.NativeAPI.B0008_下書きデータ編集_添付ファイル削除("", "S1", "2026/12/01 10:00:00.000", "0987654321", "事業所B", "a.CSV,b.pdf", "メッセージ", "15", "訪問");
        Assert.Equal("S1|0987654321|事業所B|15", db.Scalar("SELECT RECEIVE_ID || '|' || SEND_TO_OFFICE_ID || '|' || SEND_TO_OFFICE_NAME || '|' || SEND_TO_SERVICE_CODE FROM SEND_DATA"));
        Assert.Equal("a.CSV,b.pdf", db.Scalar("SELECT GROUP_CONCAT(FILE_NAME) FROM (SELECT FILE_NAME FROM SEND_DATA_ITEM ORDER BY SEND_ITEM_ID)"));

        // editing the draft replaces its attachments
        var draft = db.Scalar("SELECT DRAFT_ID FROM SEND_DATA")!.ToString()!;
        db.NativeAPI.B0008_下書きデータ編集_添付ファイル削除(draft, "S1", "2026/12/01 10:00:00.000", "0987654321", "事業所B", "c.CSV", "", "15", "訪問");
        Assert.Equal("c.CSV", db.Scalar("SELECT GROUP_CONCAT(FILE_NAME) FROM SEND_DATA_ITEM"));
    }

    /// <summary>The record format CryptoUtil.Decrypt reads: RSA-encrypted AES key, IV, ciphertext.</summary>
    private static string Encrypt(RSA key, byte[] data)
    {
        // A fresh AES key and IV for each call. Aes.Create defaults to CBC with PKCS7 padding.
        using var aes = Aes.Create();
        var output = new MemoryStream();
        // A record is the ASCII Base64 text of its bytes followed by a zero byte, which marks
        // where the record ends.
        void Record(byte[] bytes)
        {
            var text = Encoding.ASCII.GetBytes(Convert.ToBase64String(bytes));
            output.Write(text, 0, text.Length);
            output.WriteByte(0);
        }
        // The AES key is wrapped with the RSA public key using PKCS#1 v1.5 padding, so only the
        // matching private key unwraps it.
        Record(key.Encrypt(aes.Key, RSAEncryptionPadding.Pkcs1));
        Record(aes.IV);
        var cipher = aes.CreateEncryptor().TransformFinalBlock(data, 0, data.Length);
        // The ciphertext follows raw with no terminator, and the whole stream is Base64-encoded
        // once more for the call.
        output.Write(cipher, 0, cipher.Length);
        return Convert.ToBase64String(output.ToArray());
    }

    /// <summary>
    /// Builds a zip shaped like a received one: a folder named by the receive ID holding
    /// receive_detail_information.json and the attachment. Only the bytes are returned; the
    /// temporary files are removed.
    /// </summary>
    private static byte[] ReceivedZip()
    {
        var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
        var folder = dir.CreateSubdirectory("R1");
        File.WriteAllText(Path.Combine(folder.FullName, "receive_detail_information.json"), JsonSerializer.Serialize(new
        {
            send_from_office_number = "0987654321",
            receive_date = "2026-12-01 10:00:00.000",
            messages = "よろしくお願いします",
            csv_version = "1.0",
            send_from_office_name = "事業所B",
            item_data = new[] { new { receive_item_id = "1", file_name = "note.pdf" } },
        }));
        File.WriteAllText(Path.Combine(folder.FullName, "note.pdf"), "note");
        // The zip is written beside the directory rather than inside it, so it is not packed into
        // itself. Without the base directory, entries start with R1/.
        var zip = dir.FullName + ".zip";
        ZipFile.CreateFromDirectory(dir.FullName, zip);
        var bytes = File.ReadAllBytes(zip);
        dir.Delete(true);
        File.Delete(zip);
        return bytes;
    }

    [Fact]
    public void ReceivedDataIsDecryptedWithTheOfficeKeyAndRegistered()
    {
        var zip = ReceivedZip();
        // Encrypted for the valid office certificate's public key, so that its private key can
        // unwrap the AES key.
        db.NativeAPI.B0010_データ復号_解凍_登録(Encrypt(certificates.Valid.GetRSAPublicKey()!, zip), TestCertificates.Office);
        // The JSON carries no receive ID; R1 comes from the top folder name in the zip.
        Assert.Equal("0987654321|事業所B|よろしくお願いします|1.0", db.Scalar("SELECT SEND_FROM_OFFICE_ID || '|' || SEND_FROM_OFFICE_NAME || '|' || MESSAGES || '|' || CSV_VERSION FROM RECEIVE_DATA WHERE RECEIVE_ID = 'R1'"));
        // The attachment is stored as a blob of its bytes under the receive ID and file name.
        Assert.Equal("note", Encoding.UTF8.GetString((byte[])db.Scalar("SELECT FILES FROM RECEIVE_ITEM_DATA WHERE RECEIVE_ID = 'R1' AND FILE_NAME = 'note.pdf'")!));

        using var otherKey = RSA.Create(2048);
        // An AES key wrapped for an unrelated RSA key cannot be unwrapped with the office key, and
        // B0010 reports ERR-0006-0007.
        var error = Assert.Throws<BatchError>(() => db.NativeAPI.B0010_データ復号_解凍_登録(Encrypt(otherKey, zip), TestCertificates.Office));
        Assert.Equal("ERR-0006-0007", error.Code);
    }

    [Fact]
    public void ExpiredCertificateIsNotUsedAndExpiryIsReportedAMonthAhead()
    {
        // Two of the three test certificates are found for the office, and the expired one is left
        // out. Both sides are sorted because the search order is not fixed.
        Assert.Equal(new[] { certificates.Valid.Thumbprint, certificates.Expiring.Thumbprint }.OrderBy(t => t),
            CryptoUtil.FindCertificates(TestCertificates.Office).Select(cert => cert.Thumbprint).OrderBy(t => t));

        // Makes the given certificate the one in use, then parses the JSON returned by 証明書情報取得.
        JsonElement Information(X509Certificate2 certificate)
        {
            certificates.Use(certificate);
            return JsonSerializer.Deserialize<JsonElement>(db.NativeAPI.証明書情報取得(TestCertificates.Office));
        }
        var expiring = Information(certificates.Expiring);
        // The yyyy/M/d format drops leading zeros in month and day. A certificate near its
        // NotAfter gets decision code 1.
        Assert.Equal((TestCertificates.Office, certificates.Expiring.NotAfter.ToString("yyyy/M/d"), "1"),
            (expiring.GetProperty("OFFICE_NUMBER").GetString(), expiring.GetProperty("EFFECTIVE_DATE").GetString(), expiring.GetProperty("EFFECTIVE_DATE_DECISION_CD").GetString()));
        // A certificate that is not close to expiry gets code 0.
        Assert.Equal("0", Information(certificates.Valid).GetProperty("EFFECTIVE_DATE_DECISION_CD").GetString());
        // an expired certificate's chain does not build, so nothing is reported for it
        Assert.Equal("-", Information(certificates.Expired).GetProperty("OFFICE_NUMBER").GetString());
    }
}
