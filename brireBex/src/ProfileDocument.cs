/*
 * Wraps a configuration Profile as an editable document: it loads the profile from a file, opens a
 * MainWindow on it, tracks whether edits have happened, and writes it back, optionally signed.
 * Read fills Profile and FileUri and asks for value validation; MakeWindowControllers then builds
 * and shows the window and hooks the handlers that set ProfileChanged. SaveDocument re-saves to
 * FileUri or falls back to SaveDocumentAs, which loops over a save dialog whose extra controls
 * PrepareSavePanel builds into shared fields. Both paths end in SerializeToFile, and failures
 * become alerts plus a SaveResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Collections.Specialized;
using NORSANEX.ModernFileDialogs;
using NORSANEX.ModernFileDialogs.Controls;
using DevKit;
using brireBex.Model;
using static brireBex.SigningAndEncryption.SigningServices;
using brireBex.View_Models;
using brireBex.Helpers;

namespace brireBex
{
	/// <summary>
	/// Derives from DependencyObject, so instances belong to the WPF thread that created them;
	/// PropertyChanged is raised only for Title.
	/// </summary>
	public class ProfileDocument : DependencyObject, INotifyPropertyChanged
	{
		#region Public properties

		public MainWindow Window;
		public Profile Profile;

		Uri fileUri;
		/// <summary>
		/// There is no equality check, so every assignment notifies, including the one
		/// SerializeToFile makes before SaveAs assigns the same value again.
		/// </summary>
		public Uri FileUri {
			get => fileUri;
			set
			{
				fileUri = value;
				FileUriChanged?.Invoke();
				PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Title"));
			}
		}

		public string Title {
			get {
				// For a path like C:\Profiles\Wifi.mobileconfig this gives "Wifi.mobileconfig";
				// with no FileUri the localized untitled title is shown.
				return FileUri?.LocalPath is string fileName ? Path.GetFileName(fileName) : Properties.WindowsStrings.Untitled_FileSaving_Title;
			}
		}
		#endregion

		#region Public events

		public delegate void ProfileDocumentPropertyChangedDelegate();
		public event ProfileDocumentPropertyChangedDelegate FileUriChanged;

		public event PropertyChangedEventHandler PropertyChanged;
		#endregion

		#region Protected fields

		/// <summary>
		/// Set only by a successful Read of a non-empty file; MakeWindowControllers then has the
		/// window reset its validation settings.
		/// </summary>
		bool ShouldBeValueValidatedOnLaunch = false;
		/// <summary>
		/// Set by ChangeOccuredInProfile and cleared after each successful save.
		/// </summary>
		public bool ProfileChanged = false;
		public bool IsTransient = false;    // Transient means that this Profile is an empty new document that isn't associated with a file yet and the user has not edited it.
		#endregion

		#region Set up window controllers

		/// <summary>
		/// With no profile read, a new one is created and its display name key set to the untitled
		/// title; if either step yields null, no window is made. The change handlers are attached
		/// last, so the display name assignment and anything done while building the window do not
		/// mark the document changed.
		/// </summary>
		public virtual void MakeWindowControllers()
		{
			if (Profile == null)
			{
				if (Profile.NewProfile() is Profile profile)
				{
					if (profile.GetDisplayNameKey() is PreferenceKey displayNameKey)
					{
						displayNameKey.Value = Properties.WindowsStrings.Untitled_FileSaving_Title;
						Profile = profile;
					}
				}
			}

			if (Profile is null) return;

			Window = new MainWindow(Profile, ShouldBeValueValidatedOnLaunch);
			Window.Document = this;

			if (ShouldBeValueValidatedOnLaunch)
			{
				Window?.ValidationSettings.ResetWithoutPersisting();
			}

			if (Profile.MalformedPayloadContentRemoved && !Properties.Settings.Default.noticeSuppressMalformedPayloadsRemoved)
			{
				// Read by the window when it is activated, unless the user has turned this notice
				// off.
				Window.ReportMalformedPayloadContentRemovedOnActivation = true;
			}

			// The validation errors are stored for the window to report on activation rather than
			// shown now.
			Window.NonIOS15SilentInstallationCompatibilityToReportOnActivation = Profile?.ValidateReturningErrors();

			Window.Show();

			Profile.SetUpPreferenceKeyPropertyChangedEventHandling(ChangeOccuredInProfile);
			Profile.ConfigurationPayloads.CollectionChanged += ConfigurationPayloads_CollectionChanged;
		}

		void PayloadAddedToProfile(string domainString)
		{
			AnalyticsHelper.Shared.TrackPayloadAdded(domainString);
		}

		/// <summary>
		/// Only these notifications count as edits: a key's Value, the profile's payload list or
		/// signing identity, and a payload's unfamiliar keys. Any other property name is ignored.
		/// Marking a change also ends the transient state.
		/// </summary>
		void ChangeOccuredInProfile(object sender, PropertyChangedEventArgs e)
		{
			if (
				(sender is PreferenceKey && e.PropertyName == "Value") ||
				(sender is Profile && (e.PropertyName == "ConfigurationPayloads" || e.PropertyName == "SigningIdentityDescriptor")) ||
				(sender is Payload && e.PropertyName == "UnfamiliarPreferenceKeys"))
			{
				ProfileChanged = true;
				IsTransient = false;
			}
		}

		/// <summary>
		/// Removes, moves and resets are not reported; OfType skips any new item that is not a
		/// Payload.
		/// </summary>
		void ConfigurationPayloads_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Only possible proper action here is allowing adding items:
			if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Replace)
			{
				if (e.NewItems is { } newItems)
				{
					foreach (Payload payload in newItems.OfType<Payload>().ToList())
					{
						PayloadAddedToProfile(payload.DomainPrototype.DomainString);
					}
				}
			}
		}
		#endregion

		#region Managing the document lifecycle

		public enum ReadResult
		{
			Success,
			ProfileFailedLoadingUnknown,
			ProfileParsingFailedNoPayloadType,
			ProfileParsingFailedEmptyPayloadType,
			ProfileParsingFailedUnsupportedPayloadType,
			ProfileParsingFailedProfileServicePayload,
			ProfileParsingFailedEnrollmentServicePayload
		};

		/// <summary>
		/// Same as the overload below, discarding the detailed result.
		/// </summary>
		public virtual bool Read(Uri profileFileUri)
		{
			return Read(profileFileUri, out _);
		}

		/// <summary>
		/// Returns false with a ReadResult giving the reason. A zero-byte file counts as success:
		/// it gets a fresh empty profile bound to that file, without launch validation or
		/// analytics.
		/// </summary>
		public virtual bool Read(Uri profileFileUri, out ReadResult readResult)
		{
			// A missing file is reported as an unknown failure rather than thrown.
			if (!File.Exists(profileFileUri.LocalPath))
			{
				readResult = ReadResult.ProfileFailedLoadingUnknown;
				return false;
			}

			long byteSize = 0;
			try
			{
				byteSize = new FileInfo(profileFileUri.LocalPath).Length;
			}
			catch
			{
				readResult = ReadResult.ProfileFailedLoadingUnknown;
				return false;
			}

			if (byteSize == 0)
			{
				var profile = Profile.NewProfile();
				FileUri = profileFileUri;
				Profile = profile;
				readResult = ReadResult.Success;
				return true;
			}

			byte[] data;
			try
			{
				data = File.ReadAllBytes(profileFileUri.LocalPath);
			}
			catch
			{
				readResult = ReadResult.ProfileFailedLoadingUnknown;
				return false;
			}

			// Profile is overwritten even when parsing fails, leaving it null. Each known parser
			// error code maps to the ReadResult of the same name, and any other code maps to
			// ProfileFailedLoadingUnknown.
			Profile = Profile.NewProfile(data, out var errorCode);
			if (Profile is null)
			{
				switch (errorCode)
				{
					case Model.Profile.ErrorCodes.ProfileParsingFailedNoPayloadType:
						readResult = ReadResult.ProfileParsingFailedNoPayloadType;
						break;
					case Model.Profile.ErrorCodes.ProfileParsingFailedEmptyPayloadType:
						readResult = ReadResult.ProfileParsingFailedEmptyPayloadType;
						break;
					case Model.Profile.ErrorCodes.ProfileParsingFailedUnsupportedPayloadType:
						readResult = ReadResult.ProfileParsingFailedUnsupportedPayloadType;
						break;
					case Model.Profile.ErrorCodes.ProfileParsingFailedProfileServicePayload:
						readResult = ReadResult.ProfileParsingFailedProfileServicePayload;
						break;
					case Model.Profile.ErrorCodes.ProfileParsingFailedEnrollmentServicePayload:
						readResult = ReadResult.ProfileParsingFailedEnrollmentServicePayload;
						break;
					default:
						readResult = ReadResult.ProfileFailedLoadingUnknown;
						break;
				}
				return false;
			}

			FileUri = profileFileUri;
			ShouldBeValueValidatedOnLaunch = true;
			readResult = ReadResult.Success;

			// Analytics
			var uniquePayloadDomainNames = Profile.ConfigurationPayloads.Select(payload => payload.DomainPrototype.DomainString).ToList();
			AnalyticsHelper.Shared.TrackPayloadsLoaded(uniquePayloadDomainNames);
			return true;
		}

		public enum SaveResult
		{
			Saved,
			Canceled,
			FailedBadFileName,
			FailedSigning,
			FailedUnknown
		}

		/// <summary>
		/// Steps, in order: no profile gives FailedUnknown; no FileUri hands off to SaveDocumentAs;
		/// the validation prompt may cancel; an identity that is no longer installed must be
		/// replaced through the window, or the save is canceled; then Save writes the file.
		/// </summary>
		public virtual SaveResult SaveDocument()
		{
			if (Profile is not Profile profile) return SaveResult.FailedUnknown;

			if (FileUri == null)
			{
				return SaveDocumentAs();
			}

			if (!ValidateThenShouldContinue())
			{
				return SaveResult.Canceled;
			}

			var descriptor = profile.SigningIdentityDescriptor;
			// A null descriptor means unsigned and skips this check; the window's out parameter
			// can replace the descriptor with the newly chosen one.
			if (descriptor is SigningIdentityDescriptor installedOrNowSelectedDescriptor && !installedOrNowSelectedDescriptor.IsInstalled)
			{
				// If the selected identity got uninstalled since we last saved (whether added to this profile or just previously selected), reselect another.
				if (Window is not MainWindow window || !window.ReportSigningIdentityInvalidOnSave(out descriptor))
				{
					return SaveResult.Canceled;
				}
			}

			if (Save(descriptor) is Error error)
			{
				return DisplaySaveErrorAndReturnResult(error);
			}
			else
			{
				// Save has already stored the descriptor on the profile, so this passes the
				// identity just used.
				Window?.UpdatePreferencesDefaults(profile.SigningIdentityDescriptor);
				ProfileChanged = false;
				return SaveResult.Saved;
			}
		}

		// State shared across the save panel process
		List<SigningIdentityDescriptor> preparedCertificates;
		/// <summary>
		/// preparedCertificates[i] matches combo item i + 1, because item 0 is the do-not-sign
		/// entry.
		/// </summary>
		FileDialogComboBox preparedComboBox;
		/// <summary>
		/// Null when the dialog offered no reset option.
		/// </summary>
		FileDialogCheckButton resetIdentifiersCheckButton;  // You don't need an actual instance variable to hold a stored value, but we need one to save the setting in the UI

		/// <summary>
		/// The name comes from the current file without its extension, else the profile's
		/// PayloadDisplayName, else the untitled title. The folder is the current file's folder,
		/// else the last saved path.
		/// </summary>
		protected virtual void PrepareSavePanel(SaveFileDialog panel)
		{
			if (FileUri?.LocalPath is string fileName)
			{
				panel.FileName = Path.GetFileNameWithoutExtension(fileName);
			}
			else if (GetProfileNamePropertyValue() is string profileDisplayName)
			{
				panel.FileName = profileDisplayName;
			}
			else
			{
				panel.FileName = Properties.WindowsStrings.Untitled_FileSaving_Title;
			}

			if (FileUri is Uri uri)
			{
				panel.InitialDirectory = Path.GetDirectoryName(uri.LocalPath);
			}
			else if (!string.IsNullOrEmpty(Properties.Settings.Default.lastSelectedSavePath))
			{
				panel.InitialDirectory = Properties.Settings.Default.lastSelectedSavePath;
			}

			if (Profile is not Profile profile) return;

			// Let the user choose whether to sign it and with which identity, if more than one is available.
			var signingIdentitiesViewModel = new SigningIdentitiesViewModel(profile, nameof(Profile.SigningIdentityDescriptor));
			var visualGroup = new FileDialogVisualGroup("Sign profile with:");
			var comboBox = new FileDialogComboBox();
			comboBox.Items.Add(signingIdentitiesViewModel.DoNotSignItem.DisplayName);
			var identityDescriptors = new List<SigningIdentityDescriptor>();
			foreach (var content in signingIdentitiesViewModel.Content)
			{
				if (content.Kind == SigningIdentityComboBoxItem.ItemKind.Identity && content.Descriptor is SigningIdentityDescriptor descriptor)
				{
					comboBox.Items.Add(content.DisplayName);
					identityDescriptors.Add(descriptor);
				}
			}
			preparedCertificates = identityDescriptors;

			if (Profile?.SigningIdentityDescriptor is SigningIdentityDescriptor currentIdentityDescriptor)
			{
				var selectedDescriptorIndex = identityDescriptors.FindIndex(certificate => certificate.Equals(currentIdentityDescriptor));
				// Example: an identity at list index 2 selects combo item 3; an identity not found
				// (-1) selects item 0, do not sign.
				comboBox.SelectedIndex = selectedDescriptorIndex < 0 ? 0 : selectedDescriptorIndex + 1;
			}
			else
			{
				comboBox.SelectedIndex = 0;
			}

			visualGroup.Add(comboBox);
			panel.CustomControls.Add(visualGroup);
			preparedComboBox = comboBox;
			// Disposed once read, because the names and descriptors have already been copied into
			// the combo box and list.
			signingIdentitiesViewModel.Dispose();

			// Also let the user choose whether to reset all UUIDs to a fresh set -- but only when the operation will make a copy which won't impact the source file.
			var shouldOfferResetIdentifiersCheckButton = FileUri != null;
			var lastChoiceResetIdentifiers = Properties.Settings.Default.lastChoiceResetIdentifiersOnSaveAs;
			if (shouldOfferResetIdentifiersCheckButton)
			{
				var resetIdentifiersCheckButton = new FileDialogCheckButton(Properties.MainStrings.uY6k3oCUtitle) { IsChecked = lastChoiceResetIdentifiers };
				var identifierVisualGroup = new FileDialogVisualGroup(Properties.MainStrings.FjgNyCUhtitle);
				identifierVisualGroup.Add(resetIdentifiersCheckButton);
				panel.CustomControls.Add(identifierVisualGroup);
				this.resetIdentifiersCheckButton = resetIdentifiersCheckButton;
			}
			else
			{
				// Clears any button left from an earlier dialog so SaveDocumentAs does not read
				// it.
				resetIdentifiersCheckButton = null;
			}
		}

		/// <summary>
		/// The loop repeats only when the chosen identity has been uninstalled; every other outcome
		/// breaks. The prepared fields are cleared afterwards, and the reset button is rebuilt by
		/// the next PrepareSavePanel.
		/// </summary>
		public SaveResult SaveDocumentAs()
		{
			if (!ValidateThenShouldContinue())
			{
				return SaveResult.Canceled;
			}

			SaveResult result;
			while (true)
			{
				var saveFileDialog = new SaveFileDialog();
				saveFileDialog.DefaultExt = GlobalConstants.ConfigurationProfileFileExtension;
				saveFileDialog.Filter = string.Format(Properties.WindowsStrings.ConfigurationProfile_FileDialogs_Label + " (*.{0})|*.{0}", GlobalConstants.ConfigurationProfileFileExtension);
				saveFileDialog.ValidateNames = true;
				saveFileDialog.OverwritePromptMessage = Properties.WindowsStrings.FileOverwrite_Message_Info;
				PrepareSavePanel(saveFileDialog);

				if (saveFileDialog.ShowDialog() is not true)
				{
					result = SaveResult.Canceled;
					break;
				}

				// An empty name or one that is not an absolute path shows an alert and ends with
				// FailedBadFileName, without reopening the dialog.
				if (saveFileDialog.FileName == "" || !Uri.TryCreate(saveFileDialog.FileName, UriKind.Absolute, out var uri))
				{
					DevKit.Alert.Box.Error(Properties.WindowsStrings.SaveFailedBadName_Error_Info, Properties.WindowsStrings.SaveFailedBadName_Error_Title);
					result = SaveResult.FailedBadFileName;
					break;
				}

				SigningIdentityDescriptor descriptor = null;
				// Example: SelectedIndex 2 picks preparedDescriptors[1]; index 0 leaves descriptor
				// null, so the file is written unsigned.
				if (preparedComboBox is FileDialogComboBox comboBox && comboBox.SelectedIndex > 0)
				{
					if (preparedCertificates is List<SigningIdentityDescriptor> preparedDescriptors && preparedDescriptors.Count >= comboBox.SelectedIndex)
					{
						descriptor = preparedDescriptors[comboBox.SelectedIndex - 1];
					}
				}
				if (descriptor is SigningIdentityDescriptor _descriptor && !_descriptor.IsInstalled)
				{
					// If the selected identity got uninstalled since this Save Panel was invoked, tell the user and show the dialog again.
					DevKit.Alert.Box.Error(Properties.MainStrings.SigningIdentityNotAvailable_ProfileDocument_Info, Properties.MainStrings.SigningIdentityNotAvailable_ProfileDocument_Title);
					continue;
				}

				if (resetIdentifiersCheckButton is FileDialogCheckButton resetButton && resetButton.IsChecked)
				{
					// The identifiers are reset in memory before writing, and they stay reset if
					// the write then fails.
					ResetAllIdentifiers();
				}

				if (SaveAs(uri, descriptor) is Error error)
				{
					result = DisplaySaveErrorAndReturnResult(error);
				}
				else
				{
					// Remember the directory because that's a sensible thing to do!
					Properties.Settings.Default.lastSelectedSavePath = Path.GetDirectoryName(saveFileDialog.FileName);
					// The check box choice is remembered only after a successful save.
					if (resetIdentifiersCheckButton is FileDialogCheckButton resetIDsButton)
					{
						Properties.Settings.Default.lastChoiceResetIdentifiersOnSaveAs = resetIDsButton.IsChecked;
					}
					Properties.Settings.Default.Save();

					// Analytics
					if (Profile is Profile profile)
					{
						var uniquePayloadDomainNames = profile.ConfigurationPayloads.Select(payload => payload.DomainPrototype.DomainString).ToList();
						AnalyticsHelper.Shared.TrackPayloadsSaved(uniquePayloadDomainNames);
					}

					result = SaveResult.Saved;
				}
				break;
			}

			preparedCertificates = null;
			preparedComboBox = null;
			return result;
		}

		/// <summary>
		/// A null argument falls back to the profile's current identity. Without a FileUri it
		/// returns Error.Unknown and writes nothing.
		/// </summary>
		protected virtual Error? Save(SigningIdentityDescriptor signingIdentityDescriptor = null)
		{
			// If it wasn't explicitly passed, assume the profile's current descriptor is the one to re-save with.
			var descriptor = signingIdentityDescriptor ?? Profile?.SigningIdentityDescriptor;
			if (FileUri != null)
			{
				if (SerializeToFile(FileUri, descriptor) is Error error)
				{
					return error;
				}
				else
				{
					if (Profile is Profile profile)
					{
						profile.SigningIdentityDescriptor = descriptor;
					}
					Window?.UpdatePreferencesDefaults(descriptor);
					ProfileChanged = false;
					return null;
				}
			}
			return Error.Unknown();
		}

		/// <summary>
		/// On success the document is rebound to the new file and the given identity (null meaning
		/// unsigned) is stored on the profile.
		/// </summary>
		protected virtual Error? SaveAs(Uri fileUri, SigningIdentityDescriptor certificateDescriptor = null)
		{
			if (SerializeToFile(fileUri, certificateDescriptor) is Error error)
			{
				return error;
			}
			else
			{
				FileUri = fileUri;
				if (Profile is Profile profile)
				{
					profile.SigningIdentityDescriptor = certificateDescriptor;
				}
				Window?.UpdatePreferencesDefaults(certificateDescriptor);
				ProfileChanged = false;
				return null;
			}
		}

		/// <summary>
		/// Profile.Serialize returns either the bytes or an error; write exceptions are wrapped in
		/// an Error. FileUri is set here too, so a successful write always binds the document to
		/// the file it wrote.
		/// </summary>
		Error? SerializeToFile(Uri fileUri, SigningIdentityDescriptor certificateDescriptor)
		{
			if (Profile is not Profile profile)
			{
				return Error.Unknown();
			}

			if (profile.Serialize(certificateDescriptor, out var error) is byte[] data)
			{
				// The signed data can reflect a serialized Profile which meets all internal format requirements, so it doesn't need further validation before serializing to the file.
				try
				{
					File.WriteAllBytes(fileUri.LocalPath, data);
					FileUri = fileUri;
				}
				catch (Exception e)
				{
					return new Error(e);
				}
				return null;
			}
			else
			{
				return error;
			}
		}

		/// <summary>
		/// Does nothing here; subclasses may override it.
		/// </summary>
		public virtual void Close()
		{
		}

		protected string GetProfileNamePropertyValue()
		{
			// Null when there is no root payload, no PayloadDisplayName key, or its value is not a
			// string.
			return Profile?.RootPayload?.PreferenceKeys?.Where(preferenceKey => preferenceKey.Prototype.Name == "PayloadDisplayName").FirstOrDefault()?.Value as string;
		}
		#endregion

		#region Error messaging

		// Converts an error returned from Save() or SaveAs() into a user-facing alert + a SaveResult, as instructed.
		protected virtual SaveResult DisplaySaveErrorAndReturnResult(Error error)
		{
			// If the user denies the signing operation, the save is canceled with no alert. An
			// error with a user message is shown and gives FailedSigning; any other error gets the
			// generic message and FailedUnknown.
			if (error.exceptionSource is SigningError signingError && signingError.ErrorCode == SigningError.Code.UserDenied)
			{
				return SaveResult.Canceled;
			}

			string message;
			SaveResult result;

			if (error.userMessage is string userMessage)
			{
				message = userMessage;
				result = SaveResult.FailedSigning;
			}
			else
			{
				message = Properties.WindowsStrings.SaveFailedUnknown_Error_Info;
				result = SaveResult.FailedUnknown;
			}

			DevKit.Alert.Box.Error(message, Properties.WindowsStrings.SaveFailedUnknown_Error_Title);
			return result;
		}
		#endregion

		#region Validation

		/// <summary>
		/// Returns true when the notice is suppressed, there is no window, or no field is invalid;
		/// otherwise it returns the user's answer to the prompt.
		/// </summary>
		bool ValidateThenShouldContinue()
		{
			// Validate first
			if (!Properties.Settings.Default.noticeSuppressProfileInvalid)
			{
				if (Window is MainWindow mainWindow)
				{
					int invalidFieldsCount = mainWindow.ValidateAndCountInvalidFields();
					if (invalidFieldsCount > 0)
					{
						return mainWindow.ReportProfileInvalidOnSaveAndPromptToContinueSave(invalidFieldsCount);
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Does nothing when there is no profile.
		/// </summary>
		public void ResetAllIdentifiers() => Profile?.ResetAllIdentifiers();
		#endregion
	}
}
