/*
 * Lets XAML attach an ICommand to a WebBrowser's Navigating event. The property change callback
 * subscribes one shared static handler when a command is first set and unsubscribes it when the
 * command is cleared. On each navigation, the handler reads the current command back from the
 * browser and runs it with the event arguments. The command can therefore cancel the navigation.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace AuthenticateProfileEditor.View.Behaviors
{
    internal class NavigatingBehavior
    {
        /// <summary>
        /// Registered under the name "Navigating". Its change callback, OnNavigatingChanged,
        /// manages the event subscription.
        /// </summary>
        public static readonly DependencyProperty NavigatingCommand = DependencyProperty.RegisterAttached(
            "Navigating", typeof (ICommand),
            typeof (NavigatingBehavior), new PropertyMetadata(OnNavigatingChanged));

        // Getter section
        public static ICommand GetNavigating(WebBrowser wBrowser)
        {
            return (ICommand) wBrowser.GetValue(NavigatingCommand);
        }

        public static void SetNavigating(WebBrowser wBrowser, ICommand cmd)
        {
            wBrowser.SetValue(NavigatingCommand, cmd);
        }

        // static method to pass in the WebBrowser and ICommand from XAML
        public static void OnNavigatingChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            var wBrowser = sender as WebBrowser;
            if (wBrowser == null)
            {
                return;
            }

            // Only null-to-command and command-to-null changes touch the subscription. Swapping
            // one command for another keeps the existing handler, which reads whichever command is
            // stored at event time.
            if (e.OldValue == null && e.NewValue != null)
            {
                wBrowser.Navigating += executeCommand;
            }
            else if (e.OldValue != null && e.NewValue == null)
            {
                wBrowser.Navigating -= executeCommand;
            }
        }

        private static void executeCommand(object sender, NavigatingCancelEventArgs e)
        {
            // Reads the command stored now, not the one present when subscribing. The
            // NavigatingCancelEventArgs is passed as the command parameter, so setting its Cancel
            // stops the navigation.
            var cmd = (ICommand) ((UIElement) sender).GetValue(NavigatingCommand);
            if (cmd.CanExecute(e))
            {
                cmd.Execute(e);
            }
        }
    }
}
