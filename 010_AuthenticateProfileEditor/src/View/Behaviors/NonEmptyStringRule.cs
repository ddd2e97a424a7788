/*
 * Rejects null, non-string and zero-length values; only Length is checked, so a whitespace-only
 * string such as " " passes.
 */
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    public class NonEmptyStringRule : ValidationRule
    {
        // Declaration
        private const string errorMessage = "Empty string is invalid for this field";

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            string s = value as string;
            if ((s == null) || (s.Length == 0))
            {
                return new ValidationResult(false, errorMessage);
            }

            return ValidationResult.ValidResult;
        }
    }
}
