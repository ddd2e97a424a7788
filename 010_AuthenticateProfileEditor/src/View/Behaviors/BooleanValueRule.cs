using System.Globalization;
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    /// <summary>
    /// This class is used to assert proper validation of the boolean value that is meant to be assigned to each
    /// smart card object identifier.
    /// </summary>
    public class BooleanValueRule : ValidationRule
    {
        public bool Value { get; set; }

        /// <summary>
        /// The value being checked is ignored. The result depends only on Value, so the binding
        /// fails with an empty message whenever Value is false.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (!Value)
            {
                return new ValidationResult(false, "");
            }

            return ValidationResult.ValidResult;
        }
    }
}
