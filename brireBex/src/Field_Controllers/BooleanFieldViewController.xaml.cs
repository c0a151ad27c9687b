/*
 * Shows a preference key as a checkbox bound two-way to the field's value, with integer-kind
 * values passed through the shared integer-to-boolean converter. The constructor also works out
 * the checkbox's unset value from the prototype default, converting it the same way as the
 * binding, and indents the box by the prototype's level. IsSupportingPropertyOfKind reports which
 * kinds this controller accepts, and each click runs validation and change notification.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using brireBex.Model;
using brireBex.Prototype;
using brireBex.View_Controllers;
using brireBex.View_Controllers.Value_Converters;

namespace brireBex.Field_Controllers
{
	/// <summary>
	/// Interaction logic for BooleanFieldViewController.xaml
	/// </summary>
	public partial class BooleanFieldViewController: FieldViewController
	{
		public BooleanFieldViewController(PreferenceKey field)
			: base(field)
		{
			InitializeComponent();
			
			// The binding has no explicit source, so "Field.Value" is resolved against the
			// checkbox's inherited data context.
			Binding bind = new Binding();
			bind.Mode = BindingMode.TwoWay;
			bind.Path = new PropertyPath("Field.Value");
			if (field.Prototype.Kind == PFMKeyPrototype.Kinds.integer)
			{
				bind.Converter = IntegerToBooleanConverter.Shared;
			}
			// The default goes through the binding's own converter so that ValueToUnset is a bool
			// like the checkbox state; an integer default becomes a bool this way. If the result
			// is not a bool, or there is no converter and the default is not a bool, ValueToUnset
			// is left as it was.
			object valueToUnset = Field.Prototype.DefaultValue;
			if (valueToUnset != null)
			{
				var converter = bind.Converter;
				if (converter != null)
				{
					var convertedUnset = converter.Convert(valueToUnset, typeof(bool), null, System.Globalization.CultureInfo.CurrentCulture);
					if (convertedUnset is bool confirmedConvertedUnset)
					{
						_CheckBox.ValueToUnset = confirmedConvertedUnset;
					}
				}
				else if (valueToUnset is bool confirmedUnset)
				{
					_CheckBox.ValueToUnset = confirmedUnset;
				}
			}
			// The target is the checkbox's UnsettableIsChecked property rather than IsChecked.
			BindingOperations.SetBinding(_CheckBox, Custom_Controls.NullifyingCheckbox.UnsettableIsCheckedProperty, bind);
			// The left margin is 20 units per level, so level 2 gives 40; the other three sides
			// are kept.
			if (Field.Prototype.IndentationLevel > 0)
			{
				_CheckBox.Margin = new Thickness(20 * Field.Prototype.IndentationLevel,
					_CheckBox.Margin.Top, _CheckBox.Margin.Right, _CheckBox.Margin.Bottom);
			}
		}
		
		/// <summary>
		/// Only boolean and integer kinds with no type adapter return true; any adapter, or any
		/// other kind, gives false.
		/// </summary>
		public static bool IsSupportingPropertyOfKind(PFMKeyPrototype.Kinds kind, string? typeAdapter = null)
		{
			switch (kind)
			{
				case PFMKeyPrototype.Kinds.boolean:
					if (typeAdapter == null)
						return true;
					break;
				case PFMKeyPrototype.Kinds.integer:
					if (typeAdapter == null)
						return true;
					break;
				default: break;
			}
			return false;
		}
		
		/// <summary>
		/// The value itself travels through the two-way binding; this handler only triggers
		/// validation and notification.
		/// </summary>
		private void _CheckBox_Click(object sender, RoutedEventArgs e)
		{
			this.ValidateAndNotifyOfChange();
		}
	}
}
