/*
 * Holds an app object chosen from a modal selector window and keeps it in sync with the data
 * context's Value through a two-way binding that uses a string converter. The Choose button and a
 * double click both open the selector. Cancelling leaves the current app in place. The Remove
 * button clears it to null. The static ShowAppSelectorSheet centres the dialog on its owner and
 * turns the picked result into an app object, copying the result's name and artwork onto it when
 * they are present.
 */
using brireBex.Helpers;
using brireBex.Model;
using brireBex.View_Controllers.Value_Converters;
using brireBex.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace brireBex.Instruments
{
	/// <summary>
	/// Interaction logic for AppSelectorInstrument.xaml
	/// </summary>
	public partial class AppSelectorInstrument : ButtonsInstrument
	{
		public static DependencyProperty AppObjectProperty = DependencyProperty.Register("AppObject", typeof(ItunesQueryHelperAppObject), typeof(AppSelectorInstrument));

		public ItunesQueryHelperAppObject AppObject
		{
			get { return (ItunesQueryHelperAppObject)GetValue(AppObjectProperty); }
			set { SetValue(AppObjectProperty, value); }
		}

		public AppSelectorInstrument()
		{
			InitializeComponent();

			IValueConverter valueConverter = new StringToItunesQueryHelperAppObjectValueConverter();
			// The binding has no Source, so it resolves against the DataContext. TwoWay with
			// PropertyChanged writes each assignment to AppObject straight back through the
			// converter, so Choose and Remove take effect without any explicit save.
			var binding = new Binding()
			{
				Converter = valueConverter,
				Path = new PropertyPath(PreferenceKey.ValueProperty),
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			};
			SetBinding(AppObjectProperty, binding);
		}

		private void ChooseButtonClicked(object sender, RoutedEventArgs e)
		{
			ItunesQueryHelperAppObject chosenApp = ShowAppSelectorSheet(Window.GetWindow(this));
			// A null result means the dialog was cancelled or nothing usable was picked, so the
			// existing value is kept.
			if (chosenApp != null)
				AppObject = chosenApp;
		}

		private void RemoveButtonClicked(object sender, RoutedEventArgs e)
		{
			AppObject = null;
		}

		public static ItunesQueryHelperAppObject ShowAppSelectorSheet(Window owner)
		{
			AppSelectorWindowController app_selector = new AppSelectorWindowController();
			// Centres on the owner, for example: owner Top 100 and Height 600 with a dialog Height
			// of 400 gives 100 + (600 - 400) / 2 = 200.
			app_selector.Top = owner.Top + ((owner.Height - app_selector.Height) / 2);
			app_selector.Left = owner.Left + ((owner.Width - app_selector.Width) / 2);

			// ShowDialog returns a nullable bool, and only an explicit true counts as a confirmed
			// choice.
			if (app_selector.ShowDialog() == true)
			{
				AppStoreQueryResult chosenAppItem = app_selector.chosenBundle;
				if (chosenAppItem != null && !string.IsNullOrEmpty(chosenAppItem.BundleId))
				{
					ItunesQueryHelperAppObject chosenApp = ItunesQueryHelper.Shared.GetAppObjectForBundleId(chosenAppItem.BundleId);

					string overrideName = chosenAppItem.AppName;
					if (overrideName != null)
						chosenApp.AppName = overrideName;

					var overrideArtwork = chosenAppItem.Artwork;
					if (overrideArtwork != null)
						chosenApp.IconImage = overrideArtwork;

					return chosenApp;
				}
			}

			return null;
		}

		private void UserControl_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
		{
			if(e.ClickCount == 2)
			{
				// Marking the event handled stops a double click from also reaching parent
				// elements.
				e.Handled = true;
				ChooseButtonClicked(sender, e);
			}
		}
	}
}
