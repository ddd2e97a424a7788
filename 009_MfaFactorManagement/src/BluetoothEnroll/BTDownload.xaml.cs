/*
 * Code-behind for the step that asks the user to install the phone app. It binds a
 * BTDownloadingViewModel built from the shared enrollment model, whose properties choose which
 * texts and store buttons show. Confirming the install moves on to BTPairing with the same model.
 * Cancelling goes through the base page's home confirmation, and the store buttons open the
 * matching store page.
 */
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement.BluetoothEnroll
{
	/// <summary>
	/// Interaction logic for BTDownload.xaml
	/// </summary>
	public partial class BTDownload : BTBaseEnrollmentPage
    {
        #region Fields

        private BTDownloadingViewModel _viewModel;

		#endregion //Fields

		#region Constructors

		public BTDownload(BluetoothEnrollmentModel model)
        {
			InitializeComponent();
            this._viewModel = new BTDownloadingViewModel(model);
            this.DataContext = this._viewModel;
        }

		#endregion // Constructors

		#region Event Handlers

		private void AppInstalledButton_Click(object sender, RoutedEventArgs e)
        {
            // Passes on the same model object, so the phone type and factor chosen earlier carry
            // into pairing.
            this.navigator.Navigate(new BTPairing(this._viewModel.Model));
        }

        private void CancelEnrollment_Click(object sender, RoutedEventArgs e)
        {
            // Goes through the base page's confirmation dialog rather than leaving directly.
            this.homeConfirmer.GoHome();
        }

		#endregion // Event Handlers
		protected override HomeButtonControl HomeButton
        {
            get
            {
                // The header control from the XAML supplies the home button that the base page
                // wires to its confirmer.
                return this.ThreeStepHeaderCtr.HomeButton;
            }
        }

		#region Event Handlers
		private void GoogleStore(object sender, RoutedEventArgs e)
        {
            // Its button shows only for Android, per GoogleStoreButtonVisibility.
            System.Diagnostics.Process.Start("https://play.google.com/store/apps/details?id=com.example.authenticator");
        }

        private void AppleStore(object sender, RoutedEventArgs e)
        {
            // Its button shows only for Secure enrollment on an iPhone, per
            // AppleStoreButtonVisibility.
            System.Diagnostics.Process.Start("https://itunes.apple.com/app/example-authenticator/id0000000000");
        }
        #endregion // Event Handlers
    }
}
