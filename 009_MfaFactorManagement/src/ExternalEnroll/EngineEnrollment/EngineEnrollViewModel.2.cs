/*
 * Empty view model that inherits the shared enrollment base unchanged.
 */
namespace MfaFactorManagement.ExternalEnroll.EngineEnrollment
{
    class EngineEnrollViewModel : ExternalEngineEnrollBase
    {
    }
}
