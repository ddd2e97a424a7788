using System;
using System.IO;
using System.Xml;
using DiscoveryTool;
using DiscoveryTool.DataAccess;
using DiscoveryTool.DataAccess.MeData;
using Xunit;

public class DiscoveryToolTests : IDisposable
{
    /// <summary>
    /// Brand and manufacturer joined by '|'. Scan splits them and SetHost sets them in the scan's
    /// domain.
    /// </summary>
    const string IntelCpu = "Test CPU|GenuineIntel";
    readonly string folder = TestSupport.NewFolder();
    readonly string previousPath = Environment.GetEnvironmentVariable("PATH");

    /// <summary>
    /// ':' joins PATH entries as on Unix, where these tests run under Mono.
    /// </summary>
    public DiscoveryToolTests()
    {
        // The ME tool stand-ins on PATH, as in the README's start command.
        Environment.SetEnvironmentVariable("PATH", Path.Combine(TestSupport.RepoRoot, "stubs", "MeTools") + ":" + previousPath);
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("PATH", previousPath);
        // Every Firmware call sets HECI_FIRMWARE, so it is cleared here rather than restored.
        Environment.SetEnvironmentVariable("HECI_FIRMWARE", null);
    }

    /// <summary>Points the driver and tool stand-ins at a firmware description.</summary>
    string Firmware(string description)
    {
        // A fresh file per call, so a later scan never reads an earlier description.
        string file = Path.Combine(folder, Guid.NewGuid() + ".txt");
        // Space-separated key=value pairs become one per line: "version=11.8.65.3590 svn=3" is
        // written as two lines.
        File.WriteAllText(file, description.Replace(' ', '\n'));
        Environment.SetEnvironmentVariable("HECI_FIRMWARE", file);
        return file;
    }

    /// <summary>
    /// Runs a scan in a new application domain, where VproData reads the host and the firmware
    /// afresh. Mono has no WMI, so the processor is set as WMI reports it on Windows.
    /// </summary>
    object Scan(string description, CrossAppDomainDelegate scan, string cpu = IntelCpu)
    {
        Firmware(description);
        // Sharing the current setup gives the new domain the same base directory, so it loads the
        // same assemblies.
        AppDomain domain = AppDomain.CreateDomain("scan", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            // Values cross into the domain through SetData and are read back there with GetData,
            // so they must be serializable. A string array is.
            domain.SetData("cpu", cpu.Split('|'));
            domain.SetData("folder", folder);
            domain.DoCallBack(scan);
            return domain.GetData("result");
        }
        finally
        {
            // Unloading drops the static state VproData and BizLogic built, so the next scan
            // starts from nothing.
            AppDomain.Unload(domain);
        }
    }

    static void SetHost()
    {
        string[] cpu = (string[])AppDomain.CurrentDomain.GetData("cpu");
        OsData.CpuBrandstring = cpu[0];
        OsData.CpuManufacturer = cpu[1];
    }

    static void RunProgram()
    {
        SetHost();
        var output = new StringWriter();
        // Console is redirected only inside the scan domain. The test domain's output is
        // untouched.
        Console.SetOut(output);
        // The folder argument is where the XML report is written.
        Program.Main(new[] { (string)AppDomain.CurrentDomain.GetData("folder") });
        AppDomain.CurrentDomain.SetData("result", output.ToString());
    }

    static void Assess()
    {
        SetHost();
        // The result reads "verdict platform errorCode", for example "NOTVULNERABLE ME 0".
        AppDomain.CurrentDomain.SetData("result", $"{BizLogic.AssessRisk()} {VproData.MeDriver.FwPlatformType} {VproData.MeDriver.errorCode}");
    }

    static void AssessAndReKey()
    {
        SetHost();
        // SetReKeyStatus goes by the verdict AssessRisk leaves behind, so AssessRisk must run
        // first.
        BizLogic.AssessRisk();
        BizLogic.SetReKeyStatus();
        AppDomain.CurrentDomain.SetData("result", BizLogic.reKeyStatus);
    }

    [Fact]
    public void Run_PatchedFirmwareNeedingReKey_PrintsVerdictAndWritesReport()
    {
        var output = (string)Scan("version=11.8.65.3590 svn=3 sku=lp rekey=needed", RunProgram);

        Assert.Contains("Version: 11.8.65.3590", output);
        Assert.Contains(Messages.MSG_PER_RESULT + " " + Messages.MSG_PATCHED, output);
        // No iCLS client is installed here, so the re-key check stops at the client's version.
        Assert.Contains(BizLogic.ReKeyStatusToString(BizLogic.ReKeyStatus.ICLS_SW_NOT_RUNNING), output);
        var report = new XmlDocument();
        // xUnit builds a new instance for each test, so this folder and its report belong to this
        // test alone.
        report.Load(Directory.GetFiles(folder, "SA-00086-Unknown-*.xml")[0]);
        Assert.Equal("11.8.65.3590", report.SelectSingleNode("//FW_Version").InnerText);
        Assert.Equal("3", report.SelectSingleNode("//SVN").InnerText);
        Assert.Equal("ME", report.SelectSingleNode("//Platform").InnerText);
        Assert.Equal("this system was patched and is not vulnerable", report.SelectSingleNode("//System_Risk").InnerText);
        Assert.Equal("True", report.SelectSingleNode("//Re-Key_needed").InnerText);
        Assert.Equal("1", report.SelectSingleNode("//REKEY_ERROR_value").InnerText);
    }

    [Fact]
    public void AssessRisk_FollowsPlatformVersionAndSvn()
    {
        // ME 11: SVN below 3 is vulnerable; other ME majors are not affected.
        Assert.Equal("DISCOVERY_VULNERABLE_NOT_PATCHED ME 100", Scan("version=11.0.25.3001 svn=2", Assess));
        Assert.Equal("DISCOVERY_VULNERABLE_PATCHED ME 101", Scan("version=11.8.65.3590 svn=3", Assess));
        Assert.Equal("NOTVULNERABLE ME 0", Scan("version=12.0.10.1127 svn=1", Assess));
        // TXE takes its SVN through MKHI.
        Assert.Equal("DISCOVERY_VULNERABLE_PATCHED TXE 101", Scan("version=3.0.80.1165 svn=3", Assess));
        // SPS 4.0 is fixed from hotfix 4, read from the driver or, without it, from spsinfowin64.
        Assert.Equal("DISCOVERY_VULNERABLE_NOT_PATCHED SPS 100", Scan("version=4.0.3.200 sku=sps", Assess));
        Assert.Equal("DISCOVERY_VULNERABLE_PATCHED SPS 101", Scan("version=4.0.4.340 sku=sps", Assess));
        Assert.Equal("DISCOVERY_VULNERABLE_NOT_PATCHED SPS 100", Scan("version=4.0.3.200 sku=sps driver=absent", Assess));
        // Without the driver on a non-SPS system no verdict is made: the platform reads None.
        Assert.Equal("HECI_NOT_INSTALLED None 10", Scan("version=11.0.25.3001 driver=absent", Assess));
        // The processor decides first.
        Assert.Equal("NOTVULNERABLE ME 0", Scan("version=11.0.25.3001 svn=2", Assess, "Test CPU|AuthenticAMD"));
        // An unrecognised manufacturer gives DISCOVERY_UNKNOWN even for firmware that would be
        // vulnerable.
        Assert.Equal("DISCOVERY_UNKNOWN ME 10", Scan("version=11.0.25.3001 svn=2", Assess, "Unknown|Unknown"));
    }

    [Fact]
    public void Versions_MapFirmwareBlocksAndSpsToolOutput()
    {
        var versions = new Versions();
        // Mapping shown by the next line: MajorHi 11 and Minor 8 come first, then HotFix 50 and
        // BuildNo 3425, giving 11.8.50.3425. MajorLo takes no part.
        versions.setOperational(new MkhiHeci.FW_VERSION_BLOCK { MajorHi = 11, MajorLo = 0, Minor = 8, BuildNo = 3425, HotFix = 50 });
        Assert.Equal(new Version(11, 8, 50, 3425), versions.OperationalFwVersion);
        Assert.False(versions.IsSPS);
        // A recovery block with major 4 makes the versions read as SPS.
        versions.setRecovery(new MkhiHeci.FW_VERSION_BLOCK { MajorHi = 4, MajorLo = 1, Minor = 0, BuildNo = 340, HotFix = 4 });
        Assert.True(versions.IsSPS);
        // GetAllVersions lists the recovery version before the operational one.
        Assert.Equal(new[] { new Version(4, 0, 4, 340), new Version(11, 8, 50, 3425) }, versions.GetAllVersions());

        Firmware("version=4.0.4.340 sku=sps");
        var info = new SPSInfo();
        // SPSInfo runs the tool found on PATH against the description HECI_FIRMWARE now names.
        Assert.True(info.Exec());
        Assert.Equal(new Version(4, 0, 4, 340), info.SPSFwVersions.RecoveryFwVersion);
        Firmware("version=11.8.50.3425 sku=corporate");
        info = new SPSInfo();
        Assert.False(info.Exec());
        // On non-SPS firmware, Exec fails and reports -3.
        Assert.Equal(-3, info.ErrorCode);
    }

    [Fact]
    public void ReKeyStatus_CheckedOnlyForPatchedSystems()
    {
        // An unpatched system gets NOT_RELEVANT even when the firmware says re-key is needed.
        Assert.Equal(BizLogic.ReKeyStatus.NOT_RELEVANT, Scan("version=11.0.25.3001 svn=2 rekey=needed", AssessAndReKey));
        Assert.Equal(BizLogic.ReKeyStatus.REKEY_SUCCESSFULL, Scan("version=11.8.65.3590 svn=3 rekey=done", AssessAndReKey));
        // SPT-LP platforms ask MEInfoWin first whether re-key is supported at all.
        Assert.Equal(BizLogic.ReKeyStatus.NOT_RELEVANT, Scan("version=11.8.65.3590 svn=3 sku=lp rekey=none", AssessAndReKey));

        // A successful re-key yields no message text.
        Assert.Equal("", BizLogic.ReKeyStatusToString(BizLogic.ReKeyStatus.REKEY_SUCCESSFULL));
        Assert.StartsWith("Service Intel(R) TPM Provisioning Service is not running.", BizLogic.ReKeyStatusToString(BizLogic.ReKeyStatus.TPM_SERVICE_NOT_RUNNING));
    }
}
