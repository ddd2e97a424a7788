using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using Xunit;

// Several tests change the current directory, which the programs use for their default files.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSupport
{
    public static string RepoRoot
    {
        get
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "Security.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            }
            return dir;
        }
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "security-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>Starts a process with these environment variables added; returns its exit code.</summary>
    public static int Start(string file, string arguments, out string output, params (string name, string value)[] environment)
    {
        var info = new ProcessStartInfo(file, arguments)
        {
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        foreach (var variable in environment)
        {
            info.EnvironmentVariables[variable.name] = variable.value;
        }
        using (Process process = Process.Start(info))
        {
            output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    public static string Run(string file, string arguments)
    {
        Assert.True(Start(file, arguments, out string output) == 0, file + " " + arguments + ": " + output);
        return output;
    }

    /// <summary>
    /// A self-signed certificate with its private key (RSA, or the openssl key spec newKey names),
    /// made by openssl in a form Mono imports; cert.p7b beside it holds the certificate alone (Mono
    /// does not export PKCS#7).
    /// </summary>
    public static X509Certificate2 MakeCertificate(string folder, string subject = "/CN=Test Admin", int days = 30, int bits = 2048, string newKey = null)
    {
        string key = Path.Combine(folder, "key.pem"), cert = Path.Combine(folder, "cert.pem"), pfx = Path.Combine(folder, "cert.pfx");
        Run("openssl", $"req -x509 -newkey {newKey ?? "rsa:" + bits} -nodes -keyout \"{key}\" -out \"{cert}\" -subj \"{subject}\" -days {days}");
        Run("openssl", $"pkcs12 -export -inkey \"{key}\" -in \"{cert}\" -out \"{pfx}\" -passout pass: -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1");
        Run("openssl", $"crl2pkcs7 -nocrl -certfile \"{cert}\" -outform DER -out \"{Path.Combine(folder, "cert.p7b")}\"");
        return new X509Certificate2(pfx, "", X509KeyStorageFlags.Exportable);
    }

    /// <summary>Starts the EPID certificate service stand-in on the port the tests' App.config names.</summary>
    public static IDisposable StartCertificateService(string certificateFolder)
    {
        Process service = Process.Start(new ProcessStartInfo("python3",
            $"\"{Path.Combine(RepoRoot, "stubs", "EpidCertificateService", "serve.py")}\" \"{certificateFolder}\" 8765")
        { UseShellExecute = false });
        for (int i = 0; i < 100; i++)
        {
            try
            {
                using (new TcpClient("127.0.0.1", 8765)) { return new Stopper(service); }
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        throw new TimeoutException("The certificate service did not start");
    }

    class Stopper : IDisposable
    {
        readonly Process process;
        public Stopper(Process process) { this.process = process; }
        public void Dispose() { process.Kill(); process.WaitForExit(); }
    }
}
