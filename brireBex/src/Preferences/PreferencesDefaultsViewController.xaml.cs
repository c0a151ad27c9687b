/*
 * Preferences page for the default signing identity: a signing-identity view model receives this
 * controller and the name of DefaultsSigningIdentity, a property with no local copy that reads and
 * writes the app settings and raises PropertyChanged after each save.
 */
using System.Windows;

namespace brireBex.Preferences
{
	using BetterDP;
	using Model;
	using View_Models;
	using System.ComponentModel;
	using System.Windows.Controls;
	using ViewKit;

	public partial class PreferencesDefaultsViewController : ViewController, INotifyPropertyChanged
	{
		[DP] public SigningIdentitiesViewModel SigningIdentitiesViewModel { get => Get<SigningIdentitiesViewModel>(); set => Set(value); }

		static PreferencesDefaultsViewController() => DP.InitializeProperties(typeof(PreferencesDefaultsViewController));

		public PreferencesDefaultsViewController()
		{
			// The view model is built before InitializeComponent, so it is already set when the
			// markup loads.
			SigningIdentitiesViewModel = new SigningIdentitiesViewModel(this, "DefaultsSigningIdentity");
			InitializeComponent();

			this.Loaded += OnLoad;
			this.Unloaded += OnUnload;
		}

		private void OnUnload(object sender, RoutedEventArgs e)
		{
		}

		private void OnLoad(object sender, RoutedEventArgs e)
		{
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public SigningIdentityDescriptor DefaultsSigningIdentity
		{
			// Each read goes straight to the settings.
			get => App.GetSigningIdentityFromSettings();
			set
			{
				App.SaveSigningIdentityToSettings(value);
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DefaultsSigningIdentity)));
			}
		}
	}
}
