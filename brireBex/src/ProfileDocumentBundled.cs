/*
 * Extends the profile document so it can be saved into the cydaTra library folder, the directory
 * given by cydaTraLibraryUri on the shared preferences helper. The IsCydaTraLibraryProfile
 * dependency property records whether the current file lies under that folder. It is recomputed
 * whenever the file URI or the library URI changes, and through a negated binding it controls
 * whether the Save To Library menu item is visible. Saving into the library names the file from
 * the profile identifier plus the configuration profile extension. On a name clash the user
 * chooses to replace, generate a new identifier or cancel, and the clashing URI is kept in a field
 * between those two steps. Successful saves set a flag that Close reads to decide whether to
 * delete a file that was opened as new.
 */
using BetterDP;
using DevKit.Alert;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace brireBex
{
    /// <summary>
    /// Incorporates the main functionality for saving into the cydaTra library
    /// </summary>
    public class ProfileDocumentBundled : ProfileDocument
    {
        /// <summary>
        /// Choices from the existing-file prompt; any dialog response other than the first two
        /// buttons maps to Cancel.
        /// </summary>
        private enum ExistingProfileUserResponse { Cancel, ReplaceProfile, GenerateNewIdentifier };
        /// <summary>
        /// Backing store for IsCydaTraLibraryProfile, defaulting to false; because it is a
        /// dependency property, the menu-item binding follows its changes.
        /// </summary>
        public static DependencyProperty IsCydaTraLibraryProfileProperty = DependencyProperty.Register("IsCydaTraLibraryProfile", typeof(bool), typeof(ProfileDocumentBundled), new PropertyMetadata(false));
        /// <summary>
        /// Set to true by the first successful Save or SaveAs and never reset; Close reads it.
        /// </summary>
        private bool ProfileWasSavedOnce = false;
        /// <summary>
        /// Copied from the profile's IsNewProfile entry in Read; if it is true and nothing has been
        /// saved, Close deletes the file.
        /// </summary>
        private bool IsLoadedNew = false;

        public bool IsCydaTraLibraryProfile
        {
            get { return (bool)GetValue(IsCydaTraLibraryProfileProperty); }
            set { SetValue(IsCydaTraLibraryProfileProperty, value); }
        }
        /// <summary>
        /// Holds the clashing library file from AskAboutExistingLibraryProfile until
        /// FurtherSavingToLibraryStepsAccordingToUserResponse reads and clears it.
        /// </summary>
        private Uri? ProblematicFileUri;

        public ProfileDocumentBundled()
        {
            // Keeps the library flag in step with every change of file URI, for example after a
            // SaveAs into the library folder.
            this.FileUriChanged += ResetIsCydaTraLibraryProfile;
        }

        public override void MakeWindowControllers()
        {
            base.MakeWindowControllers();
            // The library location can change in preferences, so the flag is recomputed then as
            // well.
            Helpers.cydaTraPreferencesHelper.Shared.cydaTraLibraryUriChangeDelegate += ResetIsCydaTraLibraryProfile;
            //  hide 'Save To Library ...' option for already saved profiles
            Binding isCydaTraLibraryProfileBinding = new Binding() { Source = this, Path = new PropertyPath("IsCydaTraLibraryProfile"), Converter = new View_Controllers.Value_Converters.NegatedBoolToVisConverter(), Mode = BindingMode.OneWay };
            MainWindow? mainWindow = Window;
            // The visibility binding is attached only when a window exists; otherwise this step is
            // skipped.
            if (mainWindow != null)
            {
                BindingOperations.SetBinding(mainWindow._SaveToCydaTraLibraryMenuItem, UIElement.VisibilityProperty, isCydaTraLibraryProfileBinding);
            }
        }

        private bool IsCydaTraLibraryUri(Uri uri)
        {
            Uri? cydaTraLibraryUri = Helpers.cydaTraPreferencesHelper.Shared.cydaTraLibraryUri;
            if (cydaTraLibraryUri == null)
            {
                return false;
            }
            return cydaTraLibraryUri.IsBaseOf(uri);

        }

        /// <summary>
        /// A document with no file yet counts as not being in the library.
        /// </summary>
        private void ResetIsCydaTraLibraryProfile()
        {
            Uri? fileUri = this.FileUri;
            if (fileUri != null && IsCydaTraLibraryUri(fileUri))
            {
                this.IsCydaTraLibraryProfile = true;
            }
            else
            {
                this.IsCydaTraLibraryProfile = false;
            }
        }

        public override bool Read(Uri profileFileUri, out ReadResult readResult)
        {
            // A failed base read returns at once and leaves IsLoadedNew untouched.
            if (!base.Read(profileFileUri, out readResult))
            {
                return false;
            }

            // Only a bool IsNewProfile entry counts; a missing dictionary, a missing key or a
            // non-bool value leaves IsLoadedNew unchanged.
            if (this.Profile?.NORSANEXProfileProperties is {} dict && dict.TryGetValue("IsNewProfile", out var isNew) && isNew is bool isNewTmp)
            {
                this.IsLoadedNew = isNewTmp;
            }

            return true;
        }

        protected override void PrepareSavePanel(NORSANEX.ModernFileDialogs.SaveFileDialog panel)
        {
            base.PrepareSavePanel(panel);

            // When the dialog opens in the library folder, the suggested name becomes the profile
            // identifier, matching the naming SaveDocumentAsCydaTraLibraryProfile uses; elsewhere
            // the base suggestion stays.
            if (!string.IsNullOrEmpty(panel.InitialDirectory))
            {
                var dirUri = new Uri(Utilities.GetFolderPath(panel.InitialDirectory));
                if (dirUri != null && IsCydaTraLibraryUri(dirUri))
                {
                    string? ident = this.Profile.GetIdentifier();
                    if (ident != null && !string.IsNullOrEmpty(ident))
                    {
                        panel.FileName = ident;
                    }
                }
            }
        }

        public override void Close()
        {
            base.Close();
            // Runs after the base close: a document read as new that never saved successfully has
            // its file deleted, and a failed delete is ignored.
            if (this.IsLoadedNew && !this.ProfileWasSavedOnce)
            {
                Uri? fileUri = this.FileUri;
                if (fileUri != null)
                {
                    try
                    {
                        System.IO.File.Delete(fileUri.LocalPath);
                    }
                    catch { }
                }
            }
        }

        public override SaveResult SaveDocument()
        {
            SaveResult saveResult;
            // A library profile whose file name no longer matches its identifier is saved again
            // under the identifier-based name rather than in place; every other case uses the base
            // save.
            if (this.IsCydaTraLibraryProfile && !IsIdentifierEqualToFileName())
            {
                // Captured before saving so it can be compared with FileUri afterwards.
                Uri? oldFileUri = this.FileUri;
                saveResult = SaveDocumentAsCydaTraLibraryProfile();
                if (saveResult != SaveResult.Saved)
                {
                    return saveResult;
                }
                if (oldFileUri != null && IsCydaTraLibraryUri(oldFileUri))
                {
                    // delete old file if was in settings directory and if saved as different URL
                    Uri? newFileUri = this.FileUri;
                    // The old file is removed only when the URI actually changed and the new file
                    // exists on disk, so a save that stays on the same path never deletes its own
                    // file.
                    if (newFileUri != null && oldFileUri != newFileUri && System.IO.File.Exists(newFileUri.LocalPath))
                    {
                        try
                        {
                            System.IO.File.Delete(oldFileUri.LocalPath);
                        }
                        catch { }
                    }
                }
            }
            else
            {
                saveResult = base.SaveDocument();
            }
            // One success notice covers both branches, provided the document counts as a library
            // profile after saving.
            if (saveResult == SaveResult.Saved && this.IsCydaTraLibraryProfile)
            {
                this.NotifySavedToCydaTraLibrary();
            }
            return saveResult;
        }

        protected override Error? Save(Model.SigningIdentityDescriptor? signingIdentityDescriptor = null)
        {
            Error? saveError = base.Save(signingIdentityDescriptor);
            // The flag only ever moves to true, so a later failed save cannot clear an earlier
            // success.
            this.ProfileWasSavedOnce = this.ProfileWasSavedOnce || saveError == null;
            return saveError;
        }

        protected override Error? SaveAs(Uri fileUri, Model.SigningIdentityDescriptor? certificateDescriptor = null)
        {
            Error? saveError = base.SaveAs(fileUri, certificateDescriptor);
            this.ProfileWasSavedOnce = this.ProfileWasSavedOnce || saveError == null;
            return saveError;
        }

        /// <summary>
        /// Compares the last URI segment with identifier + '.' + extension; e.g. identifier com.a.b
        /// with extension ext matches only the segment com.a.b.ext. A null identifier gives false.
        /// </summary>
        private bool IsIdentifierEqualToFileName()
        {
            string? identifier = this.Profile.GetIdentifier();
            if (identifier != null)
            {
                string? fileName = this.FileUri.Segments.LastOrDefault();
                if (fileName != null)
                {
                    if (identifier + '.' + GlobalConstants.ConfigurationProfileFileExtension == fileName)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds an identifier, builds the library file URI from it and saves there, asking the
        /// user first when a different file already holds that name.
        /// </summary>
        public SaveResult SaveDocumentAsCydaTraLibraryProfile()
        {
            Model.Profile? profile = this.Profile;
            if (profile == null)
            {
                return SaveResult.FailedUnknown;
            }
            string identifier;
            string? profileIdentifier = profile.GetIdentifier();
            // A null or empty identifier is regenerated through ResetIdentifier; if it is still
            // null, the user is told and the save fails.
            if (profileIdentifier != null && !string.IsNullOrEmpty(profileIdentifier))
            {
                identifier = profileIdentifier;
            }
            else
            {
                this.Profile!.ResetIdentifier();
                if (profile.GetIdentifier() is not {} resetIdentifier)
                {
                    NotifyProfileHasNoIdentifier();
                    return SaveResult.FailedUnknown;
                }
                identifier = resetIdentifier;
            }
            Uri? libraryUri = Helpers.cydaTraPreferencesHelper.Shared.cydaTraLibraryUri;
            // With no library configured there is no folder to save into.
            if (libraryUri == null)
            {
                NotifyLibraryNotFound();
                return SaveResult.FailedUnknown;
            }
            Uri? problematicFileUri;
            try
            {
                // The file name is resolved relative to the library URI; a name that cannot form a
                // valid URI is reported and the save fails.
                problematicFileUri = new Uri(libraryUri, identifier + '.' + GlobalConstants.ConfigurationProfileFileExtension);
            }
            catch
            {
                NotifyCouldNotNameFile();
                return SaveResult.FailedUnknown;
            }
            SaveResult saveResult;
            // The prompt appears only when the file exists and is not the document's own file;
            // saving a library profile over itself goes straight to SaveAs.
            if (System.IO.File.Exists(problematicFileUri.LocalPath) && this.FileUri != problematicFileUri)
            {
                ExistingProfileUserResponse userResponse = AskAboutExistingLibraryProfile(problematicFileUri);
                saveResult = FurtherSavingToLibraryStepsAccordingToUserResponse(userResponse);
            }
            else
            {
                Error? saveError = SaveAs(problematicFileUri);
                saveResult = saveError == null ? SaveResult.Saved : SaveResult.FailedUnknown;
            }
            if (saveResult == SaveResult.Saved)
            {
                // After a successful save, the domain strings of all configuration payloads are
                // passed to analytics.
                List<string> domainStrings = profile.ConfigurationPayloads.Select((payload) => payload.DomainPrototype.DomainString).ToList();
                Helpers.AnalyticsHelper.Shared.TrackPayloadsSaved(domainStrings);
            }
            return saveResult;
        }

        /// <summary>
        /// Stores the URI for the follow-up step, then maps the first button to replace, the second
        /// to a new identifier and anything else to cancel.
        /// </summary>
        private ExistingProfileUserResponse AskAboutExistingLibraryProfile(Uri problematicFileUri)
        {
            string title = brireBex.Properties.MainStrings.SaveToCydaTraLibrary_SaveToCydaTraLibraryNotice_Title;
            string message = brireBex.Properties.MainStrings.SaveToCydaTraLibrary_SaveToCydaTraLibraryNotice_Info;
            string infoText = $"{title}\n\n{message}";
            this.ProblematicFileUri = problematicFileUri;
            switch (DevKit.Alert.Box.Info(infoText, "", [brireBex.Properties.MainStrings.Replace_Finder_UserReply, brireBex.Properties.MainStrings.GenerateNew_SaveToCydaTraLibraryNotice_UserReply, brireBex.Properties.MainStrings.Cancel_UserAction], this.Window))
            {
                case Box.Response.First:
                    return ExistingProfileUserResponse.ReplaceProfile;
                case Box.Response.Second:
                    return ExistingProfileUserResponse.GenerateNewIdentifier;
                default:
                    return ExistingProfileUserResponse.Cancel;
            }
        }

        private SaveResult FurtherSavingToLibraryStepsAccordingToUserResponse(ExistingProfileUserResponse userResponse)
        {
            Model.Profile? profile = this.Profile;
            if (profile == null)
            {
                return SaveResult.FailedUnknown;
            }
            // The stored URI is read and cleared first, so a later save never reuses it, whichever
            // branch runs.
            Uri? problematicFileUri = this.ProblematicFileUri;
            this.ProblematicFileUri = null;
            switch (userResponse)
            {
                case ExistingProfileUserResponse.ReplaceProfile:
                    if (problematicFileUri == null)
                    {
                        NotifyCouldNotTrashExistingFile();
                        return SaveResult.FailedUnknown;
                    }
                    try
                    {
                        // Utilities.Recycle is called on the existing file before writing; if it
                        // throws, the save is abandoned and nothing is written.
                        Utilities.Recycle(problematicFileUri.LocalPath);
                    }
                    catch
                    {
                        NotifyCouldNotTrashExistingFile();
                        return SaveResult.FailedUnknown;
                    }
                    if (this.SaveAs(problematicFileUri) != null)
                    {
                        return SaveResult.FailedUnknown;
                    }
                    return SaveResult.Saved;
                case ExistingProfileUserResponse.GenerateNewIdentifier:
                    Uri? uniqueUri = null;
                    // Up to 1000 attempts; each gives the profile a fresh UUID and identifier and
                    // tests the resulting file name. The first name that is free, or that is the
                    // document's own file, is used.
                    for (int suffix = 0; suffix < 1000; suffix++)
                    {
                        profile.ResetUUID();
                        profile.ResetIdentifier();
                        string? identifier = profile.GetIdentifier();
                        if (identifier == null)
                        {
                            return SaveResult.FailedUnknown;
                        }
                        Uri? libraryUri = Helpers.cydaTraPreferencesHelper.Shared.cydaTraLibraryUri;
                        Uri? nextProblematicFileUri;
                        if (libraryUri == null || 
                            (nextProblematicFileUri = new Uri(libraryUri, $"{identifier}.{GlobalConstants.ConfigurationProfileFileExtension}")) == null)
                        {
                            NotifyLibraryNotFound();
                            return SaveResult.FailedUnknown;
                        }
                        if (!System.IO.File.Exists(nextProblematicFileUri.LocalPath) || this.FileUri == nextProblematicFileUri)
                        {
                            uniqueUri = nextProblematicFileUri;
                            break;
                        }
                    }
                    // All 1000 names were taken, so the user is told and nothing is saved; the
                    // profile keeps the identifier from the last attempt.
                    if (uniqueUri == null)
                    {
                        NotifyCouldNotGenerateUniqueFileName();
                        return SaveResult.FailedUnknown;
                    }
                    if (this.SaveAs(uniqueUri) != null)
                    {
                        return SaveResult.FailedUnknown;
                    }
                    return SaveResult.Saved;
                default:
                    // Cancel yields Canceled, which SaveDocument returns unchanged without
                    // deleting any file.
                    return SaveResult.Canceled;
            }
        }

        /// <summary>
        /// This and the error helpers below show an error box with a title string and empty detail
        /// text, and pass no owner window.
        /// </summary>
        private void NotifyProfileHasNoIdentifier()
        {
            Box.Error(brireBex.Properties.MainStrings.SaveToCydaTraLibraryNoIdentifier_Notice_Title, "");
        }

        private void NotifyLibraryNotFound()
        {
            Box.Error(brireBex.Properties.MainStrings.SavedToCydaTraLibraryNotFound_Notice_Title, "");
        }

        private void NotifyCouldNotNameFile()
        {
            Box.Error(brireBex.Properties.WindowsStrings.SavedToCydaTraLibraryCouldNotNameFile_Notice_Title, "");
        }

        private void NotifyCouldNotGenerateUniqueFileName()
        {
            Box.Error(brireBex.Properties.MainStrings.SavedToCydaTraLibraryCouldGenerateIdentifier_Notice_Title, "");
        }

        private void NotifyCouldNotTrashExistingFile()
        {
            Box.Error(brireBex.Properties.MainStrings.SavedToCydaTraLibraryCouldNotTrash_Notice_Info, "");
        }

        private void NotifySavedToCydaTraLibrary()
        {
            // Skipped once the user has ticked the suppress checkbox.
            if (brireBex.Properties.Settings.Default.noticeSuppressSavedToCydaTraLibrary)
            {
                return;
            }
            // Falls back to a generic text fragment when the profile has no name value.
            var profileName = this.GetProfileNamePropertyValue() ?? brireBex.Properties.MainStrings.SavedToCydaTraLibrary_Notice_Fragment;
            string title = brireBex.Properties.MainStrings.SavedToCydaTraLibrary_Notice_Title;
            var (_, suppress) = DevKit.Alert.Box.Info(string.Format(brireBex.Properties.MainStrings.SavedToCydaTraLibrary_Notice_Info, profileName), title, [brireBex.Properties.MainStrings.OK_UserReply], this.Window, brireBex.Properties.WindowsStrings.SuppressMessage_Checkbox_Label);
            if (suppress)
            {
                // The suppress choice is written to the settings and saved, so it lasts beyond
                // this session.
                brireBex.Properties.Settings.Default.noticeSuppressSavedToCydaTraLibrary = true;
                brireBex.Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Shown in place of a save when cydaTra is not detected.
        /// </summary>
        private void NotifyCydaTraNotDetected()
        {
            Box.Info(brireBex.Properties.WindowsStrings.cydaTraNotDetected_Dialog_Info, brireBex.Properties.WindowsStrings.cydaTraNotDetected_Dialog_Title, [brireBex.Properties.MainStrings.OK_UserReply], this.Window);
        }

        public void UserWantsToSaveToCydaTraLibrary()
        {
            //  just an additional check to prevent double saving
            if (this.IsCydaTraLibraryProfile)
            {
                return;
            }
            // Saving into the library requires cydaTra to be installed; otherwise only an
            // information box is shown.
            if (Helpers.cydaTraPreferencesHelper.Shared.IsCydaTraInstalled())
            {
                // SaveDocumentAsCydaTraLibraryProfile does not notify on its own; the success
                // notice is shown here and in SaveDocument.
                if (this.SaveDocumentAsCydaTraLibraryProfile() == SaveResult.Saved)
                {
                    this.NotifySavedToCydaTraLibrary();
                }
            }
            else
            {
                NotifyCydaTraNotDetected();
            }
        }

    }
}
