using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;
using brireBex.Model;

namespace brireBex.View_Controllers.Value_Converters
{
	/// <summary>
	/// Wraps a range value in a ComboBoxStringItem whose label may come from a display-name lookup,
	/// while keeping the original value for ConvertBack.
	/// </summary>
	class RangeItemToComboBoxItemConverter : IValueConverter
	{
		readonly IReadOnlyDictionary<string, object> PrettyRangeList;
		readonly IValueConverter ItemToStringConverter;

		public RangeItemToComboBoxItemConverter(IReadOnlyDictionary<string, object> prettyRangeList, IValueConverter itemToStringConverter)
		{
			PrettyRangeList = prettyRangeList;
			ItemToStringConverter = itemToStringConverter;
		}
		
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// A null value becomes a labelled "no value" item carrying null, which
			// RangeListToComboBoxStringItemListValueConverter relies on for its placeholder.
			if (value == null)
			{
				return new ComboBoxStringItem(Properties.WindowsStrings.NoValue_ComboBox_Label, null);
			}

			string stringValue;
			// Try to use the item-to-string converter first...
			if (ItemToStringConverter != null && ItemToStringConverter.Convert(value, typeof(string), parameter, culture) is string convertedStringValue)
			{
				stringValue = convertedStringValue;
			}
			// Otherwise, try to use the actual item, but only if it's a string...
			else if (value is string actualStringValue)
			{
				stringValue = actualStringValue;
			}
			else
			{
				// This shouldn't happen, unless something else has gone wrong.
				return null;
			}

			// Next, we should check if the value is in pretty list...
			if (PrettyRangeList != null && PrettyRangeList.TryGetValue(stringValue, out object itemPrettyValue) && itemPrettyValue is string itemPrettyStringValue)
			{
				return new ComboBoxStringItem(itemPrettyStringValue, value);
			}

			// If not, just use the string as the return object.
			return new ComboBoxStringItem(stringValue, value);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			if (value is ComboBoxStringItem comboBoxStringItem)
			{
				return comboBoxStringItem.PFMValue;
			}
			else
			{
				return null;
			}
		}
	}
}
