/*
 * Converts a double to culture-formatted text and parses edited text back into a double.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace brireBex.View_Controllers.Value_Converters
{
  internal class FloatToStringConverter : IValueConverter
  {
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value != null)
        return ((double) value).ToString(culture);
      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (!(value is string str))
        return null;
      // These partial entries, typed on the way to a number, return UnsetValue so the binding
      // leaves the source untouched. The check uses "." regardless of the culture's separator.
      var disallowed = new[] {".", "-", "-."};
      if (disallowed.Contains(str))
        return DependencyProperty.UnsetValue;

      // Only a leading sign and a decimal point are allowed, so "1e3", "1,000" or text with spaces
      // returns null.
      var style = NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;

      if (double.TryParse(str, style, culture, out var dblValue))
        return dblValue;

      return null;
    }
  }
}
