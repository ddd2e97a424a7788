/*
 * Runs the external spsinfowin64.exe tool, collects its standard output and uses a regular
 * expression to pull out the recovery and operational SPS firmware versions, which it stores in
 * SPSFwVersions. Exec returns success as a bool and leaves the failure reason in ErrorCode: -1 for
 * any exception, -2 when a captured version does not parse and -3 when the output does not match.
 */
using DiscoveryTool.DataAccess.MeData;
using System;
using System.Text.RegularExpressions;

namespace DiscoveryTool.DataAccess
{
    public class SPSInfo
    {
        private const string SPSINFO_FILENAME = "spsinfowin64.exe";
        private const int SPSINFO_TIMEOUT = 1500; // 1.5 seconds should be enough
        /// <summary>
        /// Group 1 captures the recovery version and group 2 the operational version, in the order
        /// they appear in the output.
        /// </summary>
        private string SPSINFO_VERSION = "SPS Image FW version\\: (.*) \\(Recovery\\), (.*) \\(Operational\\)";

        /// <summary>
        /// Exec never resets this on success, so after a successful run it keeps whatever value it
        /// had before.
        /// </summary>
        public int ErrorCode = -1;
        public bool isVersionValid;
        public Versions SPSFwVersions { get; private set; }


        public SPSInfo()
        {
            SPSFwVersions = new Versions();
        }

        public bool Exec()
        {
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo(SPSINFO_FILENAME);
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardError = true;
                startInfo.RedirectStandardOutput = true;
                process.StartInfo = startInfo;
                process.Start();

                // Synchronously read the standard output of the spawned process.
                String output = String.Empty;
                // Output is read to the end before waiting, so the child cannot stall on a full
                // pipe; lines are concatenated without separators.
                while (!process.StandardOutput.EndOfStream)
                {
                    output += process.StandardOutput.ReadLine();
                }

                // If the tool has not exited within SPSINFO_TIMEOUT after its output has closed,
                // it is killed.
                process.WaitForExit(SPSINFO_TIMEOUT);
                if (!process.HasExited)
                    process.Kill();
                process.Dispose();

                // Now parse output
                Regex CmdReg = new Regex(SPSINFO_VERSION);
                Match m = CmdReg.Match(output);
                // A failed Match has Length 0, so this branch runs only when the pattern was
                // found.
                if (m.Length > 1)
                {
                    // the output was parsed correctly
                    System.Version v;

                    if (System.Version.TryParse(m.Groups[1].Value, out v))
                    {
                        SPSFwVersions.RecoveryFwVersion = v;
                    }
                    else
                    {
                        isVersionValid = false;
                        ErrorCode = -2;
                        return false;
                    }

                    // Version.TryParse needs two to four dot-separated numbers, such as "1.2.3".
                    // If this one fails, the recovery version already stored stays in
                    // SPSFwVersions.
                    if (System.Version.TryParse(m.Groups[2].Value, out v))
                    {
                        SPSFwVersions.OperationalFwVersion = v;
                    }
                    else
                    {
                        isVersionValid = false;
                        ErrorCode = -2;
                        return false;
                    }
                    return true;
                }
                ErrorCode = -3;
                return false;
            }
            catch (Exception)
            {
                ErrorCode = -1;
                return false;
            }
        }
    }
}
