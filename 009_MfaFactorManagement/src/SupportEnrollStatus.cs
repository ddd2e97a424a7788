/*
 * Internal support and enrollment states numbered from 1, so the default zero value matches no
 * member.
 */
namespace MfaFactorManagement {
    internal enum SupportEnrollStatus {
        SupportedNotEnrolled = 1,
        SupportedEnrolled = 2,
        NotSupported = 3
    }
}
