/*
 * One-way WPF value converter that reduces a Type to a category name ("Enum", "Int32", "Boolean",
 * "String", "Object" or "Undefined") for use in bindings.
 */
using System;
using System.Windows.Data;

namespace AuthenticateProfileEditor.Helper.Converters
{
    class TypeToStringConverter : IValueConverter
    {
          public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Type == true)
            {
                var type = value as Type;
                // Both plain enums and nullable enums report "Enum".
                if ((type.IsEnum) || ((Nullable.GetUnderlyingType(type) != null) && type.GetGenericArguments()[0].IsEnum))
                {
                    return "Enum";
                }
                else
                {
                    // Nullable types are unwrapped first, so int? maps the same way as int.
                    var typeName = (Nullable.GetUnderlyingType(type) != null) ? type.GetGenericArguments()[0].Name : type.Name;

                    switch (typeName)
                    {
                        // UInt16, UInt32 and Int32 all collapse to "Int32"; types such as Int64 or
                        // Double fall to "Undefined".
                        case "UInt16":
                        case "UInt32":
                        case "Int32":
                            typeName = "Int32";
                            break;
                        case "Boolean":
                            typeName = "Boolean";
                            break;
                        case "String":
                            typeName = "String";
                            break;
                        case "Object":
                            typeName = "Object";
                            break;
                        default:
                            typeName = "Undefined";
                            break;

                    }
                    return typeName;
                }

            }
            // Any value that is not a Type, including null, converts to null.
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
