/*
 * Offers the unenroll action for an external factor model. Perform logs the model's localized name
 * and navigates the main window to the external factor management landing page for that model.
 */
using MfaFactorManagement.Model.Factors;
using System.Windows;
using static MfaFactorManagement.Diagnostics;

namespace MfaFactorManagement.Model.UserActions
{
    class UnenrollExternal : IUserAction
    {
        /// <summary>
        /// Typed as the interface, so any IExternalFactorModel, such as FingerprintFactorModel or
        /// FaceFactorModel, can be held.
        /// </summary>
        readonly IExternalFactorModel _factorModel;

        public UnenrollExternal(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
        }

        public string LocalizedTitle
        {
            get
            {
                return Properties.Resources.EnrollFactorControl_UpdateFactorStatus_Unenroll_factor_Text;
            }
        }

        public void Perform()
        {
            Log("FactorManagement", Severity.INFO, $"User opts to Unenroll {_factorModel.LocalizedName}");
            (Application.Current as App).MainWindowNavigate(new MfaFactorManagement.ExternalFactorManagement.Landing(_factorModel));
        }
    }

}
