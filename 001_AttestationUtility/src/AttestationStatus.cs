/// <summary>
/// Result codes returned by the native attestation calls and carried by AttestationException;
/// STATUS_OK is zero and every failure is nonzero.
/// </summary>
public enum AttestationStatus
{
    STATUS_OK = 0,
    INPUT_IS_NULL = 1,
    UNSUPPORTED_VERSION = 2,
    INSUFFICIENT_BUFFER_SIZE = 3,
    NONCE_TOO_SMALL = 4,
    NONCE_TOO_BIG = 5,
    INVALID_FORMAT = 6,
    INVALID_ENVIRONMENT = 7,
    INVALID_DATA = 8,
    INVALID_PROCESS = 9,
    INVALID_INPUT = 10,
    INVALID_ATTEST_REQ_SIZE = 11,
    INVALID_ATTEST_RES_SIZE = 12,
    MISSING_GROUP_CERTIFICATE = 13,
    NO_INTERNET_CONNECTION = 14,
}
