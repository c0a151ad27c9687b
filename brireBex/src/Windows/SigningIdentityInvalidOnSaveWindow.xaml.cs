/*
 * A modal window bound to a signing identities view model: Save closes it with a true dialog
 * result, and Cancel closes it with false.
 */
using brireBex.Model;
using brireBex.View_Models;
using System.Windows;
using System.Windows.Controls;

namespace brireBex.Windows
{
    public partial class SigningIdentityInvalidOnSaveWindow : ViewKit.RoundedWindow 
    {
        public SigningIdentityInvalidOnSaveWindow(SigningIdentitiesViewModel viewModel)
        {
            // Set before InitializeComponent so that bindings resolve against the view model as
            // soon as the XAML loads.
            DataContext = viewModel;
            InitializeComponent();
        }

        private void SaveClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void CancelClicked(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
