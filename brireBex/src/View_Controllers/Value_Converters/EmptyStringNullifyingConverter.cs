/*
 * Maps an empty or non-string source value to null for display. On the way back it turns anything
 * that is not a string, null included, into string.Empty, so a null target value is written to the
 * source as "".
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace brireBex.View_Controllers.Value_Converters
{
    class EmptyStringNullifyingConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string valueString))
            {
                return null;
            }

            if (string.IsNullOrEmpty(valueString))
            {
                return null;
            }
            
            return valueString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string valueString))
            {
                return string.Empty;
            }

            return valueString;
            }
    }
}
