using brireBex.Model;
using brireBex.Prototype;
using brireBex.View_Controllers.Value_Converters;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace brireBex.Instruments {
	/// <summary>
	/// Superclass for instruments editing values by directly typing text into text fields.
	/// </summary>
	public abstract class TextBasedInstrument : Instrument {

		#region Fields and Properties

		/// <summary>
		/// Always up-to-date text describing the expected value, required state and any kind of constraints.
		/// </summary>
		public static DependencyProperty FullPlaceholderStringProperty = DependencyProperty.Register("FullPlaceholderString", typeof(string), typeof(TextBasedInstrument));

		/// <summary>
		/// Always up-to-date text describing the expected value, required state and any kind of constraints.
		/// </summary>
		public object FullPlaceholderString {
			get { return (string)GetValue(FullPlaceholderStringProperty); }
			set { SetValue(FullPlaceholderStringProperty, value); }
		}

		/// <summary>
		/// Two-way-updating value converter for the input text. Transforms new input text into a value for the preference value, and vice-versa.
		/// </summary>
		protected IValueConverter ValueConverter;

		#endregion

		#region Initialization

		/// <summary>
		/// A simple initializer.
		/// </summary>
		public TextBasedInstrument() {
			DataContextChanged += TextBasedInstrument_DataContextChanged;
		}

		/// <summary>
		/// Invoked after the DataContext changes, indicating that the associated preference key has changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected virtual void TextBasedInstrument_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e) {

			// Null stands for "no previous key", so a first assignment always counts as a
			// prototype change and builds the converter and binding.
			PFMKeyPrototype oldPrototype = null;
			if (e.OldValue is PreferenceKey preferenceKeyOld) {
				// Unsubscribing the old key keeps it from updating this instrument's placeholder
				// after the instrument has moved on to another key.
				preferenceKeyOld.RequiredChanged -= PreferenceKey_RequiredChanged;
				oldPrototype = preferenceKeyOld.Prototype;
			}

			if (DataContext is PreferenceKey preferenceKeyNew) {
				preferenceKeyNew.RequiredChanged += PreferenceKey_RequiredChanged;
				// Converter, paste handler and bindings depend only on the prototype, so keys
				// sharing a prototype keep the current setup and skip the rebind.
				if (oldPrototype != preferenceKeyNew.Prototype) {
					Control textControl = GetTextControl();
					if (textControl != null) {
						// The paste handler is removed before the converter is chosen so it ends
						// up attached only for integer and real converters and never twice.
						DataObject.RemovePastingHandler(textControl, ControlPasteHandler);

						IValueConverter transformerValue = GetValueTransformerForPrototype(preferenceKeyNew.Prototype);
						if (transformerValue != null) {
							if (transformerValue is ArrayToX500NameStringValueConverter transformerToX500) {
								// These converters are handed the key itself after construction,
								// so each new key must be set here even though the converter was
								// made from the prototype.
								transformerToX500.RootPreferenceKey = preferenceKeyNew;
							} else if (transformerValue is StringsArrayToCommaDelimitedStringValueTransformer transformerToCSList) {
								transformerToCSList.RootPreferenceKey = preferenceKeyNew;
							} else if (transformerValue is IntegerToStringConverter || transformerValue is RealToStringConverter) {
								// Reject pasted text that would not result in a valid numeric representation.
								DataObject.AddPastingHandler(textControl, ControlPasteHandler);
							}
						}
						// The field is assigned before BindViews because the new binding reads
						// ValueConverter as its converter.
						ValueConverter = transformerValue;

						UnbindViews();
						BindViews();
						// Clears the cached focus-mode decision so that it is worked out again for
						// the new prototype.
						BindingModeShouldChangeOnFocus = null;
					}
				}
				if (ValueConverter is ArrayToX500NameStringValueConverter keptToX500) {
					keptToX500.RootPreferenceKey = preferenceKeyNew;
				} else if (ValueConverter is StringsArrayToCommaDelimitedStringValueTransformer keptToCSList) {
					keptToCSList.RootPreferenceKey = preferenceKeyNew;
				}
			}
			// Runs on every data context change, including to a non-key context, which clears the
			// placeholder.
			UpdatePlaceholderText();
		}

		private void PreferenceKey_RequiredChanged() {
			UpdatePlaceholderText();
		}

		#endregion
		#region Bindings

		/// <summary>
		/// Cache for ShouldBindingModeChangeOnFocus; null means not yet computed for the current
		/// prototype.
		/// </summary>
		private bool? BindingModeShouldChangeOnFocus = null;

		/// <summary>
		/// Returns whether it's worthwile to have input text fields be in one-way binding mode, and therefore update preference values only when other input text fields gain/lose input focus.
		/// This is the case if the converter's a bit expensive or when we're also validating input (which is an expensive operation).
		/// </summary>
		/// <returns>Whether it's worthwile to have input text fields be in one-way binding mode.</returns>
		protected bool ShouldBindingModeChangeOnFocus() {
			if (BindingModeShouldChangeOnFocus != null) {
				return (bool)BindingModeShouldChangeOnFocus;
			}
			// Without a key, false is cached, so the focus handlers leave the binding alone until
			// the next prototype change clears the cache.
			if (!(DataContext is PreferenceKey preferenceKey)) {
				BindingModeShouldChangeOnFocus = false;
				return false;
			}

			bool result = GetBindingModeShouldChangeOnFocus(preferenceKey.Prototype);
			BindingModeShouldChangeOnFocus = result;
			return result;
		}

		/// <summary>
		/// Returns whether it's worthwile to have input text fields be in one-way binding mode, and therefore update preference values only when other input text fields gain/lose input focus.
		/// This is the case if the prototype requires a converter that is a bit expensive or when we're also validating input (which is an expensive operation).
		/// </summary>
		/// <param name="prototype">The prototype to check.</param>
		/// <returns>Whether it's worthwile to have input text fields be in one-way binding mode.</returns>
		public static bool GetBindingModeShouldChangeOnFocus(PFMKeyPrototype prototype) {
			// The same type adapters that get a dedicated converter in
			// GetValueTransformerForPrototype; integers and reals qualify through their validating
			// converters.
			if (
				(prototype.Kind == PFMKeyPrototype.Kinds.array && (prototype.TypeAdapter == "strings-array-to-comma-delimited-string" || prototype.TypeAdapter == "oid-and-value-arrays-to-x500-name")) ||
				(prototype.Kind == PFMKeyPrototype.Kinds.data && prototype.TypeAdapter == "data-to-hex-string") ||
				(prototype.Kind == PFMKeyPrototype.Kinds.integer || prototype.Kind == PFMKeyPrototype.Kinds.real || prototype.Kind == PFMKeyPrototype.Kinds.date)
			) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// Gets called when a input text field has gotten focus.
		/// </summary>
		protected void ControlTextDidGetFocus(object sender, RoutedEventArgs e) {
			if (ShouldBindingModeChangeOnFocus()) {
				if (GetTextControl() is TextBox textBox) {
					string currentText = textBox.Text;
					// While focused, the binding only writes to the source, so the converter's
					// output is not pushed back into the text box during typing.
					UnbindViews();
					BindViews(BindingMode.OneWayToSource);
					// Text is reassigned after rebinding so the box shows what the user had, not
					// what the rebind produced.
					textBox.Text = currentText; // When e.g. focus changes on the same input text fields e.g. because we changed the content of the field (pasting) we have to re-assign text to make the text fields be updated with the current text value.
				}
			}
		}

		/// <summary>
		/// Gets called when a input text field has been left.
		/// </summary>
		protected void ControlTextDidEndEditing(object sender, RoutedEventArgs e) {
			if (ShouldBindingModeChangeOnFocus()) {
				UnbindViews();
				// Restores the default two-way binding so the field again shows the converted
				// value.
				BindViews();
			}
		}

		/// <summary>
		/// Called before any kind of text input into text fields & comboboxes is about to happen, both by typing and by pasting.
		/// Validates whether the new input leads to valid input, and if not causes the input event to be swallowed.
		/// </summary>
		protected void ControlTextInputPreview(object sender, TextCompositionEventArgs e) {
			if (ValueConverter is NullifiedStringConverter || ValueConverter == null) {
				return;
			}
			// Handled set to true swallows the typed text; only text whose full resulting string
			// converts back to non-null is let through.
			e.Handled = !ValidateNewText(GetTextControl(), e.Text);
		}

		/// <summary>
		/// Called before any pasting event of control takes place. Intercepts the event and invalidates it, if the pasted stuff were be illegal input.
		/// </summary>
		protected void ControlPasteHandler(object sender, DataObjectPastingEventArgs e) {
			if (!(sender is Control control)) {
				return;
			}
			// Non-text paste data yields null and falls through to CancelCommand, so only text can
			// be pasted into numeric fields.
			object data = e.DataObject.GetData(typeof(string));
			if (data != null) {
				if (data is string stringValue) {
					if (ValidateNewText(control, stringValue)) {
						return;
					}
				}
			}
			e.CancelCommand();
		}

		/// <summary>
		/// Returns the text a text box would have if newText was inserted.
		/// </summary>
		/// <param name="textBox">The text box into which text is to be inserted.</param>
		/// <param name="newText">The text that should be inserted into the text box's inserted text as if the user did an insert.</param>
		/// <returns>Returns the text the text box's text would be if new text was inserted.</returns>
		private string GetTextPreview(TextBox textBox, string newText) {
			string text;
			// With a selection, the new text replaces it: text "12345", selection start 1, length
			// 2, new "x" gives "1x45".
			if (textBox.SelectionLength > 0) {
				text = textBox.Text.Substring(0, textBox.SelectionStart) + newText + textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);
			} else {
				// Defends against a caret beyond the end of the text, which would make Insert
				// throw; the text is then appended.
				if (textBox.Text.Length >= textBox.CaretIndex) {
					text = textBox.Text.Insert(textBox.CaretIndex, newText);
				} else {
					text = textBox.Text + newText;
				}
			}
			return text;
		}

		/// <summary>
		/// Adds text to the control.
		/// </summary>
		/// <param name="control">The control to inject the text into.</param>
		/// <param name="newText">The new text that is to replace the control's text.</param>
		private static void AddText(Control control, string newText) {
			TextBox textBox;
			if (control is TextBox text) {
				textBox = text;
			} else if (control is ComboBox comboBox && comboBox.Template.FindName("PART_EditableTextBox", comboBox) is TextBox comboBoxText) {
				textBox = comboBoxText;
			} else {
				return;
			}

			int caretIndex = textBox.SelectionStart;
			textBox.BeginChange();
			textBox.SelectedText = newText;
			textBox.EndChange();
			// The caret is placed just after the inserted text: start 3 plus "\r\n" (length 2)
			// gives 5.
			textBox.CaretIndex = caretIndex + newText.Length;
		}

		/// <summary>
		/// Validates input text for the expected PFM type.
		/// </summary>
		/// <param name="control">The control whose reciever is the new text.</param>
		/// <param name="newText">The new text with which the control's or text's text will be replaced.</param>
		private bool ValidateNewText(Control control, string newText) {
			if (!(DataContext is PreferenceKey preferenceKey)) {
				return true;
			}
			// Missing and no-op converters accept any text, so nothing is validated.
			if (ValueConverter == null || ValueConverter is NullifiedStringConverter) {
				return true;
			}
			Type typeOfValue = GetCSTypeOfValue(preferenceKey.Prototype.Kind);
			if (typeOfValue == null) {
				return true;
			}
			// The control's language decides the culture used for parsing, so decimal separators
			// follow that language.
			CultureInfo formatCulture = control.Language.GetEquivalentCulture();

			if (control is TextBox textBox) {
				string newValue = GetTextPreview(textBox, newText);
				// The text is accepted only if the converter returns non-null for the whole
				// resulting string, not just the fragment being inserted.
				return ValueConverter.ConvertBack(newValue, typeOfValue, null, formatCulture) != null;
			}
			if (control is ComboBox comboBox && comboBox.Template.FindName("PART_EditableTextBox", comboBox) is TextBox comboBoxText) {
				string newValue = GetTextPreview(comboBoxText, newText);
				return ValueConverter.ConvertBack(newValue, typeOfValue, null, formatCulture) != null;
			}
			return true;
		}

		#endregion
		#region Placeholder Text

		/// <summary>
		/// Sets the control's FullPlaceholderString to match the input text fields expected value type, whether it is required, and adds further restrictions if applicable.
		/// </summary>
		protected void UpdatePlaceholderText() {
			if (!(DataContext is PreferenceKey preferenceKey)) {
				FullPlaceholderString = null;
				return;
			}
			// An optional key without a value placeholder gets no hint text at all.
			if (preferenceKey.Prototype.ValuePlaceholder == null && preferenceKey.RequirementType == PreferenceKey.RequirementTypes.None) {
				FullPlaceholderString = null;
				return;
			}
			List<string> brokenDownPlaceholderText = new List<string>();
			string valuePlaceholderString = preferenceKey.Prototype.ValuePlaceholder;
			if (valuePlaceholderString != null) {
				brokenDownPlaceholderText.Add(valuePlaceholderString);
			}
			if (preferenceKey.Required) {
				// The required marker is added only in table-cell mode; elsewhere a required key
				// shows only the value placeholder.
				if (TableCellMode) {
					brokenDownPlaceholderText.Add(GlobalConstants.TextFieldsRequiredPlaceholder);
				}
			}
			// Parts are joined with a single space, e.g. placeholder "host name" plus the required
			// marker.
			FullPlaceholderString = brokenDownPlaceholderText.Count() > 0 ? string.Join(" ", brokenDownPlaceholderText) : null;
		}

		#endregion
		#region Text Input

		/// <summary>
		/// Invoked when a key is pressed while the tereferenced instrument has input focus.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void ControlPreviewKeyDown(object sender, KeyEventArgs e) {
			if (!(sender is Control control)) {
				return;
			}
			if (!(DataContext is PreferenceKey preferenceKey)) {
				return;
			}
			switch (preferenceKey.Prototype.Kind) {
			case PFMKeyPrototype.Kinds.@string:
			case PFMKeyPrototype.Kinds.data:
				// Space is checked here because WPF does not raise PreviewTextInput for the space
				// key, so ControlTextInputPreview never sees it.
				if (e.Key == Key.Space) {
					// Reject the input if a space character would make the value invalid
					e.Handled = !ValidateNewText(control, " ");
				}
				// Alt+Return inserts a line break for string and data kinds only.
				if (Keyboard.Modifiers == ModifierKeys.Alt && Keyboard.IsKeyDown(Key.Return)) {
					AddText(control, "\r\n");
					e.Handled = true;
				}
				break;
			default:
				// Spaces are validated for all other kinds too; any other key goes on unhandled.
				if (e.Key == Key.Space) {
					e.Handled = !ValidateNewText(control, " ");
				}
				break;
			}
		}

		#endregion
		#region Getting Control Instances

		/// <summary>
		/// A subclass's method for providing a reference to its input text field control.
		/// </summary>
		/// <returns>A subclass's input text field.</returns>
		protected virtual Control GetTextControl() {
			return null;
		}

		#endregion

		/// <summary>
		/// Focuses the instrument for text editing, sets its edit text to match the pressed character, select all or point-select text, etc.
		/// </summary>
		/// <param name="editingEventArgs">Event args regarding what prompted this call.</param>
		/// <returns>Any kind of object giving context for taking focus down again. Return null if no object is needed, unless you need a reference to something set on the TableCellEditor itself (read: not its instrument).</returns>
		public object PrepareForEdit(RoutedEventArgs editingEventArgs) {
			if (!(GetTextControl() is TextBox textBox)) {
				return null;
			}
			textBox.Focus();
			string beforeEditOriginalValue = textBox.Text;
			if (editingEventArgs is TextCompositionEventArgs compositionEventArgs) {
				string newText;
				// A backspace as the first key clears the field instead of inserting a control
				// character.
				if (compositionEventArgs.Text == "\u0008") {
					newText = string.Empty;
				} else {
					newText = compositionEventArgs.Text; // Gives result of any deadchar composition.
				}
				textBox.Text = newText;
				// The caret goes after the typed character so further typing appends.
				textBox.Select(newText.Length, 0);
			} else if (editingEventArgs is MouseButtonEventArgs) {
				if (!PlaceCaretOnTextBox(textBox, Mouse.GetPosition(textBox))) {
					textBox.SelectAll();
				}
			} else {
				textBox.SelectAll();
			}
			// The text before editing is returned so the caller can restore it when the edit is
			// cancelled.
			return beforeEditOriginalValue;
		}

		/// <summary>
		/// Attempts to move the text cursor to the specified mouse position.
		/// </summary>
		/// <param name="textBox">A keyboard text box.</param>
		/// <param name="position">Mouse position.</param>
		/// <returns>Whether the text cursor could be successfully moved.</returns>
		private static bool PlaceCaretOnTextBox(TextBox textBox, Point position) {
			int characterPosition = textBox.GetCharacterIndexFromPoint(position, false);
			// GetCharacterIndexFromPoint returns -1 when the point is not on a character, because
			// snapping to the nearest character is off.
			if (characterPosition >= 0) {
				textBox.Select(characterPosition, 0);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Specify whether the TextBasedInstrument and its derivatives are suitable editors for a property kind.
		/// </summary>
		/// <param name="kind">Property kind.</param>
		/// <param name="typeAdapter">Name of the type adapter</param>
		/// <returns>true if the instrument is suitable to edit the specified kind, else false.</returns>
		public static bool IsSupportingPropertyOfKind(PFMKeyPrototype.Kinds kind, string typeAdapter = null) {
			switch (kind) {
			case PFMKeyPrototype.Kinds.@string:
				// For string, date, integer and real only the plain kind without a type adapter is
				// supported.
				if (typeAdapter == null) { return true; }
				break;
			case PFMKeyPrototype.Kinds.data:
				switch (typeAdapter) {
				case null:
				case "data-to-hex-string":
					return true;
				}
				break;
			case PFMKeyPrototype.Kinds.array:
				switch (typeAdapter) {
				case "strings-array-to-comma-delimited-string":
				case "oid-and-value-arrays-to-x500-name":
					return true;
				}
				break;
			case PFMKeyPrototype.Kinds.date:
				if (typeAdapter == null) { return true; }
				break;
			case PFMKeyPrototype.Kinds.integer:
				if (typeAdapter == null) { return true; }
				break;
			case PFMKeyPrototype.Kinds.real:
				if (typeAdapter == null) { return true; }
				break;
			}
			return false;
		}

		/// <summary>
		/// Looks up the appropriate converter to handle the prototyped's value kind and any type adapter handling instructions.
		/// Returns a no-op converter if none can be found.
		/// </summary>
		/// <param name="prototype">Prototype of the preference key.</param>
		/// <returns>The a converter appropriate for the prototyped values. May be an actual converter as well as a no-op converter.</returns>
		public static IValueConverter GetValueTransformerForPrototype(PFMKeyPrototype prototype) {
			switch (prototype.Kind) {
			case PFMKeyPrototype.Kinds.data:
				if (prototype.TypeAdapter == null) {
					return new UTF8DataToStringValueConverter();
				} else if (prototype.TypeAdapter == "data-to-hex-string") {
					return new DataToHexStringValueTransformer();
				}
				break;
			case PFMKeyPrototype.Kinds.array:
				if (prototype.TypeAdapter == "strings-array-to-comma-delimited-string") {
					return new StringsArrayToCommaDelimitedStringValueTransformer(prototype);
				} else if (prototype.TypeAdapter == "oid-and-value-arrays-to-x500-name") {
					return new ArrayToX500NameStringValueConverter(prototype);
				}
				break;
			case PFMKeyPrototype.Kinds.date:
				if (prototype.TypeAdapter == null) {
					return new DateTimeToStringConverter();
				}
				break;
			case PFMKeyPrototype.Kinds.integer:
				if (prototype.TypeAdapter == null) {
					return new IntegerToStringConverter();
				}
				break;
			case PFMKeyPrototype.Kinds.real:
				if (prototype.TypeAdapter == null) {
					return new RealToStringConverter();
				}
				break;
			default:
				break;
			}
			// Kinds without a matching adapter get the no-op converter, which validation treats as
			// "accept any text".
			return new NullifiedStringConverter();
		}

		/// <summary>
		/// Performs the binding from the data context view model's composed preference key value to the input view.
		/// </summary>
		protected virtual void BindViews(BindingMode bindingMode = BindingMode.Default) {
			Control textControl = GetTextControl();
			if (textControl == null) {
				return;
			}
			Binding myValueTextFieldBinding = new Binding {
				Mode = bindingMode,
				Converter = ValueConverter,
				Path = new PropertyPath(nameof(PreferenceKey.Value)),
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
			};

			// TextBox.TextProperty is also the target for an editable ComboBox control, so a
			// subclass returning one binds its Text here.
			BindingOperations.SetBinding(textControl, TextBox.TextProperty, myValueTextFieldBinding);
		}
		/// <summary>
		/// Removes bindings between the view and its data context view model.
		/// </summary>
		protected virtual void UnbindViews() {
			BindingOperations.ClearBinding(GetTextControl(), TextBox.TextProperty);
		}

		/// <summary>
		/// Gets the .NET-native type the specified property kind is mapped onto.
		/// </summary>
		/// <param name="kind">The property kind in question.</param>
		/// <returns>The .NET-native type the given property kind is mapped onto. May be null type, too.</returns>
		private Type GetCSTypeOfValue(PFMKeyPrototype.Kinds kind) {
			switch (kind) {
			case PFMKeyPrototype.Kinds.@boolean:
				return typeof(bool);
			case PFMKeyPrototype.Kinds.real:
				return typeof(double);
			case PFMKeyPrototype.Kinds.integer:
				return typeof(long);
			case PFMKeyPrototype.Kinds.data:
				return typeof(byte[]);
			case PFMKeyPrototype.Kinds.array:
				return typeof(List<object>);
			case PFMKeyPrototype.Kinds.dictionary:
				return typeof(Dictionary<string, object>);
			case PFMKeyPrototype.Kinds.@string:
				return typeof(string);
			default:
				// Date and unknown kinds return null, and ValidateNewText then accepts any text
				// for them.
				return null;
			}
		}
	}
}
