/*
 * Common base for the engine-enrollment view models, adding nothing to ViewModelBase.
 */
using MfaFactorManagement.Common;

namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    class ExternalEngineEnrollBase : ViewModelBase
    {
    }
}
