using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using BraneVio.Models;
using BraneVio.Properties;
using Xunit;

public class BraneVioTests : IDisposable
{
    readonly string folder = TestSupport.NewFolder();
    // A compiled policy long enough for two-byte ASN.1 lengths.
    static readonly byte[] Policy = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// Signing goes through ncrypt.dll, which Mono lacks, so the policy is signed by 001's copy,
    /// which writes the same layout through the CSP.
    /// </summary>
    byte[] MakeSignedPolicy(X509Certificate2 cert)
    {
        return PolicyCompiler.SignPolicy.GetSignedPolicy(Policy, cert);
    }

    [Fact]
    public void SignedPolicyParsesAndItsAdminCertificateIsRead()
    {
        X509Certificate2 cert = TestSupport.MakeCertificate(folder);
        Assert.Equal(Policy, SignPolicy.ParseSignedPolicy(MakeSignedPolicy(cert)).ToArray());

        // The profile stores the admin certificate as a P7B and its thumbprint in Base64.
        X509Certificate2Collection certs = SignPolicy.GetP7BCertificates(Convert.ToBase64String(File.ReadAllBytes(Path.Combine(folder, "cert.p7b"))));
        Assert.Equal(cert.Thumbprint, certs.Cast<X509Certificate2>().Single().Thumbprint);
        Assert.Equal(cert.Thumbprint, SignPolicy.GetBase64ToHex(SignPolicy.GetHexToBase64(cert.Thumbprint)));
    }

    [Fact]
    public void ParseSignedPolicyRejectsBrokenPolicies()
    {
        byte[] signed = MakeSignedPolicy(TestSupport.MakeCertificate(folder));
        Func<byte[], bool, string> error = (bytes, validate) => Assert.Throws<Exception>(() => SignPolicy.ParseSignedPolicy(bytes, validate)).Message;

        byte[] tampered = (byte[])signed.Clone();
        tampered[tampered.Length - 1] ^= 1;
        Assert.Equal("Failed to verify policy signature", error(tampered, true));
        // Opening a saved profile skips the check.
        Assert.Equal(Policy, SignPolicy.ParseSignedPolicy(tampered, false).ToArray());

        byte[] version0 = (byte[])signed.Clone();
        version0[6] = 0; // 30 82 LL LL 02 01 [version]
        Assert.Equal("Invalid policy version", error(version0, false));
        Assert.Equal(Resources.EndOfPolicyReachedUnexpectedly, error(signed.Take(100).ToArray(), false));
        Assert.StartsWith("Unsupported  <asn.1> tag was found", error(new byte[] { 0x30, 0x03, 0x03, 0x01, 0x00 }, false));
        Assert.Equal("Invalid ASN.1 structure", error(new byte[] { 0x30, 0x00 }, false));
    }

    [Fact]
    public void CertificateAcceptanceRules()
    {
        X509Certificate2 cert = TestSupport.MakeCertificate(folder, "/O=Org/CN=Alice");
        var publicOnly = new CustomX509Certificate2(new X509Certificate2(cert.RawData));
        Assert.False(publicOnly.IsValid);
        Assert.Equal(Resources.Certificate_NotContain_PrivayeKey, publicOnly.Information);
        Assert.Equal("Alice", publicOnly.IssuedToDisplay);

        var weak = new CustomX509Certificate2(TestSupport.MakeCertificate(folder, bits: 1024));
        Assert.False(weak.IsValid);
        Assert.Equal(Resources.Certificate_Unsupported_Key_Size, weak.Information);
        // An ECC key, which PublicKey.Key does not decode, is an unsupported key too: the store's list is still built.
        var ecc = new CustomX509Certificate2(TestSupport.MakeCertificate(folder, newKey: "ec -pkeyopt ec_paramgen_curve:prime256v1"));
        Assert.False(ecc.IsValid);
        Assert.Equal(Resources.Certificate_Unsupported_Key_Size, ecc.Information);

        // A 2048-bit key with its private key passes both rules and goes on to open the key
        // through CNG (crypt32.dll), where Mono stops.
        Assert.Throws<DllNotFoundException>(() => new CustomX509Certificate2(cert));
    }
}
