/*
 * Shared base for the Bluetooth enrollment pages. It gives each page its own Navigator. Once the
 * page is loaded, it builds a HomeConfirmer tied to the subclass's home button and an
 * ExitConfirmer, each with a localized cancel dialog. Subclasses supply the button through the
 * abstract HomeButton property and use navigator and homeConfirmer from their click handlers. On
 * unload the exit confirmer is disposed and cleared, so each one lives only while the page is
 * shown.
 */
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Properties;

namespace MfaFactorManagement.BluetoothEnroll
{
    public abstract class BTBaseEnrollmentPage : Page
    {
        #region Fields

	protected Navigator navigator;
		protected HomeConfirmer homeConfirmer;
		protected ExitConfirmer exitConfirmer;
        /// <summary>
        /// Read only in the Loaded handler, so a subclass may return a control that its own
        /// InitializeComponent creates after this base constructor has run.
        /// </summary>
        protected abstract HomeButtonControl HomeButton { get; }
		#endregion //Fields

		#region Constructors

		public BTBaseEnrollmentPage()
        {
            // Created before any subclass constructor body runs, so subclasses can hand it on from
            // their constructors, as BTPairing does.
            this.navigator = new Navigator();

            this.Loaded += BTBaseEnrollmentPage_Loaded;
            this.Unloaded += BTBaseEnrollmentPage_Unloaded;
        }
		#endregion // Constructors
		
		#region Private Methods
        private void BTBaseEnrollmentPage_Loaded(object sender, RoutedEventArgs e)
        {
            // The confirmers are built on Loaded, not in the constructor, so homeConfirmer is null
            // until the page has loaded and GoHome calls depend on that.
            this.homeConfirmer = new HomeConfirmer(this.navigator, this.HomeButton, new CancelDialog(Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Cancel_Enrollment_Text, Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Confirmation_Text, Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Yes__Cancel_Enrollment_Text, Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_No_Text));
            this.exitConfirmer = new ExitConfirmer(new CancelDialog(Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Exit_Application_Text, Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_ExitConfirmation_Text, Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_Yes__Exit_Text, Properties.Resources.BTBaseEnrollmentPage_BTBaseEnrollmentPage_Loaded_No_Text));
		}

		private void BTBaseEnrollmentPage_Unloaded(object sender, RoutedEventArgs e)
        {
                // Loaded creates a new ExitConfirmer each time, so clearing it here pairs each
                // instance with one Unloaded.
                this.exitConfirmer.Dispose();
                this.exitConfirmer = null;
        }

		#endregion // Private Methods
	}
}
