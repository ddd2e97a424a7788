/*
 * Title-bar style control whose mouse handlers close or minimize whichever window hosts it, found
 * with Window.GetWindow.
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
            this.InitializeComponent();
        }

        public void CommandBinding_Executed_close(object sender, MouseButtonEventArgs e)
        {
            // The window is looked up on each click, so the control works in any window that hosts
            // it.
            Window parentWindow = Window.GetWindow(this);
            parentWindow.Close();
        }

        public void CommandBinding_Executed_min(object sender, MouseButtonEventArgs e)
        {
            Window parentWindow = Window.GetWindow(this);
            parentWindow.WindowState = WindowState.Minimized;
        }
    }
}
