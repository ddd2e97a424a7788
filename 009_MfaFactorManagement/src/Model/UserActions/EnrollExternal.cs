/*
 * Offers the enroll action for an external factor. Perform logs the factor's engine name and
 * navigates the main window to the external enrollment page built around the same ExternalFactor.
 */
using MfaFactorManagement.Model.Factors;
using System.Windows;

namespace MfaFactorManagement.Model.UserActions
{
    class EnrollExternal : IUserAction
    {
        /// <summary>
        /// Set once in the constructor and read by Perform for both the log line and the page.
        /// </summary>
        readonly ExternalFactor _externalFactor;

        public EnrollExternal(ExternalFactor externalFactor)
        {
            _externalFactor = externalFactor;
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
            Diagnostics.Log("FactorManagement", Diagnostics.Severity.INFO, $"User opts to enroll fingerprint factor of engine name '{_externalFactor.EngineName}'");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.ExternalEnroll.ExternalEnrollment(_externalFactor));
        }
    }
}
