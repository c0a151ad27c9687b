/*
 * Defines a text box with a Placeholder dependency property that defaults to "Search...", styled
 * from one shared resource dictionary. That dictionary's clear-button handler empties whichever
 * text box the clicked button's template belongs to.
 */
using System.Windows;
using System.Windows.Controls;

namespace ViewKit
{
    public class TextField : TextBox
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(TextField), new PropertyMetadata("Search..."));

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        /// <summary>
        /// The style comes from TextFieldResources, so that subclasses in other assemblies load no
        /// XAML of their own.
        /// </summary>
        public TextField() : base()
        {
            Style = (Style)TextFieldResources.Shared["TextFieldStyle"];
        }
    }

    public partial class TextFieldResources : ResourceDictionary
    {
        /// <summary>
        /// Created once when the type is first used, then shared by every TextField for its style
        /// lookup.
        /// </summary>
        public static TextFieldResources Shared { get; } = new TextFieldResources();

        public TextFieldResources()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The sender is a button inside the text box template, and its TemplatedParent is the text
        /// box itself. If any step is null or not a TextBox, the handler does nothing.
        /// </summary>
        private void ClearSearchTermButton_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement)?.TemplatedParent as TextBox)?.Clear();
        }
    }
}
