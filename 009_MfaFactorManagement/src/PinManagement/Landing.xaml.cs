/*
 * Entry page for PIN management. Cancel returns to the factor status page, and Proceed opens
 * Authenticate, which starts the proofed PIN unenroll as soon as it loads.
 */
using MfaFactorManagement.Common;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.PinManagement
{
    /// <summary>
    /// Interaction logic for Landing.xaml
    /// </summary>
    public partial class Landing : Page
    {
        private Navigator _navigator = new Navigator();

        public Landing()
        {
            InitializeComponent();
        }

        void Cancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _navigator.Navigate(new FactorStatus());
        }

        void Proceed_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            _navigator.Navigate(new Authenticate());
        }
    }
}
