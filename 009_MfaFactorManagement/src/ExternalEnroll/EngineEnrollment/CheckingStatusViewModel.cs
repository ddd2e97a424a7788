/*
 * An empty view model that adds nothing to the shared enrollment base.
 */
namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    class CheckingStatusViewModel : ExternalEngineEnrollBase
    {
    }
}
