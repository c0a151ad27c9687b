using System;
using System.Windows.Data;
using System.Globalization;

namespace brireBex.View_Controllers.Value_Converters
{
    /// <summary>
    /// Passes text through unchanged; text instruments treat it as "accept any text". Going back,
    /// an empty string becomes null, so clearing a field unsets its value.
    /// </summary>
    class NullifiedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as string;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string valueString) || valueString.Length == 0)
            {
                return null;
            }

            return valueString;
        }
    }
}
