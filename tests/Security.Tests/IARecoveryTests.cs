using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using IA_Recovery;
using IA_Recovery.Properties;
using Intel.Security;
using Xunit;

public class IARecoveryTests
{
    static readonly string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IA_Recovery.exe");

    /// <summary>Starts the tool as a user would, with the environment it reads; returns the exit code.</summary>
    static int Start(string arguments, out string output)
    {
        // ProgramFiles(x86) points at a new empty folder. MONO_IOMAP=all lets Windows-style paths
        // resolve under Mono.
        return TestSupport.Start("mono", "\"" + Exe + "\" " + arguments, out output,
            ("ProgramFiles(x86)", TestSupport.NewFolder()), ("MONO_IOMAP", "all"));
    }

    [Fact]
    public void Help_PrintsTheFlagsAfterTheSignatureCheck()
    {
        Assert.Equal(0, Start("/?", out string output));
        // The build here is not signed, which the check reports through Program.onError and goes on.
        Assert.Contains(Exe + " is not signed.", output);
        Assert.Contains("/CollectLogs  Collects all the JalviNia Client logs", output);
        Assert.DoesNotContain("Invalid syntax", output);
    }

    [Fact]
    public void SyntaxErrors_PrintTheHelpAndExit1_FlagsMatchInAnyCase()
    {
        Assert.Equal(1, Start("/Bogus", out string output));
        // The invalid-syntax message is followed directly by the help text, joined by a newline.
        Assert.Contains(Resources.InvalidSyntaxMessage + Environment.NewLine + Resources.HelpMessage, output);

        // Two flags at once are refused with a message of their own.
        Assert.Equal(1, Start("/Restart /ClearLogs", out output));
        Assert.Contains(Resources.InvalidSyntaxOneFlag + Environment.NewLine + Resources.HelpMessage, output);

        // A known flag in other case is taken (log collection, which stops under Mono), not refused.
        Start("/collectlogs", out output);
        Assert.DoesNotContain("Invalid syntax", output);
    }

    [Fact]
    public void FormatStrings_TakeTheArgumentsTheirCallersPass()
    {
        // Program passes the version; LogRetriever.WriteEventRecordsToFile passes the rest.
        var callers = new[]
        {
            Tuple.Create(Resources.EntranceMessage, 1),
            Tuple.Create(Resources.SourceStart, 1),
            Tuple.Create(Resources.EventlogLine, 3),
            Tuple.Create(Resources.OperationLogFormat, 2),
        };
        foreach (var caller in callers)
        {
            // One placeholder per argument the caller passes. For EventlogLine that is "<0>",
            // "<1>" and "<2>", and each must appear in the text. A string that drops one fails the
            // check; one that asks for a higher index makes string.Format throw.
            string[] arguments = Enumerable.Range(0, caller.Item2).Select(i => "<" + i + ">").ToArray();
            string text = string.Format(caller.Item1, arguments);
            Assert.All(arguments, argument => Assert.Contains(argument, text));
        }
    }

    [Fact]
    public void CollectLogs_ZipsTheRecoveryAndInternalLogs()
    {
        // RetrieveAllLogs stops under Mono on WindowsIdentity.Owner; these are its steps that run here, in its order.
        var retriever = new LogRetriever("Restarting... test\n");
        foreach (string step in new[] { "RecoveryLog", "CreateInternalLog", "ZipFolderAndDelete" })
        {
            // The steps are private and are found by name, so renaming one breaks this test.
            typeof(LogRetriever).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(retriever, null);
        }

        string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
        // The working folder is removed once zipped; only the zip is left.
        Assert.False(Directory.Exists(Path.Combine(baseDirectory, "IA_Logs_")));
        // Single fails if another zip matching the name is already in the folder. The finally
        // below deletes this one.
        string zip = Directory.GetFiles(baseDirectory, "IA_Logs__" + Environment.MachineName + "_*.zip").Single();
        try
        {
            using (ZipArchive archive = ZipFile.OpenRead(zip))
            {
                Assert.Equal("Restarting... test\n", new StreamReader(archive.GetEntry("RecoveryLog.log").Open()).ReadToEnd());
                // Windows Installer (the msi.dll stand-in) knows no installed client.
                Assert.Contains("JalviNia installed version: IA Client not installed.", new StreamReader(archive.GetEntry("InternalLog.log").Open()).ReadToEnd());
            }
            // A collector that fails is reported to the caller.
            Assert.Throws<AggregateException>(() => retriever.RunAsyncMethod(() => throw new IOException("event log not written"), "CreateEventLog"));
        }
        finally
        {
            File.Delete(zip);
        }
    }

    [Fact]
    public void Restart_ReinstallsTheAppletsThatTheHostCouldRemove()
    {
        // The applet host stand-in's store: one applet installed, one held by an open session.
        string store = TestSupport.NewFolder();
        File.WriteAllText(Path.Combine(store, "FAA5DB69EB0545F0AD48079B456986EA.dalp"), "applet");
        File.WriteAllText(Path.Combine(store, "FAA5DB69EB0545F0AD48079B456986EA.installed"), "");
        File.WriteAllText(Path.Combine(store, "6B68CCE256EC4B18984ED8D39B78758F.installed"), "");
        File.WriteAllText(Path.Combine(store, "6B68CCE256EC4B18984ED8D39B78758F.sessions"), "1");
        // JHI_REPOSITORY points the applet host at this folder. It is cleared in finally so other
        // tests see no store.
        Environment.SetEnvironmentVariable("JHI_REPOSITORY", store);
        try
        {
            new Restarter().Restart();
        }
        finally
        {
            Environment.SetEnvironmentVariable("JHI_REPOSITORY", null);
        }

        Assert.Contains("Authenticate Applet...\nUninstall succeeded.\nInstall succeeded.\n", Restarter.Log);
        Assert.Contains("PTD Factor Applet has zombie session.", Restarter.Log);
        Assert.Contains("Uninstall failed: the applet has an open session.\n\nNon-Exportable IPT PKI Applet...\nUninstall failed: the applet is not installed.\n", Restarter.Log);
        // The applet whose .dalp file was present is installed again, so its .installed marker
        // exists after the restart.
        Assert.True(File.Exists(Path.Combine(store, "FAA5DB69EB0545F0AD48079B456986EA.installed")));
    }

    [Fact]
    public void SafeCode_ReportsEachFailedFileThroughOnError()
    {
        string folder = TestSupport.NewFolder();
        string missing = Path.Combine(folder, "missing.exe"), plain = Path.Combine(folder, "plain.exe");
        File.WriteAllText(plain, "not a program");
        var errors = new List<string>();
        Action<string, string> onError = (message, caption) => errors.Add(caption + ": " + message);

        // The tool's own assembly is checked first, then each listed file in order. Every failure
        // is reported, not just the first.
        Assert.False(SafeCode.TestSafeCode(new List<string> { missing, plain }, onError, false, false));
        Assert.Equal(new[]
        {
            "Code signature check: " + typeof(SafeCode).Assembly.Location + " is not signed.",
            "Code signature check: " + missing + " was not found.",
            "Code signature check: " + plain + " is not signed.",
        }, errors);

        // Unsigned files may pass, but a .NET helper must still be an assembly.
        errors.Clear();
        Assert.True(SafeCode.TestAnyProcess(plain, onError, true, false));
        // With the same flags, TestAnyProcess passes the unsigned file but TestDotNetHelperProcess
        // refuses it.
        Assert.False(SafeCode.TestDotNetHelperProcess(plain, onError, true, false));
        Assert.Equal(new[] { "Code signature check: " + plain + " is not a .NET assembly of the publisher of this tool." }, errors);
    }
}
