/*
 * Holds the manifest-loading settings as WPF dependency properties so a settings window can bind
 * to them directly. Each of the six properties registers the same static OnPropertyChanged
 * callback, which turns a dependency-property change into an ordinary PropertyChanged event
 * carrying the registered property name. Equals compares all six values one by one, so two
 * instances count as equal only when every setting matches.
 */
using System;
using System.Windows;

namespace brireBex.Settings_Objects {
	/// <summary>
	/// Stores settings that are tied to loading manifests
	/// </summary>
	public class ManifestRepositorySettings : DependencyObject, IEquatable<ManifestRepositorySettings> {
		/// <summary>
		/// Since we're not really saving these as dependency properties and just have them bound in a WPF settings window, we need to fire a basic PropertyChanged event whenever they change
		/// </summary>
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
		
		/// <summary>
		/// Listeners receive the registered name through OnPropertyChanged, so each registered name
		/// must stay identical to its CLR wrapper's name; otherwise bindings watching the wrapper
		/// would not hear about the change.
		/// </summary>
		public static DependencyProperty ManifestRepositoryTypeProperty = DependencyProperty.Register("ManifestRepositoryType", typeof(string), typeof(Settings_Objects.ManifestRepositorySettings), new PropertyMetadata(OnPropertyChanged));
		public String ManifestRepositoryType {
			get { return (string)GetValue(ManifestRepositoryTypeProperty); }
			set { SetValue(ManifestRepositoryTypeProperty, value); }
		}

		public static DependencyProperty OnlineManifestRepositoryAddressProperty = DependencyProperty.Register("OnlineManifestRepositoryAddress", typeof(string), typeof(Settings_Objects.ManifestRepositorySettings), new PropertyMetadata(OnPropertyChanged));
		public String OnlineManifestRepositoryAddress {
			get { return (string)GetValue(OnlineManifestRepositoryAddressProperty); }
			set { SetValue(OnlineManifestRepositoryAddressProperty, value); }
		}
		public static DependencyProperty OnlineManifestRepositoryBranchNameProperty = DependencyProperty.Register("OnlineManifestRepositoryBranchName", typeof(string), typeof(Settings_Objects.ManifestRepositorySettings), new PropertyMetadata(OnPropertyChanged));
		public String OnlineManifestRepositoryBranchName {
			get { return (string)GetValue(OnlineManifestRepositoryBranchNameProperty); }
			set { SetValue(OnlineManifestRepositoryBranchNameProperty, value); }
		}

		/// <summary>
		/// No default value is given in the metadata, so this bool reads false until it is set,
		/// while the string properties read null.
		/// </summary>
		public static DependencyProperty MaximizeNonStandardManifestCompatibilityProperty = DependencyProperty.Register("MaximizeNonStandardManifestCompatibility", typeof(bool), typeof(Settings_Objects.ManifestRepositorySettings), new PropertyMetadata(OnPropertyChanged));
		public bool MaximizeNonStandardManifestCompatibility {
			get { return (bool)GetValue(MaximizeNonStandardManifestCompatibilityProperty); }
			set { SetValue(MaximizeNonStandardManifestCompatibilityProperty, value); }
		}

		public static DependencyProperty UserManifestFolderProperty = DependencyProperty.Register("UserManifestFolder", typeof(string), typeof(Settings_Objects.ManifestRepositorySettings), new PropertyMetadata(OnPropertyChanged));
		public String UserManifestFolder {
			get { return (string)GetValue(UserManifestFolderProperty); }
			set { SetValue(UserManifestFolderProperty, value); }
		}

		public static DependencyProperty LocalRepositoryPathProperty = DependencyProperty.Register("LocalRepositoryPath", typeof(string), typeof(Settings_Objects.ManifestRepositorySettings), new PropertyMetadata(OnPropertyChanged));
		public String LocalRepositoryPath {
			get { return (string)GetValue(LocalRepositoryPathProperty); }
			set { SetValue(LocalRepositoryPathProperty, value); }
		}

		/// <summary>
		/// This is called whenever any property above changes. Since they're not backed by properties, we need to raise an ordinary property changed event whenever they change
		/// </summary>
		public static void OnPropertyChanged(DependencyObject o, DependencyPropertyChangedEventArgs args) {
			// The callback is static and shared by every property here, so the cast recovers the
			// instance whose value changed; the null check ignores any other DependencyObject
			// type.
			var s = o as Settings_Objects.ManifestRepositorySettings;
			if (s is null) return;
			// WPF calls this only when the effective value actually changes, so setting a property
			// to its current value raises no PropertyChanged event.
			s.PropertyChanged?.Invoke(o, new System.ComponentModel.PropertyChangedEventArgs(args.Property.Name));
		}

		public bool Equals(ManifestRepositorySettings other)
		{
			// String != compares content with case mattering, so "Main" and "main" differ, and a
			// null value differs from an empty string.
			if (
				ManifestRepositoryType != other.ManifestRepositoryType ||
				OnlineManifestRepositoryAddress != other.OnlineManifestRepositoryAddress ||
				OnlineManifestRepositoryBranchName != other.OnlineManifestRepositoryBranchName ||
				MaximizeNonStandardManifestCompatibility != other.MaximizeNonStandardManifestCompatibility ||
				UserManifestFolder != other.UserManifestFolder ||
				LocalRepositoryPath != other.LocalRepositoryPath
			) return false;
			return true;
		}
	}
}
