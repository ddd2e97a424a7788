/*
 * Turns numeric result codes from the MFA engine and from the PIN applet into localized messages
 * for the failure page, and tells callers whether a code belongs to the applet's PIN set. The two
 * nested classes give the adapter's ErrorCode constants the names the switch uses. That ties the
 * switch, IsKnownPTDError and the adapter values together through those aliases. Codes the switch
 * does not list fall through to a generic unexpected-error text.
 */
using MfaFactorManagement.Properties;

using GALDEZO.MFA.Adapter;

namespace MfaFactorManagement.Common
{
    class ErrorCodes
    {
        /// <summary>
        /// Picks the text with a switch over the aliased constants. Case labels must be distinct
        /// compile-time constants, so two aliases sharing one adapter value would stop this from
        /// compiling. Engine codes and applet codes share the one switch, so PIN-pad errors need no
        /// separate lookup. The text comes from Resources, so it follows the UI culture in effect
        /// at the time of the call.
        /// </summary>
        public static string LocalizedMessage(int errorCode)
        {
            switch (errorCode)
            {
                case INTEL_MFAE.ERR_INTERNAL_ERROR:
                    return Resources.FailurePage_ErrorCode_An_internal_error_occurred_Text;
                case INTEL_MFAE.ERR_SYSTEM_ERROR:
                    return Resources.FailurePage_ErrorCode_There_was_an_internal_system_error_Text;
                case INTEL_MFAE.ERR_BUSY:
                    return Resources.FailurePage_ErrorCode_The_engine_is_busy_Text;
                case INTEL_MFAE.ERR_NOT_IMPLEMENTED:
                    return Resources.FailurePage_ErrorCode_This_functionality_has_not_yet_been_implemented_Text;
                case INTEL_MFAE.ERR_BAD_PARAMS:
                    return Resources.FailurePage_ErrorCode_An_invalid_parameter_was_passed_to_a_function_Text;
                case INTEL_MFAE.ERR_BUF_TOO_SMALL:
                    return Resources.FailurePage_ErrorCode_A_buffer_used_was_too_small_Text;
                case INTEL_MFAE.ERR_ALREADY_ENROLLED:
                    return Resources.FailurePage_ErrorCode_You_are_already_enrolled_for_this_factor_Text;
                case INTEL_MFAE.ERR_NOT_ENROLLED:
                    return Resources.FailurePage_ErrorCode_You_are_not_enrolled_Text;
                case INTEL_MFAE.ERR_PIN_DOES_NOT_MATCH:
                    return Resources.FailurePage_ErrorCode_The_PIN_does_not_match_the_confirmed_PIN_Text;
                case INTEL_MFAE.ERR_PTD_ERROR:
                    return Resources.FailurePage_ErrorCode_There_was_an_enrollment_error_Text;
                case INTEL_MFAE.ERR_TIMEOUT:
                    return Resources.FailurePage_ErrorCode_The_operation_timed_out_Text;
                case INTEL_MFAE.ERR_MAX_ENROLLMENTS:
                    return Resources.FailurePage_ErrorCode_The_enrollment_limit_was_reached_Text;
                case INTEL_MFAE.ERR_ENGINE_NOT_AVAILABLE:
                    return Resources.FailurePage_ErrorCode_The_MFA_engine_is_not_available_Text;
                case INTEL_MFAE.ERR_SHUTTING_DOWN:
                    return Resources.FailurePage_ErrorCode_The_application_is_shutting_down_Text;
                case INTEL_MFAE.ERR_AUTHENTICATION_FAILED:
                    return Resources.FailurePage_ErrorCode_Authentication_failed_Text;
                case INTEL_MFAE.ERR_ENGINE_POLICY_NOT_SET:
                    return Resources.FailurePage_ErrorCode_The_engine_policy_has_not_been_set_Text;
                case INTEL_MFAE.ERR_ENGINE_UNSUPPORTED_FACTOR:
                    return Resources.FailurePage_ErrorCode_UnsupportedFactor_Text;
                case INTEL_MFAE.ERR_ENGINE_FACTOR_NOT_PRE_ENROLLED:
                    return Resources.FailurePage_ErrorCode_FactorNotPreEnrolled_Text;
                case INTEL_MFAE.ERR_UNENROLL_FAILURE:
                    // Builds a two-part message: the unenrollment failure text, a blank line, then
                    // the content of the failure page's try-again button, which points the reader
                    // at that button.
                    return Resources.FailurePage_ErrorCode_Unenrollment_failed_Text + "\n\n" + Resources.FailurePage_TryAgainButton_Content;
                case INTEL_PTD_MGMT.ERR_PIN_POLICY_FAILURE:
                    return Resources.Error_PinPolicyFailure;
                case INTEL_PTD_MGMT.ERR_PIN_CANNOT_REUSE_A_PREVIOUS_PIN:
                    return Resources.FailurePage_ErrorCode_The_PIN_does_not_match_the_confirmed_PIN_Text;
                case INTEL_PTD_MGMT.ERR_PIN_ERR_BAD_OLDPASSWORD:
                    return Resources.Error_IncorrectPin;
                case INTEL_PTD_MGMT.ERR_PIN_ERR_THROTTLING_THRESHOLD:
                    return Resources.Error_ThrottlingThreshold;
                case INTEL_PTD_MGMT.ERR_PIN_THROTTLED:
                    return Resources.Error_PinThrottled;
                // Any code not listed above, including a value the adapter adds later, gets the
                // generic text rather than an exception, so this method returns a string for every
                // input.
                default:
                    return Resources.FailurePage_ErrorCode_An_unexpected_error_occurred__Text;
            }
        }

        /// <summary>
        /// Returns true only for the five applet codes, the same ones the switch above handles
        /// under INTEL_PTD_MGMT, and false for every engine code or unknown value. When adding an
        /// applet code, keep this list and the switch in step.
        /// </summary>
        public static bool IsKnownPTDError(int errorCode)
        {
            return
                (errorCode == INTEL_PTD_MGMT.ERR_PIN_POLICY_FAILURE) ||
                (errorCode == INTEL_PTD_MGMT.ERR_PIN_ERR_BAD_OLDPASSWORD) ||
                (errorCode == INTEL_PTD_MGMT.ERR_PIN_ERR_THROTTLING_THRESHOLD) ||
                (errorCode == INTEL_PTD_MGMT.ERR_PIN_THROTTLED) ||
                (errorCode == INTEL_PTD_MGMT.ERR_PIN_CANNOT_REUSE_A_PREVIOUS_PIN);
        }

        /// <summary>
        /// The engine's result codes under the names used here, with the adapter's values.
        /// </summary>
        internal static class INTEL_MFAE
        {
            /// <summary>
            /// Each alias is a const copy of an adapter constant, so its value is fixed into this
            /// assembly when it is built. A changed adapter value takes effect here only after a
            /// rebuild.
            /// </summary>
            public const int ERR_INTERNAL_ERROR = ErrorCode.FAIL;
            public const int ERR_SYSTEM_ERROR = ErrorCode.SYSTEM_ERROR;
            public const int ERR_BUSY = ErrorCode.CURRENTLY_BUSY;
            public const int ERR_NOT_IMPLEMENTED = ErrorCode.NOT_IMPLEMENTED_ERROR;
            public const int ERR_BAD_PARAMS = ErrorCode.INVALID_PARAMETER_ERROR;
            public const int ERR_BUF_TOO_SMALL = ErrorCode.INSUFFICIENT_BUFFER_ERROR;
            public const int ERR_ALREADY_ENROLLED = ErrorCode.ALREADY_ENROLLED_ERROR;
            public const int ERR_NOT_ENROLLED = ErrorCode.NOT_ENROLLED_ERROR;
            public const int ERR_PIN_DOES_NOT_MATCH = ErrorCode.ENROLLMENT_PIN_ERROR;
            public const int ERR_PTD_ERROR = ErrorCode.PTD_ERROR;
            public const int ERR_TIMEOUT = ErrorCode.TIMEOUT;
            public const int ERR_MAX_ENROLLMENTS = ErrorCode.ENROLLMENT_LIMIT_REACHED_ERROR;
            public const int ERR_ENGINE_NOT_AVAILABLE = ErrorCode.ENGINE_NOT_AVAILABLE;
            public const int ERR_SHUTTING_DOWN = ErrorCode.SHUTDOWN;
            public const int ERR_AUTHENTICATION_FAILED = ErrorCode.AUTHENTICATION_ERROR;
            public const int ERR_ENGINE_POLICY_NOT_SET = ErrorCode.POLICY_NOT_SET_ERROR;
            public const int ERR_ENGINE_UNSUPPORTED_FACTOR = ErrorCode.UNSUPPORTED_FACTOR;
            public const int ERR_ENGINE_FACTOR_NOT_PRE_ENROLLED = ErrorCode.FACTOR_NOT_PRE_ENROLLED;
            public const int ERR_UNENROLL_FAILURE = ErrorCode.UNENROLL_FAILED;
        }

        /// <summary>
        /// The PIN applet's codes, which the pad reports through its error message handler.
        /// </summary>
        internal static class INTEL_PTD_MGMT
        {
            /// <summary>
            /// Kept apart from the engine codes so that IsKnownPTDError can test against just this
            /// set; these five are the only values it accepts.
            /// </summary>
            public const int ERR_PIN_POLICY_FAILURE = ErrorCode.APPLET_ERR_PIN_POLICY_FAILURE;
            public const int ERR_PIN_CANNOT_REUSE_A_PREVIOUS_PIN = ErrorCode.APPLET_ERR_ENROLLMENT_PIN_MISMATCH;
            public const int ERR_PIN_ERR_BAD_OLDPASSWORD = ErrorCode.APPLET_ERR_INVALID_PIN;
            public const int ERR_PIN_ERR_THROTTLING_THRESHOLD = ErrorCode.APPLET_ERR_THROTTLING_THRESHOLD;
            public const int ERR_PIN_THROTTLED = ErrorCode.APPLET_ERR_THROTTLED;
        }
    }
}
