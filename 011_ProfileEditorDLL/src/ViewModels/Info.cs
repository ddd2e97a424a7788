/*
 * Shows plugin information in a modal dialog and error messages in a message box. ShowInfo sets
 * the active window as the native owner and blocks until the dialog closes. ShowError runs on the
 * application dispatcher, turns off any modal busy state and then shows the error.
 */
using BraneVio.Controls;
using ProfileEditorDLL.Views;
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace ProfileEditorDLL.ViewModels
{
    internal class Info
    {
        [DllImport("user32.dll")]
        static extern IntPtr GetActiveWindow();

        // Show the plugin info
        internal static void ShowInfo(string info, string title) {
            try {
                PluginInfoViewModel viewModel = new PluginInfoViewModel(info, title);
                PluginInfoView view = new PluginInfoView() { DataContext = viewModel };
                var helper = new WindowInteropHelper(view);
                helper.Owner = GetActiveWindow();
                view.ShowDialog();

            }
            catch (Exception e) {
                // A failure while showing info goes straight to a message box, with a resource
                // text when the exception has no message.
                string error = !string.IsNullOrEmpty(e.Message) ? e.Message : Properties.Resources.UnknownError;
                MessageBoxView.Error(Properties.Resources.MessageBoxTitle, Properties.Resources.MessageBoxHeader, string.Format(Properties.Resources.HelpFailed, error));
            }
        }

        private static void InvokeInDispatcher(Action action) {
            // Dispatcher.Invoke is synchronous, so callers continue only after the delegate has
            // run.
            Application.Current.Dispatcher.Invoke(action);
        }

        // Show error message
        internal static void ShowError(string msg) {
            InvokeInDispatcher(delegate ()
            {
                // Turns the modal state off first; SaveProfile raises it while validating and
                // saving, and reports its errors through here.
                ViewModelEventAggregator.ShowModal(false, "");
                MessageBoxView.Error(Properties.Resources.MessageBoxTitle, Properties.Resources.MessageBoxHeader, msg);
            });
        }
    }
}
