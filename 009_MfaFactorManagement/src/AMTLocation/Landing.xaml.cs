/*
 * Shows the AMT location intro page in one of two modes fixed at construction: in EnrollLanding
 * mode Proceed starts enrollment, and in any other mode it returns to the factor status page.
 */
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Common;

namespace MfaFactorManagement.AMTLocation
{
    /// <summary>
    /// Interaction logic for Landing.xaml
    /// </summary>
    public partial class Landing : Page
    {
        private PageType pageType;
        Navigator navigator = new Navigator();

        public Landing(PageType pageType)
        {
            this.pageType = pageType;
            InitializeComponent();

            // ShowInfo only changes the button label; the button's target is chosen in
            // Proceed_Click.
            if (pageType == PageType.ShowInfo)
            {
                Proceed.Content = Properties.Resources.AMTLocation_Ok;
            }
        }

        private void Proceed_Click(object sender, RoutedEventArgs e)
        {
            if(pageType == PageType.EnrollLanding)
            {
                navigator.Navigate(new Enrolling());
            }
            else
            {
                navigator.Navigate(new FactorStatus());
            }
        }
    }
}
