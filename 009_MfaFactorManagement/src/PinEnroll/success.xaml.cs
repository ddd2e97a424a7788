using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using MfaFactorManagement.Common;

namespace MfaFactorManagement.PinEnroll
{
    /// <summary>
    /// Interaction logic for Success.xaml
    /// </summary>
    public partial class Success : Page
    {
        /// <summary>
        /// Initialize the Success page
        /// </summary>
        public Success()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Handler invoked when the return home button is clicked.
        /// Returns user to the list of factors they have.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void ReturnHome_Click(object sender, RoutedEventArgs e)
        {
            // A new FactorStatus page is built on every click and reached through this page's own
            // NavigationService, which exists only while the page is hosted.
            this.NavigationService.Navigate(new FactorStatus());
        }
    }
}
