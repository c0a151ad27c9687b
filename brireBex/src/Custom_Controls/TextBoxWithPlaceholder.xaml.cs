/*
 * User control that exposes Text and Placeholder dependency properties and forwards three text box
 * events to the inner _TextBox element.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace brireBex.Custom_Controls {
    /// <summary>
    /// Interaction logic for TextBoxWithPlaceholder.xaml
    /// </summary>
    public partial class TextBoxWithPlaceholder : UserControl {
        /// <summary>
        /// Registered without metadata, so Text and Placeholder both default to null and have no
        /// change callback.
        /// </summary>
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(TextBoxWithPlaceholder));
        [Localizability(LocalizationCategory.Text)]
        public string Text {
            get => (string) GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.Register(nameof(Placeholder), typeof(string), typeof(TextBoxWithPlaceholder));
        public string Placeholder {
            get => (string) GetValue(PlaceholderProperty);
            set => SetValue(PlaceholderProperty, value);
        }

        /// <summary>
        /// PreviewTextInput and PreviewKeyDown hide the UIElement routed events of the same name.
        /// Handlers added through this type go to the inner text box, so their sender is that box,
        /// while code holding the control as a UIElement still reaches the control's own routed
        /// events. Subscribing needs _TextBox, which InitializeComponent assigns.
        /// </summary>
        public event TextCompositionEventHandler PreviewTextInput {
            add {
                _TextBox.PreviewTextInput += value;
            }
            remove {
                _TextBox.PreviewTextInput -= value;
            }
        }

        public event KeyEventHandler PreviewKeyDown {
            add {
                _TextBox.PreviewKeyDown += value;
            }
            remove {
                _TextBox.PreviewKeyDown -= value;
            }
        }

        public event TextChangedEventHandler TextChanged {
            add {
                _TextBox.TextChanged += value;
            }
            remove {
                _TextBox.TextChanged -= value;
            }
        }

        public TextBoxWithPlaceholder() {
            InitializeComponent();
        }
    }
}
