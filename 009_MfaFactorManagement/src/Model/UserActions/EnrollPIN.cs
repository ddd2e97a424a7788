/*
 * Offers the enroll action for the PIN factor. Perform logs the choice and navigates the main
 * window to the PIN enrollment landing page, passing it an empty string.
 */
using System.Windows;

namespace MfaFactorManagement.Model.UserActions
{
    class EnrollPIN : IUserAction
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
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, "User opts to enroll pin factor");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.PinEnroll.Landing(""));
        }
    }
}
