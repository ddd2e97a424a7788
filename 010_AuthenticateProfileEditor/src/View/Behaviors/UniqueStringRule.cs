/*
 * Rejects a value already present in Strings, using default case-sensitive string equality;
 * Strings must be set before validation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    public class UniqueStringRule : ValidationRule
    {
        public IEnumerable<string> Strings { get; set; }
        public string ErrorMessage { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // A non-string value becomes null and fails only if Strings contains null.
            if (Strings.Contains(value as string))
            {
                return new ValidationResult(false, ErrorMessage);
            }

            return ValidationResult.ValidResult;
        }
    }
}
