using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace brireBex.View_Controllers.Value_Converters
{
    /// <summary>
    /// Shows a date in the binding culture's general format and parses typed text back with the
    /// same culture.
    /// </summary>
    class DateTimeToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime dateValue))
            {
                return null;
            }

            return dateValue.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string stringValue) || stringValue.Length == 0)
            {
                return null;
            }

            if (DateTime.TryParse(stringValue, culture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }

            // Text that is not a date yet is an unfinished entry, like a lone "-" for numbers;
            // UnsetValue leaves the source as it was.
            return DependencyProperty.UnsetValue;
        }
    }
}
