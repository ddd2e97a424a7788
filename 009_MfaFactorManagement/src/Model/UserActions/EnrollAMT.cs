/*
 * Offers the enroll action for the AMT location factor. Its title is the shared enroll text, and
 * Perform logs the choice and sends the main window to the AMT landing page in its enroll mode.
 */
using System.Windows;
using MfaFactorManagement.Model.Factors;

namespace MfaFactorManagement.Model.UserActions
{
    class EnrollAMT : IUserAction
    {
        public string LocalizedTitle
        {
            get
            {
                return Properties.Resources.EnrollFactorControl_UpdateFactorStatus_Enroll_factor_Text;
            }
        }

        public void Perform()
        {
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "User opts to enroll AMTLocation factor");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.AMTLocation.Landing(AMTLocation.PageType.EnrollLanding));
        }
    }
}
