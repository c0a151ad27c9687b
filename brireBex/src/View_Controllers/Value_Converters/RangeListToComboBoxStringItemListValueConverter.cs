using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Data;

namespace brireBex.View_Controllers.Value_Converters
{
	/// <summary>
	/// This converter will take a list of values created some object and run it through
	/// another value converter targeting combo box items to produce a list of combo box items.
	/// </summary>
	class RangeListToComboBoxStringItemListValueConverter : IValueConverter
	{
		IValueConverter ListItemValueConverter { get; set; }
		bool InsertsNullPlaceholder { get; set; }

		public RangeListToComboBoxStringItemListValueConverter(IValueConverter listItemValueConverter, bool insertsNullPlaceholder = false)
		{
			ListItemValueConverter = listItemValueConverter;
			InsertsNullPlaceholder = insertsNullPlaceholder;
		}

		/// <summary>
		/// Produces the combo box item list; ConvertBack is not supported because the list is
		/// one-way.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			List<object> list = value as List<object>;
			if (list == null || ListItemValueConverter == null) return null;

			List<ComboBoxStringItem> stringItemList = new List<ComboBoxStringItem>();
			// Placeholder goes first so the "no value" choice leads the list; it depends on the
			// inner converter returning an item for null.
			if (InsertsNullPlaceholder)
			{
				ComboBoxStringItem nonValueItem = ListItemValueConverter.Convert(null, targetType, parameter, culture) as ComboBoxStringItem;
				if (nonValueItem != null) stringItemList.Add(nonValueItem);
			}

			foreach (object item in list)
			{
				ComboBoxStringItem stringItem = ListItemValueConverter.Convert(item, targetType, parameter, culture) as ComboBoxStringItem;
				// Items the inner converter rejects are skipped rather than failing the whole
				// list.
				if (stringItem != null) stringItemList.Add(stringItem);
			}

			return stringItemList;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
