using brireBex.Prototype;
using System;
using System.Windows;

namespace brireBex.Instruments
{
    /// <summary>
    /// A base class for those instruments that reveal their choice by offering up buttons for the user to press.
    /// </summary>
    public class ButtonsInstrument : Instrument
    {
        /// <summary>
        /// A Boolean which tells the instrument if it should show the buttons or hide them.
        /// </summary>
        public static DependencyProperty ShowingButtonsProperty = DependencyProperty.Register(nameof(ShowingButtons),
                                                                                               typeof(Boolean),
                                                                                               typeof(DataInstrument),
                                                                                               new PropertyMetadata(true));
        /// <inheritdoc cref="ShowingButtonsProperty"/>
        public Boolean ShowingButtons
        {
            // The property is registered with DataInstrument as owner type, although this accessor
            // lives on ButtonsInstrument; the default is true, so buttons show unless turned off.
            get => (Boolean)GetValue(ShowingButtonsProperty);
            set => SetValue(ShowingButtonsProperty, value);
        }
    }
}
