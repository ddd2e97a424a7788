/*
 * Checks that a string parses as a whole number inside optional inclusive bounds, reporting
 * format, lower-bound and upper-bound failures in that order.
 */
using System.Globalization;
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    public class IntegerRangeRule : ValidationRule
    {
        public int? Min { get; set; }
        public int? Max { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            long number;

            // Parsing as long lets values beyond int range still parse and then fail the bound
            // checks; non-string values become null and fail here.
            bool formatOk = long.TryParse(value as string, out number);
            if (!formatOk)
            {
                return new ValidationResult(false, "It needs to be in numeric format");
            }

            if (Min.HasValue)
            {
                if (number < Min.Value)
                {
                    return new ValidationResult(false, "The value can't be smaller than " + Min.Value);
                }
            }

            // Example: with Min 1 and Max 10, "15" fails with "The value can't be bigger than 10",
            // while "10" passes.
            if (Max.HasValue)
            {
                if (number > Max.Value)
                {
                    return new ValidationResult(false, "The value can't be bigger than " + Max.Value);
                }
            }

            return ValidationResult.ValidResult;
        }
    }
}
