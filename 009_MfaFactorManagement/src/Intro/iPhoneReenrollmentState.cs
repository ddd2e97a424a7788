/*
 * Four iPhone reenrollment states: NotRequired, SoftBtRequired, SecureBtRequired and
 * AnyFactorEnrolled.
 */
namespace MfaFactorManagement.Intro {
    public enum iPhoneReenrollmentState {
        NotRequired,
        SoftBtRequired,
        SecureBtRequired,
        AnyFactorEnrolled
    }
}
