/*
 * Combines two validation rules so a value passes only when both pass, checking First before
 * Second and stopping at the first failure.
 */
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    public class AndRule : ValidationRule
    {
        public ValidationRule First { get; set; }
        public ValidationRule Second { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result = ValidationResult.ValidResult;
            if (First != null)
            {
                result = First.Validate(value, cultureInfo);
            }

            // A null rule counts as passing, so with both rules null the result is ValidResult.
            if ((Second == null) || (result != ValidationResult.ValidResult))
            {
                return result;
            }

            return Second.Validate(value, cultureInfo);
        }
    }
}
