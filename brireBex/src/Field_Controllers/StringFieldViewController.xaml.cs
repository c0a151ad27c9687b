/*
 * Edits string, data, array and date preferences as text. The converter is chosen from the
 * prototype's kind and type adapter, and the text box is rebound with it once the XAML has loaded.
 * Whether the binding mode switches on focus is worked out from the prototype once and then
 * cached. The static helpers form a lookup: IsSupportingPropertyOfKind names the kind and adapter
 * pairs this controller handles, and the other two give the converter and focus behaviour for
 * those pairs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

using brireBex.Model;
using brireBex.Prototype;
using brireBex.Properties;
using brireBex.View_Controllers.Value_Converters;
using System.Windows.Data;
using System.Xaml;

namespace brireBex.Field_Controllers
{
	/// <summary>
	/// Interaction logic for StringFieldViewController.xaml
	/// </summary>
	public partial class StringFieldViewController: TextFieldBasedFieldViewController
	{
		public StringFieldViewController(PreferenceKey field)
			: base(field)
		{
			InitializeComponent();

			// This can be null, for example for the plain string kind; then no rebind happens and
			// the base class accepts any typed text.
			ValueConverter = GetValueTransformerForPrototype(field.Prototype);
		}

		/// <summary>
		/// Stays null until the first ShouldBindingModeChangeOnFocus call, then caches its answer
		/// so the prototype is checked only once.
		/// </summary>
		bool? BindingModeShouldChangeOnFocus = null;
		
		protected override void AwakeFromXaml(object sender, RoutedEventArgs e)
		{
			base.AwakeFromXaml(sender, e);
			
			var valueConverter = ValueConverter;
			if (valueConverter != null)
			{
				// The converter is applied only after the base setup has run, and only when one
				// was found.
				Rebind(_ValueTextBox, TextBox.TextProperty, valueConverter);
			}
		}

		protected override bool ShouldBindingModeChangeOnFocus()
		{
			bool shouldChange = BindingModeShouldChangeOnFocus ?? GetBindingModeShouldChangeOnFocus(Field.Prototype);
			if (BindingModeShouldChangeOnFocus == null)
			{
				BindingModeShouldChangeOnFocus = shouldChange;
			}
			return shouldChange;
		}

		/// <summary>
		/// Data with no adapter maps to UTF-8 text, data with the hex adapter maps to hex, the two
		/// array adapters get converters built from the prototype, and a date with no adapter maps
		/// to date text. Every other pair returns null.
		/// </summary>
		public static IValueConverter? GetValueTransformerForPrototype(PFMKeyPrototype prototype)
		{
			switch (prototype.Kind)
			{
				case PFMKeyPrototype.Kinds.data:
					if (prototype.TypeAdapter == null)
					   return new UTF8DataToStringValueConverter();
					else if (prototype.TypeAdapter == "data-to-hex-string")
						return new DataToHexStringValueTransformer();
					break;

				case PFMKeyPrototype.Kinds.array:
					{
						if (prototype.TypeAdapter == "strings-array-to-comma-delimited-string")
							return new StringsArrayToCommaDelimitedStringValueTransformer(prototype);
						else if (prototype.TypeAdapter == "oid-and-value-arrays-to-x500-name")
							return new ArrayToX500NameStringValueConverter(prototype);
					}
					break;

				case PFMKeyPrototype.Kinds.date:
					{
						if (prototype.TypeAdapter == null)
						{
							return new DateTimeToStringConverter();
						}
					}
					break;

				default: break;
			}
			return null;
		}

		/// <summary>
		/// True exactly for the hex data adapter and the two array adapters; plain data, date and
		/// string give false.
		/// </summary>
		public static bool GetBindingModeShouldChangeOnFocus(PFMKeyPrototype prototype)
		{
			if (prototype.Kind == PFMKeyPrototype.Kinds.array
				&& (prototype.TypeAdapter == "strings-array-to-comma-delimited-string"
				|| prototype.TypeAdapter == "oid-and-value-arrays-to-x500-name")
				||
				prototype.Kind == PFMKeyPrototype.Kinds.data
				&& prototype.TypeAdapter == "data-to-hex-string"
				)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Unlike the converter lookup, this accepts the plain string kind, which needs no
		/// converter. Arrays need one of the two named adapters, and data accepts no adapter or the
		/// hex adapter.
		/// </summary>
		public static bool IsSupportingPropertyOfKind(PFMKeyPrototype.Kinds kind, string? typeAdapter = null)
		{
			switch (kind)
			{
				case PFMKeyPrototype.Kinds.@string:
					if (typeAdapter == null)
						return true;
					break;
				case PFMKeyPrototype.Kinds.data:
					if (typeAdapter == null)
						return true;
					switch (typeAdapter)
					{
						case "data-to-hex-string":
							return true;
						default: break;
					}
					break;
				case PFMKeyPrototype.Kinds.array:
					switch (typeAdapter)
					{
						case "strings-array-to-comma-delimited-string":
							return true;
						case "oid-and-value-arrays-to-x500-name":
							return true;
						default: break;
					}
					break;
				case PFMKeyPrototype.Kinds.date:
					if (typeAdapter == null)
						return true;
					break;
				default: break;
			}
			return false;
		}
	}
}
