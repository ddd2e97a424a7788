/*
 * Confirms a finished AMT location enrollment; its button returns to the factor status page
 * through the navigation service of the frame hosting this page.
 */
using MfaFactorManagement.Common;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace MfaFactorManagement.AMTLocation
{
    /// <summary>
    /// Interaction logic for Success.xaml
    /// </summary>
    public partial class Success : Page
    {
        public Success()
        {
            InitializeComponent();
        }

        private void ReturnHome_Click(object sender, RoutedEventArgs e)
        {          
            NavigationService.Navigate(new FactorStatus());
        }
    }
}
