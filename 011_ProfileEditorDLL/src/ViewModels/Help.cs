/*
 * Opens plugin help. Links that are not files go to the system's default handler through
 * Process.Start. File links are checked for existence and shown in one shared help window, after
 * the help files are extracted from the executing assembly into a temp cache folder, which happens
 * on every call. The window is created once and owned by the active native window; later calls
 * reuse it by swapping its data context, and its Unloaded handler clears the reference. Any
 * failure is reported through Info.ShowError.
 */
using BraneVio.Controls;
using System;
using System.IO;
using ProfileEditorDLL.Views;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Interop;
using System.Windows;

namespace ProfileEditorDLL.ViewModels
{
    internal class Help
    {
        /// <summary>
        /// A fixed folder under the user's temp path, so each call extracts into the same place.
        /// </summary>
        private static string _HelpCacheFolder = Path.Combine(Path.GetTempPath(), "SCSProfileEditor\\Help");

        /// <summary>
        /// Shared across calls; null means no help window is open.
        /// </summary>
        static PluginHelpView helpWindow;
        private static object mutex = new object();

        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();
        // Show the plugin help
        internal static void ShowHelp(Uri link, string title) {
            try {
                BraneVio.Utils.ExtractHelpFiles(_HelpCacheFolder, Assembly.GetExecutingAssembly());

                if (!link.IsFile) {
                    System.Diagnostics.Process.Start(link.AbsoluteUri);
                }
                else {
                    // Throws for a missing local file, so the catch below shows the error instead
                    // of opening an empty window.
                    ValidateLink(link);
                    PluginHelpViewModel viewModel = new PluginHelpViewModel(link, title);

                    lock (mutex) {
                        if (helpWindow == null) {
                            helpWindow = new PluginHelpView() { DataContext = viewModel };
                            // Removing the handler before adding it keeps it attached exactly
                            // once.
                            helpWindow.Unloaded -= helpWindow_Unloaded;
                            helpWindow.Unloaded += helpWindow_Unloaded;
                            helpWindow.ShowInTaskbar = true;
                            WindowInteropHelper helper = new WindowInteropHelper(helpWindow);
                            // Makes the active window of this thread the native owner, so the help
                            // window stays tied to it.
                            helper.Owner = GetActiveWindow();
                            helpWindow.Show();
                        }
                        else {
                            // Clear content force binding reevaluation
                            helpWindow.DataContext = null;
                            helpWindow.DataContext = viewModel;
                            if (helpWindow.WindowState == WindowState.Minimized) {
                                helpWindow.WindowState = WindowState.Normal;
                            }
                            helpWindow.Activate();
                        }
                    }
                }
            }
            catch (Exception e) {
                string error = !string.IsNullOrEmpty(e.Message) ? e.Message : Properties.Resources.UnknownError;
                Info.ShowError(string.Format(Properties.Resources.HelpFailed, error));
            }
        }

        internal static void ValidateLink(Uri link) {
            // Only file links are checked, and File.Exists is given the text the Uri was built
            // from.
            if (link.IsFile && !File.Exists(link.OriginalString)) {
                throw new Exception(Properties.Resources.InvalidHelp);
            }
        }

        /// <summary>
        /// Clearing the reference lets the next ShowHelp build a fresh window.
        /// </summary>
        static void helpWindow_Unloaded(object sender, RoutedEventArgs e) {
            helpWindow = null;
        }
    }
}
