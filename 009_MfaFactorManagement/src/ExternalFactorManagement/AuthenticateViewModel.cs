/*
 * Two read-only view models for external factor enrollment screens, each wrapping an
 * IExternalFactorModel and exposing its texts as properties. Each getter calls the model on every
 * read, so the text shown is whatever the model returns when the binding reads it.
 */
using MfaFactorManagement.Common;

namespace MfaFactorManagement.ExternalFactorManagement {
    public class AuthenticateViewModel {
        Model.Factors.IExternalFactorModel _factorModel;

        public AuthenticateViewModel(Model.Factors.IExternalFactorModel factorModel) {
            _factorModel = factorModel;
        }
        /// <summary>
        /// Uses the same title source as ExternalManagement_LandingViewModel, so both screens show
        /// one heading.
        /// </summary>
        public string ExternalManagement_Title { get { return _factorModel.EnrollmentManagementLandingTitle(); } }
        public string ExternalManagement_Authenticate_Info { get { return _factorModel.EnrollmentManagementAuthenticateInfo(); } }
        }

    public class ExternalManagement_LandingViewModel {
        Model.Factors.IExternalFactorModel _factorModel;

        public ExternalManagement_LandingViewModel(Model.Factors.IExternalFactorModel factorModel) {
            _factorModel = factorModel;
        }
        public string ExternalManagement_Title { get { return _factorModel.EnrollmentManagementLandingTitle(); } }
        public string ExternalManagement_Landing_Text { get { return _factorModel.EnrollmentManagementLandingDescription(); } }
    }
}
