/*
 * Confirmation page shown after a successful enrollment; its return button uses the page's own
 * NavigationService to open a new FactorStatus page.
 */
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MfaFactorManagement.BluetoothEnroll
{
    /// <summary>
    /// Interaction logic for BTSuccessEnrollment.xaml
    /// </summary>
    public partial class BTSuccessEnrollment : Page
    {
        public BTSuccessEnrollment()
        {
            InitializeComponent();
        }

        private void ReturnHomeButton_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new FactorStatus());
        }      
    }
}
