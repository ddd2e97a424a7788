/*
 * Validates a string by searching it with a regular expression built when Pattern is set,
 * returning ErrorMessage on failure.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    public class RegexRule : ValidationRule
    {
        public string Pattern
        {
            get
            {
                return pattern;
            }

            set
            {
                pattern = value;
                // Pattern must be set before Validate is called; an invalid pattern throws here at
                // assignment rather than during validation.
                rgx = new Regex(pattern);
            }
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            string s = value as string;
            if (s == null)
            {
                return new ValidationResult(false, ErrorMessage);
            }

            // Any match anywhere counts, so patterns need ^ and $ anchors to constrain the whole
            // string.
            if (rgx.Matches(s).Count > 0)
            {
                return ValidationResult.ValidResult;
            }

            return new ValidationResult(false, ErrorMessage);
        }

        public string ErrorMessage { get; set; }
        private Regex rgx;
        private string pattern;
    }
}
