/*
 * First page of Bluetooth enrollment, where the user picks Android or iPhone. The phone buttons
 * pass the choice to BTLandingViewModel, which works out the factor's security enrollment type.
 * Proceeding goes to BTDownload with the view model's model. If the type is Unknown, a FailurePage
 * with the iPhone-not-supported message is shown instead. When loaded, the page shows the optional
 * extra text and initializes its Actions control with the factor.
 */
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;

namespace MfaFactorManagement.BluetoothEnroll
{
	/// <summary>
	/// Interaction logic for BTLanding.xaml
	/// </summary>
	public partial class BTLanding : Page
    {
        #region Fields

        private string _additionalText;
        private BTLandingViewModel _viewModel;

		#endregion //Fields

		#region Constructors

		/// <summary>
		/// additionalLabelText defaults to the empty string, which leaves AuxiliaryText hidden; a
		/// null passed here throws when Page_Loaded reads its Length.
		/// </summary>
		public BTLanding(AFactor _factorModel, string additionalLabelText = "")
        {
            _additionalText = additionalLabelText;

            InitializeComponent();
            _viewModel = new BTLandingViewModel(_factorModel);
            DataContext = _viewModel;
        }

		#endregion // Constructors

		#region Event Handlers

		private void ProceedToBTPairing_Click(object sender, RoutedEventArgs e)
        {
            // Once a phone is chosen, Unknown only comes from the iPhone check finding neither
            // soft nor secure Bluetooth supported, so there is no enrollment path to offer.
            if(_viewModel.SecurityEnrollmentType == SecurityEnrollmentType.Unknown)
            {
                var failure = new FailurePage(FailurePage.EnrollmentStatus.Hidden);
                
                failure.Heading = Properties.Resources.BTLanding_Controls_PageFormatControl_Title_Text;
                failure.Description = Properties.Resources.BTLanding_iPhoneNotSupported_Error;
                this.NavigationService.Navigate(failure);
                return;
            }

            // Uses the page's own NavigationService, since this page does not derive from
            // BTBaseEnrollmentPage and has no Navigator.
            this.NavigationService.Navigate(new BTDownload(_viewModel.Model));
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if(_additionalText.Length != 0)
            {
                AuxiliaryText.Text = _additionalText;
                AuxiliaryText.Visibility = System.Windows.Visibility.Visible;
            }

            Actions.Initialize(_viewModel.Model.Factor);
        }
        #endregion // Event Handlers

        # region Private Methods
        private void AndroidClicked(object sender, RoutedEventArgs e)
        {
            // SetPhoneType is async void and returns before an iPhone check finishes; the view
            // model keeps Next disabled until it does.
            _viewModel.SetPhoneType(Model.BluetoothEnrollmentModel.DeviceType.Android);
        }

        private void iPhoneClicked(object sender, RoutedEventArgs e)
        {
            _viewModel.SetPhoneType(Model.BluetoothEnrollmentModel.DeviceType.iPhone);
        }
		#endregion Private Methods
	}
}
