/*
 * Shows the landing page for managing an external factor, using text from the model, and branches
 * on the user's choice. Proceeding opens Authenticate with the same model, which starts the
 * unenrollment on load. Cancelling returns to factor status.
 */
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;

namespace MfaFactorManagement.ExternalFactorManagement
{
    /// <summary>
    /// Interaction logic for Landing.xaml
    /// </summary>
    public partial class Landing : Page
    {
        private readonly IExternalFactorModel _factorModel;

        private readonly Navigator _navigator = new Navigator();

        public Landing(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
            DataContext = new ExternalManagement_LandingViewModel(_factorModel);
            InitializeComponent();
        }

        private void Proceed_Click(object sender, RoutedEventArgs e)
        {
            // The unenroll attempt starts as soon as this page loads, so this click is the user's
            // only confirmation step.
            _navigator.Navigate(new Authenticate(_factorModel));
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            _navigator.Navigate(new FactorStatus());
        }
    }

    /// <summary>
    /// Properties call the model on every read and hold no copies of the text.
    /// </summary>
    public class ExternalManagement_LandingViewModel
    {
        private IExternalFactorModel _factorModel;

        #region Properties

        public string ExternalManagement_Title => _factorModel.EnrollmentManagementLandingTitle();
        public string ExternalManagement_Landing_Text => _factorModel.EnrollmentManagementLandingDescription();

        #endregion
        public ExternalManagement_LandingViewModel(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
        }
    }
}
