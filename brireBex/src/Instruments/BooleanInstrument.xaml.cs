using brireBex.Custom_Controls;
using brireBex.Model;
using brireBex.Prototype;
using brireBex.View_Controllers.Value_Converters;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace brireBex.Instruments
{
    /// <summary>
    /// Interaction logic for BooleanInstrument.xaml
    /// </summary>
    public partial class BooleanInstrument : Instrument
    {
        /// <summary>
        /// Subscribes to both Checked and Unchecked so one handler sees every toggle; the binding
        /// itself is attached only later, when a data context arrives.
        /// </summary>
        public BooleanInstrument()
        {
            InitializeComponent();
            this.DataContextChanged += BooleanInstrument_DataContextChanged;
            _CheckBox.Checked += CheckBox_Toggled;
            _CheckBox.Unchecked += CheckBox_Toggled;
        }

        private void CheckBox_Toggled(object sender, RoutedEventArgs e)
        {
            if (this.DataContext is PreferenceKey data)
            {
                // The removal passcode reaction applies only to the key of that exact name in the
                // general configuration domain; a missing payload makes the comparison fail, so
                // nothing is forwarded.
                if (data.Payload?.DomainPrototype.DomainString == NORSANEX.Manifests.GlobalConstants.GeneralConfigurationDomainString
                    && data.Prototype.Name == "HasRemovalPasscode")
                {
                    // Toggling `HasRemovalPasscode` is passed on to the main window, which handles the removal passcode.
                    if (this.Window() is MainWindow mainWindow)
                        mainWindow.UserToggledHasRemovalPasscode(_CheckBox.IsChecked ?? false);
                }
            }
        }

        /// <summary>
        /// Runs on every data context change, so the binding, unset value and margin are rebuilt
        /// for each new key; a context that isn't a PreferenceKey leaves the previous state in
        /// place.
        /// </summary>
        private void BooleanInstrument_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(this.DataContext is PreferenceKey key))
                return;

            Binding binding = new Binding
            {
                Mode = BindingMode.TwoWay,
                Path = new PropertyPath(nameof(PreferenceKey.Value))
            };
            if (key.Prototype.Kind == PFMKeyPrototype.Kinds.integer)
            {
                /* An integer key holds its state as a number, so a converter turns it into
                 * a boolean for the check box.
                 */
                binding.Converter = IntegerToBooleanConverter.Shared;
            }

            // The unset value is taken from the prototype default, passed through the same
            // converter as the binding so an integer default of 0 or 1 becomes false or true. A
            // default that doesn't yield a bool leaves ValueToUnset as it was.
            if (key.Prototype.DefaultValue is object defaultValue)
            {
                if (binding.Converter is IValueConverter converter)
                {
                    object maybeBool = converter.Convert(defaultValue, typeof(bool), null, System.Globalization.CultureInfo.CurrentCulture);
                    if (maybeBool is bool converted)
                        _CheckBox.ValueToUnset = converted;
                }
                else if (defaultValue is bool directBool)
                {
                    _CheckBox.ValueToUnset = directBool;
                }
            }

            /* Replace any previous binding of the check box with the new one.
             */
            BindingOperations.ClearBinding(_CheckBox, NullifyingCheckbox.UnsettableIsCheckedProperty);
            BindingOperations.SetBinding(_CheckBox, NullifyingCheckbox.UnsettableIsCheckedProperty, binding);

            // Indents 20 units per level, e.g. level 2 gives a left margin of 40; the other margin
            // sides are kept.
            if (key.Prototype.IndentationLevel > 0)
                _CheckBox.Margin = new Thickness(20 * key.Prototype.IndentationLevel,
                                                 _CheckBox.Margin.Top,
                                                 _CheckBox.Margin.Right,
                                                 _CheckBox.Margin.Bottom);
        }

        /// <summary>
        /// Only plain boolean or integer keys qualify; any type adapter disqualifies both.
        /// </summary>
        public static bool IsSupportingPropertyOfKind(PFMKeyPrototype.Kinds kind, string? typeAdapter = null)
        {
            switch (kind)
            {
                /* An integer is also supported because it's a "BOOL as an 'int'".
                 * That is, a value of ZERO or ONE, no more or less.
                */
                case PFMKeyPrototype.Kinds.boolean when typeAdapter is null:
                // Integer keys are accepted only because the check box binding converts them,
                // which assumes the values are 0 or 1.
                case PFMKeyPrototype.Kinds.integer when typeAdapter is null:
                    return true;
                default:
                    return false;
            }
        }
    }
}
