/*
 * Decodes a byte array as UTF-8 text and encodes edited text back to UTF-8 bytes, and any other
 * input type gives null. Invalid byte sequences decode to replacement characters.
 */
using System;
using System.Text;
using System.Windows.Data;

namespace brireBex.View_Controllers.Value_Converters
{
	class UTF8DataToStringValueConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			byte[] dataValue = value as byte[];
			if (dataValue == null) return null;

			return Encoding.UTF8.GetString(dataValue);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string stringValue = value as string;
			if (stringValue == null) return null;

			return Encoding.UTF8.GetBytes(stringValue);
		}
	}
}
