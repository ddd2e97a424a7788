using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace AuthenticateProfileEditor.View
{
    /// <summary>
    /// A text box whose validation rule can be swapped at run time; ProxyValidationRule checks
    /// its Text with Validator. Value is the edited value (bind it to the view model); Text is
    /// bound to Value through the rule, and ErrorHandler hears the box's validation errors.
    /// </summary>
    public class ValidatingTextBox : TextBox
    {
        public static readonly DependencyProperty ValidatorProperty = DependencyProperty.Register("Validator", typeof(ValidationRule), typeof(ValidatingTextBox));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(ValidatingTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, null, null, true, UpdateSourceTrigger.LostFocus));
        public static readonly DependencyProperty ErrorHandlerProperty = DependencyProperty.Register("ErrorHandler", typeof(EventHandler<ValidationErrorEventArgs>), typeof(ValidatingTextBox));

        public ValidatingTextBox()
        {
            var text = new Binding("Value") { Source = this, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged, NotifyOnValidationError = true };
            text.ValidationRules.Add(new ProxyValidationRule { Parent = this, ValidationStep = ValidationStep.UpdatedValue });
            SetBinding(TextProperty, text);
            Validation.AddErrorHandler(this, (sender, e) => ErrorHandler?.Invoke(sender, e));
        }

        public ValidationRule Validator
        {
            get { return (ValidationRule) GetValue(ValidatorProperty); }
            set { SetValue(ValidatorProperty, value); }
        }

        public string Value
        {
            get { return (string) GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public EventHandler<ValidationErrorEventArgs> ErrorHandler
        {
            get { return (EventHandler<ValidationErrorEventArgs>) GetValue(ErrorHandlerProperty); }
            set { SetValue(ErrorHandlerProperty, value); }
        }
    }
}
