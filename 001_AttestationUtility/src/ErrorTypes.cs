/*
 * Pairs each AttestationStatus with an HRESULT-style code and a message. AttestationException
 * looks a status up in that table to build its text and set its HResult.
 */
using System;
using System.Collections.Generic;

internal class ErrorType
{
    #region HResult codes
    /// <summary>
    /// S_OK is zero and each failure code sets the high bit with a distinct low value from 0x1 to
    /// 0xE, so every failure is negative once cast to int.
    /// </summary>
    private const uint S_OK = 0x00000000;
    private const uint HR_INPUT_IS_NULL = 0xA0000001;
    private const uint HR_UNSUPPORTED_VERSION = 0xA0000002;
    private const uint HR_INSUFFICIENT_BUFFER_SIZE = 0xA0000003;
    private const uint HR_NONCE_TOO_SMALL = 0xA0000004;
    private const uint HR_NONCE_TOO_BIG = 0xA0000005;
    private const uint HR_INVALID_FORMAT = 0xA0000006;
    private const uint HR_INVALID_ENVIRONMENT = 0xA0000007;
    private const uint HR_INVALID_DATA = 0xA0000008;
    private const uint HR_INVALID_PROCESS = 0xA0000009;
    private const uint HR_INVALID_INPUT = 0xA000000A;
    private const uint HR_INVALID_ATTEST_REQ_SIZE = 0xA000000B;
    private const uint HR_INVALID_ATTEST_RES_SIZE = 0xA000000C;
    private const uint HR_MISSING_GROUP_CERTIFICATE = 0xA000000D;
    private const uint HR_NO_INTERNET_CONNECTION = 0xA000000E;
    #endregion

    public uint HResult { get; set; }
    public string ErrorMsg { get; set; }

    /// <summary>
    /// One static table shared by all callers; a status with no entry makes lookups here and in
    /// AttestationException throw KeyNotFoundException.
    /// </summary>
    public static Dictionary<AttestationStatus, ErrorType> AttestationStatusToErrorType = new Dictionary<AttestationStatus, ErrorType>()
    {
        { AttestationStatus.STATUS_OK, new ErrorType() { HResult = S_OK, ErrorMsg = "SUCCESS" } },
        { AttestationStatus.INPUT_IS_NULL, new ErrorType() { HResult = HR_INPUT_IS_NULL, ErrorMsg = "NULL input" } },
        { AttestationStatus.UNSUPPORTED_VERSION, new ErrorType() { HResult = HR_UNSUPPORTED_VERSION, ErrorMsg = "Version is not supported" } },
        { AttestationStatus.INSUFFICIENT_BUFFER_SIZE, new ErrorType() { HResult = HR_INSUFFICIENT_BUFFER_SIZE, ErrorMsg = "Insuffcient buffer size" } },
        { AttestationStatus.NONCE_TOO_SMALL, new ErrorType() { HResult = HR_NONCE_TOO_SMALL, ErrorMsg = "Nonce is too small" } },
        { AttestationStatus.NONCE_TOO_BIG, new ErrorType() { HResult = HR_NONCE_TOO_BIG, ErrorMsg = "Nonce is too big" } },
        { AttestationStatus.INVALID_FORMAT, new ErrorType() { HResult = HR_INVALID_FORMAT, ErrorMsg = "Invalid format" } },
        { AttestationStatus.INVALID_ENVIRONMENT, new ErrorType() { HResult = HR_INVALID_ENVIRONMENT, ErrorMsg = "Invalid Environment" } },
        { AttestationStatus.INVALID_DATA, new ErrorType() { HResult = HR_INVALID_DATA, ErrorMsg = "Invalid data" } },
        { AttestationStatus.INVALID_PROCESS, new ErrorType() { HResult = HR_INVALID_PROCESS, ErrorMsg = "Invalid Process" } },
        { AttestationStatus.INVALID_INPUT, new ErrorType() { HResult = HR_INVALID_INPUT, ErrorMsg = "Invalid Input" } },
        { AttestationStatus.INVALID_ATTEST_REQ_SIZE, new ErrorType() { HResult = HR_INVALID_ATTEST_REQ_SIZE, ErrorMsg = "Attestattion Request size is invalid" } },
        { AttestationStatus.INVALID_ATTEST_RES_SIZE, new ErrorType() { HResult = HR_INVALID_ATTEST_RES_SIZE, ErrorMsg = "Attestattion Response size is invalid" } },
        { AttestationStatus.MISSING_GROUP_CERTIFICATE, new ErrorType() { HResult = HR_MISSING_GROUP_CERTIFICATE, ErrorMsg = "Could not verify the platform. Please consult Intel customers services." } },
        { AttestationStatus.NO_INTERNET_CONNECTION, new ErrorType() { HResult = HR_NO_INTERNET_CONNECTION, ErrorMsg = "Could not verify the platform because it could not find the appropriate EPID Group Certificate. Please rerun the same command while connected to Internet." } },
    };

}

[Serializable]
internal class AttestationException : Exception
{
    /// <summary>
    /// msg is a composite format string whose {0} receives the mapped message, so "Attestation
    /// failed: {0}" with INVALID_DATA yields "Attestation failed: Invalid data"; a placeholder such
    /// as {1} makes string.Format throw FormatException.
    /// </summary>
    public AttestationException(string msg, AttestationStatus status)
        : base(string.Format(msg, ErrorType.AttestationStatusToErrorType[status].ErrorMsg))
    {
        // In the default unchecked context the cast reinterprets the bits, so 0xA0000001 becomes
        // -1610612735.
        HResult = (int)ErrorType.AttestationStatusToErrorType[status].HResult;
    }
}
