using System.Windows;
using System.Windows.Controls;

namespace ViewKit
{
    public partial class TextField : TextBox
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(TextField), new PropertyMetadata("Search..."));

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        public TextField() : base()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Emptying Text fires the template trigger, which shows the placeholder and hides this
        /// button. The button is not focusable, so focus stays in the box.
        /// </summary>
        private void ClearSearchTermButton_Click(object sender, RoutedEventArgs e)
        {
            this.Clear();
        }
    }
}
