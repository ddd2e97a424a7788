using System.IO;
using CppInterface;
using Xunit;

public class LoggingTests
{
    [Fact]
    public void WritesWhatItIsGivenWhileStarted()
    {
        string folder = TestSupport.NewFolder();
        string log = Path.Combine(folder, "FactorManagement.log"), rolled = Path.Combine(folder, "FactorManagement.$num.log");
        var logging = new Logging();
        // A message logged before Start is dropped, not held until the log starts.
        logging.Log("Test", Severity.INFO, "before start");
        logging.Start(log, rolled);
        // A plug-in's own Logging, never started, writes into the log its host started.
        new Logging().Log("BluetoothPairing", Severity.Error, "from a plug-in");
        logging.Log("FactorManagement", Severity.WARNING, "first run");
        logging.Stop();
        logging.Log("Test", Severity.INFO, "after stop");

        string text = File.ReadAllText(log);
        // Severity.Error is written as FAILURE.
        Assert.Contains("FAILURE BluetoothPairing: from a plug-in", text);
        Assert.Contains("WARNING FactorManagement: first run", text);
        Assert.DoesNotContain("before start", text);
        Assert.DoesNotContain("after stop", text);

        // Starting again over an existing log moves it to the rolled name with $num as 1, and
        // begins an empty log.
        logging.Start(log, rolled);
        logging.Stop();
        Assert.Contains("first run", File.ReadAllText(Path.Combine(folder, "FactorManagement.1.log")));
        Assert.Equal("", File.ReadAllText(log));
    }
}
