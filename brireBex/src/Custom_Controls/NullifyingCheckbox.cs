/*
 * Check box that mirrors its IsChecked into a nullable UnsettableIsChecked. It writes null instead
 * of the chosen value when that value equals ValueToUnset, the unsetting preference is on, and the
 * binding source is a PreferenceKey that is not Required. Changes to either dependency property
 * flow back through ResetIsChecked, which turns null into ValueToUnset or false, so IsChecked and
 * the bound value stay in step. Alt-clicking forces the box to ValueToUnset and stores that value
 * explicitly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using brireBex.Model;
using brireBex.Properties;

namespace brireBex.Custom_Controls {
    public class NullifyingCheckbox : CheckBox {
        public static DependencyProperty UnsettableIsCheckedProperty = DependencyProperty.Register(
            nameof(UnsettableIsChecked), typeof(bool?), typeof(NullifyingCheckbox),
            new PropertyMetadata(OnUnsettableIsCheckedChanged
        ));

        public static void OnUnsettableIsCheckedChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
            if (o is NullifyingCheckbox checkbox) {
                checkbox.ResetIsChecked(args.NewValue as bool?);
            }
        }

        public bool? UnsettableIsChecked {
            get => (bool?) GetValue(UnsettableIsCheckedProperty);
            set => SetValue(UnsettableIsCheckedProperty, value);
        }

        public static DependencyProperty ValueToUnsetProperty = DependencyProperty.Register(
           nameof(ValueToUnset), typeof(bool?), typeof(NullifyingCheckbox),
           new PropertyMetadata(ValueToUnsetChanged
       ));

        /// <summary>
        /// Recomputes IsChecked so that an unset value follows the new default.
        /// </summary>
        public static void ValueToUnsetChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
            if (o is NullifyingCheckbox checkbox) {
                checkbox.ResetIsChecked(checkbox.UnsettableIsChecked);
            }
        }

        public bool? ValueToUnset {
            get => (bool?) GetValue(ValueToUnsetProperty);
            set => SetValue(ValueToUnsetProperty, value);
        }

        private bool SuspendUnsetting;

        /// <summary>
        /// Null stands for unset and shows as ValueToUnset, or as false when that is null too; for
        /// example, with ValueToUnset true, a null value gives a checked box.
        /// </summary>
        protected void ResetIsChecked(bool? value) {
            if (value.HasValue) {
                this.IsChecked = value.Value;
            }
            else {
                this.IsChecked = ValueToUnset ?? false;
            }
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e) {
            base.OnPropertyChanged(e);

            if (e.Property != IsCheckedProperty) {
                return;
            }
            if (!(e.NewValue is bool newValue)) {
                return;
            }

            // Setting null re-enters ResetIsChecked, which sets IsChecked to ValueToUnset, the
            // value it already holds, so no loop follows.
            if (Settings.Default.preferencesDefaultsUnsetDefaultBooleans && !SuspendUnsetting) {
                if (newValue == ValueToUnset) {
                    if (this.GetBindingExpression(UnsettableIsCheckedProperty) is System.Windows.Data.BindingExpression bindingExpression) {
                        if (bindingExpression.ResolvedSource is PreferenceKey key) {
                            if (!key.Required) {
                                UnsettableIsChecked = null;
                                return;
                            }
                        }
                    }
                }
            }

            // Writing the same value back through ResetIsChecked leaves IsChecked unchanged, which
            // ends the round trip.
            UnsettableIsChecked = newValue;
        }

        protected override void OnToggle() {
            //Easter Egg
            if (Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)) {
                if (ValueToUnset is bool value) {
                    SuspendUnsetting = true;
                    var previousValue = IsChecked;
                    IsChecked = value;
                    // If the box already held the value, IsChecked does not change and
                    // OnPropertyChanged never runs, so the bound value must be written here
                    // instead.
                    if (previousValue == value) {
                        UnsettableIsChecked = value;
                    }
                    SuspendUnsetting = false;
                    return;
                }
            }
            base.OnToggle();
        }
    }
}
