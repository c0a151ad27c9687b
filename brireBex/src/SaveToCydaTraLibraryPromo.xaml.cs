/*
 * Promotional dialog that closes on Escape and, once loaded, centres itself over an optional owner
 * window. The Learn More button opens a link through the App instance and ends the dialog with a
 * false result.
 */
#nullable enable

using System.Windows;
using System.Windows.Input;

namespace brireBex
{
  /// <summary>
  ///   Interaction logic for SaveToCydaTraLibraryPromo.xaml
  /// </summary>
  public partial class SaveToCydaTraLibraryPromo : Window
  {
    private readonly Window? ownerWindow;

    public SaveToCydaTraLibraryPromo(Window? ownerWindow = null)
    {
      InitializeComponent();
      this.ownerWindow = ownerWindow;
      this.Loaded += AwakeFromXaml;
      PreviewKeyDown += CloseIfEscape;
    }

    private void CloseIfEscape(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
        Close();
    }

    private void AwakeFromXaml(object sender, RoutedEventArgs e)
    {
      var owner = ownerWindow;
      if (owner == null)
        return;
      // Example: owner Top 100 and Height 600 with this Height 200 gives Top = 100 + 200 = 300.
      // Without an owner, the window keeps its XAML position.
      Top = owner.Top + (owner.Height - Height) / 2.0;
      Left = owner.Left + (owner.Width - Width) / 2.0;
    }

    private void LearnMoreButton_Click(object sender, RoutedEventArgs e)
    {
      (System.Windows.Application.Current as App)?.LaunchCydatraUri(GlobalConstants.cydaTraPromoUri);
      // When the window was shown with ShowDialog, setting DialogResult also closes it.
      DialogResult = false;
    }
  }
}
