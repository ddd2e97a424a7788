using System.Windows;
using System.Windows.Navigation;
using System.Windows.Controls;
using Logger;
using MfaFactorManagement.Common;
using MfaFactorManagement.Messages;

namespace MfaFactorManagement.PinEnroll
{
    /// <summary>
    /// Interaction logic for Success.xaml
    /// </summary>
    public partial class Success : Page
    {
        public Success()
        {
            // Builds the controls declared in Success.xaml and wires ReturnHome_Click to
            // ReturnHomeButton, so the button does nothing if this call is removed.
            InitializeComponent();
        }

        /// <summary>
        /// Navigate to the status page
        /// </summary>
        private void ReturnHome_Click(object sender, RoutedEventArgs e)
        {
            // A new FactorStatus page is created on each click.
            NavigationService.Navigate(new FactorStatus());
        }
    }
}
