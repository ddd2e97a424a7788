/*
 * Supplies the progress text for the enrollment-in-progress view, read from the external factor
 * model.
 */
using MfaFactorManagement.Model.Factors;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    class PerformingEnrollmentViewModel : ExternalEngineEnrollBase
    {
        private IExternalFactorModel _factorModel;

        public PerformingEnrollmentViewModel(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
        }
        public string EngineEnrollmentPerformingEnrollmentContent
        {
            // Read on every access, so it always shows the model's current text.
            get { return _factorModel.EngineEnrollmentPerformingEnrollmentContent(); }
        }
    }
}
