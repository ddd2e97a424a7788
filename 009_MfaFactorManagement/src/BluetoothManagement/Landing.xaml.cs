/*
 * Landing page for managing a Bluetooth factor. It binds a LandingViewModel that works out whether
 * the factor is enrolled as Secure or Soft, and on Proceed hands the factor and that type to the
 * Authenticate page. It builds its own Navigator. Once loaded, it creates a HomeConfirmer for the
 * page's home button and an ExitConfirmer, both with localized dialogs; unloading disposes the
 * exit confirmer.
 */
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model.Factors;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement.BluetoothManagement
{
    /// <summary>
    /// Interaction logic for Landing.xaml
    /// </summary>
    public partial class Landing : Page
    {
        #region Fields

        private Navigator navigator;
        private HomeConfirmer homeConfirmer;
        private ExitConfirmer exitConfirmer;

        private LandingViewModel viewModel;

        #endregion // Fields

        #region Constructors
        /// <summary>
        /// Constructor to initialize the Landing page
        /// </summary>
        /// 
        public Landing(AFactor AFactor)
        {
            InitializeComponent();

            // Hide notification box
            NotificationBox.Visibility = System.Windows.Visibility.Hidden;
            navigator = new Navigator();

            // Create view model;
            viewModel = new LandingViewModel( AFactor );
            // EnrolledType may change after this, because the view model's enrollment check runs
            // asynchronously; bindings follow the change through the SecureBtTextVisibility
            // notification.
            this.DataContext = viewModel;
        }

		#endregion // Constructors

		#region Event Handlers


		/// <summary>
		/// Handler for the cancel button is clicked
		/// </summary>
		private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // homeConfirmer exists only after Page_Loaded, so Cancel depends on the page having
            // loaded.
            homeConfirmer.GoHome();
        }


		/// <summary>
		/// Confirmers are rebuilt on every load, so each new ExitConfirmer pairs with the Dispose
		/// in Page_Unloaded.
		/// </summary>
		private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Create a confirmer
            CancelDialog dialog = new CancelDialog( Properties.Resources.BTManagement_Cancel_Title,
                                                    Properties.Resources.BTManagement_Cancel_Text,
                                                    Properties.Resources.BTManagement_Cancel_Yes,
                                                    Properties.Resources.BTManagement_Cancel_No);

            CancelDialog exitDialog = new CancelDialog(Properties.Resources.BTManagement_ConfirmExit_Title,
                                                       Properties.Resources.BTManagement_ConfirmExit_Text,
                                                       Properties.Resources.BTManagement_ConfirmExit_Yes,
                                                       Properties.Resources.BTManagement_ConfirmExit_No);

			homeConfirmer = new HomeConfirmer(navigator, HomeButton, dialog);
            exitConfirmer = new ExitConfirmer(exitDialog);
        }

		private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
                // Only the exit confirmer is disposed; the next Loaded creates a new one.
                exitConfirmer.Dispose();
                exitConfirmer = null;
        }

		private void Proceed_Click(object sender, RoutedEventArgs e)
        {
            // EnrolledType is read at click time: it is Soft only if the view model's check on a
            // Soft factor has already found it enrolled, and Secure otherwise.
            navigator.Navigate(new Authenticate(viewModel.Factor, viewModel.EnrolledType));
        }

        #endregion // Event Handlers
    }
}
