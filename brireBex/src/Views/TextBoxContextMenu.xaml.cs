using ViewKit;

namespace brireBex.Views
{
    /// <summary>
    /// Interaction logic for TextBoxContextMenu.xaml
    /// </summary>
    public partial class TextBoxContextMenu
    {
        /// <summary>
        /// The menu items and their behaviour are defined entirely in the XAML.
        /// </summary>
        public TextBoxContextMenu()
        {
            InitializeComponent();
        }
    }
}
