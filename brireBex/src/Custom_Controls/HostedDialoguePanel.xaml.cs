/*
 * Code-behind for a user control; its mouse-up handler asks the running App to open a fixed
 * promotional link, and does nothing if Application.Current is not an App.
 */
using System.Windows;
using System.Windows.Controls;

namespace brireBex.Custom_Controls {
    /// <summary>
    /// Interaction logic for HostedDialoguePanel.xaml
    /// </summary>
    public partial class HostedDialoguePanel : UserControl {
        public HostedDialoguePanel() {
            InitializeComponent();
        }
        private void HostedDialogTextbox_MouseLeftButtonUp(object sender, RoutedEventArgs e) {
            (Application.Current as App)?.LaunchCydatraUri(GlobalConstants.cydaTraPromoUri);
        }
    }
}
