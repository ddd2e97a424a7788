/*
 * AMTLocationFactor offers this action when the factor is not supported. Its title is the
 * more-info text, and Perform opens the shared not-supported page for the AMT location factor.
 */
using System.Windows;

namespace MfaFactorManagement.Model.UserActions
{
    class UnsupportedAMT : IUserAction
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
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "User clicked on unsupported AMT Location message");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.Common.FactorNotSupported(MfaFactorManagement.Common.Factors.AMTLocation));
        }
    }
}
