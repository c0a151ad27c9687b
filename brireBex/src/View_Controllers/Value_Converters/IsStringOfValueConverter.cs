/*
 * Maps between a string and a boolean that is true when the string equals the converter parameter.
 * A non-string value or a missing parameter gives UnsetValue.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace brireBex.View_Controllers.Value_Converters
{
	class IsStringOfValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(value is string)) return DependencyProperty.UnsetValue;

			string stringParameter = parameter as string;
			if (stringParameter == null) return DependencyProperty.UnsetValue;

			return (string)value == stringParameter;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			bool boolValue;
			if (value is bool) boolValue = (bool)value;
			else return DependencyProperty.UnsetValue;

			string stringParameter = parameter as string;
			if (stringParameter == null) return DependencyProperty.UnsetValue;

			// Only true writes back the parameter: with parameter "A", true gives "A". False
			// returns UnsetValue, so the source string is left as it is.
			if (boolValue == true) return stringParameter;
			else return DependencyProperty.UnsetValue;
		}
	}
}
