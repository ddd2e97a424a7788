/*
 * Confirmation page for an external factor that binds a landing view model to the given model. Its
 * buttons either move on to Authenticate, which starts unenrollment as soon as it loads, or return
 * to FactorStatus.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.ExternalFactorManagement
{
    /// <summary>
    /// Interaction logic for Landing.xaml
    /// </summary>
    public partial class Landing : Page
    {
        private readonly IExternalFactorModel _factorModel;
        private Navigator _navigator = new Navigator();

        public Landing(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
            this.DataContext = new ExternalManagement_LandingViewModel(_factorModel);
            this.InitializeComponent();
        }

        private void Proceed_Click(object sender, RoutedEventArgs e)
        {
            // The same model is passed on so Authenticate works against the same engine, and its
            // failure page can send the user back here.
            _navigator.Navigate(new Authenticate(_factorModel));
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _navigator.Navigate(new FactorStatus());
        }

    }
}
