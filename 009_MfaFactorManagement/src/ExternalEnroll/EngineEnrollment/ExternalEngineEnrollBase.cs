/*
 * Gives every enrollment page view model a shared way to open the Windows sign-in options settings
 * page.
 */
using MfaFactorManagement.Common;
using System.Diagnostics;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    class ExternalEngineEnrollBase : ViewModelBase
    {
        protected static void SignInOptionsLink()
        {
            // A hidden cmd.exe is started with redirected input, and the command is typed into it
            // rather than passed as an argument.
            var process = new Process
            {
                StartInfo =
                    {
                        FileName = "cmd.exe",
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        CreateNoWindow = true,
                        UseShellExecute = false
                    }
            };
            process.Start();
            // "start" hands the settings URI to the shell, so cmd does not wait for the Settings
            // app.
            process.StandardInput.WriteLine("start ms-settings:signinoptions");
            process.StandardInput.Flush();
            // Closing input gives cmd end of input, so it exits and WaitForExit can return.
            process.StandardInput.Close();
            process.WaitForExit();
        }
    }
}
