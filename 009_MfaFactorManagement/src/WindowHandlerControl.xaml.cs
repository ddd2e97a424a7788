/*
 * Code-behind for a title-bar control whose mouse handlers close or minimize the window that
 * contains it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MfaFactorManagement
{
    /// <summary>
    /// Interaction logic for WindowHandlerControl.xaml
    /// </summary>
    public partial class WindowHandlerControl : UserControl
    {

        public WindowHandlerControl()
        {
            InitializeComponent();
        }

        public void CommandBinding_Executed_close(object sender, MouseButtonEventArgs e)
        {
            // Window.GetWindow finds the window that hosts this control, so the control works in
            // any window.
            Window.GetWindow(this).Close();
        }

        public void CommandBinding_Executed_min(object sender, MouseButtonEventArgs e)
        {
            Window.GetWindow(this).WindowState = WindowState.Minimized;
        }
    }
}
