/*
 * Returns true for a non-empty string and false for null, empty or non-string values. Because it
 * is a markup extension, it can be used inline in XAML.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace brireBex.View_Controllers.Value_Converters
{
	[ValueConversion(typeof(object), typeof(bool))]
	[MarkupExtensionReturnType(typeof(IValueConverter))]
	public class StringIsNotEmptyConverter : MarkupExtension, IValueConverter
	{
		static StringIsNotEmptyConverter _converter = null;

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string stringValue = value as string;
			return stringValue != null && stringValue.Length > 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Every XAML use receives the same lazily created static instance, not the extension
			// object the parser built.
			if (_converter == null)
			{
				_converter = new StringIsNotEmptyConverter();
			}

			return _converter;
		}
	}
}
