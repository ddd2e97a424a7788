/*
 * Limits string length, with the limit fixed by the constructor and the limit itself excluded.
 */
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    public class StringSizeRule : ValidationRule
    {
        public StringSizeRule(int sizeLimit, string errorMessage)
        {
            SizeLimit = sizeLimit;
            ErrorMessage = errorMessage;
        }

        public int SizeLimit { get; private set; }
        public string ErrorMessage { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string s = value as string;
            if (s == null)
            {
                // Null or non-string values fail with an empty message rather than ErrorMessage.
                return new ValidationResult(false, "");
            }

            // Exclusive bound: with SizeLimit 10, a 9-character string passes and a 10-character
            // string fails.
            if (s.Length >= SizeLimit)
            {
                return new ValidationResult(false, ErrorMessage);
            }

            return ValidationResult.ValidResult;
        }
    }
}
