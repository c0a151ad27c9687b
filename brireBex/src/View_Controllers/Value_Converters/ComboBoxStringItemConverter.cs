/*
 * Two WPF converters between a raw bound value and a ComboBoxStringItem for display.
 * PrettyRangeList maps a value's text to a display name. Values without an entry are shown as
 * their own text, and ConvertBack reverses the mapping by searching the dictionary's values. A
 * null value maps to a no-value item, and that item maps back to null. Input that cannot be read
 * or parsed yields null instead of an exception.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using NORSANEX.Manifests;
using brireBex.Properties;

namespace brireBex.View_Controllers.Value_Converters
{
  /// <summary>
  ///   Converts a number (of unknown size) to a ComboBoxStringItem depending on whether or not the PrettyRangeList contains
  ///   the number or string.
  /// </summary>
  internal class NumberToComboBoxStringItemConverter : IValueConverter
  {
    /// <summary>
    /// Keys are value text and values are display names. The list may be null, which means no
    /// renaming.
    /// </summary>
    private readonly Dictionary<string, object> PrettyRangeList;
    private readonly bool IsFloat;

    public NumberToComboBoxStringItemConverter(Dictionary<string, object> prettyRangeList, bool isFloat)
    {
      PrettyRangeList = prettyRangeList;
      IsFloat = isFloat;
    }

    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return new ComboBoxStringItem(WindowsStrings.NoValue_ComboBox_Label, true);

      string valueString;

      // Doubles are formatted with the binding culture, so 2.5 under a comma-decimal culture
      // becomes "2,5", and that text is the lookup key. Other values go through TryGetInt64.
      if (IsFloat)
      {
        if (value is double dVar)
        {
          valueString = dVar.ToString(culture);
        }
        else
        {
          var success = value.TryGetInt64(out var numLong);
          if (!success)
            return null;
          valueString = numLong.ToString();
        }
      }
      else
      {
        var success = value.TryGetInt64(out var longValue);
        if (!success)
          return null;

        valueString = longValue.ToString();
      }

      // An entry whose value is not a string falls through to the raw text.
      if (PrettyRangeList != null && PrettyRangeList.TryGetValue(valueString, out var prettyName) &&
          prettyName is string prettyString)
        return new ComboBoxStringItem(prettyString, false);

      return new ComboBoxStringItem(valueString, false);
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      if (!(value is ComboBoxStringItem item))
        return null;

      if (item.IsNoValue)
        return null;

      string numString = null;

      // Text that is not a display name is treated as a typed number. Example: with { "1": "Low"
      // }, "Low" maps back to "1" and then 1L, while "7" stays "7" and becomes 7L.
      if (PrettyRangeList == null || !PrettyRangeList.ContainsValue(item.StringValue))
      {
        numString = item.StringValue;
      }
      else
      {
        // The loop does not stop at the first match, so when several keys share a display name,
        // the last one enumerated wins.
        foreach (var kvp in PrettyRangeList)
          if ((string) kvp.Value == item.StringValue)
            numString = kvp.Key;
      }

      if (numString == null)
        return null;

      // Parsing uses the binding culture and returns a boxed double or long whatever targetType
      // is. A malformed number returns null.
      if (IsFloat)
        try
        {
          var num = double.Parse(numString, culture);
          return num;
        }
        catch
        {
          return null;
        }

      try
      {
        var num = long.Parse(numString, culture);
        return num;
      }
      catch
      {
        return null;
      }
    }
  }

  /// <summary>
  ///   Converts a string to a ComboBoxStringItem depending on whether or not the PrettyRangeList contains the the string.
  /// </summary>
  internal class StringToComboBoxStringItemValueConverter : IValueConverter
  {
    private readonly Dictionary<string, object> PrettyRangeList;

    public StringToComboBoxStringItemValueConverter(Dictionary<string, object> prettyRangeList)
    {
      PrettyRangeList = prettyRangeList;
    }

    public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
        return new ComboBoxStringItem(WindowsStrings.NoValue_ComboBox_Label, true);

      // A non-null value that is not a string cannot be displayed and yields null.
      if (!(value is string))
        return null;

      var stringValue = (string) value;

      if (PrettyRangeList != null && PrettyRangeList.TryGetValue(stringValue, out var prettyName) &&
          prettyName is string prettyString)
        return new ComboBoxStringItem(prettyString, false);

      return new ComboBoxStringItem(stringValue, false);
    }

    public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
    {
      if (!(value is ComboBoxStringItem item))
        return null;

      if (item.IsNoValue)
        return null;

      if (PrettyRangeList == null)
        return item.StringValue;

      if (PrettyRangeList == null || !PrettyRangeList.ContainsValue(item.StringValue))
        return item.StringValue;

      // Returns the first key whose display name matches and skips entries whose values are not
      // strings.
      foreach (var kvp in PrettyRangeList)
      {
        if (!(kvp.Value is string v))
          continue;
        if (v != item.StringValue)
          continue;

        var key = kvp.Key;
        return key;
      }

      return item.StringValue;
    }
  }
}
