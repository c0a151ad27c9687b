/*
 * Backs the maintenance preferences page: it mirrors the app's tracking mode into a bindable
 * AllowTracking and pushes each change of it back to tracking, resets every notice-suppression
 * setting, and, after confirmation, closes its window and resets the app to factory settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using BetterDP;

using DevKit;

using ViewKit;

using static System.Diagnostics.Debug;
using static DevKit.Alert.Box;
using static brireBex.Properties.MainStrings;

namespace brireBex.Preferences
{
	/// <summary>
	/// Interaction logic for PreferencesMaintenanceViewController.xaml
	/// </summary>
	public partial class PreferencesMaintenanceViewController : ViewController
	{
		[DP] public bool AllowTracking { get => Get<bool>(); set => Set(value); }
		[DP] public string AnalyticsInfo { get => Get<string>(); set => Set(value); }
		
		static PreferencesMaintenanceViewController() { DP.InitializeProperties (typeof (PreferencesMaintenanceViewController)); }

		public PreferencesMaintenanceViewController()
		{
			// Read before InitializeComponent so the checkbox binding starts from the current
			// tracking mode.
			AllowTracking   = (DevKit.AppCenter.AppCenter.Shared.TrackingMode == DevKit.AppCenter.AppCenter.TrackingOptions.Allowed);
			AnalyticsInfo	= L10N.Localize ("Analytics_Info", "appName", Assembly.GetEntryAssembly()?.Name() ?? "cydaTra Profile Editor");
			
			InitializeComponent();
		}

		void RestoreAllNoticesButtonClick (object sender, RoutedEventArgs e) {
			// Matched by name prefix, so any setting whose name starts with "noticeSuppress" is
			// set back to false, without listing them.
			foreach (var propertySetting in Properties.Settings.Default.Properties.Cast<SettingsProperty>().Where (p => p.Name.StartsWith ("noticeSuppress"))) {
				Properties.Settings.Default [propertySetting.Name] = false;
			}
			// Swaps the button for the confirmation label.
			_RestoreAllNoticesButton.Visibility = Visibility.Collapsed;
			_NoticesRestoredLabel.Visibility    = Visibility.Visible;
		}
		
		void ResetToFactoryButtonClick (object sender, RoutedEventArgs e) {
			// Only the first reply, Reset, counts as consent; Cancel or any other response leaves
			// everything unchanged.
			if (Info(string.Format (AreYouSure_ResetToFactorySettings_Info, GlobalConstants.BundleDisplayName),
					AreYouSure_ResetToFactorySettings_Title,
					new List<string> { Reset_ResetToFactorySettings_UserReply, Cancel_ResetToFactorySettings_UserReply }, this.Window()) == Response.First) {
				this.Window()?.Close();
				(Application.Current as App)?.ResetToFactorySettings();
			}
		}

		protected override void OnPropertyChanged (DependencyPropertyChangedEventArgs e) {
			base.OnPropertyChanged (e);
			// Only AllowTracking changes are forwarded; other property changes just reach the base
			// class.
			if (e.Property.Name == nameof (AllowTracking)) {
				DevKit.AppCenter.AppCenter.Shared.SetTrackingEnabled (AllowTracking);
			}
		}
	}
}
