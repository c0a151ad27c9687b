/*
 * A specialised field that wraps a SigningIdentitiesViewModel built for one profile. Its
 * info-popover command launches the signing help link through the App instead of opening a
 * popover.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using brireBex.Instruments;
using brireBex.Settings_Objects;
using brireBex.View_Models;

namespace brireBex.Field_Controllers.Specialty_Field_Controllers
{
    public partial class SigningFieldViewController
    {
        public Model.Profile Profile { get; set; }

        public SigningIdentitiesViewModel ViewModel { get; }
        
        public SigningFieldViewController(Model.Profile profile)
        {
            Profile = profile;

            ViewModel = new SigningIdentitiesViewModel(profile, "SigningIdentityDescriptor");
            
            InitializeComponent();

            this.CommandBindings.Add(new CommandBinding(GlobalCommands.OpenInfoPopover, OpenInfoPopoverCommandExecute));
        }

        private void OpenInfoPopoverCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Acts only when the command came from a FrameworkElement, and marks it handled so it
            // routes no further.
            if (!(e.OriginalSource is FrameworkElement)) return;
            e.Handled = true;
            
            ((App)Application.Current)?.LaunchCydatraUri(GlobalConstants.SigningHelpUri);
        }
    }
}
