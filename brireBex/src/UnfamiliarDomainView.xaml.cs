/*
 * Code-behind for a payload view that opens its payload options menu on a left click and handles
 * the routed commands that change the bound payload's MCX mode. Two handlers open a menu: one uses
 * the clicked button's own ContextMenu, the other uses a resource named PayloadOptionsMenu. The
 * command handlers act only when the DataContext is a PayloadViewModel, and both MCX modes are
 * offered only when that view model allows managed client conversion.
 */
using System.Windows;
using System.Windows.Controls;

namespace brireBex
{
    /// <summary>
    /// Interaction logic for UnfamiliarDomainView.xaml
    /// </summary>
    public partial class UnfamiliarDomainView : UserControl
    {
        public UnfamiliarDomainView()
        {
            InitializeComponent();
        }
        
        void PayloadOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            if (!(sender is Button optionsButton)) { return; }
            
            // we want to open main payload options context menu on left click anywhere on the button:
            var contextMenu = optionsButton.ContextMenu;
            // A button without a ContextMenu does nothing on a left click.
            if (contextMenu == null) { return; }
            contextMenu.PlacementTarget = optionsButton;
            contextMenu.IsOpen = true;
        }
        
        void ShowPayloadOptionsMenu(object sender, System.Windows.RoutedEventArgs e)
        {
            if (!(sender is Button payloadOptionsButton)) { return; }
            // Looks the menu up by resource key, searching from this control upward, instead of
            // using the button's own ContextMenu.
            if (TryFindResource("PayloadOptionsMenu") is not ContextMenu payloadOptionsContextMenu) { return; }
            payloadOptionsContextMenu.PlacementTarget = payloadOptionsButton;
            payloadOptionsContextMenu.IsOpen = true;
        }
        
        #region MCX Mode Change Command Handling (for payload context menu commands)

        /// <summary>
        /// If the DataContext is not a PayloadViewModel, CanExecute stays at its default of false,
        /// which disables the command.
        /// </summary>
        void SetPayloadAsManagedClientForcedCommandCanDo(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (!(DataContext is View_Models.PayloadViewModel payloadToResolveViewModel)) { return; }
            e.CanExecute = payloadToResolveViewModel.ManagedClientConversionPossible;
        }

        /// <summary>
        /// Same rule as the forced command: both MCX modes depend on
        /// ManagedClientConversionPossible.
        /// </summary>
        void SetPayloadAsManagedClientSetOnceCommandCanDo(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            if (!(DataContext is View_Models.PayloadViewModel payloadToResolveViewModel)) { return; }
            e.CanExecute = payloadToResolveViewModel.ManagedClientConversionPossible;
        }
        
        /// <summary>
        /// Passes null rather than an MCX mode to the view model.
        /// </summary>
        void SetPayloadAsGeneralCommandExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is View_Models.PayloadViewModel payloadToResolveViewModel)) { return; }
            payloadToResolveViewModel.ApplyNewMCXMode(null);
        }
        
        /// <summary>
        /// Each Execute handler does nothing unless the DataContext is a PayloadViewModel.
        /// </summary>
        void SetPayloadAsManagedClientForcedCommandExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is View_Models.PayloadViewModel payloadToResolveViewModel)) { return; }
            payloadToResolveViewModel.ApplyNewMCXMode(Model.Payload.MCXMode.mcxForce);
        }

        void SetPayloadAsManagedClientSetOnceCommandExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (!(DataContext is View_Models.PayloadViewModel payloadToResolveViewModel)) { return; }
            payloadToResolveViewModel.ApplyNewMCXMode(Model.Payload.MCXMode.mcxSetOnce);
        }

        #endregion
    }
}
