/*
 * Base class for text-box field editors, supplying handlers for text changes, focus, end of
 * editing, typed and pasted input, and key presses. Input is filtered by building the text the box
 * would hold and asking ValueConverter to convert it back to the prototype's value type, and a
 * null result rejects it. When a subclass opts in, the binding becomes one-way-to-source while the
 * box has focus and returns to default when editing ends. The class also builds a placeholder from
 * the prototype's placeholder and a required marker, and rebuilds it whenever the requirement
 * changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Input;

using brireBex.Model;
using brireBex.Prototype;
using brireBex.Properties;
using brireBex.View_Controllers.Value_Converters;
using System.Windows.Data;
using System.Globalization;

namespace brireBex.Field_Controllers
{
	public class TextFieldBasedFieldViewController: FieldViewController
	{
		public TextFieldBasedFieldViewController(PreferenceKey field)
			: base(field)
		{
			// Runs in the constructor and again from FieldRequirementChanged.
			UpdatePlaceholderText();
		}

		protected virtual bool ShouldBindingModeChangeOnFocus()
		{
			return false;
		}
		
		public void ControlTextDidChange(object? sender, TextChangedEventArgs e)
		{
			ValidateAndNotifyOfChange();
		}
		/// <summary>
		/// The text is captured and reassigned after rebinding, so the box keeps what it showed
		/// when focus arrived.
		/// </summary>
		protected void ControlTextDidGetFocus(object? sender, RoutedEventArgs e)
		{
			if (ShouldBindingModeChangeOnFocus())
			{
				if (sender is TextBox textControl)
				{
					var textValue = textControl.Text;
					Rebind(textControl, TextBox.TextProperty, BindingMode.OneWayToSource);
					textControl.Text = textValue;
				}
			}
		}
		protected void ControlTextDidEndEditing(object? sender, RoutedEventArgs e)
		{
			if (ShouldBindingModeChangeOnFocus())
			{
				if (sender is TextBox textControl)
				{
					// Default mode restores the normal binding to the source; validation follows
					// whether or not the mode switched.
					Rebind(textControl, TextBox.TextProperty, BindingMode.Default);
				}
			}
			ValidateAndNotifyOfChange();
		}
		
		protected void ControlTextInputPreview(object sender, System.Windows.Input.TextCompositionEventArgs e)
		{
			if (!(sender is TextBox textControl))
				return;
			
			var testValue = GetTextPreview(textControl, e.Text);
			var culture = textControl.Language.GetEquivalentCulture();
			// Setting Handled to true discards a keystroke whose resulting text fails validation.
			e.Handled = !ValidateTextPreview(testValue, culture);
		}
		protected void ControlPasteHandler(object sender, DataObjectPastingEventArgs e)
		{
			if (!(sender is TextBox textControl))
				return;
			
			// Clipboard data that is not a string cancels the paste, as does text that fails
			// validation.
			var clipboardObject = e.DataObject.GetData(typeof(string));
			if (clipboardObject != null)
			{
				if (clipboardObject is string pastedText)
				{
					var testValue = GetTextPreview(textControl, pastedText);
					var culture = textControl.Language.GetEquivalentCulture();
					var passes = ValidateTextPreview(testValue, culture);
					if (passes)
						return;
				}
			}
			e.CancelCommand();
		}
		/// <summary>
		/// A selection is replaced: in "1234" with start 1, length 2 and new text "9", the result
		/// is "1" + "9" + "4" = "194". With no selection the text is inserted at the caret: "12"
		/// with the caret at 2 and "3" gives "123".
		/// </summary>
		private string GetTextPreview(TextBox textBox, string newText)
		{
			string testValue;
			if (textBox.SelectionLength > 0)
			{
				testValue = textBox.Text.Substring(0, textBox.SelectionStart)
				+ newText
				+ textBox.Text.Substring(textBox.SelectionStart + textBox.SelectionLength);
			}
			else
			{
				if (textBox.Text.Length >= textBox.CaretIndex)
				{
					testValue = textBox.Text.Insert(textBox.CaretIndex, newText);
				}
				else
				{
					testValue = textBox.Text + newText;
				}
			}
			return testValue;
		}
		
		/// <summary>
		/// A null converter accepts anything and a null expected type rejects anything; otherwise
		/// any non-null ConvertBack result passes.
		/// </summary>
		private bool ValidateTextPreview(string textPreview, CultureInfo? culture = null)
		{
			if (ValueConverter != null)
			{
				var expectedType = Field.Prototype.GetCSTypeOfValue();
				return expectedType != null && ValueConverter.ConvertBack(textPreview, expectedType, null, culture) != null;
			}
			return true;
		}
		
		public static DependencyProperty FullPlaceholderStringProperty = DependencyProperty.Register("FullPlaceholderString", typeof(string), typeof(TextFieldBasedFieldViewController));
		public object? FullPlaceholderString { get => (string?)GetValue(FullPlaceholderStringProperty); set => SetValue(FullPlaceholderStringProperty, value); }
		
		protected IValueConverter? ValueConverter;
		
		protected void UpdatePlaceholderText()
		{
			if (!(Field is PreferenceKey field))
				return;
			// An optional field with no placeholder returns here and leaves FullPlaceholderString
			// as it was.
			if (field.Prototype.ValuePlaceholder == null && field.RequirementType == PreferenceKey.RequirementTypes.optional)
				return;

			var phStrings = new List<string>();
			if (Field.Prototype.ValuePlaceholder is string valuePhString)
			{
				phStrings.Add(valuePhString);
			}
			if (Field.Required)
			{
				phStrings.Add(GlobalConstants.TextFieldsRequiredPlaceholder);
			}
			// The parts are joined with a space, the prototype placeholder first and then the
			// required marker; an empty list gives null.
			FullPlaceholderString = phStrings.Count() > 0 ? string.Join(" ", phStrings) : null;
		}
		protected override void FieldRequirementChanged()
		{
			base.FieldRequirementChanged();
			UpdatePlaceholderText();
		}
		/// <summary>
		/// Shift+Return appends a line break at the end of the text, not at the caret, and moves
		/// the caret there. Return alone pushes the text to the source at once, and both keys are
		/// marked handled.
		/// </summary>
		protected void ControlPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (!(sender is TextBox textControl))
				return;
			
			if (Keyboard.Modifiers == ModifierKeys.Shift && Keyboard.IsKeyDown(Key.Return))
			{
				textControl.Text += "\r\n";
				textControl.SelectionStart = textControl.Text.Length; //Moves cursor to end
				e.Handled = true;
			}
			else if (Keyboard.IsKeyDown(Key.Return))
			{
				var bindingExpr = BindingOperations.GetBindingExpression(textControl, TextBox.TextProperty);
				bindingExpr?.UpdateSource();
				e.Handled = true;
			}
		}
		/// <summary>
		/// Only the Space key is checked here, with the same would-be-text validation as typed
		/// input.
		/// </summary>
		protected void ControlPreviewKeyDownNumeric(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.Space)
			{
				if (sender is TextBox textControl)
				{
					var testValue = GetTextPreview(textControl, " ");
					var culture = textControl.Language.GetEquivalentCulture();
					e.Handled = !ValidateTextPreview(testValue, culture);
				}
			}
		}
	}
}
