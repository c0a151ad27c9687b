/*
 * Formats numbers as culture-aware text and parses edited text back into a double.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace brireBex.View_Controllers.Value_Converters
{
	class RealToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Any IConvertible is formatted with the binding culture, so 1.5 shows as "1,5" under
			// a culture that uses a decimal comma.
			if (value == null || value is IConvertible == false) return null;

			return ((IConvertible)value).ToString(culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string stringValue = value as string;
			// The partial inputs ".", "-" and "-." return UnsetValue, so the source keeps its last
			// value while a number is only half typed.
			if (stringValue == null) return null;
			else if (new string[] { ".", "-", "-." }.Contains(stringValue)) return DependencyProperty.UnsetValue;

			double doubleValue;
			// Only a leading sign and a decimal point are allowed. Text with thousands separators,
			// exponents or surrounding spaces therefore fails and returns null.
			if (double.TryParse(stringValue, System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint, culture, out doubleValue))
			{
				return doubleValue;
			}

			return null;
		}
	}
}
