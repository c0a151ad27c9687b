/*
 * Shows a list of string preference keys as one comma-separated string and turns edited text back
 * into a new list of keys. The constructor takes the root prototype's first subkey prototype for
 * each new key. RootPreferenceKey, which is set separately, becomes each new key's parent.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using brireBex.Model;
using brireBex.Prototype;

namespace brireBex.View_Controllers.Value_Converters
{
	class StringsArrayToCommaDelimitedStringValueTransformer : IValueConverter
	{
		public PreferenceKey RootPreferenceKey { get; set; }

		PFMKeyPrototype StringPrototype;
		public StringsArrayToCommaDelimitedStringValueTransformer(PFMKeyPrototype rootPrototype)
		{
			// Without subkeys, StringPrototype stays null and ConvertBack returns null for every
			// input.
			if (rootPrototype.Subkeys?.FirstOrDefault() is PFMKeyPrototype subkeyPrototype)
			{
				StringPrototype = subkeyPrototype;
			}
		}

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			BindingList<PreferenceKey> arrayList = value as BindingList<PreferenceKey>;
			if (arrayList == null) return null;

			List<string> stringFragments = new List<string>();
			foreach (object arrayItemObject in arrayList)
			{
				PreferenceKey arrayItem = arrayItemObject as PreferenceKey;
				// Items whose kind is not string are skipped, and so are null or empty values.
				// Values "a", "" and "b" therefore show as "a, b".
				if (arrayItem == null || arrayItem.Prototype.Kind != PFMKeyPrototype.Kinds.@string) continue;

				string stringItem = arrayItem.Value as string;
				if (stringItem != null && !string.IsNullOrEmpty(stringItem))
				{
					stringFragments.Add(stringItem);
				}
			}

			return string.Join(", ", stringFragments);
		}

		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			string stringValue = value as string;
			if (stringValue == null) return null;

			PFMKeyPrototype stringAssemblyPrototype = StringPrototype;
			if (stringAssemblyPrototype == null) return null;

			// Splitting on commas and then trimming turns "a, ,b" into "a", "" and "b", and the
			// blank fragment is dropped below. A comma inside a value cannot be represented.
			List<string> fragments = stringValue.
					Split(new char[] { ',' }, int.MaxValue, StringSplitOptions.RemoveEmptyEntries).
					Select(trimmableFragment => trimmableFragment?.Trim()).ToList();

			BindingList<PreferenceKey> bindingList = new BindingList<PreferenceKey>();
			foreach (string fragment in fragments)
			{
				if (!string.IsNullOrEmpty(fragment))
				{
					// Each fragment becomes a brand-new key, and the existing keys are not reused.
					PreferenceKey fragmentKey = new PreferenceKey(prototype: stringAssemblyPrototype,
						value: fragment,
						parentKey: RootPreferenceKey);

					bindingList.Add(fragmentKey);
				}
			}

			// Text with no usable fragments, such as "" or " , ", gives null rather than an empty
			// list.
			if (bindingList.Count() == 0) return null;

			return bindingList;
		}
	}
}
