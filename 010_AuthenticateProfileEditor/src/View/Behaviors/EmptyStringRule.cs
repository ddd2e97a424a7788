/*
 * Accepts only empty or whitespace-only strings by delegating to an anchored RegexRule; null or
 * non-string values fail with the same message.
 */
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    public class EmptyStringRule : ValidationRule
    {
        // Declaration
        private const string errorMessage = "Non empty string is invalid for this field";

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            return new RegexRule { Pattern = @"^\s*$", ErrorMessage = errorMessage }.Validate(value, cultureInfo);
        }
    }
}
