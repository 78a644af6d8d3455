/*
 * Builds a throwaway CA and three office certificates by running the openssl command line in a
 * temporary folder. The CA is added to the CurrentUser Root store and removed again on Dispose.
 * Use replaces CryptoUtil's store with a fixed collection, so tests choose which certificates are
 * found. Tests must dispose an instance, or the CA stays in the store and the folder stays on
 * disk.
 */
using System.Diagnostics;
using System.Security.Cryptography.X509Certificates;
using CarePlanApp.util;

namespace CarePlanApp.Tests;

/// <summary>
/// A CA and office certificates made with openssl for one test: the CA is trusted in Mono's
/// CurrentUser Root store until Dispose, and CryptoUtil looks in a store of the given certificates.
/// </summary>
public sealed class TestCertificates : IDisposable
{
    public const string Office = "1234567890";
    /// <summary>
    /// A unique folder that is openssl's working directory, deleted with its contents on Dispose.
    /// </summary>
    private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    private readonly X509Certificate2 ca;

    public X509Certificate2 Valid { get; }
    public X509Certificate2 Expiring { get; }
    public X509Certificate2 Expired { get; }

    private sealed class Store(X509Certificate2Collection certificates) : CryptoUtil.IX509Store
    {
        public X509Certificate2Collection Certificates => certificates;
        public void Dispose() { }
    }

    private void OpenSsl(string arguments)
    {
        // Standard error becomes the assertion message. It is read to the end before WaitForExit
        // so a full pipe cannot stall the process.
        using var process = Process.Start(new ProcessStartInfo("openssl", arguments) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true })!;
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        Assert.True(process.ExitCode == 0, error);
    }

    private X509Certificate2 Issue(string name, int days)
    {
        // The subject carries UID=Office, the office ID each certificate is issued for.
        OpenSsl($"req -new -newkey rsa:2048 -nodes -keyout {name}.key -out {name}.csr -subj /C=JP/O=Test/OU=CarePlanJigyousho/UID={Office}/CN={name}");
        OpenSsl($"x509 -req -in {name}.csr -CA ca.pem -CAkey ca.key -CAcreateserial -out {name}.pem -days {days}");
        // The PKCS#12 is protected with password x, which the loader below uses, under SHA1/3DES
        // algorithms.
        OpenSsl($"pkcs12 -export -in {name}.pem -inkey {name}.key -out {name}.p12 -passout pass:x -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
        return new X509Certificate2(Path.Combine(dir, name + ".p12"), "x", X509KeyStorageFlags.Exportable);
    }

    public TestCertificates()
    {
        OpenSsl("req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 30 -subj /C=JP/O=Test/CN=TestRoot");
        ca = new X509Certificate2(Path.Combine(dir, "ca.pem"));
        using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            root.Open(OpenFlags.ReadWrite);
            root.Add(ca);
        }
        Valid = Issue("valid", 365);
        Expiring = Issue("expiring", 20);
        // With 0 days the end time equals the start time.
        Expired = Issue("expired", 0);
        Use(Valid, Expiring, Expired);
        // After the one-second wait, the zero-day certificate's end time lies in the past.
        Thread.Sleep(1000);
    }

    /// <summary>What CryptoUtil finds in the current user's store.</summary>
    public void Use(params X509Certificate2[] found) => CryptoUtil.X509Store = new Store(new X509Certificate2Collection(found));

    public void Dispose()
    {
        // Detaches the fixed store from CryptoUtil.
        CryptoUtil.X509Store = null!;
        using (var root = new X509Store(StoreName.Root, StoreLocation.CurrentUser))
        {
            root.Open(OpenFlags.ReadWrite);
            root.Remove(ca);
        }
        Directory.Delete(dir, true);
    }
}
