/*
 * Dialog window that picks its owner when created and refuses to close while its bound policy data
 * reports errors. Without a WPF Application, the calling thread's active Win32 window becomes the
 * owner through the user32 import, so CenterOwner works either way.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using AuthenticateProfileEditor.ViewModel;

namespace AuthenticateProfileEditor.View
{
    /// <summary>
    /// Interaction logic for ActionSettingsView.xaml
    /// </summary>
    public partial class ActionSettingsView : Window
    {
        public ActionSettingsView()
        {
            InitializeComponent();
            // No Application object means no MainWindow to own the dialog, so ownership is set at
            // the window-handle level instead.
            if (Application.Current == null)
            {
                WindowInteropHelper mainHwndSource = new WindowInteropHelper(this);
                mainHwndSource.Owner = GetActiveWindow();
            }
            else
            {
                Window mainWindow = null;
                mainWindow = Application.Current.MainWindow;
                if (mainWindow != null)
                {
                    Owner = mainWindow;
                }
            }
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // DataContext must be a PolicyInstanceViewModel; cancelling keeps the dialog open
            // until the errors are resolved.
            if (((PolicyInstanceViewModel) this.DataContext).PolicyDefinitionHasErrors())
            {
                e.Cancel = true;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetActiveWindow();
    }
}
