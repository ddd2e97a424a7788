using System;
using System.Globalization;
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    /// <summary>
    /// This class is used to check whether the value written on given string or textbox UI is suitable for
    /// web URI format or not
    /// </summary>
    public class WebURIValueRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // A null value passes, so a field that was never set is not flagged.
            if (value == null)
            {
                return ValidationResult.ValidResult;
            }

            if (!(value is string))
            {
                return new ValidationResult(false, "given value is not a string");
            }

            // Relative forms are accepted as well as absolute ones, so the text need not carry a
            // scheme.
            if (Uri.IsWellFormedUriString(value as string, UriKind.RelativeOrAbsolute))
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, "Value must be in proper URI format");
        }
    }
}
