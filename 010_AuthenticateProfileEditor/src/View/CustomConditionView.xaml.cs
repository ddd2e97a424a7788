/*
 * Dialog window that only chooses its owner and startup position when created. When a WPF
 * Application exists its main window, if any, becomes the owner; otherwise the calling thread's
 * active Win32 window, obtained through the user32 import, is attached as owner by handle, so
 * CenterOwner can center the dialog in both hosts.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace AuthenticateProfileEditor.View
{
    /// <summary>
    /// Interaction logic for CustomConditionView.xaml
    /// </summary>
    public partial class CustomConditionView : Window
    {
        public CustomConditionView()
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
                }
            }
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto, ExactSpelling = true)]
        private static extern IntPtr GetActiveWindow();
    }
}
