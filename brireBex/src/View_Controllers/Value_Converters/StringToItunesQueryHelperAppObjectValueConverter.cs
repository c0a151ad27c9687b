/*
 * Turns a bundle identifier string into the app object that ItunesQueryHelper.Shared returns for
 * it, and turns an app object back into its BundleId. Any other input type gives null.
 */
using System.Windows.Data;
using brireBex.Helpers;

namespace brireBex.View_Controllers.Value_Converters
{
	class StringToItunesQueryHelperAppObjectValueConverter : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is string stringValue) return ItunesQueryHelper.Shared.GetAppObjectForBundleId(stringValue);
			else return null;
		}

		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is ItunesQueryHelperAppObject itunesAppObject) return itunesAppObject.BundleId;
			else return null;
		}
	}
}
