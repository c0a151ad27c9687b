using System;
using System.Windows;
using BetterDP;

namespace DevKit.EULA
{
    /// <summary>
    /// The licence agreement, shown once per version before the program starts.
    /// </summary>
    public partial class EULAWindowController : ViewKit.RoundedWindow
    {
        /// <summary>
        /// Shows the licence modally when the accepted version is lower. Accept stores the version
        /// and startup goes on; Decline or closing the window ends the program.
        /// </summary>
        public static void ShowIfNeeded(int version)
        {
            if (!EULAAgreement.IsNeeded(version))
                return;
            if (Modal.Show(owner => new EULAWindowController().ShowDialog()) != true)
                Environment.Exit(0);
            EULAAgreement.Accept(version);
        }

        public EULAWindowController()
        {
            this.InitializeProperties();
            InitializeComponent();
            Title = L10N.Localize("EULA_Title", null);
            LicenseText = L10N.Localize("EULA_Text", null);
            AcceptLabel = L10N.Localize("EULAAccept_UserReply", null);
            DeclineLabel = L10N.Localize("EULADecline_UserReply", null);
        }

        void AcceptClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        void DeclineClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        [DP] public string LicenseText { get => Get<string>(); set => Set(value); }
        [DP] public string AcceptLabel { get => Get<string>(); set => Set(value); }
        [DP] public string DeclineLabel { get => Get<string>(); set => Set(value); }
    }
}
