using System.Windows.Controls;

namespace AuthenticateProfileEditor.View
{
    /// <summary>
    /// A text box whose validation rule can be swapped at run time; ProxyValidationRule checks
    /// its Text with Validator.
    /// </summary>
    public class ValidatingTextBox : TextBox
    {
        public ValidationRule Validator { get; set; }
    }
}
