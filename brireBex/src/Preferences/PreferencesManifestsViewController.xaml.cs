/*
 * Edits a working copy of the manifest repository settings: the constructor loads a fresh
 * ManifestRepositorySettings from application settings, the buttons and bindings change that copy,
 * and SetManifestRepositorySettings copies its six fields back. SelectedRepositoryIsNonStandard is
 * computed, so the view raises its own PropertyChanged for it whenever the copy reports an address
 * or branch change. Choose and Remove handlers each serve two button pairs, telling them apart by
 * sender.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using BetterDP;

using brireBex.Settings_Objects;

using ViewKit;

using NORSANEX.ModernFileDialogs;

using static System.Diagnostics.Debug;

using static brireBex.Properties.MainStrings;

namespace brireBex.Preferences
{
	/// <summary>
	/// Interaction logic for PreferencesManifestsViewController.xaml
	/// </summary>
	public partial class PreferencesManifestsViewController: ViewController, INotifyPropertyChanged
	{
		[DP] public ManifestRepositorySettings ViewManifestRepositorySettings { get => Get<ManifestRepositorySettings>(); set => Set(value); }

		static PreferencesManifestsViewController() { DP.InitializeProperties (typeof (PreferencesManifestsViewController)); }

		public bool SelectedRepositoryIsNonStandard {
			get {
				// Trailing slashes are ignored, so "a/b/" and "a/b" count as the same address; the
				// branch name must match exactly.
				return    ViewManifestRepositorySettings.OnlineManifestRepositoryAddress.TrimEnd ('/') != GlobalConstants.StandardManifestRepositoryAddress.TrimEnd ('/')
						|| ViewManifestRepositorySettings.OnlineManifestRepositoryBranchName                != GlobalConstants.StandardManifestRepositoryBranchName;
			}
		}

		public PreferencesManifestsViewController() {
			ViewManifestRepositorySettings							= GetCurrentManifestRepositorySettings ();
			// Only the object assigned here is observed; assigning another object later would
			// leave SelectedRepositoryIsNonStandard without change notifications.
			this.ViewManifestRepositorySettings.PropertyChanged 	+= ManifestRepositorySettings_PropertyChanged;
			
			InitializeComponent();
		}
		
		/// <summary>
		/// Used only to announce the computed SelectedRepositoryIsNonStandard, which has no
		/// dependency property of its own.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		void RestoreDefaultButton_Click (object sender, RoutedEventArgs e) {
			// Each assignment reaches ManifestRepositorySettings_PropertyChanged, so the
			// non-standard flag is re-announced twice.
			ViewManifestRepositorySettings.OnlineManifestRepositoryAddress = GlobalConstants.StandardManifestRepositoryAddress;
			ViewManifestRepositorySettings.OnlineManifestRepositoryBranchName = GlobalConstants.StandardManifestRepositoryBranchName;
		}

		void ManifestsHelp_Click (object sender, RoutedEventArgs e)
		{
			(Application.Current as App)?.LaunchCydatraUri(GlobalConstants.ManifestsHelpUri);
		}

		void ChooseUserPFMButtonClicked (object sender, RoutedEventArgs e) {
			var pfmOpenDialog = new OpenFolderDialog();
			// A cancelled dialog or an empty path leaves the settings untouched.
			if (pfmOpenDialog.ShowDialog() == false || string.IsNullOrEmpty(pfmOpenDialog.FileName)) { return; }

			// Focus moves to the matching Remove button so the user can undo the choice at once.
			if (sender == _ChooseUserPFMButton) {
				ViewManifestRepositorySettings.UserManifestFolder = pfmOpenDialog.FileName;
				_RemoveUserPFMButton.Focus();
			} else if (sender == _ChooseLocalPFMButton) {
				ViewManifestRepositorySettings.LocalRepositoryPath = pfmOpenDialog.FileName;
				_RemoveLocalPFMButton.Focus();
			}
		}
		
		void RemoveUserPFMButtonClicked (object sender, RoutedEventArgs e) {
			if (sender == _RemoveUserPFMButton) {
				// An empty string marks the folder as cleared; focus returns to the matching
				// Choose button.
				ViewManifestRepositorySettings.UserManifestFolder = "";
				_ChooseUserPFMButton.Focus();
			} else if (sender == _RemoveLocalPFMButton) {
				ViewManifestRepositorySettings.LocalRepositoryPath = "";
				_ChooseLocalPFMButton.Focus();
			}
		}
		
		
		void ManifestRepositorySettings_PropertyChanged (object sender, PropertyChangedEventArgs e) {
			// Either an address or a branch change can flip the computed flag, so both raise the
			// same notification.
			if (e.PropertyName == nameof (ManifestRepositorySettings.OnlineManifestRepositoryAddress)) {
				PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (nameof (SelectedRepositoryIsNonStandard)));
			}
			if (e.PropertyName == nameof (ManifestRepositorySettings.OnlineManifestRepositoryBranchName)) {
				PropertyChanged?.Invoke (this, new PropertyChangedEventArgs (nameof (SelectedRepositoryIsNonStandard)));
			}
		}
		
		internal static ManifestRepositorySettings GetCurrentManifestRepositorySettings () {
			// A new object on each call, so edits on the page do not touch
			// Properties.Settings.Default until SetManifestRepositorySettings writes them back.
			return new ManifestRepositorySettings {
				ManifestRepositoryType = Properties.Settings.Default.manifestRepositoryType,
				OnlineManifestRepositoryAddress = Properties.Settings.Default.onlineManifestRepositoryAddress,
				OnlineManifestRepositoryBranchName = Properties.Settings.Default.onlineManifestRepositoryBranchName,
				UserManifestFolder = Properties.Settings.Default.userManifestFolder,
				LocalRepositoryPath = Properties.Settings.Default.localRepositoryPath,
				MaximizeNonStandardManifestCompatibility = Properties.Settings.Default.maximizeNonStandardManifestCompatibility
			};
		}
		
		/// <summary>
		/// Writes into the in-memory settings only; no Save call is made here.
		/// </summary>
		internal void SetManifestRepositorySettings (ManifestRepositorySettings settings) {
			Properties.Settings.Default.manifestRepositoryType = settings.ManifestRepositoryType;
			Properties.Settings.Default.onlineManifestRepositoryAddress = settings.OnlineManifestRepositoryAddress;
			Properties.Settings.Default.onlineManifestRepositoryBranchName = settings.OnlineManifestRepositoryBranchName;
			Properties.Settings.Default.userManifestFolder = settings.UserManifestFolder;
			Properties.Settings.Default.localRepositoryPath = settings.LocalRepositoryPath;
			Properties.Settings.Default.maximizeNonStandardManifestCompatibility = settings.MaximizeNonStandardManifestCompatibility;
		}
	}
}
