/*
 * Backs the progress page shown while enrollment runs. Its one text comes from the factor model on
 * every read.
 */
using MfaFactorManagement.Model.Factors;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    class PerformingEnrollmentViewModel : ExternalEngineEnrollBase
    {
        readonly IExternalFactorModel _factorModel;

        public PerformingEnrollmentViewModel(IExternalFactorModel factorModel)
        {
            _factorModel = factorModel;
        }

        public string EngineEnrollmentPerformingEnrollmentContent { get { return _factorModel.EngineEnrollmentPerformingEnrollmentContent(); } }
    }
}
