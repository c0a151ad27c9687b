/*
 * A one-way WPF value converter that turns a boolean into the lowercase word "true" or "false",
 * gives null for any other input, and refuses to convert back.
 */
using System;
using System.Windows.Data;
using System.Globalization;

namespace brireBex.View_Controllers.Value_Converters
{
    /// <summary>
    /// Writes booleans as the property list spells them, "true" and "false".
    /// </summary>
    class BooleanToStringConverter : IValueConverter
    {
        public static string Convert(bool value)
        {
            return value ? "true" : "false";
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null, strings and any other value that is not a boxed bool return null instead of
            // throwing.
            if (!(value is bool boolValue))
            {
                return null;
            }

            return Convert(boolValue);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
