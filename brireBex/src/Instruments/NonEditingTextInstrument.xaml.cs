/*
 * Shows a bound PreferenceKey's value as read-only text through the ValueStringRepresentation
 * property. It follows the current key's PropertyChanged and recomputes the text when Value
 * changes, and clears the text when the DataContext is not a key. The ValueConverter comes from
 * the prototype only for the String instrument type; otherwise no converter is used.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace brireBex.Instruments
{
    /// <summary>
    /// Interaction logic for NonEditingTextInstrument.xaml
    /// </summary>
    public partial class NonEditingTextInstrument : TextBasedInstrument
    {
        public NonEditingTextInstrument()
        {
            InitializeComponent();
            DataContextChanged += NonEditingTextInstrument_DataContextChanged;
        }

		internal void SetValueConverterUsingPrototypeAndInstrumentType(Prototype.PFMKeyPrototype prototype, Instruments.InstrumentFactory.Types instrumentType)
		{
			if (instrumentType == InstrumentFactory.Types.String)
			{
				ValueConverter = GetValueTransformerForPrototype(prototype);
			}
			else
			{
				ValueConverter = null;
			}
		}

		private void NonEditingTextInstrument_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (e.OldValue is Model.PreferenceKey oldValue)
				oldValue.PropertyChanged -= PreferenceKey_PropertyChanged;

            if (DataContext is not Model.PreferenceKey newValue)
            {
                ValueStringRepresentation = null;

                return;
            }

			newValue.PropertyChanged += PreferenceKey_PropertyChanged;

			ResetValueStringRepresentation();
		}

		private void PreferenceKey_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Drops events from a key that is no longer this control's DataContext.
			if (sender != DataContext)
				return;

			if (e.PropertyName != nameof(Model.PreferenceKey.Value))
				return;

			ResetValueStringRepresentation();
		}

        public static DependencyProperty ValueStringRepresentationProperty =
            DependencyProperty.Register("ValueStringRepresentation", typeof(string), typeof(NonEditingTextInstrument));

        private void ResetValueStringRepresentation()
        {
            if (DataContext is not Model.PreferenceKey preferenceData)
                return;

            // A missing converter or a non-string result falls back to Value when it is already a
            // string; for example an integer with no converter displays as null.
            ValueStringRepresentation = (ValueConverter?.Convert(preferenceData.Value, typeof(string), null, CultureInfo.CurrentCulture) as string) ?? preferenceData.Value as string;
        }
        public string? ValueStringRepresentation { get { return (string?)GetValue(ValueStringRepresentationProperty); } set { SetValue(ValueStringRepresentationProperty, value); } }
    }
}
