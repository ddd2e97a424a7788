using System;

namespace MfaFactorManagement
{
    /// <summary>
    /// An engine failure with the engine's result code (see GALDEZO.MFA.Adapter.ErrorCode), as the
    /// pages and the PTD controls catch it to show that code on the failure page.
    /// </summary>
    public class EngineError : Exception
    {
        public EngineError(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
