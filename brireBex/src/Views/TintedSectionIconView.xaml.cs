/*
 * Declares a control whose only code-behind state is a Color brush held in a dependency property.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace brireBex.Views
{
    /// <summary>
    /// Interaction logic for TintedSectionIconView.xaml
    /// </summary>
    public partial class TintedSectionIconView : Control
    {
        /// <summary>
        /// Registered with no default value and no change callback, so Color reads null until it is
        /// set.
        /// </summary>
        public static readonly DependencyProperty ColorProperty = DependencyProperty.Register(
            nameof(Color), typeof(SolidColorBrush), typeof(TintedSectionIconView),
            new PropertyMetadata()
        );

        public SolidColorBrush Color
        {
            // The registered type is SolidColorBrush, so WPF rejects other brushes.
            get => GetValue(ColorProperty) as SolidColorBrush;
            set => SetValue(ColorProperty, value);
        }

        public TintedSectionIconView()
        {
            InitializeComponent();
        }
    }
}
