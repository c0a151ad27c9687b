/*
 * Holds the platforms and OS version bounds that profile validation targets, plus two invalidation
 * flags, and raises INotifyPropertyChanged for them. Every setter goes through SetProperty, which
 * drops unchanged values, notifies listeners, applies cross-property rules, and then copies the
 * changed value into Settings.Default and saves unless saving is suspended. One rule notifies
 * TargetingAnyPlatform whenever a targeting flag changes. The other switches a platform's
 * targeting on when its minimum or maximum gets a non-empty value. The constructor loads the last
 * saved choices with saving suspended; Reset restores defaults and persists each change, while
 * ResetWithoutPersisting restores them without writing anything.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using NORSANEX.Manifests;
using brireBex.Properties;

namespace brireBex.Settings_Objects {
	/// <summary>
	/// Stores settings that determine how profiles are validated
	/// </summary>
	public class ValidationSettings : INotifyPropertyChanged {
		private bool targetingMacOS;
		private bool targetingIOS;
		private bool targetingTvOS;
		private bool targetingVisionOS;
		private bool targetingWatchOS;
		/// <summary>
		/// False here matches the value Reset restores.
		/// </summary>
		private bool supervisionInvalidates = false;
		/// <summary>
		/// True only while the constructor or ResetWithoutPersisting runs; while it is set, changes
		/// still notify listeners and apply the targeting rules but are not written to
		/// Settings.Default.
		/// </summary>
		private bool suspendSavingToSettings;

		public event PropertyChangedEventHandler PropertyChanged;

		public bool TargetingMacOS {
			get => targetingMacOS;
			set => SetProperty( ref targetingMacOS, value );
		}

		/// <summary>
		/// An empty string means no bound is set; the version fields start as "" rather than null.
		/// </summary>
		private string macOSMin = "";

		public string MacOSMin {
			get => macOSMin;
			set => SetProperty( ref macOSMin, value );
		}

		private string macOSMax = "";

		public string MacOSMax {
			get => macOSMax;
			set => SetProperty( ref macOSMax, value );
		}

		public bool TargetingIOS {
			get => targetingIOS;
			set => SetProperty( ref targetingIOS, value );
		}

		private string iOSMin = "";

		public string IOSMin {
			get => iOSMin;
			set => SetProperty( ref iOSMin, value );
		}

		private string iOSMax = "";

		public string IOSMax {
			get => iOSMax;
			set => SetProperty( ref iOSMax, value );
		}

		public bool TargetingTvOS {
			get => targetingTvOS;
			set => SetProperty( ref targetingTvOS, value );
		}

		private string tvOSMin = "";

		public string TvOSMin {
			get => tvOSMin;
			set => SetProperty( ref tvOSMin, value );
		}

		private string tvOSMax = "";

		public string TvOSMax {
			get => tvOSMax;
			set => SetProperty( ref tvOSMax, value );
		}

		public bool TargetingVisionOS {
			get => targetingVisionOS;
			set => SetProperty( ref targetingVisionOS, value );
		}

		private string visionOSMin = "";

		public string VisionOSMin {
			get => visionOSMin;
			set => SetProperty( ref visionOSMin, value );
		}

		private string visionOSMax = "";

		public string VisionOSMax {
			get => visionOSMax;
			set => SetProperty( ref visionOSMax, value );
		}

		public bool TargetingWatchOS {
			get => targetingWatchOS;
			set => SetProperty( ref targetingWatchOS, value );
		}

		private string watchOSMin = "";

		public string WatchOSMin {
			get => watchOSMin;
			set => SetProperty( ref watchOSMin, value );
		}

		private string watchOSMax = "";

		public string WatchOSMax {
			get => watchOSMax;
			set => SetProperty( ref watchOSMax, value );
		}

		private bool deprecationInvalidates = true;

		public bool DeprecationInvalidates {
			get => deprecationInvalidates;
			set => SetProperty( ref deprecationInvalidates, value );
		}

		public bool SupervisionInvalidates {
			get => supervisionInvalidates;
			set => SetProperty( ref supervisionInvalidates, value );
		}

		/// <summary>
		/// Called from property setters, so CallerMemberName supplies the property name that every
		/// switch below matches on.
		/// </summary>
		private void SetProperty<T>( ref T storage, T value, [CallerMemberName] string propertyName = null ) {
			// Returning here on an equal value skips notification, the targeting rules and the
			// save, so reassigning the current value costs nothing.
			if ( System.Collections.Generic.EqualityComparer<T>.Default.Equals( storage, value ) )
				return;
			storage = value;
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
			switch ( propertyName ) {
				case "TargetingMacOS":
				case "TargetingIOS":
				case "TargetingTvOS":
				case "TargetingVisionOS":
				case "TargetingWatchOS":
					// TargetingAnyPlatform is computed and has no setter, so this extra event is
					// the only way bindings learn it changed.
					PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( "TargetingAnyPlatform" ) );
					break;
				// Only a non-empty value switches targeting on. For example, setting MacOSMin from
				// "" to "11.0" assigns TargetingMacOS = true, which re-enters SetProperty,
				// notifies TargetingMacOS and TargetingAnyPlatform, and saves that flag before
				// this call goes on to save MacOSMin. Clearing a bound back to "" never switches
				// targeting off.
				case "MacOSMin" when !string.IsNullOrEmpty( MacOSMin ):
				case "MacOSMax" when !string.IsNullOrEmpty( MacOSMax ):
					TargetingMacOS = true;
					break;
				case "IOSMin" when !string.IsNullOrEmpty( IOSMin ):
				case "IOSMax" when !string.IsNullOrEmpty( IOSMax ):
					TargetingIOS = true;
					break;
				case "TvOSMin" when !string.IsNullOrEmpty( TvOSMin ):
				case "TvOSMax" when !string.IsNullOrEmpty( TvOSMax ):
					TargetingTvOS = true;
					break;
				case "VisionOSMin" when !string.IsNullOrEmpty( VisionOSMin ):
				case "VisionOSMax" when !string.IsNullOrEmpty( VisionOSMax ):
					TargetingVisionOS = true;
					break;
				case "WatchOSMin" when !string.IsNullOrEmpty( WatchOSMin ):
				case "WatchOSMax" when !string.IsNullOrEmpty( WatchOSMax ):
					TargetingWatchOS = true;
					break;
				case "SupervisionInvalidates":
					break;
			}

			// Returning here also skips Settings.Default.Save, so nothing is written to disk while
			// the flag is set.
			if ( suspendSavingToSettings )
				return;
			switch ( propertyName ) {
				case "TargetingMacOS":
					Settings.Default.lastChoiceValidationSettingsTargetingMacOS = TargetingMacOS;
					break;
				case "MacOSMin":
					Settings.Default.lastChoiceValidationSettingsMacOSMin = MacOSMin;
					break;
				case "MacOSMax":
					Settings.Default.lastChoiceValidationSettingsMacOSMax = MacOSMax;
					break;

				case "TargetingIOS":
					Settings.Default.lastChoiceValidationSettingsTargetingIOS = TargetingIOS;
					break;
				case "IOSMin":
					Settings.Default.lastChoiceValidationSettingsIOSMin = IOSMin;
					break;
				case "IOSMax":
					Settings.Default.lastChoiceValidationSettingsIOSMax = IOSMax;
					break;

				case "TargetingTvOS":
					Settings.Default.lastChoiceValidationSettingsTargetingTvOS = TargetingTvOS;
					break;
				case "TvOSMin":
					Settings.Default.lastChoiceValidationSettingsTvOSMin = TvOSMin;
					break;
				case "TvOSMax":
					Settings.Default.lastChoiceValidationSettingsTvOSMax = TvOSMax;
					break;

				case "TargetingVisionOS":
					Settings.Default.lastChoiceValidationSettingsTargetingVisionOS = TargetingVisionOS;
					break;
				case "VisionOSMin":
					Settings.Default.lastChoiceValidationSettingsVisionOSMin = VisionOSMin;
					break;
				case "VisionOSMax":
					Settings.Default.lastChoiceValidationSettingsVisionOSMax = VisionOSMax;
					break;

				case "TargetingWatchOS":
					Settings.Default.lastChoiceValidationSettingsTargetingWatchOS = TargetingWatchOS;
					break;
				case "WatchOSMin":
					Settings.Default.lastChoiceValidationSettingsWatchOSMin = WatchOSMin;
					break;
				case "WatchOSMax":
					Settings.Default.lastChoiceValidationSettingsWatchOSMax = WatchOSMax;
					break;

				case "DeprecationInvalidates":
					Settings.Default.lastChoiceValidationSettingsDeprecationInvalidates = DeprecationInvalidates;
					break;
				case "SupervisionInvalidates":
					Settings.Default.lastChoiceValidationSettingsSupervisionInvalidates = SupervisionInvalidates;
					break;
			}

			// Save runs once for each real change, after the one matching setting has been copied
			// over.
			Settings.Default.Save();
		}

		/// <summary>
		/// Computed from the five flags on every read; it is true if at least one platform is
		/// targeted.
		/// </summary>
		public bool TargetingAnyPlatform {
			get => TargetingMacOS || TargetingIOS || TargetingTvOS || TargetingVisionOS || TargetingWatchOS;
		}
		
		/// <summary>
		/// Each platform's bounds are loaded before its flag because a non-empty bound forces the
		/// flag true. For example, a saved MacOSMin of "11" with a saved TargetingMacOS of false
		/// first turns targeting on, and then the saved false turns it back off, so the stored flag
		/// wins.
		/// </summary>
		public ValidationSettings() {
			suspendSavingToSettings = true;
			MacOSMin = Settings.Default.lastChoiceValidationSettingsMacOSMin;
			MacOSMax = Settings.Default.lastChoiceValidationSettingsMacOSMax;
			TargetingMacOS = Settings.Default.lastChoiceValidationSettingsTargetingMacOS;
			
			IOSMin = Settings.Default.lastChoiceValidationSettingsIOSMin;
			IOSMax = Settings.Default.lastChoiceValidationSettingsIOSMax;
			TargetingIOS = Settings.Default.lastChoiceValidationSettingsTargetingIOS;

			TvOSMin = Settings.Default.lastChoiceValidationSettingsTvOSMin;
			TvOSMax = Settings.Default.lastChoiceValidationSettingsTvOSMax;
			TargetingTvOS = Settings.Default.lastChoiceValidationSettingsTargetingTvOS;

			VisionOSMin = Settings.Default.lastChoiceValidationSettingsVisionOSMin;
			VisionOSMax = Settings.Default.lastChoiceValidationSettingsVisionOSMax;
			TargetingVisionOS = Settings.Default.lastChoiceValidationSettingsTargetingVisionOS;

			WatchOSMin = Settings.Default.lastChoiceValidationSettingsWatchOSMin;
			WatchOSMax = Settings.Default.lastChoiceValidationSettingsWatchOSMax;
			TargetingWatchOS = Settings.Default.lastChoiceValidationSettingsTargetingWatchOS;
			
			DeprecationInvalidates = Settings.Default.lastChoiceValidationSettingsDeprecationInvalidates;
			SupervisionInvalidates = Settings.Default.lastChoiceValidationSettingsSupervisionInvalidates;
			// Saving resumes only after all loaded values are in place, so loading never writes
			// the same values back.
			suspendSavingToSettings = false;
		}
		
		/// <summary>
		/// Any model value not listed below reports false, as though it were not targeted.
		/// </summary>
		public bool Targeting( NORSANEX.Manifests.SupportedOSes.Models model ) {
			switch ( model ) {
				case NORSANEX.Manifests.SupportedOSes.Models.macOS:
					return TargetingMacOS;
				case NORSANEX.Manifests.SupportedOSes.Models.iOS:
					return TargetingIOS;
				case NORSANEX.Manifests.SupportedOSes.Models.tvOS:
					return TargetingTvOS;
				case NORSANEX.Manifests.SupportedOSes.Models.visionOS:
					return TargetingVisionOS;
				case NORSANEX.Manifests.SupportedOSes.Models.watchOS:
					return TargetingWatchOS;
			}

			return false;
		}

		/// <summary>
		/// Unlisted models return "", the same value as an unset bound.
		/// </summary>
		public String MinimumVersion( NORSANEX.Manifests.SupportedOSes.Models model ) {
			switch ( model ) {
				case NORSANEX.Manifests.SupportedOSes.Models.macOS:
					return MacOSMin;
				case NORSANEX.Manifests.SupportedOSes.Models.iOS:
					return IOSMin;
				case NORSANEX.Manifests.SupportedOSes.Models.tvOS:
					return TvOSMin;
				case NORSANEX.Manifests.SupportedOSes.Models.visionOS:
					return VisionOSMin;
				case NORSANEX.Manifests.SupportedOSes.Models.watchOS:
					return WatchOSMin;
			}

			return "";
		}
		/// <summary>
		/// Unlisted platforms return "", the same value as an unset bound.
		/// </summary>
		public String MaximumVersion( NORSANEX.Manifests.SupportedOSes.Models platform ) {
			switch ( platform ) {
				case NORSANEX.Manifests.SupportedOSes.Models.macOS:
					return MacOSMax;
				case NORSANEX.Manifests.SupportedOSes.Models.iOS:
					return IOSMax;
				case NORSANEX.Manifests.SupportedOSes.Models.tvOS:
					return TvOSMax;
				case NORSANEX.Manifests.SupportedOSes.Models.visionOS:
					return VisionOSMax;
				case NORSANEX.Manifests.SupportedOSes.Models.watchOS:
					return WatchOSMax;
			}

			return "";
		}

		/// <summary>
		/// Clearing the bounds to "" does not turn targeting back on, because the targeting rule
		/// needs a non-empty value. Each assignment that actually changes a value is persisted and
		/// saved on its own.
		/// </summary>
		public void Reset() {
			TargetingMacOS = false;
			MacOSMin = "";
			MacOSMax = "";
			
			TargetingIOS = false;
			IOSMin = "";
			IOSMax = "";

			TargetingTvOS = false;
			TvOSMin = "";
			TvOSMax = "";

			TargetingVisionOS = false;
			VisionOSMin = "";
			VisionOSMax = "";

			TargetingWatchOS = false;
			WatchOSMin = "";
			WatchOSMax = "";

			DeprecationInvalidates = true;
			SupervisionInvalidates = false;
		}

		/// <summary>
		/// The flag is cleared again afterwards, so later edits are persisted as usual.
		/// </summary>
		public void ResetWithoutPersisting() {
			suspendSavingToSettings = true;
			Reset();
			suspendSavingToSettings = false;
		}
	}
}
