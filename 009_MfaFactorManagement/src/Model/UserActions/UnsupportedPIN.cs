/*
 * Offers the more-info action for an unsupported PIN factor. Perform logs the click and opens the
 * shared not-supported page with the PIN identifier.
 */
using System.Windows;

namespace MfaFactorManagement.Model.UserActions
{
    class UnsupportedPIN : IUserAction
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
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "User clicked on unsupported PIN message");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.Common.FactorNotSupported(MfaFactorManagement.Common.Factors.PIN));
        }
    }
}
