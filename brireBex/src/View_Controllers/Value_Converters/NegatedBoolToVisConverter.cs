using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace brireBex.View_Controllers.Value_Converters
{
    /// <summary>
    /// Hides the target when the value is true and shows it otherwise.
    /// </summary>
    class NegatedBoolToVisConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is true ? Visibility.Collapsed : Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
