using System.Windows;
using ViewKit;

namespace brireBex.Views
{
    /// <summary>
    /// Interaction logic for SectionHeaderView.xaml
    /// </summary>
    public partial class SectionHeaderView
    {
        /// <summary>
        /// The view's content and layout are defined entirely in the XAML.
        /// </summary>
        public SectionHeaderView()
        {
            InitializeComponent();
        }
    }
}
