/*
 * Code-behind for the pairing step. After building its XAML, it hands the base page's navigator
 * and the shared enrollment model to PairingViewModel, and supplies the header's home button to
 * the base page.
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
	/// Interaction logic for BTPairing.xaml
	/// </summary>
	public partial class BTPairing : BTBaseEnrollmentPage
    {

		#region Constructors

		public BTPairing(BluetoothEnrollmentModel model)
        {
            InitializeComponent();
            // The base constructor has already created the navigator, so the view model navigates
            // with the same one the home confirmer later uses.
            this.PairingViewModel.Navigator = this.navigator;                
            this.PairingViewModel.Model = model;
		}

		#endregion // Constructors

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
