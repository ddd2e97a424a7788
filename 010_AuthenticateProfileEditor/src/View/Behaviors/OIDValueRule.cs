/*
 * Validates a comma-separated list of smart card object identifiers typed into a bound control. A
 * null or empty value passes. A list of more than five entries fails with an overflow message.
 * Each entry is then run through OidBytesToStringConverter.ConvertOidToBytesAsString, and the
 * first entry that yields a null or empty result fails the whole value. The failure message names
 * that entry and, if the entry has leading or trailing spaces, adds a hint about spaces.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Windows.Controls;
using AuthenticateProfileEditor.Helper.Converters;
using AuthenticateProfileEditor.Properties;

namespace AuthenticateProfileEditor.View.Behaviors
{
    /// <summary>
    /// This class is used to assert proper insertion of object identifiers that are meant to be assigned to
    /// each smart card certificate.
    /// </summary>
    public class OIDValueRule : ValidationRule
    {
        public bool Value { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
            {
                return ValidationResult.ValidResult;
            }

            if (!(value is string))
            {
                return new ValidationResult(false, "given value is not a string.");
            }

            // Allow for landing on empty values, even though this is INVALID
            var valStr = value as string;
            // An empty string passes here, so clearing the field does not show a validation error.
            if (valStr == "")
            {
                return ValidationResult.ValidResult;
            }
            
            // Execute validation
            var splittedText = valStr.Split(',');

            // Counts raw pieces, empty ones included. For example, "a,b,c,d,e,f" splits into 6
            // pieces and is rejected before any entry is checked.
            if (splittedText.Count() > 5)
            {
                return new ValidationResult(false, Resources.SmartCardOIDEditorOverflow);
            }

            foreach (var oid in splittedText)
            {
                if (String.IsNullOrEmpty(OidBytesToStringConverter.ConvertOidToBytesAsString(oid)))
                {
                    var invalidOIDMessage = String.Format(Resources.SmartCardOIDEditorIncorrect, oid);

                    // Trim changes the text only when there is surrounding whitespace. An entry
                    // such as " 1.2.3" therefore gets the spaces hint appended.
                    if (!oid.Trim().Equals(oid, StringComparison.Ordinal))
                    {
                        invalidOIDMessage += Resources.SmartCardOIDEditorSpacesAddition;
                    }

                    return new ValidationResult(false, invalidOIDMessage);
                }
            }
            
            return ValidationResult.ValidResult;
        }
    }
}
