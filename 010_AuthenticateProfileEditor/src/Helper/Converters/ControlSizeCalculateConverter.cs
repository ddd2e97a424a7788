using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace AuthenticateProfileEditor.Helper.Converters
{
    /// <summary>
    /// Converter that adjusts a control size by the operation given as parameter, or shrinks it by default.
    /// </summary>
    [ValueConversion(typeof(double), typeof(double))]
    public class ControlSizeCalculateConverter : IValueConverter 
    {

        #region IValueConverter Members
        /// <summary>
        /// Converts the size of the control.
        /// </summary>
        /// <param name="value">Size of the control.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">Operator followed by its operand, e.g. "-20".</param>
        /// <param name="culture">The culture information</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">
        /// ControlSizeCalculateConverter expects a size value
        /// </exception>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                throw new System.ArgumentException("ControlSizeCalculateConverter expects a size value", "values");
            }

            // The parameter must be a string or null, and the value must be a boxed double;
            // anything else throws InvalidCastException.
            var operation = ((string)parameter);
            var size = (double)value;
            if (!string.IsNullOrEmpty(operation))
            {
                // The first character is the operator and the rest is the operand, parsed with the
                // current thread culture rather than the culture argument. For example, "-20" on
                // 100 gives 80.
                var op = operation[0];
                double opValue;
                if (double.TryParse(operation.Substring(1), out opValue))
                {
                    switch (op)
                    {
                        case '+':
                            return size + opValue;
                        case '-':
                            // Subtracts only when the result stays positive. Otherwise it falls
                            // through to the default shrink, so "-150" on 100 gives 70.
                            if (opValue < size)
                            {
                                return size - opValue;
                            }
                            break;
                        case '*':
                            return size * opValue;
                        // Division is written with a backslash, so "\2" on 100 gives 50, while
                        // "/2" hits the default case and returns the size unchanged.
                        case '\\':
                            return size / opValue;
                        default:
                            return size;
                    }   
                }
            }

            // Reached when the parameter is empty, the operand fails to parse, or the subtraction
            // is too large. 100 becomes 70.
            return size * 0.7;
        }

        /// <summary>
        /// Converts the back.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="targetType">Type of the target.</param>
        /// <param name="parameter">The parameter.</param>
        /// <param name="culture">The culture.</param>
        /// <returns></returns>
        /// <exception cref="System.NotSupportedException"></exception>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
