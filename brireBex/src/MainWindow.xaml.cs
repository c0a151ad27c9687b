/*
 * Hosts one profile document: the constructor binds a grouped, sorted sidebar of sections to the
 * profile, and the selected section's controller or placeholder view fills the content area. The
 * View menu and the search field keep private flags, which are rebuilt into one
 * FieldDisplaySettings and pushed to every section whenever any of them changes. The document
 * calls back in for validation, save prompts and the removal-passcode payload. Loaded, the first
 * Activated and Closing run the launch validation, the deferred alerts and the unsaved-changes
 * prompt. Reopening after preferences or manifest updates starts a new process on the same file
 * and closes this window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using brireBex.Helpers;
using brireBex.Model;
using brireBex.Sections;
using brireBex.Settings_Objects;
using brireBex.View_Controllers;
using brireBex.Views;
using brireBex.View_Models;
using brireBex.Windows;
using DevKit.Alert;
using DevKit.Updates;
using NORSANEX.Manifests;
using NORSANEX.UICustom.Popover;
using MainStrings = brireBex.Properties.MainStrings;
using WindowsStrings = brireBex.Properties.WindowsStrings;
using Settings = brireBex.Properties.Settings;

namespace brireBex
{
	/// <summary>
	/// The document window: menus, toolbar, the sections sidebar and the selected section's view.
	/// </summary>
	public partial class MainWindow : ViewKit.Window
	{
		internal SectionCollection SectionCollection { get; } = new SectionCollection();
		readonly Profile profile;
		/// <summary>
		/// Read only in the Loaded handler, where it validates every field before the first section
		/// is selected.
		/// </summary>
		readonly bool shouldBeValueValidatedOnLaunch;
		/// <summary>
		/// Set by the first Activated event, so the launch alerts appear once and not on every
		/// return to the window.
		/// </summary>
		bool activatedOnce = false;

		ProfileDocument document;
		public ProfileDocument Document
		{
			get => document;
			set
			{
				// Unhooking the old document stops its title changes from reaching this window
				// after it is replaced. Null is allowed for both the old and the new value.
				if (document != null) document.PropertyChanged -= Document_PropertyChanged;
				document = value;
				if (document != null) document.PropertyChanged += Document_PropertyChanged;
				// A null document gives a null title.
				Title = document?.Title;
			}
		}

		public ValidationSettings ValidationSettings { get; } = new ValidationSettings();
		/// <summary>
		/// Both properties are read only by ReportOnFirstActivation, so they take effect only if
		/// set before the window is first activated.
		/// </summary>
		public bool ReportMalformedPayloadContentRemovedOnActivation { get; set; } = false;
		public List<PayloadBasedProfileValidationException> NonIOS15SilentInstallationCompatibilityToReportOnActivation { get; set; }

		// The View menu's choices; no setting persists them.
		readonly HashSet<SupportedOSes.Models> filteredForPlatforms = new HashSet<SupportedOSes.Models>();
		/// <summary>
		/// Each View command flips one of these and sets the matching menu checkmark in the same
		/// step. They are copied into a new FieldDisplaySettings on every change.
		/// </summary>
		bool filteredForConfigured = false, showFieldName = false, showSupervisionTag = true, showRequirementTag = true,
			showPlatformTag = true, showPlatformTagOnlyWhenDifferent = true, showBooleanDescription = true;
		/// <summary>
		/// Null rather than empty means no search highlighting.
		/// </summary>
		string highlightedTerm = null;

		public MainWindow(Profile profile, bool shouldBeValueValidatedOnLaunch)
		{
			InitializeComponent();
			this.profile = profile;
			this.shouldBeValueValidatedOnLaunch = shouldBeValueValidatedOnLaunch;

			SectionCollection.Profile = profile;
			// Live grouping lets a section move to another sidebar group when its SectionGroupRow
			// changes. Inside each group, sections are sorted by SortingString.
			var sectionsView = new CollectionViewSource { Source = SectionCollection.Sections, IsLiveGroupingRequested = true };
			sectionsView.GroupDescriptions.Add(new PropertyGroupDescription(nameof(Section.SectionGroupRow)));
			sectionsView.SortDescriptions.Add(new SortDescription(nameof(Section.SortingString), ListSortDirection.Ascending));
			_SectionsListBox.ItemsSource = sectionsView.View;
			// Every section shares the window's single ValidationSettings, so the validation
			// popover changes them all at once. Sections added later get it from the handler
			// below.
			foreach (var section in SectionCollection.Sections) section.ValidationSettings = ValidationSettings;
			SectionCollection.Sections.CollectionChanged += (sender, e) =>
			{
				// NewItems is null for removals and resets, hence the empty fallback.
				foreach (var section in e.NewItems?.OfType<Section>() ?? Enumerable.Empty<Section>()) section.ValidationSettings = ValidationSettings;
			};
			// Queued on the dispatcher, so the sections are regrouped after the payload collection
			// has finished changing rather than inside its notification.
			profile.ConfigurationPayloads.CollectionChanged += (sender, e) => Dispatcher.BeginInvoke(RefreshSections);
			// Pushes the initial display flags to every section.
			FieldDisplaySettingsChanged();
			BindPayloadCommands();
			// Hosted mode (App.HostID) offers Save and Close and shows the hosted panel.
			_HostedSaveAndCloseMenuItem.Visibility = _HostedDialoguePanel.Visibility = (Application.Current as App)?.HostID != null ? Visibility.Visible : Visibility.Collapsed;

			_Toolbar.SearchField.TextChanged += (sender, e) =>
			{
				// Clearing the field passes null, which removes the highlight.
				highlightedTerm = string.IsNullOrEmpty(_Toolbar.SearchField.Text) ? null : _Toolbar.SearchField.Text;
				FieldDisplaySettingsChanged();
			};
			// A new popover is created on each click, always bound to the same shared
			// ValidationSettings.
			_Toolbar.ValidationPopoverButton.Click += (sender, e) =>
				new PopoverWindow { Owner = this, PopoverContent = new ValidationPopover { DataContext = ValidationSettings } }.ShowRelativeToElement(_Toolbar.ValidationPopoverButton);

			Loaded += MainWindow_Loaded;
			Activated += MainWindow_Activated;
			Closing += MainWindow_Closing;
			// The document is closed only once the window has actually closed, so a cancelled
			// Closing leaves it open.
			Closed += (sender, e) => Document?.Close();
		}

		void Document_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only title changes are mirrored; other property changes are ignored.
			if (e.PropertyName == nameof(ProfileDocument.Title)) Title = Document.Title;
		}

		void MainWindow_Loaded(object sender, RoutedEventArgs e)
		{
			if (shouldBeValueValidatedOnLaunch) ValidateAndCountInvalidFields();
			// Selects the first section in the sorted, grouped order.
			_SectionsListBox.SelectedIndex = 0;
		}

		void MainWindow_Activated(object sender, EventArgs e)
		{
			if (activatedOnce) return;
			activatedOnce = true;
			// BeginInvoke queues the alerts to open after the activation has finished, not from
			// inside the Activated event.
			Dispatcher.BeginInvoke(ReportOnFirstActivation);
		}

		void ReportOnFirstActivation()
		{
			if (ReportMalformedPayloadContentRemovedOnActivation)
			{
				// Ticking the checkbox only stores the suppression setting; this alert still shows
				// whenever the flag is set.
				var (_, suppress) = Box.Info(MainStrings.MalformedPayloadContentRemoved_Error_Info, MainStrings.MalformedPayloadContentRemoved_Error_Title, [MainStrings.OK_UserReply], this, WindowsStrings.SuppressMessage_Checkbox_Label);
				if (suppress) Settings.Default.noticeSuppressMalformedPayloadsRemoved = true;
			}

			// Only what makeIOS15SilentInstallationCompatible fixes is reported; a missing UUID or
			// identifier would bring the alert back after Fix and Save.
			if (NonIOS15SilentInstallationCompatibilityToReportOnActivation?.Any(error => error is NonUniquePayloadUUIDFoundException or NonUniquePayloadIdentifierFoundException or IdentifierValueEqualsItsDefaultException) == true)
			{
				// Only the first reply, Fix and Save, changes anything; Dismiss leaves the profile
				// untouched.
				if (Box.Warning(MainStrings.IOS15SilentInstallIncompatibility_Error_Info, MainStrings.IOS15SilentInstallIncompatibility_Error_Title, [MainStrings.FixAndSave_UserReply, MainStrings.Dismiss_UserReply], this) == Box.Response.First)
				{
					profile.makeIOS15SilentInstallationCompatible();
					Document?.SaveDocument();
				}
			}
		}

		void MainWindow_Closing(object sender, CancelEventArgs e)
		{
			// No prompt appears unless the document reports unsaved changes; with a null document
			// the window closes silently.
			if (Document?.ProfileChanged != true) return;
			switch (Box.Warning(WindowsStrings.UnsavedChanges_Notice_Info, WindowsStrings.UnsavedChanges_Notice_Title, [WindowsStrings.UserReplySave_Button_Label, WindowsStrings.UserReplyDiscard_Button_Label, WindowsStrings.UserReplyCancel_Button_Label], this))
			{
				case Box.Response.First:
					// Save lets the window close only if SaveDocument returns Saved; any other
					// result cancels the close and keeps the changes.
					e.Cancel = Document.SaveDocument() != ProfileDocument.SaveResult.Saved;
					break;
				case Box.Response.Second:
					// Discard lets the window close without saving.
					break;
				default:
					// Any other reply, including Cancel, keeps the window open.
					e.Cancel = true;
					break;
			}
		}

		#region Sections

		/// <summary>
		/// Null when nothing is selected.
		/// </summary>
		Section SelectedSection => _SectionsListBox.SelectedItem as Section;

		void SectionsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) => ShowSelectedSection();

		void ShowSelectedSection()
		{
			var section = SelectedSection;
			// With no selection the content area is emptied.
			if (section is null) { _SectionContent.Content = null; return; }
			if (section.SectionViewController is SectionViewController sectionViewController)
			{
				// Each section keeps one controller instance, and Content is reassigned only when
				// it holds a different one.
				if (!ReferenceEquals(_SectionContent.Content, sectionViewController)) _SectionContent.Content = sectionViewController;
			}
			else if (section.SectionKind == Section.Kinds.unfamiliar)
			{
				// An unfamiliar section shows only its first payload, or gets a null DataContext
				// when it has none.
				_SectionContent.Content = new UnfamiliarDomainView { DataContext = section.PayloadViewModels.FirstOrDefault() };
			}
			else
			{
				// Any other section without a controller shows the not-configured placeholder,
				// bound to the section.
				_SectionContent.Content = new NotConfiguredView { DataContext = section };
			}
		}

		/// <summary>
		/// A payload added or removed can move its section between the sidebar's groups.
		/// </summary>
		void RefreshSections()
		{
			// Refresh can drop or change the selection, so the selection is saved before
			// regrouping and restored afterwards.
			var selected = SelectedSection;
			// The group row is recomputed for every section before the view re-sorts and regroups.
			foreach (var section in SectionCollection.Sections) section.SectionGroupRow = section.GetSectionGroupRow();
			(_SectionsListBox.ItemsSource as ICollectionView)?.Refresh();
			_SectionsListBox.SelectedItem = selected;
			// Called directly, because restoring the same item need not raise SelectionChanged.
			ShowSelectedSection();
		}

		void FieldDisplaySettingsChanged()
		{
			// A new settings object is built from the current flags on every call; the last
			// argument is always null here.
			var fieldDisplaySettings = new FieldDisplaySettings(showFieldName, highlightedTerm, filteredForPlatforms, filteredForConfigured, showSupervisionTag, showRequirementTag, showPlatformTag, showPlatformTagOnlyWhenDifferent, showBooleanDescription, null);
			foreach (var section in SectionCollection.Sections) section.FieldDisplaySettingsChanged(fieldDisplaySettings);
		}

		/// <summary>
		/// OfType drops sections without a controller, so they are neither validated nor counted.
		/// </summary>
		IEnumerable<SectionViewController> SectionViewControllers => SectionCollection.Sections.Select(section => section.SectionViewController).OfType<SectionViewController>();

		#endregion

		#region Called by the document and the fields

		/// <summary>
		/// Validates every payload and returns the number of invalid fields.
		/// </summary>
		public int ValidateAndCountInvalidFields()
		{
			// For example, two controllers with 3 and 0 errors after Validate give a result of 3.
			int errors = 0;
			foreach (var sectionViewController in SectionViewControllers)
			{
				sectionViewController.Validate();
				errors += sectionViewController.ErrorCount;
			}
			return errors;
		}

		public bool ReportProfileInvalidOnSaveAndPromptToContinueSave(int invalidFieldsCount)
		{
			// A count of one uses the singular message. Any other count, zero included, is
			// formatted into the plural one, so 4 yields the plural text with 4.
			var message = invalidFieldsCount == 1 ? MainStrings.ProfileInvalidOnSave_Error_Info : string.Format(MainStrings.ProfileInvalidPlural_Error_Info, invalidFieldsCount);
			var (response, suppress) = Box.Info(message, MainStrings.ProfileInvalidOnSave_Error_Title, [MainStrings.Save_UserReply, MainStrings.FixAndSave_UserReply], this, MainStrings.ProfileInvalidOnSave_Error_Suppress);
			if (suppress) Settings.Default.noticeSuppressProfileInvalid = true;
			// Returns true only for Save; Fix and Save returns false.
			return response == Box.Response.First;
		}

		public bool ReportSigningIdentityInvalidOnSave(out SigningIdentityDescriptor signingIdentityDescriptor)
		{
			// The view model is disposed when the method returns, after the dialog has closed.
			using var viewModel = new SigningIdentitiesViewModel(profile, nameof(Profile.SigningIdentityDescriptor));
			var window = new SigningIdentityInvalidOnSaveWindow(viewModel) { Owner = this };
			var shouldSave = window.ShowDialog() == true;
			// After the dialog, the descriptor is read from the profile; it is null whenever the
			// user declines to save.
			signingIdentityDescriptor = shouldSave ? profile.SigningIdentityDescriptor : null;
			return shouldSave;
		}

		public void UpdatePreferencesDefaults(SigningIdentityDescriptor signingIdentityDescriptor)
		{
			App.SaveSigningIdentityToSettings(signingIdentityDescriptor);
			// The settings are written immediately after the identity is stored.
			Settings.Default.Save();
		}

		/// <summary>
		/// The removal password lives in its own payload, added when the General payload asks for
		/// one and removed when it no longer does.
		/// </summary>
		public void UserToggledHasRemovalPasscode(bool hasRemovalPasscode)
		{
			// The section is found by the removal-password domain; if no such section exists,
			// nothing happens.
			var section = SectionCollection.Sections.FirstOrDefault(section => section.Domains.ContainsKey(GlobalConstants.ProfileRemovalPasswordDomainString));
			if (section is null) return;
			// A payload is added only when none exists, so turning the option on twice never
			// creates a second one.
			if (hasRemovalPasscode && section.PayloadViewModels.Count == 0)
			{
				section.AddNewPayload(profile);
			}
			else if (!hasRemovalPasscode)
			{
				// The loop runs over a copy, so removals that change PayloadViewModels cannot
				// disturb it.
				foreach (var payloadViewModel in section.PayloadViewModels.ToList()) payloadViewModel.Remove();
			}
		}

		#endregion

		#region Document commands

		void SaveCommandExecute(object sender, ExecutedRoutedEventArgs e) => Document?.SaveDocument();

		void SaveAsCommandExecute(object sender, ExecutedRoutedEventArgs e) => Document?.SaveDocumentAs();

		void CloseCommandExecute(object sender, ExecutedRoutedEventArgs e) => Close();

		void FindCommandExecute(object sender, ExecutedRoutedEventArgs e) => _Toolbar.ActivateSearch();

		void SaveToCydaTraLibraryCommandExecute(object sender, ExecutedRoutedEventArgs e) => (Document as ProfileDocumentBundled)?.UserWantsToSaveToCydaTraLibrary();

		void ResetAllIdentifiersCommandExecute(object sender, ExecutedRoutedEventArgs e) => Document?.ResetAllIdentifiers();

		/// <summary>
		/// Relies on the CanDo handler below, which disables the command while the document has no
		/// file.
		/// </summary>
		void ShowInFileExplorerCommandExecute(object sender, ExecutedRoutedEventArgs e) => ShowInExplorerHelper.ShowFileItem(Document.FileUri.LocalPath);

		void ShowInFileExplorerCommandCanDo(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = Document?.FileUri != null;

		void PreferencesCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			var preferencesWindow = new PreferencesWindowController { Owner = this };
			preferencesWindow.ShowDialog();
			// Reopens the document only when the preferences dialog requests it.
			if (preferencesWindow.ReloadProfileWhenClosed) ReopenDocument();
		}

		void CheckRepositoryUpdatesCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// The dialog follows the lined-up repository if there is one, else the main one.
			var app = (App)Application.Current;
			(app.LinedUpManifestRepository as UpdatingManifestRepository ?? app.MainManifestRepository as UpdatingManifestRepository)?.InitiateUpdatesCheck();
			// A null dialog result counts as no reload.
			if (ManifestUpdatesController.ShowDialog(this)?.ReloadProfileWhenClosed == true) ReopenDocument();
		}

		void CheckRepositoryUpdatesCommandCanDo(object sender, CanExecuteRoutedEventArgs e) => ((App)Application.Current).CheckRepositoryUpdatesCommandCanDo(sender, e);

		/// <summary>
		/// The document opens again in a new process, as App opens documents, and this window
		/// closes, which asks about unsaved changes first.
		/// </summary>
		void ReopenDocument()
		{
			// Without an executable path nothing is reopened and the window stays open.
			if (Process.GetCurrentProcess().MainModule?.FileName is not string applicationFileName) return;
			// Unsaved changes are saved first; if the save does not return Saved, the reopen is
			// abandoned.
			if (Document?.ProfileChanged == true && Document.SaveDocument() != ProfileDocument.SaveResult.Saved) return;
			// The path is quoted so that spaces keep it a single argument. A document without a
			// file reopens the app with no argument.
			if (Document?.FileUri is Uri fileUri) Process.Start(applicationFileName, $"\"{fileUri.LocalPath}\"");
			else Process.Start(applicationFileName);
			// This close goes through MainWindow_Closing like any other.
			Close();
		}

		void UpdatesCommandExecute(object sender, ExecutedRoutedEventArgs e) => Updater.Shared.CheckForUpdates();

		void AboutCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			var assembly = Assembly.GetExecutingAssembly();
			// The version shown is the file version of this assembly.
			var version = FileVersionInfo.GetVersionInfo(assembly.Location).FileVersion;
			// Underscores mark the access key in the menu label, so they are removed before the
			// label is used as the alert title.
			Box.Info($"{MainStrings.CFBundleName} {version}{Environment.NewLine}{MainStrings.NSHumanReadableCopyright}", WindowsStrings.About_HelpMenuItem_Label.Replace("_", string.Empty), this);
		}

		void HelpCommandExecute(object sender, ExecutedRoutedEventArgs e) => (Application.Current as App)?.LaunchCydatraUri(GlobalConstants.DesignatedSupportUri);

		void DiscoverCydaTraCommandExecute(object sender, ExecutedRoutedEventArgs e) => new DiscoverCydaTraPromo(this) { Owner = this }.ShowDialog();

		void DiscoverCydaTraConfiguratorCommandExecute(object sender, ExecutedRoutedEventArgs e) => new DiscoverCydaTraConfiguratorPromo(this) { Owner = this }.ShowDialog();

		void HostedSaveAndCloseCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Closes only after a successful save; otherwise the window stays open.
			if (Document?.SaveDocument() == ProfileDocument.SaveResult.Saved) Close();
		}

		/// <summary>
		/// Enabled only when the app has a HostID.
		/// </summary>
		void HostedSaveAndCloseCommandCanDo(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = (Application.Current as App)?.HostID != null;

		#endregion

		#region View commands

		void FilterCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Any command not matched above falls through to watchOS.
			var (model, menuItem) = e.Command == GlobalCommands.FilterIOS ? (SupportedOSes.Models.iOS, _FilterIOSMenuItem)
				: e.Command == GlobalCommands.FilterMacOS ? (SupportedOSes.Models.macOS, _FilterMacOSMenuItem)
				: e.Command == GlobalCommands.FilterTvOS ? (SupportedOSes.Models.tvOS, _FilterTvOSMenuItem)
				: e.Command == GlobalCommands.FilterVisionOS ? (SupportedOSes.Models.visionOS, _FilterVisionOSMenuItem)
				: (SupportedOSes.Models.watchOS, _FilterWatchOSMenuItem);
			// Add succeeds when the platform was not yet filtered, which checks the item.
			// Otherwise Remove runs and returns true, which unchecks it. For example, choosing iOS
			// once gives Add true and a checkmark; choosing it again gives Add false, Remove true
			// and no checkmark.
			menuItem.IsChecked = filteredForPlatforms.Add(model) || !filteredForPlatforms.Remove(model);
			FieldDisplaySettingsChanged();
		}

		void DisplayToggleCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// Each branch flips one flag and sets its menu checkmark to the new value in a single
			// assignment.
			if (e.Command == GlobalCommands.ShowConfiguredOnly) _ConfiguredOnlyMenuItem.IsChecked = filteredForConfigured = !filteredForConfigured;
			else if (e.Command == GlobalCommands.TogglePropertyNameDisplay) _PropertyNamesMenuItem.IsChecked = showFieldName = !showFieldName;
			else if (e.Command == GlobalCommands.ToggleSupervisionTagDisplay) _SupervisionTagsMenuItem.IsChecked = showSupervisionTag = !showSupervisionTag;
			else if (e.Command == GlobalCommands.ToggleRequirementTagDisplay) _RequirementTagsMenuItem.IsChecked = showRequirementTag = !showRequirementTag;
			else if (e.Command == GlobalCommands.TogglePlatformTagDisplay) _PlatformTagsMenuItem.IsChecked = showPlatformTag = !showPlatformTag;
			else if (e.Command == GlobalCommands.TogglePlatformTagsWhenDifferentFromPayload) _PlatformTagsWhenDifferentMenuItem.IsChecked = showPlatformTagOnlyWhenDifferent = !showPlatformTagOnlyWhenDifferent;
			else if (e.Command == GlobalCommands.ToggleBooleanDescriptionDisplay) _BooleanDescriptionsMenuItem.IsChecked = showBooleanDescription = !showBooleanDescription;
			// Runs for every command, pushing the new flags to all sections.
			FieldDisplaySettingsChanged();
		}

		#endregion
	}
}
