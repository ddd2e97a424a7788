/*
 * Named result codes and two sign-based tests: IsSuccessCode accepts any value from 0 up,
 * IsErrorCode any negative value, so every int passes exactly one. Positive codes such as
 * ENROLLMENT_EXPIRED (536870915) or _FALSE (1) therefore count as success.
 */
namespace GALDEZO.MFA.Adapter
{
    using System.Runtime.InteropServices;

    public class SuccessCode
    {
        public const int ENROLLMENT_EXPIRED = 536870915;
        public const int OK = 0;
        public const int OPERATION_INAPPLICABLE = 536870916;
        public const int PTDERR_SUCCESS_OK = 0;
        public const int _FALSE = 1;

        /// <summary>
        /// MarshalAs U1 hands the bool to native callers as a single byte.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsSuccessCode(int code)
        {
            // For example, 536870916 (OPERATION_INAPPLICABLE) gives true and -2147467259 (FAIL)
            // gives false.
            return (code >= 0);
        }
    }

    public class ErrorCode
    {
        /// <summary>
        /// Every constant here except the APPLET_ERR ones is negative, so IsErrorCode is true for
        /// each of them.
        /// </summary>
        public const int ADMIN_CREDENTIAL_ALREADY_SET = -1610612667;
        public const int ADMIN_CREDENTIAL_NOT_SET = -1610612666;
        public const int ADMINISTRATION_DATA_ERROR = -1610612670;
        public const int ADMINISTRATION_OPERATION_ERROR = -1610612668;
        public const int ALREADY_ENROLLED_ERROR = -1610612681;
        public const int AUTHENTICATION_ERROR = -1610612655;
        /// <summary>
        /// The applet values run from 0x15 (21) to 0x19 (25), all positive, so IsErrorCode returns
        /// false and IsSuccessCode true for them; they are recognised only by comparing against the
        /// constant.
        /// </summary>
        public const int APPLET_ERR_ENROLLMENT_PIN_MISMATCH = 0x16;
        public const int APPLET_ERR_INVALID_PIN = 0x17;
        public const int APPLET_ERR_PIN_POLICY_FAILURE = 0x15;
        public const int APPLET_ERR_THROTTLED = 0x19;
        public const int APPLET_ERR_THROTTLING_THRESHOLD = 0x18;
        public const int CURRENTLY_BUSY = -1610612664;
        public const int ENGINE_BAD_SIGNATURE = -1342177275;
        public const int ENGINE_NOT_AVAILABLE = -1342177279;
        public const int ENROLLMENT_ERROR = -1610612680;
        public const int ENROLLMENT_LIMIT_REACHED_ERROR = -1610612672;
        public const int ENROLLMENT_PIN_ERROR = -1610612679;
        public const int EXTERNAL_FACTOR_ERROR = -1610612650;
        public const int FACTOR_IMPROPER_USER = -1610612651;
        public const int FACTOR_NOT_PRE_ENROLLED = -1610612653;
        public const int FACTOR_TIME_OUT_EXPIRED = -1610612652;
        public const int FAIL = -2147467259;
        public const int INSUFFICIENT_BUFFER_ERROR = -1610612682;
        public const int INVALID_PARAMETER_ERROR = -1610612683;
        public const int NOT_ENROLLED_ERROR = -1610612671;
        public const int NOT_IMPLEMENTED_ERROR = -1610612684;
        public const int POLICY_ERROR = -1610612686;
        public const int POLICY_NOT_SET_ERROR = -1610612656;
        public const int POLICY_SIGNATURE_ERROR = -1610612685;
        public const int PTD_ERROR = -1610612480;
        public const int SET_CERTIFICATE_ERROR = -1610612663;
        public const int SHUTDOWN = -1342177277;
        public const int SIGNATURE_VERIFICATION_FAILED = -1610612665;
        public const int SYSTEM_ERROR = -1610612687;
        public const int TIMEOUT = -1342177278;
        public const int TOO_MANY_HANDLES = -1610612669;
        public const int UNENROLL_FAILED = -1610612649;
        public const int UNSUPPORTED_FACTOR = -1610612654;

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsErrorCode(int code)
        {
            // The exact complement of IsSuccessCode: 0 is not an error, -1 is.
            return (code < 0);
        }
    }
}
