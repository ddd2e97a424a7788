/*
 * Offers the re-enroll action that BluetoothFactor picks when the factor is both enrolled and
 * allowed. Its title uses the re-enroll text, and Perform opens the Bluetooth management landing
 * page for the held factor model instead of the enrollment page.
 */
using System.Security.Cryptography;
using System.Windows;
using MfaFactorManagement.Model.Factors;

namespace MfaFactorManagement.Model.UserActions
{
    class ReenrollBluetooth : IUserAction
    {

        MfaFactorManagement.Model.Factors.AFactor _factorModel;

        public ReenrollBluetooth(MfaFactorManagement.Model.Factors.AFactor factorModel)
        {
            _factorModel = factorModel;
        }

        public string LocalizedTitle
        {
            get
            {
                return Properties.Resources.EnrollFactorControl_UpdateFactorStatus_Reenroll_factor_Text;
            }
        }

        public void Perform()
        {
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "User opts to reenroll bluetooth factor");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.BluetoothManagement.Landing(_factorModel));
        }
    }
}
