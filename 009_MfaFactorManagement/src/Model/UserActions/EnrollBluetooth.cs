/*
 * Offers the enroll action for a Bluetooth factor and holds the factor model it was built with, so
 * the Bluetooth landing page gets the same model.
 */
using MfaFactorManagement.Model.Factors;
using System.Windows;

namespace MfaFactorManagement.Model.UserActions
{
    class EnrollBluetooth : IUserAction
    {
        /// <summary>
        /// Passed unchanged to the landing page. BluetoothFactor.GetPreferedUserAction supplies
        /// itself here.
        /// </summary>
        MfaFactorManagement.Model.Factors.AFactor _factorModel;

        public EnrollBluetooth(MfaFactorManagement.Model.Factors.AFactor factorModel)
        {
            _factorModel = factorModel;
        }

        public string LocalizedTitle
        {
            get
            {
                return Properties.Resources.EnrollFactorControl_UpdateFactorStatus_Enroll_factor_Text;
            }
        }

        public void Perform()
        {
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "User opts to enroll bluetooth factor");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.BluetoothEnroll.BTLanding(_factorModel, ""));
        }
    }
}
