/*
 * Validation rule that forwards to the Validator of its Parent text box, reading the text from the
 * binding instead of from the value WPF hands in.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace AuthenticateProfileEditor.View
{
    internal class ProxyValidationRule : ValidationRule
    {
        public ValidatingTextBox Parent { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // With no Parent or no Validator there is nothing to check, so the value is accepted.
            if (Parent == null)
            {
                return ValidationResult.ValidResult;
            }

            if (Parent.Validator == null)
            {
                return ValidationResult.ValidResult;
            }

            if (value == null)
            {
                return new ValidationResult(false, "Error during content validation");
            }

            // The value is expected to be the binding expression itself, whose DataItem is the
            // text box; that box's Text, not Parent's, is what gets validated.
            BindingExpression bexp = value as BindingExpression;
            if (bexp == null)
            {
                return new ValidationResult(false, "Error during content validation.  Unable to parse input value");
            }

            ValidatingTextBox vtb = bexp.DataItem as ValidatingTextBox;
            if (vtb == null)
            {
                return new ValidationResult(false,
                    "Error during content validation.  Unable to identify input value");
            }

            return Parent.Validator.Validate(vtb.Text, cultureInfo);
        }
    }
}
