/*
 * Opens the compiled help file for the UI language from a culture folder beside the executing
 * assembly. English, Japanese, German, Spanish and French each pick their own folder, and any
 * other language falls back to the English one. The file is passed to explorer.exe under the
 * Windows directory. A missing file is logged and reported to the user in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Threading;
using System.Globalization;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement.Common
{
    class ShowHelp
    {
        public void helpClicked()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            string helpPath;
            // Compares only the two-letter language, so fr-CA and fr-FR both open the fr-FR copy,
            // and pt-BR gets the en-US copy.
            if (culture.TwoLetterISOLanguageName == "en")
            {
                helpPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\en-US\\JalviNia_Help.chm";
            }
            else if (culture.TwoLetterISOLanguageName == "ja")
            {
                helpPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\ja-JP\\JalviNia_Help.chm";
            }
            else if (culture.TwoLetterISOLanguageName == "de")
            {
                helpPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\de-DE\\JalviNia_Help.chm";
            }
            else if (culture.TwoLetterISOLanguageName == "es")
            {
                helpPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\es-ES\\JalviNia_Help.chm";
            }
            else if (culture.TwoLetterISOLanguageName == "fr")
            {
                helpPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\fr-FR\\JalviNia_Help.chm";
            }
            else
            {
                helpPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\en-US\\JalviNia_Help.chm";
            }

            if (File.Exists(helpPath))
            {
                Diagnostics.Log("Help", Diagnostics.Severity.INFO, "Loaded " + culture);

                ProcessStartInfo info = new ProcessStartInfo();
                info.CreateNoWindow = false;
                info.UseShellExecute = false;
                // Explorer is launched by a full path built from the windir environment variable,
                // with the help path as its only argument.
                info.FileName = System.IO.Path.Combine(Environment.GetEnvironmentVariable("windir"), "explorer.exe");
                info.WindowStyle = ProcessWindowStyle.Hidden;
                info.Arguments = helpPath;

                try
                {
                    // WaitForExit blocks the calling thread until that Explorer process ends; a
                    // failure to start is logged but not shown to the user.
                    using (Process p = Process.Start(info))
                    {
                        p.WaitForExit();
                    }
                }
                catch (Exception ex)
                {
                    Diagnostics.Log("Help", Diagnostics.Severity.FAILURE, "An error has occurred. " + ex.Message);
                }
            }
            else
            {
                Diagnostics.Log("Help", Diagnostics.Severity.FAILURE, "The help file is missing from");
                MessageBox.Show(Resources.MainWindow_HelpClick_The_help_file_is_missing_text);
            }
        }
    }
}
