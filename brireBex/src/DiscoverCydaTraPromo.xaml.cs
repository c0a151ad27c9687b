/*
 * Shows the general promo dialog. Once loaded, it is centered over the owner passed to the
 * constructor; Escape closes it, and Learn More hands cydaTraPromoUri to the App before closing
 * with a false result.
 */
using System.Windows;

namespace brireBex
{
    /// <summary>
    /// Interaction logic for DiscoverCydaTraPromo.xaml
    /// </summary>
    public partial class DiscoverCydaTraPromo : Window
    {
        readonly Window ownerWindow;
        public DiscoverCydaTraPromo(Window ownerWindow = null)
        {
            InitializeComponent();
            this.ownerWindow = ownerWindow;
            
            Loaded += AwakeFromXaml;
            // Hooked as a preview event, so Escape is caught before any focused control can handle
            // it.
            PreviewKeyDown += CloseIfEscape;
        }
        
        void CloseIfEscape(object sender, System.Windows.Input.KeyEventArgs e) {
            if (e.Key == System.Windows.Input.Key.Escape) { this.Close(); }
        }

        void AwakeFromXaml(object sender, RoutedEventArgs e)
        {
            var ownerWindow = this.ownerWindow;
            if (ownerWindow == null) { return; }
            // Example for Left: an owner at Left 50 with Width 800 and a dialog Width of 400 gives
            // Left 250.
            this.Top = ownerWindow.Top + (ownerWindow.Height - this.Height) / 2;
            this.Left = ownerWindow.Left + (ownerWindow.Width - this.Width) / 2;
        }
        
        void LearnMoreButton_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current as App)?.LaunchCydatraUri(GlobalConstants.cydaTraPromoUri);
            DialogResult = false;
        }
    }
}
