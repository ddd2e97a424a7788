/*
 * Shows a short confirmation after a successful Bluetooth unenroll, then returns to the Bluetooth
 * landing page on its own. Page_Loaded sets up the home and exit confirmers, then starts a
 * 2-second delay that ends with navigation to BTLanding for the same factor. Page_Unloaded
 * disposes the exit confirmer.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.BluetoothEnroll;
using MfaFactorManagement.Properties;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace MfaFactorManagement.BluetoothManagement
{
    /// <summary>
    /// Interaction logic for AuthenticationSuccessful.xaml
    /// </summary>
    public partial class AuthenticationSuccessful : Page
    {
        public AuthenticationSuccessful(AFactor AFactor)
        {
            InitializeComponent();
            navigator = new Navigator();
            factor = AFactor;
        }

        Navigator navigator;
        /// <summary>
        /// Plain HomeConfirmer and ExitConfirmer here, not the Ptd variants that Authenticate uses.
        /// </summary>
        HomeConfirmer homeConfirmer;
        ExitConfirmer exitConfirmer;

        AFactor factor;

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            CancelDialog CancelConfirmation = new CancelDialog(Properties.Resources.BTManagement_Cancel_Title, Properties.Resources.BTManagement_Cancel_Text, Properties.Resources.BTManagement_Cancel_Yes, Properties.Resources.BTManagement_Cancel_No);
            CancelDialog ExitConfirmation = new CancelDialog(Properties.Resources.BTManagement_ConfirmExit_Title, Properties.Resources.BTManagement_ConfirmExit_Text, Properties.Resources.BTManagement_ConfirmExit_Yes, Properties.Resources.BTManagement_ConfirmExit_No);

            homeConfirmer = new HomeConfirmer(navigator, HomeButton, CancelConfirmation);
            exitConfirmer = new ExitConfirmer(ExitConfirmation);
            // Not awaited: Page_Loaded returns at once and the navigation happens 2000 ms later on
            // the UI thread.
            DelayedNavigateAway();
        }

        // Wait a bit and navigate to the landing page
        private async void DelayedNavigateAway()
        {
            Diagnostics.Log("BluetoothManagement", Diagnostics.Severity.INFO, "Finished unenrolling.");
            await Task.Delay(2000);
            // Navigates after the delay even if the user has already left this page, because
            // nothing cancels the delay.
            navigator.Navigate(new BTLanding(factor, ""));
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            exitConfirmer.Dispose();
            exitConfirmer = null;
        }
    }
}
