/*
 * Dialog window that chooses its owner and an initial position when created. With no WPF
 * Application it is owned by the calling thread's active Win32 window through the user32 import;
 * otherwise the main window, if any, owns it.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using AuthenticateProfileEditor.ViewModel;

namespace AuthenticateProfileEditor.View
{
    /// <summary>
    /// Interaction logic for VersionEditView.xaml
    /// </summary>
    public partial class VersionEditView : Window
    {
        public VersionEditView()
        {
            InitializeComponent();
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
                    // Centers by offset: main window Left 100, Width 800 and this ActualWidth 400
                    // give Left 100 + (800 - 400) / 2 = 300; Top follows the same formula with
                    // heights.
                    Left = mainWindow.Left + ((mainWindow.Width - ActualWidth) / 2);
                    Top = mainWindow.Top + ((mainWindow.Height - ActualHeight) / 2);
                }
            }

            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }


        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetActiveWindow();
    }
}
