/*
 * Shows a confirmation after a Bluetooth factor has been unenrolled, then returns to the Bluetooth
 * enrollment landing page on its own. On load it builds home and exit confirmers around the page's
 * dialogs and starts a delayed navigation. After two seconds that navigation opens BTLanding with
 * the same factor. Page_Unloaded disposes only the exit confirmer.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using GALDEZO.MFA.Adapter;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.PinManagement;
using Windows = System.Windows;
using WinInterop = System.Windows.Interop;
using NativeMethods = MfaFactorManagement.Common.PageAsyncNativeMethods;
using Resources = MfaFactorManagement.Properties.Resources;
using System.Windows.Interop;



namespace MfaFactorManagement.BluetoothManagement
{
    public partial class AuthenticationSuccessful : System.Windows.Controls.Page
    {
        #region private members

        /// <summary>
        /// A Navigator of this page's own, shared by the home confirmer and the delayed navigation.
        /// </summary>
        private Navigator navigator;
        private HomeConfirmer homeConfirmer;
        private ExitConfirmer exitConfirmer;
        /// <summary>
        /// Passed on unchanged to BTLanding so the landing page shows the same factor.
        /// </summary>
        private AFactor factor;
        #endregion



        #region Initialization

        public AuthenticationSuccessful(AFactor AFactor)
        {
            InitializeComponent();

            this.navigator = new Navigator();
            this.factor = AFactor;
        }


        private void Page_Loaded(object sender, RoutedEventArgs e)
        {

            var cancelDialog = new CancelDialog(MfaFactorManagement.Properties.Resources.BTManagement_Cancel_Title,
                MfaFactorManagement.Properties.Resources.BTManagement_Cancel_Text, MfaFactorManagement.Properties.Resources.BTManagement_Cancel_Yes, MfaFactorManagement.Properties.Resources.BTManagement_Cancel_No);
            var exitDialog = new CancelDialog(MfaFactorManagement.Properties.Resources.BTManagement_ConfirmExit_Title,
                MfaFactorManagement.Properties.Resources.BTManagement_ConfirmExit_Text, MfaFactorManagement.Properties.Resources.BTManagement_ConfirmExit_Yes, MfaFactorManagement.Properties.Resources.BTManagement_ConfirmExit_No);

            // Needs HomeButton, so it can only be built once the page has loaded.
            this.homeConfirmer = new HomeConfirmer(this.navigator, this.HomeButton, cancelDialog);
            this.exitConfirmer = new ExitConfirmer(exitDialog);

            
            DelayedNavigateAway();
        }

        
        /// <summary>
        /// Declared async void, so the Page_Loaded caller does not wait for it and cannot see any
        /// exception it throws.
        /// </summary>
        private async void DelayedNavigateAway()
        {
            Diagnostics.Log("BluetoothManagement",
                            Diagnostics.Severity.INFO,
                            "Finished unenrolling.");

            //Pause a beat so the user can see that authentication was successful.
            await Task.Delay(2000);
            // The second argument to BTLanding is an empty string.
            this.navigator.Navigate(new BluetoothEnroll.BTLanding(factor,""));
        }


        /// <summary>
        /// Releases only the exit confirmer; the home confirmer field is left as it is.
        /// </summary>
        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            this.exitConfirmer.Dispose();
            this.exitConfirmer = null;
        }
        #endregion


    }
}
