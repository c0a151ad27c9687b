/*
 * Carries out the main window's payload commands: adding, removing, importing, exporting, copying
 * and filling in default values, plus adding payloads from files dropped onto the section content.
 * BindPayloadCommands wires each command to a handler and a can-execute test. The handlers gather
 * payload view models from SectionCollection, let the user pick from them through
 * PayloadSelectorWindowController, and act on the window's profile. Both imports send every
 * payload through AddPayloadReportingProblems with one AddPayloadsOperation per batch, so "apply
 * to all" answers and replaced UUIDs carry from one payload to the next. Failures the handlers
 * catch or detect are reported in Box dialogs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using brireBex.Model;
using brireBex.Sections;
using brireBex.Settings_Objects;
using brireBex.View_Controllers;
using brireBex.View_Models;
using DevKit.Alert;
using NORSANEX.ModernFileDialogs;
using NORSANEX.ModernFileDialogs.Controls;
using MainStrings = brireBex.Properties.MainStrings;
using WindowsStrings = brireBex.Properties.WindowsStrings;

namespace brireBex
{
	/// <summary>
	/// The payload commands: add, remove, import, export, copy, populate defaults and file drops.
	/// </summary>
	public partial class MainWindow
	{
		/// <summary>
		/// Registers each command with its handler and can-execute test, then turns on file
		/// dropping; DragEnter and DragOver share one handler so the drop highlight is decided the
		/// same way on entry and while moving.
		/// </summary>
		void BindPayloadCommands()
		{
			// Comparing with true turns a missing section (null) into false, so adding needs a
			// selected section that accepts another payload.
			CommandBindings.Add(new CommandBinding(GlobalCommands.AddNewPayload, AddNewPayloadCommandExecute, (sender, e) => e.CanExecute = SelectedSection?.CanAddPayload == true));
			CommandBindings.Add(new CommandBinding(GlobalCommands.RemovePayload, RemovePayloadCommandExecute, (sender, e) => e.CanExecute = SectionCollection.Sections.Any(section => section.CanRemovePayload)));
			CommandBindings.Add(new CommandBinding(GlobalCommands.ImportFromPlist, ImportFromPlistCommandExecute));
			CommandBindings.Add(new CommandBinding(GlobalCommands.ImportFromProfile, ImportFromProfileCommandExecute));
			// Plist and JSON export share one handler and one enabling test; the handler tells the
			// formats apart by e.Command.
			CommandBindings.Add(new CommandBinding(GlobalCommands.ExportAsPlist, ExportCommandExecute, CanExportAsPlistCommandCanDo));
			CommandBindings.Add(new CommandBinding(GlobalCommands.ExportAsJSON, ExportCommandExecute, CanExportAsPlistCommandCanDo));
			// Script export is enabled by single payloads that support it, not by a section-wide
			// flag.
			CommandBindings.Add(new CommandBinding(GlobalCommands.ExportAsScript, ExportCommandExecute, (sender, e) => e.CanExecute = SectionCollection.Sections.Any(section => section.PayloadViewModels.Any(payloadViewModel => payloadViewModel.CanExportAsScript))));
			CommandBindings.Add(new CommandBinding(GlobalCommands.CopyAsPlist, CopyCommandExecute, CanExportAsPlistCommandCanDo));
			CommandBindings.Add(new CommandBinding(GlobalCommands.CopyAsJSON, CopyCommandExecute, CanExportAsPlistCommandCanDo));
			CommandBindings.Add(new CommandBinding(GlobalCommands.PopulateDefaultValues, PopulateDefaultValuesCommandExecute, (sender, e) => e.CanExecute = SectionCollection.Sections.Any(section => section.CanPopulateDefaultValues)));

			_SectionContent.AllowDrop = true;
			_SectionContent.DragEnter += SectionContent_DragOver;
			_SectionContent.DragOver += SectionContent_DragOver;
			// Leaving the area hides the highlight that the drag-over handler shows.
			_SectionContent.DragLeave += (sender, e) => _DraggingBorder.Visibility = Visibility.Collapsed;
			_SectionContent.Drop += SectionContent_Drop;
		}

		// Asked on every command requery, so it only looks for one exportable payload.
		void CanExportAsPlistCommandCanDo(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = SectionCollection.Sections.Any(section => section.CanExportPayloadsAsPlist);

		/// <summary>
		/// Rebuilt on every read, so it lists every payload of every section that allows removal at
		/// that moment.
		/// </summary>
		List<PayloadViewModel> RemovablePayloadViewModels => SectionCollection.Sections.Where(section => section.CanRemovePayload).SelectMany(section => section.PayloadViewModels).ToList();

		List<PayloadViewModel> PopulatablePayloadViewModels => SectionCollection.Sections.Where(section => section.CanPopulateDefaultValues).SelectMany(section => section.PayloadViewModels).ToList();

		/// <summary>
		/// Filtered payload by payload: CanExportAsScript for scripts, otherwise CanExportAsPlist,
		/// which also governs JSON export and both copy commands.
		/// </summary>
		List<PayloadViewModel> ExportablePayloadViewModels(bool asScript) =>
			SectionCollection.PayloadViewModels.Where(payloadViewModel => asScript ? payloadViewModel.CanExportAsScript : payloadViewModel.CanExportAsPlist).ToList();

		/// <summary>
		/// One payload needs no choosing; several go through the payload selector.
		/// </summary>
		List<PayloadViewModel> ChoosePayloadViewModels(List<PayloadViewModel> payloadViewModels, string message, string chooseButtonText)
		{
			// An empty list comes back empty so callers stop, and a single payload is used without
			// asking.
			if (payloadViewModels.Count <= 1) return payloadViewModels;
			var selector = new PayloadSelectorWindowController(this, message, chooseButtonText, payloadViewModels) { Owner = this };
			// Filtering the offered list keeps the chosen payloads in their original order; a
			// cancelled selector gives an empty list.
			return selector.ShowDialog() == true ? payloadViewModels.Where(selector.SelectedPayloadViewModels.Contains).ToList() : new List<PayloadViewModel>();
		}

		/// <summary>
		/// Falls back to the domain string when the display name is blank, then replaces each
		/// invalid file-name character with an underscore, so "Wi-Fi: Office/2" becomes "Wi-Fi_
		/// Office_2".
		/// </summary>
		static string PayloadFileBaseName(PayloadViewModel payloadViewModel) =>
			string.Join("_", (string.IsNullOrWhiteSpace(payloadViewModel.DisplayName) ? payloadViewModel.DomainPrototype.DomainString : payloadViewModel.DisplayName).Split(Path.GetInvalidFileNameChars()));

		#region Add and remove

		void AddNewPayloadCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			if (SelectedSection is not Section section) return;
			// Sections that are not file based get a fresh payload at once; file-based ones need a
			// file picked first.
			if (!section.FileBasedPayload)
			{
				section.AddNewPayload(profile);
				return;
			}

			// The filter lists only the extensions the section accepts; cancelling the dialog adds
			// nothing.
			var dialog = new OpenFileDialog { Title = MainStrings.SelectFile_PayloadFileLoading_Info, Filter = Utilities.ComposeFilterString(section.GetAllowedFileExtensions()) };
			if (dialog.ShowDialog() == true) section.AddNewPayload(profile, new Uri(dialog.FileName));
		}

		void RemovePayloadCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			var payloadViewModels = RemovablePayloadViewModels;
			// Unlike the other commands, removal always shows the selector, even for a single
			// payload, so nothing is removed unconfirmed.
			var selector = new PayloadSelectorWindowController(this, MainStrings.ChooseForRemoval_PayloadSelection_Info, MainStrings.Remove_PayloadSelection_Label, payloadViewModels) { Owner = this };
			if (selector.ShowDialog() != true) return;
			foreach (var payloadViewModel in payloadViewModels.Where(selector.SelectedPayloadViewModels.Contains)) payloadViewModel.Remove();
		}

		void SectionContent_DragOver(object sender, DragEventArgs e)
		{
			// A drop is offered only for files over a selected, file-based section that can still
			// take a payload.
			var canDrop = e.Data.GetDataPresent(DataFormats.FileDrop) && SelectedSection is { FileBasedPayload: true, CanAddPayload: true };
			e.Effects = canDrop ? DragDropEffects.Copy : DragDropEffects.None;
			_DraggingBorder.Visibility = canDrop ? Visibility.Visible : Visibility.Collapsed;
			// Marking the event handled keeps the effect chosen here from being overridden.
			e.Handled = true;
		}

		void SectionContent_Drop(object sender, DragEventArgs e)
		{
			_DraggingBorder.Visibility = Visibility.Collapsed;
			if (SelectedSection is not Section section || !section.FileBasedPayload || e.Data.GetData(DataFormats.FileDrop) is not string[] filePaths) return;
			foreach (var filePath in filePaths)
			{
				// Checked before each file, so once the section accepts no more payloads the
				// remaining dropped files are left out.
				if (!section.CanAddPayload) break;
				section.AddNewPayload(profile, new Uri(filePath));
			}
		}

		#endregion

		#region Import

		void ImportFromPlistCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// The suggested domains are sorted and leave out the general configuration domain.
			var suggestableDomains = profile.DomainManager.DomainsArray()
				.Where(domain => domain.DomainString != GlobalConstants.GeneralConfigurationDomainString)
				.Select(domain => domain.DomainString).OrderBy(domainString => domainString).ToArray();
			var accessory = new PayloadImportAccessoryViewController(suggestableDomains);
			if (accessory.Panel.ShowDialog() != true) return;

			// A payload type chosen in the dialog applies only to a single file; with several
			// files, and for a blank entry, the type is left for the profile to work out per file.
			var payloadType = accessory.FilePaths.Length > 1 ? null : accessory.PayoadType;
			// Sized by the file count, which later decides whether the clash dialogs offer "apply
			// to all".
			var operation = new AddPayloadsOperation(accessory.FilePaths.Length);
			foreach (var filePath in accessory.FilePaths)
			{
				AddPayloadReportingProblems(new AddPayloadWorkRecord(filePath, string.IsNullOrWhiteSpace(payloadType) ? null : payloadType), operation, Path.GetFileName(filePath));
			}
		}

		void ImportFromProfileCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			var dialog = new OpenFileDialog
			{
				Title = WindowsStrings.Import_FileOpening_Title,
				Filter = string.Format(WindowsStrings.ConfigurationProfile_FileDialogs_Label + " (*.{0})|*.{0}", GlobalConstants.ConfigurationProfileFileExtension),
			};
			if (dialog.ShowDialog() != true) return;

			Profile importedProfile = null;
			// Any exception while reading or parsing leaves the profile null and ends in the same
			// failure message.
			try { importedProfile = Profile.NewProfile(File.ReadAllBytes(dialog.FileName)); } catch (Exception) { }
			if (importedProfile is null)
			{
				Box.Error(MainStrings.ProfileImportFailedItself_PlistImport_Info, MainStrings.ProfileImportFailedItself_PlistImport_Title, this);
				return;
			}
			if (importedProfile.ConfigurationPayloads.Count == 0)
			{
				Box.Error(MainStrings.ProfileImportFailedNoPayloads_PlistImport_Info, MainStrings.ProfileImportFailedNoPayloads_PlistImport_Title, this);
				return;
			}

			// Every payload is offered in the selector, even when the profile holds only one.
			var payloadViewModels = importedProfile.ConfigurationPayloads.Select(payload => new PayloadViewModel(payload)).ToList();
			var selector = new PayloadSelectorWindowController(this, MainStrings.SelectPayloads_PayloadSelection_Info, MainStrings.Import_PayloadSelection_Label, payloadViewModels) { Owner = this };
			if (selector.ShowDialog() != true) return;

			var chosen = payloadViewModels.Where(selector.SelectedPayloadViewModels.Contains).ToList();
			var operation = new AddPayloadsOperation(chosen.Count);
			foreach (var payloadViewModel in chosen)
			{
				// Each chosen payload becomes a plain dictionary under its own domain, so it
				// passes the same clash checks as a plist import.
				var dictionary = payloadViewModel.PayloadDictionary().ToDictionary(entry => entry.Key, entry => (object)entry.Value);
				AddPayloadReportingProblems(new AddPayloadWorkRecord(dictionary, payloadViewModel.DomainPrototype.DomainString), operation, payloadViewModel.DisplayName);
			}

			// References among the imported payloads follow the UUIDs that were generated anew.
			if (operation.ReplacedUUIDs.Count > 0)
			{
				// For example, if an imported payload's UUID X was reset to Y, another imported
				// payload that pointed at X now points at Y.
				foreach (var payload in operation.AddedPayloads) payload.ReplaceIdentifierReferences(operation.ReplacedUUIDs);
			}
		}

		/// <summary>
		/// Adds one payload, asking what to do when it clashes with one already in the profile;
		/// "apply to all" keeps a Skip for the rest of the operation.
		/// </summary>
		void AddPayloadReportingProblems(AddPayloadWorkRecord workRecord, AddPayloadsOperation operation, string sourceName)
		{
			// Counted from the operation's planned size, not from how many payloads were actually
			// added.
			var multiple = operation.NumberOfPayloadsInInteraction > 1;
			// A Replace or Generate answer sets a flag on the work record and retries the add;
			// every other outcome returns.
			while (true)
			{
				// A non-null resetUUID means the added payload was given a new UUID; the
				// old-to-new pair is kept so references can be rewritten once the batch is done.
				if (profile.AddPayload(workRecord, out var error) is (Payload addedPayload, var resetUUID))
				{
					operation.AddedPayloads.Add(addedPayload);
					if (resetUUID != null && addedPayload.GetUUIDKey()?.Value is string newUUID) operation.ReplacedUUIDs[resetUUID] = newUUID;
					return;
				}

				switch (error)
				{
					case Profile.PlistImportErrors.ProfilePayloadAddingFailedUniqueDomainAlreadyConfigured:
					{
						// An earlier Skip with "apply to all" ticked passes over later clashes of
						// this kind without asking.
						if (operation.SkipOnUniqueDomainError) return;
						var message = string.Format(MainStrings.FailedUniqueDomainAlreadyConfigured_PlistImport_Info, workRecord.DomainDisplayName ?? workRecord.DomainString);
						var (response, applyToAll) = Box.Info(message, MainStrings.PlistImportFailure_PlistImport_Title, [MainStrings.Replace_PlistImport_UserReply, MainStrings.Skip_PlistImport_UserReply], this, multiple ? MainStrings.ApplyToAll_PlistImport_Title : null);
						if (response == Box.Response.First) { workRecord.ReplaceUniqueDomain = true; continue; }
						// A Skip with the box unticked leaves the flag false, so the next clash of
						// this kind asks again.
						operation.SkipOnUniqueDomainError = applyToAll;
						return;
					}
					case Profile.PlistImportErrors.ProfilePayloadAddingFailedPayloadWithSameIdentifiersExists:
					{
						if (operation.SkipOnSameIdentifierError) return;
						// A named payload is reported by name; an unnamed one by its source when
						// several are imported, otherwise in general terms.
						var message = workRecord.PayloadDisplayName is string payloadDisplayName
							? string.Format(MainStrings.ImportedPayloadNamed_PayloadImport_Info, payloadDisplayName)
							: multiple ? string.Format(MainStrings.ImportedPayloadAnonymousAmongMultiple_PayloadImport_Info, sourceName) : MainStrings.ImportedPayloadAnonymousSingle_PayloadImport_Info;
						var (response, applyToAll) = Box.Info(message, MainStrings.PlistImportFailure_PlistImport_Title, [MainStrings.Replace_PlistImport_UserReply, MainStrings.Generate_PlistImport_UserReply, MainStrings.Skip_PlistImport_UserReply], this, multiple ? MainStrings.ApplyToAll_PlistImport_Title : null);
						if (response == Box.Response.First) { workRecord.ReplaceSameIdentifier = true; continue; }
						// The second choice keeps both payloads by generating new identifiers for
						// the imported one.
						if (response == Box.Response.Second) { workRecord.GenerateSameIdentifier = true; continue; }
						operation.SkipOnSameIdentifierError = applyToAll;
						return;
					}
					// The remaining errors cannot be resolved by answering, so each shows one
					// error box and the payload is dropped.
					case Profile.PlistImportErrors.CannotImportProfileIntoProfile:
						Box.Error(string.Format(MainStrings.ImportFailedFileIsProfile_PlistImport_Info, sourceName), MainStrings.PlistImportFailed_Error_Title, this);
						return;
					case Profile.PlistImportErrors.NoUsablePayloadType:
					case Profile.PlistImportErrors.NoUsablePayloadTypeAndTooManyContenders:
						Box.Error(string.Format(MainStrings.ImportFailedNoPayloadType_PlistImport_Info, sourceName), MainStrings.PlistImportFailed_Error_Title, this);
						return;
					case Profile.PlistImportErrors.ParsingFailed:
						Box.Error(string.Format(MainStrings.PlistImportFailedParsing_Error_Info, sourceName), MainStrings.PlistImportFailed_Error_Title, this);
						return;
					default:
						Box.Error(string.Format(MainStrings.ImportFailedErrorUnknown_PlistImport_Info, sourceName), MainStrings.PlistImportFailed_Error_Title, this);
						return;
				}
			}
		}

		#endregion

		#region Export, copy and populate

		void ExportCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// The extension follows the command: "sh" for scripts, otherwise the JSON or plist
			// extension.
			var asScript = e.Command == GlobalCommands.ExportAsScript;
			var asJSON = e.Command == GlobalCommands.ExportAsJSON;
			var extension = asScript ? "sh" : asJSON ? GlobalConstants.JsonFileExtension : GlobalConstants.PlistFileExtension;
			var chosen = ChoosePayloadViewModels(ExportablePayloadViewModels(asScript), MainStrings.ChooseForExport_PayloadSelection_Info, MainStrings.Export_PayloadSelection_Label);
			if (chosen.Count == 0) return;

			// Made before either dialog and read only inside Export, after the dialog has closed;
			// left unticked, meta keys are excluded, and scripts have no such choice.
			var includeCommonProperties = asScript ? null : new FileDialogCheckButton(MainStrings.IncludeCommonPropoerties_PayloadExport_Checkbox) { IsChecked = false };
			void Export(PayloadViewModel payloadViewModel, Uri fileUri)
			{
				var excludeMetaKeys = includeCommonProperties?.IsChecked != true;
				if (asScript) payloadViewModel.SerializeToScriptFile(fileUri);
				else if (asJSON) payloadViewModel.SerializeToJSONFile(fileUri, excludeMetaKeys);
				else payloadViewModel.SerializeToPlistFile(fileUri, excludeMetaKeys);
			}

			try
			{
				// A single payload gets a save dialog with a suggested name; several go to a
				// chosen folder with names made from each payload.
				if (chosen.Count == 1)
				{
					var dialog = new SaveFileDialog
					{
						Title = WindowsStrings.Export_FileSaving_Title,
						FileName = PayloadFileBaseName(chosen[0]) + "." + extension,
						DefaultExt = extension,
						AddExtension = true,
						Filter = Utilities.ComposeFilterString(new List<string> { extension }),
					};
					if (includeCommonProperties != null) dialog.CustomControls.Add(includeCommonProperties);
					if (dialog.ShowDialog() != true) return;
					Export(chosen[0], new Uri(dialog.FileName));
				}
				else
				{
					var dialog = new OpenFolderDialog { Title = MainStrings.SelectSaveFolder_FileSaving_Title };
					if (includeCommonProperties != null) dialog.CustomControls.Add(includeCommonProperties);
					if (dialog.ShowDialog() != true) return;
					var folderUri = Utilities.FastenDirectoryUri(new Uri(dialog.FileName));
					// Each file is written before the next name is looked for, so equal names get numbered.
					foreach (var payloadViewModel in chosen)
					{
						// Without a free file name the remaining payloads are not exported; files
						// already written stay.
						if (Utilities.GetAvailableLinearFileUri(PayloadFileBaseName(payloadViewModel), extension, folderUri) is not Uri fileUri) return;
						Export(payloadViewModel, fileUri);
					}
				}
			}
			catch (Exception)
			{
				// Any failure in a dialog or while writing shows one general error; files already
				// written stay.
				Box.Error(MainStrings.PayloadExportUnknown_Error_Info, MainStrings.PayloadExport_Error_Title, this);
			}
		}

		void CopyCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			var chosen = ChoosePayloadViewModels(ExportablePayloadViewModels(false), MainStrings.SelectPayloads_PayloadSelection_Info, MainStrings.CopyVerb_PayloadSelection_Label);
			if (chosen.Count == 0) return;
			try
			{
				// Both copy formats draw on the plist-exportable payloads; the lazy Select runs
				// inside string.Join, so serialization errors land in the catch below, and the
				// texts are joined one per line.
				var texts = chosen.Select(payloadViewModel => e.Command == GlobalCommands.CopyAsJSON ? payloadViewModel.SerializeToJSONString() : payloadViewModel.SerializeToPlistString());
				Clipboard.SetText(string.Join(Environment.NewLine, texts));
			}
			catch (Exception)
			{
				Box.Error(MainStrings.PayloadExportUnknown_Error_Info, MainStrings.PayloadExport_Error_Title, this);
			}
		}

		void PopulateDefaultValuesCommandExecute(object sender, ExecutedRoutedEventArgs e)
		{
			// A cancelled selection gives an empty list, so nothing is filled in.
			var chosen = ChoosePayloadViewModels(PopulatablePayloadViewModels, MainStrings.ChooseForPopulating_PayloadSelection_Info, MainStrings.Populate_PayloadSelection_Label);
			foreach (var payloadViewModel in chosen) payloadViewModel.PopulateDefaultValues();
		}

		#endregion
	}
}
