using System;
using System.Collections.Generic;
using System.Text;
using System.Windows;
using System.Windows.Data;
using brireBex.Model;
using brireBex.Prototype;

namespace brireBex.View_Controllers.Value_Converters
{
	/// <summary>
	/// This converter will take a list of values created some object and run it through
	/// another value converter targeting string to list of strings.
	/// </summary>
	class ObjectListToComboBoxStringListValueConverter : IValueConverter
	{
		/// <summary>
		/// Applied to each list item in turn; when it is null, Convert returns null for the whole
		/// list.
		/// </summary>
		IValueConverter ListItemValueConverter { get; set; }

		public ObjectListToComboBoxStringListValueConverter(IValueConverter listItemValueConverter)
		{
			ListItemValueConverter = listItemValueConverter;
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			// Only an exact List<object> is accepted; any other collection type yields null.
			List<object> list = value as List<object>;
			if (list == null || ListItemValueConverter == null) return null;

			List<string> stringList = new List<string>();
			foreach (object item in list)
			{
				string stringItem = ListItemValueConverter.Convert(item, targetType, parameter, culture) as string;
				// Items the inner converter cannot turn into a string are dropped, so the result
				// can be shorter than the input and indices need not line up.
				if (stringItem != null) stringList.Add(stringItem);
			}

			return stringList;
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
