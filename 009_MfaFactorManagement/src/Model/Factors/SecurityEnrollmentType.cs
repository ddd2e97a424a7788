/*
 * Lists the security enrollment types: Unknown, Secure or Soft.
 */
namespace MfaFactorManagement.Model.Factors
{
    public enum SecurityEnrollmentType
    {
        /// <summary>
        /// Being first, Unknown is the enum's default value.
        /// </summary>
        Unknown,
        Secure,
        Soft,
    }
}
