/*
 * Offers the re-enroll action for the PIN factor. Perform logs the choice and opens the PIN
 * management landing page, which takes no arguments, unlike the PIN enroll path.
 */
using System.Windows;

namespace MfaFactorManagement.Model.UserActions
{
    class ReenrollPIN : IUserAction
    {
        public string LocalizedTitle
        {
            get
            {
                return Properties.Resources.EnrollFactorControl_UpdateFactorStatus_Reenroll_factor_Text;
            }
        }

        public void Perform()
        {
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "User opts to reenroll pin factor");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.PinManagement.Landing());
        }
    }
}
