/*
 * Runs the first intro page, whose Next button navigates to FactorInfo. After the page loads, a
 * dispatcher-queued async check asks DiscoveryApi whether a Bluetooth phone factor is still
 * enrolled but no longer allowed. If it is, a notification dialog names the secure or soft
 * re-enrollment on the main window's overlay, and App.ProceedAfterIntro is called.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using MfaFactorManagement.Controls;
using MfaFactorManagement.Model;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;


namespace MfaFactorManagement.Intro
{
    /// <summary>
    /// Interaction logic for WhatIsMfa.xaml
    /// </summary>
    public partial class WhatIsMfa : Page
    {
        public WhatIsMfa()
        {
            InitializeComponent();
        }

        private void Next_Page_Click( object sender, RoutedEventArgs e )
        {
            Next_Page.IsEnabled = false;
            NavigationService.Navigate(new FactorInfo());
        }

        /// <summary>
        /// The secure Bluetooth factor is tested first, so it wins when both factors qualify. A
        /// factor qualifies only if it exists, is enrolled and is not allowed. Any exception is
        /// logged at debug level and treated as NotRequired, so no dialog appears.
        /// </summary>
        private async Task<iPhoneReenrollmentState> WhichIPhoneReenrollmentIsNeeded()
        {
            try
            {
                DiscoveryApi discoveryApi = DiscoveryApi.GetInstance();

                // Factors are populated before GetFactor is queried. A null factor simply fails
                // its check and is treated as needing nothing.
                await discoveryApi.PopulateFactorsAndActions();

                AFactor secureBluetoothFactor = discoveryApi.GetFactor(BluetoothFactor.SecureEngineName);
                if (
                    secureBluetoothFactor != null 
                    && ( await secureBluetoothFactor.IsFactorEnrolled() ) 
                    && !secureBluetoothFactor.IsFactorAllowed()
                )
                {
                    return iPhoneReenrollmentState.SecureBtRequired;
                }

                AFactor softBluetoothFactor = discoveryApi.GetFactor(BluetoothFactor.SoftEngineName);
                if (
                    softBluetoothFactor != null
                    && ( await softBluetoothFactor.IsFactorEnrolled() ) 
                    && !softBluetoothFactor.IsFactorAllowed()
                )
                {
                    return iPhoneReenrollmentState.SoftBtRequired;
                }

                return iPhoneReenrollmentState.NotRequired;
            }
            catch ( Exception Error )
            {
                Diagnostics.Log( "FactorManagement", Diagnostics.Severity.DEBUG, string.Format("Error in using DiscoveryApi. Error message: {0}", Error.Message ));
                return iPhoneReenrollmentState.NotRequired;
            }
        }

        private void Show_ReenrollPhone_Notification(iPhoneReenrollmentState reenrollmentState)
        {
            // Only the two re-enrollment states build a message. NotRequired returns here, so
            // neither the dialog nor ProceedAfterIntro is reached and the user stays on this page.
            string MfaNotificationMessage = null;
            switch (reenrollmentState)
            {
                case iPhoneReenrollmentState.SoftBtRequired:
                    MfaNotificationMessage = Properties.Resources.Controls_Notification_ReenrollYourPhoneToSoftBT_Text;
                    break;

                case iPhoneReenrollmentState.SecureBtRequired:
                    MfaNotificationMessage = Properties.Resources.Controls_Notification_ReenrollYourPhoneToSecureBT_Text;
                    break;

                default:
                    return;
            }
            MfaNotificationMessage += "\n\n" + Properties.Resources.Controls_Notification_ReenrollYourPhone_Note;

            MainWindow MyMainWindow = ((App)Application.Current).MainWindow;

            NotificationDialog ErrorDialog = new NotificationDialog(Properties.Resources.Controls_Notification_ReenrollYourPhone_Title, MfaNotificationMessage, Properties.Resources.Controls_Notification_ReenrollYourPhone_OK);

            // OkHandler is declared as null first so the lambda can refer to itself, unsubscribing
            // from Done before it closes the overlay.
            NotificationDialog.DoneHandler OkHandler = null;
            OkHandler = () => {
                ErrorDialog.Done -= OkHandler;
                MyMainWindow.StopShowingDialog();
            };
            ErrorDialog.Done += OkHandler;

            // ProceedAfterIntro is called straight after the overlay is shown, without waiting for
            // OK, so the app moves on behind the dialog.
            MyMainWindow.StartShowingDialog(ErrorDialog);
            ((App)Application.Current).ProceedAfterIntro();
        }

        /// <summary>
        /// The method is async void and fire-and-forget. Its awaited check catches its own
        /// exceptions, and the notification then runs back on the UI thread.
        /// </summary>
        private async void StartReenrollPhoneCheck()
        {
            iPhoneReenrollmentState iPhoneReenrollment = await WhichIPhoneReenrollmentIsNeeded();
            Show_ReenrollPhone_Notification(iPhoneReenrollment);
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // This solves a timing problem where certain calls (in our case to XmlDocument.Load()) do not 
            // reliably succeed when called from Page_Loaded.
            Action _delayedInit = () =>
            {
                StartReenrollPhoneCheck();
            };
            // BeginInvoke queues the check on the dispatcher, so it runs after Page_Loaded returns
            // rather than inside it.
            this.Dispatcher.BeginInvoke(_delayedInit);
        }
    }
}
