using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using AttestationUtility;
using AuthenticateProfileEditor.Helper;
using PolicyCompiler;
using Xunit;

public class AttestationUtilityTests : IDisposable
{
    /// <summary>
    /// Each test gets a new folder as the current directory, because the commands read and write
    /// default names such as Results.json and EpidFiles there.
    /// </summary>
    readonly string folder = TestSupport.NewFolder();
    /// <summary>
    /// The current directory is process-wide, so Dispose puts it back.
    /// </summary>
    readonly string previousDirectory = Environment.CurrentDirectory;
    /// <summary>
    /// The bytes 1 to 32. nonce.txt holds "1,2,...,32".
    /// </summary>
    static readonly byte[] Nonce = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
    /// <summary>
    /// Names the group certificate files "..._000000AB.cer" and "000000AB.crt" below.
    /// </summary>
    const int GroupId = 0xAB;

    public AttestationUtilityTests()
    {
        Environment.CurrentDirectory = folder;
        Directory.CreateDirectory("EpidFiles");
        File.WriteAllText("nonce.txt", string.Join(",", Nonce));
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = previousDirectory;
    }

    static uint Run(params string[] args)
    {
        return AttestationCommandHelper.Parse(args).Run();
    }

    static int HResult(AttestationStatus status)
    {
        // Run returns this HResult as a uint exit code, so failures are compared after a (uint)
        // cast.
        return (int)ErrorType.AttestationStatusToErrorType[status].HResult;
    }

    static void AssertFails(AttestationStatus status, Action action)
    {
        Assert.Equal(HResult(status), Assert.Throws<AttestationException>(action).HResult);
    }

    static byte[] Int(int value)
    {
        return TlvDictionary.convertToByteArray(value);
    }

    /// <summary>The attestation data the platform would answer with, in the native module's TLV layout.</summary>
    static void WriteAttestationData(string path, byte[] nonce, byte[] pubKeyHash = null, byte[] policyHash = null, int policyVersion = 0, int svn = 0)
    {
        var data = new TlvDictionary();
        data.AddToDictionary(TlvAttestationTags.Version, Int(1));
        data.AddToDictionary(TlvAttestationTags.Nonce, nonce);
        data.AddToDictionary(TlvAttestationTags.EpidGroupId, Int(GroupId));
        data.AddToDictionary(TlvAttestationTags.AppletId, Enumerable.Range(0, 16).Select(i => Convert.ToByte("FAA5DB69EB0545F0AD48079B456986EA".Substring(2 * i, 2), 16)).ToArray());
        data.AddToDictionary(TlvAttestationTags.PubKeyHash, pubKeyHash);
        data.AddToDictionary(TlvAttestationTags.PolicyHash, policyHash);
        data.AddToDictionary(TlvAttestationTags.PolicyVersion, Int(policyVersion));
        data.AddToDictionary(TlvAttestationTags.SVN, Int(svn));
        File.WriteAllBytes(path, data.Dictionary);
    }

    /// <summary>SHA-256 over the admin key's modulus and fixed exponent, as the platform records it.</summary>
    static byte[] PubKeyHash(X509Certificate2 cert)
    {
        byte[] modulus = ((RSA)cert.PublicKey.Key).ExportParameters(false).Modulus;
        var key = new TlvDictionary();
        key.AddToDictionary(31520, modulus);
        key.AddToDictionary(31521, new byte[] { 0, 1, 0, 1 });
        return SHA256.Create().ComputeHash(key.Dictionary);
    }

    [Fact]
    public void BuildRequest_SavesNonceAndRequestCarryingIt()
    {
        Assert.Equal(0u, Run("Build-Request", "/RequestFile", "req.bin"));

        byte[] nonce = AttestationCommandHelper.ReadNonce("nonce.txt");
        Assert.Equal(32, nonce.Length);
        var request = TlvDictionary.DeSerializeToTlvDictionaryWithTags(File.ReadAllBytes("req.bin"));
        Assert.Equal(nonce, request.Single(t => t.Tag == TlvAttestationTags.Nonce).Value);
        Assert.Equal(1, TlvDictionary.convertToInt(request.Single(t => t.Tag == TlvAttestationTags.Version).Value));
    }

    [Fact]
    public void VerifyResponse_WithPolicyFile_ChecksNonceAdminKeyAndPolicy()
    {
        X509Certificate2 cert = TestSupport.MakeCertificate(folder);
        // The policyVersion of 3 written into the attestation data below has to agree with this
        // compiled policy for "policyVersion: match".
        byte[] policy = TlvDictionary.TlvSerializer(31618, 4, Int(3));
        File.WriteAllText("policy.xml", "<Policy><AdministrativeCertificate format=\"p7b\">" + Convert.ToBase64String(File.ReadAllBytes("cert.p7b")) +
            "</AdministrativeCertificate><CompiledPolicy format=\"base64\" signed=\"true\">" + Convert.ToBase64String(SignPolicy.GetSignedPolicy(policy, cert)) +
            "</CompiledPolicy></Policy>");
        WriteAttestationData("AttestationData.bin", Nonce, PubKeyHash(cert), SHA256.Create().ComputeHash(policy), 3);
        // The group certificate is already present, so nothing is downloaded.
        File.WriteAllText("EpidFiles/ClientEpidGroupCert_000000AB.cer", "group certificate");

        Assert.Equal(0u, Run("Verify-Response", "/PolicyFile", "policy.xml", "/NonceFile", "nonce.txt"));

        string results = File.ReadAllText("Results.json");
        Assert.Contains("\"result\":\"verified\"", results);
        Assert.Contains("\"pubkeyHash\":\"match\",\"policyHash\":\"match\",\"policyVersion\":\"match\"", results);
    }

    [Fact]
    public void VerifyResponse_WithSpolAndCertFiles_FailsOnMismatchButWritesResults()
    {
        X509Certificate2 cert = TestSupport.MakeCertificate(folder);
        byte[] policy = TlvDictionary.TlvSerializer(31618, 4, Int(2));
        File.WriteAllBytes("policy.spol", SignPolicy.GetSignedPolicy(policy, cert));
        // A reversed nonce gives "mismatch", and svn 4 against /Svn 5 gives "too low". The key,
        // policy hash and version still match.
        WriteAttestationData("att.bin", Nonce.Reverse().ToArray(), PubKeyHash(cert), SHA256.Create().ComputeHash(policy), 2, 4);
        File.WriteAllText("certs.cer", "group certificate");
        Directory.CreateDirectory("epid");
        File.Copy("certs.cer", "epid/ClientEpidGroupCert_000000AB.cer");

        // The check fails with INVALID_DATA, yet the results file is still written.
        AssertFails(AttestationStatus.INVALID_DATA, () => Run("Verify-Response", "/SpolFile", "policy.spol", "/CertFile", "cert.p7b",
            "/AttestationFile", "att.bin", "/EpidFiles", "epid", "/NonceFile", "nonce.txt", "/Svn", "5", "/ResultsFile", "out.json"));

        string results = File.ReadAllText("out.json");
        Assert.Contains("\"nonce\":\"mismatch\",\"pubkeyHash\":\"match\",\"policyHash\":\"match\",\"policyVersion\":\"match\",\"svn\":\"too low\"", results);
    }

    /// <summary>Starts the certificate service with the certificate of group 000000AB only.</summary>
    static IDisposable ServeGroupCertificate()
    {
        string served = Directory.CreateDirectory("served").FullName;
        File.WriteAllText(Path.Combine(served, "000000AB.crt"), "group AB certificate");
        return TestSupport.StartCertificateService(served);
    }

    [Fact]
    public void VerifyResponse_DownloadsMissingGroupCertificateAndRetries()
    {
        // No group certificate is on disk and no policy is given, so only the download and retry
        // are exercised.
        WriteAttestationData("AttestationData.bin", Nonce);

        using (ServeGroupCertificate())
        {
            Assert.Equal(0u, Run("Verify-Response", "/NonceFile", "nonce.txt"));
        }

        Assert.Equal("group AB certificate", File.ReadAllText("EpidFiles/ClientEpidGroupCert_000000AB.cer"));
        Assert.Contains("\"groupCertificate\":\"found\"", File.ReadAllText("Results.json"));
    }

    [Fact]
    public void GetEpidCertificate_TakesGroupIdFromAttestationFileOrFlag()
    {
        WriteAttestationData("att.bin", Nonce);

        using (ServeGroupCertificate())
        {
            Assert.Equal(0u, Run("Get-Epid-Certificate", "/AttestationFile", "att.bin", "/ResultsFile", "group.cer"));
            // Group CD is not served. The failure comes back as the exit code rather than an
            // exception, and no file is written.
            Assert.Equal((uint)HResult(AttestationStatus.MISSING_GROUP_CERTIFICATE), Run("Get-Epid-Certificate", "/GroupID", "000000CD", "/ResultsFile", "cd.cer"));
        }

        Assert.Equal("group AB certificate", File.ReadAllText("group.cer"));
        Assert.False(File.Exists("cd.cer"));
    }

    [Fact]
    public void Parse_HelpRunsNothingAndBadCommandsFail()
    {
        // Help gives no command to run.
        Assert.Null(AttestationCommandHelper.Parse(new[] { "/?" }));
        AssertFails(AttestationStatus.INVALID_INPUT, () => AttestationCommandHelper.Parse(new string[0]));
        AssertFails(AttestationStatus.INVALID_INPUT, () => AttestationCommandHelper.Parse(new[] { "Sign-Request" }));
        AssertFails(AttestationStatus.INVALID_INPUT, () => AttestationCommandHelper.Parse(new[] { "Build-Request", "/RequestFile" }));
        AssertFails(AttestationStatus.INVALID_INPUT, () => AttestationCommandHelper.Parse(new[] { "Verify-Response", "/Svn", "-1" }));
        // Giving /PolicyFile together with /CertFile is rejected with INPUT_IS_NULL.
        AssertFails(AttestationStatus.INPUT_IS_NULL, () => AttestationCommandHelper.Parse(new[] { "Verify-Response", "/PolicyFile", "p.xml", "/CertFile", "c.p7b" }));
        // /GroupID and /AttestationFile exclude each other.
        AssertFails(AttestationStatus.INVALID_INPUT, () => AttestationCommandHelper.Parse(new[] { "Get-Epid-Certificate", "/GroupID", "000000AB", "/AttestationFile", "a.bin" }));
    }

    [Fact]
    public void InputFiles_MissingOrMalformed_FailWithTheirStatus()
    {
        // 300 does not fit in a byte, so the nonce file is rejected.
        File.WriteAllText("bad-nonce.txt", "1,2,300");
        File.WriteAllText("no-admin.xml", "<Policy><CompiledPolicy format=\"base64\" signed=\"true\">AA==</CompiledPolicy></Policy>");

        AssertFails(AttestationStatus.INPUT_IS_NULL, () => AttestationCommandHelper.ReadNonce("bad-nonce.txt"));
        AssertFails(AttestationStatus.INPUT_IS_NULL, () => AttestationCommandHelper.ReadBinaryFile("missing.spol"));
        AssertFails(AttestationStatus.INVALID_INPUT, () => AttestationCommandHelper.GetAdminCertFromXmlPolicy("no-admin.xml"));
        // These bytes are not a signed policy.
        AssertFails(AttestationStatus.INVALID_FORMAT, () => AttestationCommandHelper.ConvertSpolToPolicy(new byte[] { 0x30, 0x03, 0x02, 0x01, 0x01 }));
        // A missing attestation file or EpidFiles folder fails when the command runs, not when it
        // is parsed.
        AssertFails(AttestationStatus.INVALID_INPUT, () => Run("Verify-Response", "/AttestationFile", "missing.bin"));
        AssertFails(AttestationStatus.INVALID_INPUT, () => Run("Verify-Response", "/EpidFiles", "no-such-folder"));
    }
}
