/*
 * Builds a notice that names a Payload's unfamiliar preference keys and offers to remove them.
 * Each DataContext change rebuilds the _text inlines and the _removeButton label for one key,
 * several keys or an empty set. Key names are styled in a monospace font and runs take the
 * Secondary color of the current appearance. RemoveUnfamiliarProperties sets the Payload's
 * UnfamiliarPreferenceKeys to null.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using brireBex.Model;
using ViewKit;
using brireBex.Properties;

namespace brireBex.View_Controllers.Field_Controllers
{
	public partial class UnfamiliarPropertiesNotice : UserControl
	{
		static FontFamily monospaceFontFamily = new FontFamily("Consolas");

		public UnfamiliarPropertiesNotice()
		{
			DataContextChanged += UnfamiliarPropertiesNotice_DataContextChanged;

			InitializeComponent();
		}

		private void UnfamiliarPropertiesNotice_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			Payload payloadDataContext = DataContext as Payload;
			// If the DataContext is not a Payload, or its dictionary is null, the previous text
			// and button label are left unchanged.
			if (payloadDataContext == null) return;

			var unfamiliarPreferenceKeys = payloadDataContext.UnfamiliarPreferenceKeys;
			if (unfamiliarPreferenceKeys != null)
			{
				if (unfamiliarPreferenceKeys.Count == 1)
				{
					// Construct the label.
					_removeButton.Content = MainStrings.RemoveProperty_UnfamiliarProperties_Title;
					Span labelSpan = new Span();
						labelSpan.Inlines.Add(new Run(MainStrings.ContainsSingle_UnfamiliarProperties_Title));

						// With exactly one key, Keys.First() is that key's name. It is placed
						// between the leading text and a period.
						Inline keyNameRun = new Run(unfamiliarPreferenceKeys.Keys.First());
						AddKeyNameAttributes(ref keyNameRun);
						labelSpan.Inlines.Add(keyNameRun);

						Inline periodRun = new Run(".");
						AddStandardAttributes(ref periodRun);
						labelSpan.Inlines.Add(periodRun);

						// Clearing first stops a rebuild from appending to the previous label.
						_text.Inlines.Clear();
						_text.Inlines.Add(labelSpan);
				}
				else if (unfamiliarPreferenceKeys.Count > 1)
				{
					// Construct the label.
					_removeButton.Content = MainStrings.RmPogBp5title;
					Span labelSpan = new Span();
						Inline containsMultipleRun = new Run(MainStrings.ContainsMultiple_UnfamiliarProperties_Title);
						AddStandardAttributes(ref containsMultipleRun);
						labelSpan.Inlines.Add(containsMultipleRun);
						
						// GetOxfordCommaSpan receives the key names, the two styling methods as
						// delegates, and "and" as the joining word.
						labelSpan.Inlines.Add(Utilities.GetOxfordCommaSpan(
							unfamiliarPreferenceKeys.Keys.ToList(),
							AddKeyNameAttributes,
							AddStandardAttributes,
							"and"));

						Inline periodRun = new Run(".");
						AddStandardAttributes(ref periodRun);
						labelSpan.Inlines.Add(periodRun);

						_text.Inlines.Clear();
						_text.Inlines.Add(labelSpan);
				}
				else
				{
					// Construct the label.
					_removeButton.Content = MainStrings.RmPogBp5title;
					Span labelSpan = new Span();
						// An empty but non-null dictionary shows a fixed message with no key
						// names.
						Inline nothingRun = new Run(MainStrings.qNbxVBg9title);
						AddStandardAttributes(ref nothingRun);
						labelSpan.Inlines.Add(nothingRun);

						_text.Inlines.Clear();
						_text.Inlines.Add(labelSpan);
				}
			}
		}

		/// <summary>
		/// The ref parameter matches the delegate form passed to GetOxfordCommaSpan. Only
		/// properties are set, and the reference itself is never replaced.
		/// </summary>
		void AddKeyNameAttributes(ref Inline run)
		{
			run.FontFamily = monospaceFontFamily;
			// The color is looked up on each call, so it reflects the appearance at the time of
			// the rebuild.
			run.Foreground = ViewKit.Color.ProvideColor(colorName: "Secondary", visualAppearance: Appearance.Shared.CurrentVisualAppearance);
		}

		void AddStandardAttributes(ref Inline run)
		{
			run.Foreground = ViewKit.Color.ProvideColor(colorName: "Secondary", visualAppearance: Appearance.Shared.CurrentVisualAppearance);
		}

		private void RemoveUnfamiliarProperties(object sender, RoutedEventArgs e)
		{
			Payload payloadDataContext = DataContext as Payload;
			if (payloadDataContext == null) return;
			// The whole removal is clearing the model's dictionary. This class rebuilds its own
			// text only when DataContext changes.
			payloadDataContext.UnfamiliarPreferenceKeys = null;
		}
	}
}
