using System.Windows.Controls;

namespace AuthenticateProfileEditor.View.Behaviors
{
    public class NoSpacesRule : ValidationRule
    {
        // Declaration
        private const string errorMessage = "This field cannot contains white space characters";

        /// <summary>
        /// The pattern needs at least one character, so empty text fails with the white space
        /// message.
        /// </summary>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            // (\S+) stant for a non empty string without any withespace characters
            return new RegexRule { Pattern = @"^\S+$", ErrorMessage = errorMessage }.Validate(value, cultureInfo);
        }
    }
}
