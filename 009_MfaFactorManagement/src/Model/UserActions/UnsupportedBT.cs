/*
 * BluetoothFactor offers this action when the factor is not supported. Under the more-info title,
 * Perform logs the click and opens the shared not-supported page with the Bluetooth identifier.
 */
using MfaFactorManagement.Common;
using MfaFactorManagement.Model.Factors;
using System.Windows;

namespace MfaFactorManagement.Model.UserActions
{
    class UnsupportedBT : IUserAction
    {
        public string LocalizedTitle
        {
            get
            {
                return Properties.Resources.Model_MoreInfo;
            }
        }

        public void Perform()
        {
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "User clicked on unsupported Bluetooth Proximity message");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.Common.FactorNotSupported(MfaFactorManagement.Common.Factors.Bluetooth));
        }
    }
}
