using System.Linq;
using System.Windows;
using brireBex.Prototype;
using brireBex.Sections;
using NORSANEX.UICustom.Popover;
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

        /// <summary>
        /// Shows the info panel of the section's first domain, the one its payloads are added from.
        /// </summary>
        private void DocumentationButtonClicked(object sender, RoutedEventArgs e)
        {
            if (DataContext is Section section && section.Domains.Values.FirstOrDefault() is PFMDomain domain)
                new PopoverWindow { Owner = this.Window(), PopoverContent = new InfoPanel.InfoPanel { DataContext = new InfoPanel.InfoPanelViewModel(domain) } }.ShowRelativeToElement((FrameworkElement)sender);
        }
    }
}
