/*
 * Code-behind for the step that asks the user to start the phone app. It copies the paired
 * device's name, address bytes and type from the enrollment model into fields. On Proceed it
 * navigates to BTEnrollPhone with the same model. Like the other steps, it exposes the header's
 * home button to the base page.
 */
using System.Windows;
using System.Windows.Controls;
using MfaFactorManagement.Common;
using MfaFactorManagement.Controls;
using MfaFactorManagement.Model;

namespace MfaFactorManagement.BluetoothEnroll
{
	/// <summary>
	/// Interaction logic for BTStartApp.xaml
	/// </summary>
	public partial class BTStartApp : BTBaseEnrollmentPage
    {
        #region Fields

        protected string device_name;
        protected byte[] mac_address;
        protected GALDEZO.MFA.Adapter.BluetoothDeviceType device_type;
        private BluetoothEnrollmentModel model;

		#endregion //Fields

		#region Constructors

		public BTStartApp(BluetoothEnrollmentModel btEnrollModel)
        {
            // The model's Device must be set before this page is built, since its members are read
            // here; mac_address holds the same array reference as the model.
            this.model = btEnrollModel;
            this.device_name = this.model.Device.name;
            this.mac_address = this.model.Device.mac_address;
            this.device_type = this.model.Device.device_type;
            InitializeComponent();
        }

		#endregion // Constructors

		#region Event Handlers

		private void Proceed_Click(object sender, RoutedEventArgs e)
        {
            // Uses NavigationService rather than the base navigator, passing on the same model.
            this.NavigationService.Navigate(new BTEnrollPhone(this.model));
        }

		#endregion // Event Handlers

		#region Properties
		protected override HomeButtonControl HomeButton
        {
            get
            {
                return this.ThreeStepHeaderCtr.HomeButton;
            }
        }
        #endregion // Properties
    }
}
