/*
 * Shows one label-and-value line in a TextBlock and hides itself when there is nothing to display.
 * Both dependency properties share one change callback, and that callback rebuilds the text from
 * scratch on every change. The display therefore reflects the current pair whichever property is
 * set first. The name becomes a prefix coloured with the shared appearance's "Secondary" colour,
 * and the value is appended after it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NORSANEX.AttributedString;
using ViewKit;

namespace brireBex.InfoPanel
{
	public class AttributeView : TextBlock
	{
		public static DependencyProperty AttributeNameProperty =
			DependencyProperty.Register(
				"AttributeName",
				typeof(string),
				typeof(AttributeView),
				new PropertyMetadata(AttributeView.PropertyChangedCallback));

		public string AttributeName
		{
			get { return (string)GetValue(AttributeNameProperty); }
			set { SetValue(AttributeNameProperty, value); }
		}

		public static DependencyProperty AttributeValueProperty =
			DependencyProperty.Register(
				"AttributeValue",
				typeof(object),
				typeof(AttributeView),
				new PropertyMetadata(AttributeView.PropertyChangedCallback));

		public object AttributeValue
		{
			get { return GetValue(AttributeValueProperty); }
			set { SetValue(AttributeValueProperty, value); }
		}

		public AttributeView()
		{
			// Starts hidden; only resetDisplay makes it visible, and only once a string or
			// AttributedString value is present.
			this.Visibility = Visibility.Collapsed;
		}

		public static void PropertyChangedCallback(DependencyObject o, DependencyPropertyChangedEventArgs args)
		{
			var c = o as AttributeView;
			if (c == null)
			{
				return;
			}

			if (args.Property == AttributeView.AttributeNameProperty)
			{
				c.resetDisplay();
				return;
			}

			if (args.Property == AttributeView.AttributeValueProperty)
			{
				c.resetDisplay();
				return;
			}
		}

		/// <summary>
		/// A null name gives an empty prefix. A value of any other type, including null, collapses
		/// the view and returns before the inlines are touched.
		/// </summary>
		private void resetDisplay()
		{
			AttributedString attributedString;

			if (this.AttributeName is string name)
			{
				var attributes = new Dictionary<NORSANEX.AttributedString.Attribute, object>() {
					{ NORSANEX.AttributedString.Attribute.ForegroundColor, global::ViewKit.Color.ProvideColor("Secondary", global::ViewKit.Appearance.Shared.CurrentVisualAppearance) },
				};
				attributedString = new AttributedString(name + ": ", attributes);
			}
			else
			{
				attributedString = new AttributedString("");
			}

			if (this.AttributeValue is AttributedString attributedStringValue)
			{
				attributedString.Append(attributedStringValue);
			}
			else if (this.AttributeValue is string stringValue)
			{
				attributedString.Append(stringValue);
			}
			else
			{
				this.Visibility = Visibility.Collapsed;
				return;
			}

			var wpfInlines = AttributedStringWPF.Inlines(attributedString);

			// Clearing first keeps repeated rebuilds from stacking copies of the text.
			this.Inlines.Clear();
			this.Inlines.Add(wpfInlines);

			this.Visibility = Visibility.Visible;
		}
	}
}
