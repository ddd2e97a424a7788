/*
 * Combines two validation rules so a value passes when either passes, trying First and calling
 * Second only if First failed.
 */
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    public class OrRule : ValidationRule
    {
        public ValidationRule First { get; set; }
        public ValidationRule Second { get; set; }

        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result1 = ValidationResult.ValidResult;
            ValidationResult result2 = ValidationResult.ValidResult;
            if (First != null)
            {
                result1 = First.Validate(value, cultureInfo);
                // With no Second, First's result is final.
                if ((result1 == ValidationResult.ValidResult) || (Second == null))
                {
                    return result1;
                }
            }

            if (Second != null)
            {
                result2 = Second.Validate(value, cultureInfo);
                if ((result2 == ValidationResult.ValidResult) || (First == null))
                {
                    return result2;
                }
            }

            // Reached only when both rules exist and both failed; the combined failure carries
            // Second's text, so First "too short" and Second "not numeric" give "not numeric".
            // With both rules null, result1 is still ValidResult.
            if (!result1.IsValid)
            {
                return new ValidationResult(false, result2.ErrorContent.ToString());
            }

            return result1;
        }
    }
}
