/*
 * Dialog window that picks its owner when created and cancels closing while its bound factor
 * declaration reports errors.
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
    /// Interaction logic for FactorSettingsView.xaml
    /// </summary>
    public partial class FactorSettingsView : Window
    {
        public FactorSettingsView()
        {
            InitializeComponent();
            // Without a WPF Application there is no MainWindow, so the active Win32 window of the
            // calling thread is set as owner by handle and CenterOwner centers on it.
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
            // DataContext must be a FactorDeclarationViewModel; cancelling keeps the dialog open
            // until its errors are cleared.
            if (((FactorDeclarationViewModel) this.DataContext).FactorDeclarationHasErrors())
            {
                e.Cancel = true;
            }
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetActiveWindow();
    }
}
