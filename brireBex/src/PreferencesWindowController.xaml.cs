/*
 * Runs the preferences window: a sidebar of three pages, where the selected page is shown as
 * CurrentController and the window height is fitted to that page once it loads. Most of the work
 * happens on closing. WindowWillClose compares the manifest repository settings edited in the
 * manifests page with the stored ones and, if they differ, checks them and may cancel the close;
 * otherwise it saves them and offers a profile reload through ReloadProfileWhenClosed. For an
 * online repository the check is asynchronous: the close is cancelled and
 * IsValidatingRepositorySettings is set. A status change on ValidatingManifestRepository then
 * leads ResetRepositoryValidation to call Close, so WindowWillClose runs a second time, and
 * manifestsViewController is kept so the edited settings survive between those passes.
 */
using NORSANEX.Manifests;
using brireBex.Preferences;
using brireBex.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using ViewKit;

namespace brireBex
{
	public partial class PreferencesWindowController : RoundedWindow
	{
        #region Properties

        /// <summary>
        /// Registered by BetterDP.DP.InitializeProperties in the static constructor.
        /// CurrentController holds the page now shown, and SelectedItem holds the sidebar item
        /// chosen last.
        /// </summary>
        [BetterDP.DP] public System.Windows.Controls.UserControl CurrentController { get => Get<System.Windows.Controls.UserControl>(); set => Set(value); }
        [BetterDP.DP] public PreferencesItem SelectedItem { get => Get<PreferencesItem>(); set => Set(value); }

        #endregion


        #region Data Properties

        /// <summary>
        /// Registered under the name IsValidatingRepositorySettings with a default of false. While
        /// it is true, WindowWillClose treats the settings as under online validation, and
        /// ResetRepositoryValidation acts on status changes.
        /// </summary>
        public static System.Windows.DependencyProperty IsValidatingRepositorySettingsProperties;
        public bool IsValidatingRepositorySettings { get { return (bool)GetValue(IsValidatingRepositorySettingsProperties); } set { SetValue(IsValidatingRepositorySettingsProperties, value); } }

        #endregion

        #region Main

        /// <summary>
        /// Runs once before the first instance, so both kinds of registration exist before any
        /// instance reads or writes these properties.
        /// </summary>
        static PreferencesWindowController()
        {
            IsValidatingRepositorySettingsProperties = System.Windows.DependencyProperty.Register("IsValidatingRepositorySettings", typeof(bool), typeof(PreferencesWindowController), new System.Windows.PropertyMetadata(false));

            BetterDP.DP.InitializeProperties(typeof(PreferencesWindowController));
        }
        /// <summary>
        /// Handlers are attached before InitializeComponent, which loads the XAML and raises
        /// Initialized, so WindowDidInitialize receives that event.
        /// </summary>
        public PreferencesWindowController() : base()
        {
            this.Initialized += WindowDidInitialize;
            this.IsVisibleChanged += WindowVisibilityChanged;
            this.Closing += WindowWillClose;
            this.Closed += WindowClosed;
            this.Loaded += WindowDidLoad;
            this.Unloaded += WindowDidUnload;

            InitializeComponent();
        }

		/// <summary>
		/// Passes the title straight to the sidebar; nothing here checks that an item with that
		/// title exists.
		/// </summary>
		public void SelectItemWithTitle(string title)
		{
			Sidebar.SelectItemWithTitle(title);
		}

        #endregion


        // Internal UI
        #region General

        public bool ReloadProfileWhenClosed = false;
		/// <summary>
		/// Created once in WindowDidInitialize and kept for the window's lifetime. WindowWillClose
		/// reads its edited settings, and when it is null no comparison or save is made.
		/// </summary>
		PreferencesManifestsViewController manifestsViewController = null;

		/// <summary>
		/// Showing the window with no page displayed brings back the selected item's page. Hiding
		/// it clears CurrentController, so the next show assigns the page again and resizes the
		/// window again.
		/// </summary>
		void WindowVisibilityChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            if (this.IsVisible)
            {
                if (this.CurrentController == null)
                {
                    if (SelectedItem is PreferencesItem selected)
                        ShowController(selected.Controller);
                }
            }
            else
                this.CurrentController = null;
        }
        /// <summary>
        /// Subscribes to the page's Loaded event on every call; Controller_Loaded removes that
        /// subscription, so repeated selections don't stack handlers once the page has loaded.
        /// </summary>
        void ShowController(System.Windows.Controls.UserControl controller)
        {
            this.CurrentController = controller;
            controller.Loaded += Controller_Loaded;
        }
        void Controller_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // resize
            if (this.CurrentController is System.Windows.Controls.UserControl controller)
            {
                controller.Loaded -= Controller_Loaded;
                // The height is the page's desired height plus 105, then kept between MinHeight
                // and the work area height. For example, a desired 400 gives 505, which stays 505
                // with a MinHeight of 300 and a work area of 1040, while a desired 1000 gives 1105
                // and is cut to 1040. A work area height of 0 or less skips the upper bound.
                var height = controller.DesiredSize.Height + 105;
                height = Math.Max(height, this.MinHeight);
                if (System.Windows.SystemParameters.WorkArea.Height > 0)
                    height = Math.Min(height, System.Windows.SystemParameters.WorkArea.Height);
                this.Height = height;
            }
        }
        #endregion

        #region Window
        /// <summary>
        /// Unsubscribes itself at once, then builds the three sidebar items in a fixed order:
        /// defaults, manifests and maintenance.
        /// </summary>
        void WindowDidInitialize(object sender, EventArgs e)
        {
            // remove handler
            this.Initialized -= WindowDidInitialize;

            var items = new System.Collections.Generic.List<PreferencesItem>();
            Icon iconDefaults = null;
            // Each icon stays null unless its resource loads as a BitmapSource, and an item is
            // then built with a null icon.
            var imageDefaults = Utilities.LoadResourceImageByName("toolbarDefaults@2x.png");
            if (imageDefaults is System.Windows.Media.Imaging.BitmapSource)
                iconDefaults = Imaging.BitmapSourceToIcon(imageDefaults);
            Icon iconSymbol = null;
            var imageSymbol = Utilities.LoadResourceImageByName("toolbarManifests@2x.png");
            if (imageSymbol is System.Windows.Media.Imaging.BitmapSource)
                iconSymbol = Imaging.BitmapSourceToIcon(imageSymbol);
            Icon iconMaintenance = null;
            var imageMaintenance = Utilities.LoadResourceImageByName("toolbarMaintenance@2x.png");
            if (imageMaintenance is System.Windows.Media.Imaging.BitmapSource)
                iconMaintenance = Imaging.BitmapSourceToIcon(imageMaintenance);

			// Reuses the manifests page if one already exists, so edited settings are not
			// replaced.
			if (manifestsViewController is null)
				manifestsViewController = new PreferencesManifestsViewController();

            items.Add(new PreferencesItem(MainStrings.pJn4ZY29title, new UISymbol(iconDefaults, true), new PreferencesDefaultsViewController()));
            // This item's title, MainStrings.eWvhPgKctitle, is what WindowWillClose passes to
            // SelectItemWithTitle to bring the manifests page forward.
            items.Add(new PreferencesItem(MainStrings.eWvhPgKctitle, new UISymbol(iconSymbol, true), manifestsViewController));
			items.Add(new PreferencesItem(MainStrings.z5aJRClDtitle, new UISymbol(iconMaintenance, true), new PreferencesMaintenanceViewController()));
            this.Sidebar.SetItems(items);

            // OnSelect is attached only after SelectFirstItem, so SelectedItem is set by hand to
            // match. The page itself is shown later by WindowVisibilityChanged while
            // CurrentController is still null.
            this.Sidebar.SelectFirstItem();
            this.SelectedItem = items[0];
            this.Sidebar.OnSelect += (o) =>
            {
                if (o is PreferencesItem selected)
                {
                    this.SelectedItem = selected;
                    this.ShowController(selected.Controller);
                }
            };

            // Starts at MinHeight; Controller_Loaded sets the fitted height once a page loads.
            this.Height = base.MinHeight;
        }

        private void WindowDidLoad(object sender, System.Windows.RoutedEventArgs e)
        {
            this.IsValidatingRepositorySettings = false;
        }

        private void WindowDidUnload(object sender, System.Windows.RoutedEventArgs e)
        {
            // Detaches the status handler, so the repository object no longer calls back into this
            // window after it unloads.
            if (ValidatingManifestRepository != null)
                ValidatingManifestRepository.Status.PropertyChanged -= ValidatingManifestRepositoryStatusPropertyChanged;
        }

        UpdatingManifestRepository ValidatingManifestRepository = null;
        /// <summary>
        /// Only ValidationStatus changes matter. The reset is queued with Dispatcher.InvokeAsync,
        /// so it runs on the window's dispatcher thread whichever thread raised the event.
        /// </summary>
        void ValidatingManifestRepositoryStatusPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "ValidationStatus")
            {
                return;
            }

            this.Dispatcher.InvokeAsync(new Action(() => {
                ResetRepositoryValidation();
            }));
        }

        /// <summary>
        /// Decides what a status change means while validation is flagged. It does nothing when no
        /// validation is flagged, and clears the flag when there is no GitHub repository or status
        /// to follow. It closes the window once the status has left Indeterminate, clears the flag
        /// when the status is still Indeterminate but no update check is running, and otherwise
        /// keeps waiting.
        /// </summary>
        private void ResetRepositoryValidation()
        {
            if (!IsValidatingRepositorySettings)
            {
                return;
            }

            if (!(this.ValidatingManifestRepository is GitHubManifestRepository gitHubManifestRepository))
            {
                this.IsValidatingRepositorySettings = false;
                return;
            }

            if (!(gitHubManifestRepository.Status is GitHubRepositoryStatus gitHubRepositoryStatus))
            {
                this.IsValidatingRepositorySettings = false;
                return;
            }

            if (gitHubRepositoryStatus.ValidationStatus != GitHubRepositoryStatus.ValidationStatuses.Indeterminate)
            {
                // Close runs WindowWillClose again with the flag still set. The pending check
                // there fails because the status is no longer Indeterminate, and the format checks
                // are skipped. The flag is then cleared, and either the Invalid warning is shown
                // or the settings are saved.
                this.Close();
                return;
            }

            if (!gitHubRepositoryStatus.IsCheckingForUpdates)
            {
                // Clearing the flag lets a later close attempt run the format checks again and
                // start a new validation.
                this.IsValidatingRepositorySettings = false;
                return;
            }
        }

        private void WindowWillClose(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // intercept change in manifest repository settings to ask for confirmation
            var currentController = this.manifestsViewController;
            {
                // With no manifests page or with unchanged settings there is nothing to validate
                // or save, so the close goes ahead without the save and reload steps.
                if (currentController is null || currentController.ViewManifestRepositorySettings.Equals(PreferencesManifestsViewController.GetCurrentManifestRepositorySettings()))
                {
                    // no change has happened
                    return;
                }
            }

            // A close attempted while online validation is still Indeterminate is refused;
            // ResetRepositoryValidation closes the window once the status changes.
            if (currentController.ViewManifestRepositorySettings.ManifestRepositoryType == "online" && this.IsValidatingRepositorySettings
                && ValidatingManifestRepository is GitHubManifestRepository pendingRepository
                && pendingRepository.Status.ValidationStatus == GitHubRepositoryStatus.ValidationStatuses.Indeterminate)
            {
                // validation is still running; the window closes once it has finished
                e.Cancel = true;
                return;
            }

            if (currentController.ViewManifestRepositorySettings.ManifestRepositoryType == "online" && !this.IsValidatingRepositorySettings)
            {
                bool isAddressValid = GitHubManifestRepository.IsAddressValid(currentController.ViewManifestRepositorySettings.OnlineManifestRepositoryAddress);
                bool isBranchValid = GitHubManifestRepository.IsBranchNameValid(currentController.ViewManifestRepositorySettings.OnlineManifestRepositoryBranchName);

                if (!isAddressValid || !isBranchValid)
                {
                    // If both are invalid the first message is picked, if only the address is
                    // invalid the second, and if only the branch is invalid the third.
                    var title =
                        !isAddressValid ?
                        !isBranchValid ?
                        "Both the online manifest repository address and branch name set are invalid."
                        :
                        "The set online manifest repository address is invalid."
                        :
                        "The set online manifest repository branch name is invalid."
                        ;

                    this.Sidebar.SelectItemWithTitle(MainStrings.eWvhPgKctitle);

                    var choice = DevKit.Alert.Box.Warning(title, "", new System.Collections.Generic.List<string>() { "Revert to previous settings", "Change" }, this);

                    // prevent window from closing (due to continuing), bring window back to front, and focus
                    // on the problem field
                    if (choice != DevKit.Alert.Box.Response.Continue)
                    {
                        e.Cancel = true;

                        if (!isAddressValid)
                        {
                            currentController._OnlineManifestRepositoryAddressTextBox.Focus();
                        }
                        else if (!isBranchValid)
                        {
                            currentController._OnlineManifestRepositoryBranchName.Focus();
                        }
                    }

                    // Returning here skips the save step in every case, so closing after Continue
                    // leaves the stored settings unchanged.
                    return;
                }
                else
                {
                    // inform user that validation is taking place
                    this.Sidebar.SelectItemWithTitle(MainStrings.eWvhPgKctitle);
                    // this.IsValidatingRepositorySettings property needs to be reset either for validation failure
                    // or exit from validation.
                    this.IsValidatingRepositorySettings = true;

                    // prevent window from closing (temporary)
                    Uri uri = null;
                    // A failed parse leaves uri null. Then, as when the application isn't an App,
                    // this branch doesn't return, and control falls through to the steps below
                    // that clear the flag and save.
                    try
                    {
                        uri = new Uri(currentController.ViewManifestRepositorySettings.OnlineManifestRepositoryAddress);
                    }
                    catch {; }

                    if (uri != null && System.Windows.Application.Current is App app)
                    {
                        // cancel check for updates of the current manifest repository
                        if (app.LinedUpManifestRepository is GitHubManifestRepository gitHubManifestRepo)
                            gitHubManifestRepo.CancelCheckForUpdates();

                        try
                        {
                            // initiate check for updates of the manifest repository to-be
                            var tentativeGitHubManifestRepo = App.newGitHubManifestRepository(uri, currentController.ViewManifestRepositorySettings.OnlineManifestRepositoryBranchName);

                            // EDGE CASE: during the process, we are using a local variable to store the tentative repository object
                            // In the event that a repository change is reverted while the validation process is ongoing, though
                            // (a) the app's linedup manifest repository will still be set (incorrectly) to the tentative object at the end of the process
                            // (b) the settings value stored for the manifest repository address and branch name will not reflect the change (and remain unaltered)
                            // The next time the app is launched, however, the new repository value will be used to initialize the linedup manifest repository in the app delegate.
                            app.LinedUpManifestRepository = tentativeGitHubManifestRepo;
                            ValidatingManifestRepository = tentativeGitHubManifestRepo;

                            // The handler is attached before InitiateUpdatesCheck, so a status
                            // change raised by the check reaches it. e.Cancel keeps the window
                            // open until ResetRepositoryValidation calls Close.
                            ValidatingManifestRepository.Status.PropertyChanged += ValidatingManifestRepositoryStatusPropertyChanged;
                            e.Cancel = true;

                            ValidatingManifestRepository.InitiateUpdatesCheck();
                        }
                        catch
                        {
                            // If the exception comes before e.Cancel is set, the return below lets
                            // the window close with the flag still true and nothing saved. If it
                            // comes from InitiateUpdatesCheck, the window stays open.
                            DevKit.Alert.Box.Error("A preference manifest repository could not be created for an unknown reason.", "", new System.Collections.Generic.List<string>() { MainStrings.OK_UserReply }, this);
                        }

                        return;
                    }
                }
            }
            else if (currentController.ViewManifestRepositorySettings.ManifestRepositoryType == "local")
            {
                // validate that a valid manifest exists on the path given
                string path = currentController.ViewManifestRepositorySettings.LocalRepositoryPath;
                // An empty or null path skips the folder check, so the close goes on to the save
                // step.
                if (path != null && !string.IsNullOrEmpty(path)
                    && !UpdatingManifestRepository.CheckManifestDirectoryPathIsReady(path))
                {
                    var response = DevKit.Alert.Box.Error("A valid preference manifest repository could not be found in the provided folder.", "", new System.Collections.Generic.List<string>() { "Revert to previous settings", "Change" }, this);

                    // Only Stop keeps the window open. Any other response returns before the save
                    // step, so the window closes with the stored settings unchanged.
                    if (response == DevKit.Alert.Box.Response.Stop)
                    {
                        e.Cancel = true;
                        this.Sidebar.SelectItemWithTitle(MainStrings.eWvhPgKctitle);
                    }
                    
                    return;
                }
            }

            // Every path that reaches the save step clears the flag here, before the Invalid
            // check.
            this.IsValidatingRepositorySettings = false;

            // Invalid can only be seen after a validation started on an earlier close attempt.
            // Stop keeps the window open and focuses the address field, while any other response
            // lets it close without saving.
            if (currentController.ViewManifestRepositorySettings.ManifestRepositoryType == "online" && ValidatingManifestRepository is GitHubManifestRepository gitHubMnfRepository && gitHubMnfRepository.Status.ValidationStatus == GitHubRepositoryStatus.ValidationStatuses.Invalid)
            {
                var response = DevKit.Alert.Box.Error("A preference manifest repository could not be found at the address and branch name provided.", "", new System.Collections.Generic.List<string>() { "Revert to previous settings", "Change" }, this);
                if (response == DevKit.Alert.Box.Response.Stop)
                {
                    e.Cancel = true;
                    this.Sidebar.SelectItemWithTitle(MainStrings.eWvhPgKctitle);

                    currentController._OnlineManifestRepositoryAddressTextBox.Focus();
                }

                return;
            }

            #region Save

            // Stores the edited settings through the manifests page and then persists them; a
            // failing Save is ignored.
            currentController.SetManifestRepositorySettings(currentController.ViewManifestRepositorySettings);

            try { Settings.Default.Save(); } catch {; }

            #endregion

            // ask to reload profile if needed and not suppressed by user
            if (!Settings.Default.noticeSuppressReloadProfileOnRepositoryChange)
            {
                (DevKit.Alert.Box.Response choice, bool suppress) = DevKit.Alert.Box.Info("Changes made to the manifest repository settings will be reflected in new profiles and in newly reloaded ones." + Environment.NewLine + Environment.NewLine + "Would you like to reload the profile now?", "", new System.Collections.Generic.List<string>() { "Reload", "Dismiss" }, this, WindowsStrings.SuppressMessage_Checkbox_Label);

                // The suppress choice is only set in memory here; the Save in WindowClosed writes
                // it out.
                if (suppress)
                {
                    Settings.Default.noticeSuppressReloadProfileOnRepositoryChange = true;
                }

                if (choice == DevKit.Alert.Box.Response.Continue)
                {
                    // This class only sets the flag and never reads it.
                    ReloadProfileWhenClosed = true;
                }
            }
        }

        private void CommandBinding_Executed(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            // Goes through Close, so WindowWillClose applies the same checks as any other way of
            // closing.
            this.Close();
        }

        private void WindowClosed(object sender, EventArgs e)
        {
            // Saves settings on every close, including the reload-notice suppression chosen in
            // WindowWillClose. Unlike the Save there, this call isn't wrapped in a try.
            Settings.Default.Save();
        }

        #endregion
    }
}
