/*
 * Shows any IConvertible value as text in the binding's culture and parses text back to a 64-bit
 * integer.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace brireBex.View_Controllers.Value_Converters
{
    class IntegerToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is IConvertible convertibleValue))
            {
                return null;
            }

            return convertibleValue.ToString(culture);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Sanity checks
            if (!(value is string stringValue))
            {
                return null;
            }

            // A lone minus sign, typed before the digits of a negative number, returns UnsetValue
            // so the source keeps its last value instead of receiving null.
            if (stringValue == "-")
            {
                return DependencyProperty.UnsetValue;
            }
            
            // AllowLeadingSign alone rejects surrounding spaces, group separators and decimals,
            // and values outside the Int64 range also fail. Any failure yields null, so "-12"
            // gives -12 and "1,000" gives null.
            return Int64.TryParse(stringValue, NumberStyles.AllowLeadingSign, culture, out long result) ? result : (object)null;
        }
    }
}
