using System;

namespace MfaFactorManagement.Model
{
    /// <summary>
    /// Used for throwing a validation exception that can be caught and surfaced to user error messages.
    /// </summary>
    public class FactorStatusException : Exception
    {
        /// <summary>
        /// Gets the error code.
        /// </summary>
        /// <value>The error code.</value>
        public int ErrorCode
        {
            get;
            // Set only by the constructor, so the code stays fixed for the life of the exception.
            private set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactorStatusException"/> class.
        /// </summary>
        /// <param name="message">Message.</param>
        /// <param name="errorCode">Error code.</param>
        public FactorStatusException(string message, int errorCode)
            : base(message)
        {
            // The code is stored as given, with no range check.
            ErrorCode = errorCode;
        }

    }
}
