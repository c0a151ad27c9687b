/*
 * Runs the WPF application's startup and holds its shared state: one profile document per process
 * and the manifest repositories it draws on. OnStartup migrates stored settings by comparing the
 * last launched version with the current file version. It then sets up localization, the licence
 * window, crash reporting and updates, builds the bundled repository, and picks the main
 * repository from settings. Next it prunes repository storage that no active repository uses,
 * reads the command line into a blank or opened document, makes that document's window the main
 * window, and may show a notice of manifest updates. New and Open start more processes of the same
 * executable rather than opening more windows in this one.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Threading.Tasks;
using Application = System.Windows.Application;
using brireBex.Prototype;
using ViewKit;
using Settings = brireBex.Properties.Settings;
using WindowsStrings = brireBex.Properties.WindowsStrings;
using MainStrings = brireBex.Properties.MainStrings;
using System.Collections.Generic;
using DevKit.Alert;
using DevKit.Updates;
using System.IO;
using DevKit.EULA;
using NORSANEX.ModernFileDialogs;
using System.Diagnostics.CodeAnalysis;
using NORSANEX.Manifests;
using System.Collections.Immutable;
using brireBex.Helpers;
using brireBex.Model;
using brireBex.SigningAndEncryption;

namespace brireBex
{
	public partial class App : Application
	{
		/// <summary>
		/// Passed to Environment.Exit by OnStartup, so these values become the process exit code
		/// when the command line or window creation fails.
		/// </summary>
		public enum ExitCodes
		{
			AllGood                 = 0,
			Unused                  = 1,
			NotAValidProfile        = 2,
			FileNotFound            = 3,
			TooManyArguments        = 4,
			NoDomains               = 5,
			Unknown                 = 6,
		}

		public App()
		{
            // Class bindings apply to every MainWindow instance, so New and Open are handled in
            // any MainWindow without registering them per window; both CanDo handlers always
            // enable them.
            CommandManager.RegisterClassCommandBinding
            (
                typeof(MainWindow),
                new CommandBinding
                (
                    ApplicationCommands.New,
                    NewCommandExecute,
                    NewCommandCanDo
                )
            );

            CommandManager.RegisterClassCommandBinding
            (
                typeof(MainWindow),
                new CommandBinding
                (
                    ApplicationCommands.Open,
                    OpenCommandExecute,
                    OpenCommandCanDo
                )
            );
        }


		protected override async void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			#region Settings migration

			// Upgrade copies values from the previous version's settings store into the current
			// one; clearing the flag and saving stops it from running again on later launches.
			if (Settings.Default.settingsMigrationRequired)
			{
				Settings.Default.Upgrade();
				Settings.Default.settingsMigrationRequired = false;
				Settings.Default.Save();
			}

			#endregion Settings migration

			#region Save bundle version string when first launched or detect upgrades and run migrations
			
			{
				// The executable's file version is the current version for every migration
				// comparison below; when it is null, no migration runs and no version is recorded.
				string bundleShortVersionString = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
				if (bundleShortVersionString is not null)
				{
					// Version string last used for launching
					string? lastShortVersionString = null;
					// When nothing was stored and the omit-default setting is true,
					// lastShortVersionString stays null, so the else branch below only records the
					// current version and no migration runs.
					if (!string.IsNullOrEmpty(Settings.Default.lastLaunchedBundleShortVersionString))
					{
						lastShortVersionString = Settings.Default.lastLaunchedBundleShortVersionString;
					}
					else if (!Settings.Default.preferencesDefaultsOmitDefaultProperties)
					{
						// Because 1.1.4 is the first version to check and migrate based on lastLaunchedBundleShortVersionString
						lastShortVersionString = "1.1.4";
					}
					
					// Was the app upgraded since the version string used for the last launch?
					if (!string.IsNullOrEmpty(lastShortVersionString))
					{
						// Migrations run only when the last launch was older than now; an equal or
						// newer stored version skips them and leaves the stored string untouched.
						// The steps run in order: a last version of "1.1.4" against a current
						// version at or above 2.1 runs the 1.2, 2.0 and 2.1 steps, while a last
						// version of "2.0" runs only the 2.1 step.
						if (Utilities.CompareVersionStrings(lastShortVersionString, bundleShortVersionString) == Utilities.ComparisonResult.OrderedAscending)
						{
							// Migration to 1.2
							if (Utilities.CompareVersionStrings(lastShortVersionString, "1.2") == Utilities.ComparisonResult.OrderedAscending)
							{
								// Carries the old omit-defaults choice over into the newer boolean
								// setting.
								Settings.Default.preferencesDefaultsUnsetDefaultBooleans = Settings.Default.preferencesDefaultsOmitDefaultProperties;
							}
							
							// Migrate stored settings from 1.x to 2.0
							if (Utilities.CompareVersionStrings(lastShortVersionString, "2.0") == Utilities.ComparisonResult.OrderedAscending)
							{
								// Convert the identity for code signing in document defaults to a descriptor
								if (Settings.Default.preferencesDefaultsSigningIdentity is string commonName)
								{
									// The 2.0 step turns the stored common name into a thumbprint.
									// When it succeeds, the 2.1 step below finds a thumbprint
									// already set, skips its serial-number conversion and clears
									// the 1.x serial and issuer values.
									if (SigningServices.GetSigningIdentityDescriptorMatchingCommonName(commonName) is SigningIdentityDescriptor signingIdentityDescriptor)
									{
										SaveSigningIdentityToSettings(signingIdentityDescriptor);
									}
								}
								
								// Ensure the settings for the identifier prefix is migrated from the factory setting
								if (Settings.Default.preferencesDefaultsIdentifierPrefix is null)
								{
									// The setting itself is null here, so the value comes from the
									// factory default declared for the property.
									if (Settings.Default.Properties["preferencesDefaultsIdentifierPrefix"]?.DefaultValue is string factoryDefaultsIdentifierPrefix)
									{
										Settings.Default.preferencesDefaultsIdentifierPrefix = factoryDefaultsIdentifierPrefix;
									}
								}

								// Delete the defunct config file for App Center if it's clear that it's from this app
								Uri appDataDirectory = SettingsHelper.GetAppSettingsDirectory();
								// The file is deleted only when the app's settings directory lies
								// inside the company data directory, which keeps the delete within
								// this app's own storage.
								Uri companyDataDirectory = SettingsHelper.GetCompanyDataDirectory();
								string appCenterConfigFilePath = Path.Combine(appDataDirectory.LocalPath, "AppCenter.config");
								if (companyDataDirectory.IsBaseOf(appDataDirectory) && File.Exists(appCenterConfigFilePath))
								{
									File.Delete(appCenterConfigFilePath);
								}
							}
							
							// Migration to 2.1
							if (Utilities.CompareVersionStrings(lastShortVersionString, "2.1") == Utilities.ComparisonResult.OrderedAscending)
							{
								// Runs after the 2.0 step, so a thumbprint produced there is
								// already in place when this step checks for one.
								MigrateSigningIdentitySettings();
							}
							
							// Let the app know that it's been updated
                            Settings.Default.lastLaunchedBundleShortVersionString = bundleShortVersionString;
							// Recording the current version makes the next launch compare equal
							// and run no migration; this Save also persists every setting the
							// steps above changed.
							Settings.Default.Save();
						}
					}
					else
					{
						// Let the app know that it's been updated
                        Settings.Default.lastLaunchedBundleShortVersionString = bundleShortVersionString;
						// First launch, or no known last version: the current version is recorded
						// without migrating.
						Settings.Default.Save();
					}
				}
			}
			
			#endregion Save bundle version string when first launched
			
			// Forces English resources whatever the system language is.
			LocalizationManager.Shared.LanguageOverride = "en";
			
			// Show the EULA if needed and init Sentry
			EULAWindowController.ShowIfNeeded(5);
			DevKit.AppCenter.AppCenter.Shared.Setup("https://PLACEHOLDER_SENTRY_KEY@sentry.example/0");

			if (Updater.ShouldSelfUpdate())
			{
				// Set updater URL
				Updater.Shared.Setup(Settings.Default.updateFeedAddress);
				// Configured only when self-updating applies; the feed address comes from
				// settings, and the arguments are handed to the installer as written.
				Updater.Shared.InstallerArguments = "/SP- /silent /noicons";
			}
			
			// Built before the main repository is chosen, because ResetMainRepositoryAsync falls
			// back to it and the update notice below reads its newest modification date.
			BundledManifestRepository = new BundledManifestRepository(PFMDomainManager.BundlePFMFileDirectoryUri());
			// Branch archives come from this address (GitHub's by default, a stand-in in runs and tests).
			GitHubManifestRepository.DownloadAddress = new Uri(Settings.Default.gitHubDownloadAddress);

			// Awaited so that MainManifestRepository and OverrideManifestRepository are set before
			// cleanup decides which storage to keep.
			await ResetMainRepositoryAsync();

			// Runs after the reset: if it ran earlier, no active repository would be listed as a
			// keeper, and the storage about to be used would be deleted.
			CleanUpManifestRepositoriesLocalStorageDirectories();

			// A hosting program starts this one as a child process and names itself in the
			// environment, as the arguments hold only the profile; unknown hosts are ignored.
			if (Environment.GetEnvironmentVariable("BRIREBEX_HOST_ID") is string hostID && GlobalConstants.AcceptableHostIDs.Contains(hostID))
			{
				// HostID stays null unless the variable names a host in AcceptableHostIDs;
				// LaunchCydatraUri adds it as a campaign parameter.
				HostID = hostID;
			}

			// There are four cases. No argument opens a blank transient document; one existing
			// file is read; one missing path exits with FileNotFound; more than one argument exits
			// with TooManyArguments. Environment.Exit ends the process, so nothing after a failed
			// case runs.
			if (e.Args.Count() == 0)
			{
				Document = new ProfileDocumentBundled();
				// Transient marks the untouched blank document that OpenDocument closes after
				// launching the chosen files.
				Document.IsTransient = true;
			} else if (e.Args.Count() == 1 && e.Args[0] is string arg1Path && (File.Exists(arg1Path) && new Uri(Path.GetFullPath(arg1Path)) is Uri arg1Uri))
			{
				Document = new ProfileDocumentBundled();

				// On failure the ReadResult selects the message, any result not listed gets the
				// generic text, and the process exits with NotAValidProfile.
				if (!Document.Read(arg1Uri, out ProfileDocument.ReadResult result))
				{
					string fileName = Path.GetFileName(arg1Uri.LocalPath);
					string fileNameFragment = string.Format(MainStrings.CannotOpenProfileFragmentWithFileName_Error_info, fileName);
					string errorMessage = result switch
					{
						ProfileDocument.ReadResult.ProfileParsingFailedNoPayloadType => string.Format(MainStrings.CannotOpenProfileNoPayloadType_Error_info, fileNameFragment),
						ProfileDocument.ReadResult.ProfileParsingFailedEmptyPayloadType => string.Format(MainStrings.CannotOpenProfileEmptyPayloadType_Error_info, fileNameFragment),
						ProfileDocument.ReadResult.ProfileParsingFailedUnsupportedPayloadType => string.Format(MainStrings.CannotOpenProfileUnsupportedPayloadType_Error_info, fileNameFragment),
						ProfileDocument.ReadResult.ProfileParsingFailedProfileServicePayload => string.Format(MainStrings.CannotOpenProfileServicePayload_Error_info, fileNameFragment),
						ProfileDocument.ReadResult.ProfileParsingFailedEnrollmentServicePayload => string.Format(MainStrings.CannotOpenEnrollmentServicePayload_Error_info, fileNameFragment),
						_ => string.Format(WindowsStrings.CantOpenProfileUnknown_Error_Info, fileNameFragment)
					};

					Box.Show(errorMessage, WindowsStrings.CantOpenProfile_Error_Title, AlertStyle.ErrorCritical, new List<string> { MainStrings.OK_UserReply });
					Environment.Exit((int) ExitCodes.NotAValidProfile);
				}
			} else if 
			(
				e.Args.Count() == 1
				&&
				e.Args[0] is string arg1Path1
			) 
			{
				// Reached only when the single argument is not an existing file, because the
				// branch above took every existing path.
				Box.Show(string.Format(WindowsStrings.CantOpenProfileNotFound_Error_Info, arg1Path1), WindowsStrings.CantOpenProfile_Error_Title, AlertStyle.ErrorCritical, new List<string> { MainStrings.OK_UserReply });
				Environment.Exit((int) ExitCodes.FileNotFound);
			} else 
			{
				// The message names the program by the title read from AssemblyTitleAttribute.
				Box.Show(string.Format(WindowsStrings.TooManyArguments_Error_Info, ((AssemblyTitleAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyTitleAttribute), false)).Title), WindowsStrings.TooManyArguments_Error_Title, AlertStyle.ErrorCritical, new List<string> { MainStrings.OK_UserReply });
				Environment.Exit((int) ExitCodes.TooManyArguments);
			}

			// Make window controllers
			Document.MakeWindowControllers();
			// MakeWindowControllers is expected to set Document.Window; without a window there is
			// nothing to show, so the process exits with Unknown.
			if (Document.Window is null)
			{
				Box.Show(WindowsStrings.CantCreateWindow_Error_Info, WindowsStrings.CantOpenProfile_Error_Title, AlertStyle.ErrorCritical, new List<string> { MainStrings.OK_UserReply });
				Environment.Exit((int) ExitCodes.Unknown);
			}

            // Together with the shutdown mode below, closing this window ends the process, which
            // OpenDocument and ResetToFactorySettings rely on.
            MainWindow = Document.Window;
            // The crash report window stays open hidden, so the program ends with this window.
            ShutdownMode = ShutdownMode.OnMainWindowClose;
			
			if (!Settings.Default.noticeSuppressOnlineManifestsUpdated)
			{
				// If there are updates from the last update to a GitHub repository, display them like the last updates to a GitHub repository on the online preference but do not fetch them again
				bool onlyBundledOnlineStandardizationSettingsAreEqual;
				// True only when the repository type, online address, branch name and
				// compatibility flag all match their factory defaults. The flag's default is
				// stored as a string and is parsed with Convert.ToBoolean before the comparison.
				if (Settings.Default.manifestRepositoryType == Settings.Default.Properties["manifestRepositoryType"].DefaultValue as string && Settings.Default.onlineManifestRepositoryAddress == Settings.Default.Properties["onlineManifestRepositoryAddress"].DefaultValue as string && Settings.Default.onlineManifestRepositoryBranchName == Settings.Default.Properties["onlineManifestRepositoryBranchName"].DefaultValue as string && Settings.Default.Properties["maximizeNonStandardManifestCompatibility"].DefaultValue as string is string factorySettingString && Convert.ToBoolean(factorySettingString)== Settings.Default.maximizeNonStandardManifestCompatibility)
				{
					onlyBundledOnlineStandardizationSettingsAreEqual = true;
				} else
				{
					onlyBundledOnlineStandardizationSettingsAreEqual = false;
				}
				
				// The manifests from a branch on GitHub are strictly derived from the bundled, so it's possible to use narrow down the updates results reported in the notice to those that aren't quite getting recognized yet by the app, which is more focused when it matters
				if (onlyBundledOnlineStandardizationSettingsAreEqual && MainManifestRepository is GitHubManifestRepository gitHubManifestRepository && !gitHubManifestRepository.IsReady && string.IsNullOrEmpty(Settings.Default.bundledToOnlineResultsFiltering))
				{
					// This isn't set already, reset the online preference so that it can be reloaded resulting in this filter
					Settings.Default.bundledToOnlineResultsFiltering = "filter";
					// This branch stores only the filter flag and shows no dialog; when it is
					// taken, the else branch is skipped for this launch.
					Settings.Default.Save();
				} else if 
				(
					MainManifestRepository is GitHubManifestRepository gitHubManifestRepository1
					&& 
					gitHubManifestRepository1.LastUpdates is LastUpdates lastUpdates
					&&
					lastUpdates.UpdateResultsItems.Count > 0
					&& 
					Settings.Default.lastShownOnlineManifestsUpdates != DateTime.MinValue
					&&
					lastUpdates.UpdateTime > Settings.Default.lastShownOnlineManifestsUpdates
				)
				{
					// Reached only when the GitHub repository has update results newer than the
					// last shown time, and a last shown time has been recorded, that is, one other
					// than DateTime.MinValue.
					List<UpdateResultsItem> lastUpdatesUpdateResultsItems;

					// The last updates status has updates that haven't been shown before. Now show the updates using the reliable and appropriate way
					if (Settings.Default.bundledToOnlineResultsFiltering == "filter" && onlyBundledOnlineStandardizationSettingsAreEqual != false)
					{
						// With filtering, an item is kept when it has no modification time or was
						// modified after the newest bundled manifest. Items no newer than the
						// bundled copies are dropped, and no dialog appears if none remain.
						DateTime mostRecentBundledModificationDate = await BundledManifestRepository.FindMostRecentModificationDate();
						lastUpdatesUpdateResultsItems = lastUpdates.UpdateResultsItems.Where(item => item.ModificationTime is null || item.ModificationTime.Value > mostRecentBundledModificationDate).ToList();
						if (lastUpdatesUpdateResultsItems.Count > 0)
						{
							ManifestUpdatesController.ShowLastUpdatesDialog(this.MainWindow, lastUpdatesUpdateResultsItems);
						}
					} else
					{
						// Without filtering, every item of the last updates is shown.
						ManifestUpdatesController.ShowLastUpdatesDialog(this.MainWindow, lastUpdates.UpdateResultsItems);
					}
					
					// In any case, the results were evaluated and managed, so set the preference for not filtering the updates results reported in the notice
					Settings.Default.bundledToOnlineResultsFiltering = "noFilter";
					// Either way the flag becomes "noFilter", so later launches take the
					// unfiltered path; the first branch needs an empty value, so it does not set
					// "filter" again.
					Settings.Default.Save();
				}
			}
			
			
		}
		
		
		/// <summary>
		/// Set once in OnStartup; each process holds a single document, and other documents open in
		/// their own processes.
		/// </summary>
		public ProfileDocumentBundled Document = default;
		/// <summary>
		/// Null unless OnStartup accepted the BRIREBEX_HOST_ID environment variable.
		/// </summary>
		public string HostID = default;
		
		public BundledManifestRepository BundledManifestRepository = default;
		/// <summary>
		/// After ResetMainRepositoryAsync this is a GitHub repository, a local repository or, as
		/// the fallback, BundledManifestRepository, so it is not null from then on.
		/// </summary>
		public ManifestRepository MainManifestRepository = default;
        /// <summary>
        /// Set only for an online main repository whose user manifest folder exists; its catalog is
        /// compiled during startup.
        /// </summary>
        public LocalManifestRepository OverrideManifestRepository = default;
		public ManifestRepository LinedUpManifestRepository = default;
		
		
		public void OpenDocument()
		{
			// Ask for the document to open
			OpenFileDialog dialog = new();
			dialog.Multiselect = true;
			dialog.DefaultExt = GlobalConstants.ConfigurationProfileFileExtension;
			dialog.Filter = string.Format(WindowsStrings.ConfigurationProfile_FileDialogs_Label + " (*.{0})|*.{0}", GlobalConstants.ConfigurationProfileFileExtension);
			if (dialog.ShowDialog() == true)
			{
				foreach (var fileName in dialog.FileNames)
				{
					// A file equal to this process's own document is skipped. Every other file is
					// opened by starting the executable again with the path quoted as one
					// argument, which OnStartup handles in its single-argument branch.
					if (new Uri(fileName) is Uri newUri && !newUri.Equals(Document.FileUri))
					{
						if (Process.GetCurrentProcess().MainModule?.FileName is string applicationFileName)
							Process.Start(applicationFileName, $"\"{fileName}\"");
					}
				}
			
				// Close the untouched transient document
				if (Document.IsTransient)
				{
					// Closing the transient window closes the main window, which ends this process
					// under OnMainWindowClose and leaves only the newly started processes.
					Document.Window.Close();
				}
			}
		}

        private void NewCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            // Launch a fresh instance of the app
            if (Process.GetCurrentProcess().MainModule?.FileName is string applicationFileName)
            {
				try
				{
					// Starts the same executable with no arguments, which gives a blank transient
					// document; a failed start shows an error box instead of throwing.
					Process.Start(applicationFileName);
				} catch 
				{
					Box.Error(WindowsStrings.Failed_NewProfile_Info, WindowsStrings.Failed_NewProfile_Title);
				}
            }
        }

        private void NewCommandCanDo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenCommandExecute(object sender, ExecutedRoutedEventArgs e)
        {
            OpenDocument();
        }

        private void OpenCommandCanDo(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }
		
		internal void CheckRepositoryUpdatesCommandCanDo(object sender, CanExecuteRoutedEventArgs e)
        {
            // Any other value, including a null setting, disables the command.
            e.CanExecute = Settings.Default.manifestRepositoryType == "online";
        }
        
      
		/// <summary>
		/// Method to launch uri with a campaign attached.
		/// </summary>
		public void LaunchCydatraUri(Uri uri)
		{
			// Appends utm_source and utm_medium, plus campaign when HostID is set; the shell then
			// opens the resulting absolute URI.
			var uriWithParameters = uri.UriByAppendingQueryParameter("utm_source", "app-profile-editor").UriByAppendingQueryParameter("utm_medium", "app");
			if (HostID is string campaign)
			{
				uriWithParameters = uriWithParameters.UriByAppendingQueryParameter("campaign", campaign);
			}
			// Queued on the dispatcher, so the caller returns at once and a launch failure
			// surfaces as an error box on the UI thread rather than as an exception to the caller.
			Dispatcher.InvokeAsync(() =>
			{
				try
				{
					Process.Start(new ProcessStartInfo { FileName = uriWithParameters.AbsoluteUri, UseShellExecute = true });
				}
				catch (Exception)
				{
					Box.Error(WindowsStrings.FailedLaunchingBrowser_CydaTraPromotion_Info, WindowsStrings.FailedLaunchingBrowser_CydaTraPromotion_Title);
				}
			});
		}
		
		
		private async Task ResetMainRepositoryAsync()
		{
			if (Settings.Default.manifestRepositoryType == "online")
			{
				if 
				(
					Settings.Default.onlineManifestRepositoryAddress is string repositoryAddressString
				 	&& 
					Uri.TryCreate(repositoryAddressString, UriKind.Absolute, out var repositoryAddressUri) 
				 	&& 
					repositoryAddressUri.Segments.Count() == 3
				)
				{
					if (repositoryAddressUri.IdnHost == "github.com" || repositoryAddressUri.IdnHost == "www.github.com")
					{
						string branchName = Settings.Default.onlineManifestRepositoryBranchName;
						if (newGitHubManifestRepository(repositoryAddressUri, branchName) is GitHubManifestRepository newMainManifestRepository)
						{
							newMainManifestRepository.InitiateUpdatesCheck();

							MainManifestRepository = newMainManifestRepository;
							
							// Where should manifests under development be stored? Get the user's manifest folder
							if (
								Settings.Default.userManifestFolder is string userManifestRepositoryPath 
							 	&& 
							 	Uri.TryCreate(userManifestRepositoryPath, UriKind.Absolute, out var userManifestRepositoryUri) 
							 	&& 
							 	Directory.Exists(userManifestRepositoryUri.LocalPath)
							)
							{
								// The override repository's storage is named by the hash of its
								// folder path, under the same local storage area a local main
								// repository uses.
								var newOverrideManifestRepository = new LocalManifestRepository(GetLocalManifestRepositoryLocalStorageDirectory(userManifestRepositoryUri), userManifestRepositoryUri);
								newOverrideManifestRepository.StandardizationSettings = GetCommonStandardizationSettings();

								OverrideManifestRepository = newOverrideManifestRepository;
								
								// Compile its catalog now
								CancellationTokenSource repositoriesUpdatesCancellationTokenSource = new();
								// Awaited, so the override catalog is compiled before the document
								// window is made.
								await newOverrideManifestRepository.CheckForUpdatesAndUpdateAsync(repositoriesUpdatesCancellationTokenSource.Token);
							}
						}
					}
				}
			}

			// A "local" type uses the configured folder only if it exists; otherwise the bundled
			// fallback below applies.
			if (Settings.Default.manifestRepositoryType == "local")
			{
				// Get the user's manifest folder
				if 
				(
					Settings.Default.localRepositoryPath is string localRepositoryPath 
					&& 
					Uri.TryCreate(localRepositoryPath, UriKind.Absolute, out var localRepositoryUri) 
					&& 
					Directory.Exists(localRepositoryUri.LocalPath)
				)
				{
					Uri localManifestRepositoryLocalStorageDirectory = GetLocalManifestRepositoryLocalStorageDirectory(localRepositoryUri);
					var newMainManifestRepository = new LocalManifestRepository(localManifestRepositoryLocalStorageDirectory, localRepositoryUri);
					newMainManifestRepository.StandardizationSettings = GetCommonStandardizationSettings();
					MainManifestRepository = newMainManifestRepository;
                    
                    // Compile its catalog now
					CancellationTokenSource repositoriesUpdatesCancellationTokenSource = new();
					await newMainManifestRepository.CheckForUpdatesAndUpdateAsync(repositoriesUpdatesCancellationTokenSource.Token);
                    // Replaces the status's last results with an empty instance, so results from
                    // this startup compile are not kept as the last results.
                    newMainManifestRepository.Status.LastResults = new();
				} 
			}
			
			// Covers any type value or invalid path that the branches above did not handle, so
			// callers can rely on a non-null main repository.
			if (MainManifestRepository is null)
			{
				MainManifestRepository = BundledManifestRepository;
			}
        }
		
		public static GitHubManifestRepository? newGitHubManifestRepository(Uri repositoryAddress, string branchName) 
		{
			
            // A null branch name falls back to DefaultBranchName for the storage path only; the
            // constructor below receives branchName as given. Null is returned when no storage
            // directory can be derived.
            Uri? repositoryLocalStorageDirectory = GetGitHubManifestRepositoryLocalStorageDirectory(repositoryAddress, branchName ?? GitHubManifestRepository.DefaultBranchName);
            if (repositoryLocalStorageDirectory is null) 
			{
				return null;
			}
			
			var repository = new GitHubManifestRepository(repositoryLocalStorageDirectory, repositoryAddress, branchName);
			if (repository is null) 
			{
				return null;
			}

			// Gives every repository the same settings, taken from
			// GetCommonStandardizationSettings.
			repository.StandardizationSettings = GetCommonStandardizationSettings();
			
			return repository;
		}
		


		static Uri GetManifestRepositoryAppDataDirectory()
		{
			// All repository storage lives under this folder, with "github" for online
			// repositories and "local" for folder-based ones; CleanUpRepositoryStorageOtherThan
			// deletes nothing outside it.
			return new Uri(SettingsHelper.GetAppDataDirectory(), "manifest-repositories").FastenDirectoryUri();
		}

		public static Uri? GetGitHubManifestRepositoryLocalStorageDirectory(Uri gitHubManifestRepositoryUri, string branchName)
		{
			var pathSegments = new List<string>();
			pathSegments.AddRange(gitHubManifestRepositoryUri.Segments.Select(segment => segment.Trim('/')).Select(segment => Uri.UnescapeDataString(segment)).Where(segment => !string.IsNullOrEmpty(segment)));
			
			// An invalid branch name yields null and no path.
			if (GitHubManifestRepository.IsBranchNameValid(branchName) is false)
			{
				return null;
			}
			pathSegments.Add(branchName);
			
			string path = Path.Combine(pathSegments.ToArray());
			
			var repositoryAppDataDirectory = GetGeneralOnlineManifestRepositoryLocalStorageDirectory();
			var repositoryLocalStorageDirectory = new Uri(repositoryAppDataDirectory, path).FastenDirectoryUri();
			// The directory is returned only if it still lies under the github storage folder; a
			// relative path that resolves outside it yields null.
			if (repositoryAppDataDirectory.IsBaseOf(repositoryLocalStorageDirectory)) {
				return repositoryLocalStorageDirectory;
			}
			return null;
		}
		
        static Uri GetGeneralOnlineManifestRepositoryLocalStorageDirectory()
		{
			return new Uri(GetManifestRepositoryAppDataDirectory(), "github").FastenDirectoryUri();
		}

        static Uri GetGeneralLocalManifestRepositoryLocalStorageDirectory()
		{
			return new Uri(GetManifestRepositoryAppDataDirectory(), "local").FastenDirectoryUri();
		}

		public static Uri GetLocalManifestRepositoryLocalStorageDirectory(Uri localManifestRepositoryUri)
		{
			// Named by the SHA-1 of the folder's local path, so the same folder always maps to the
			// same storage directory.
			string localManifestRepositoryLocalPathHash = brireBex.Signing_and_Encryption.HashHelper.StringToSha1(localManifestRepositoryUri.LocalPath);
			return new Uri(GetGeneralLocalManifestRepositoryLocalStorageDirectory(), localManifestRepositoryLocalPathHash).FastenDirectoryUri();
		}

        public static StandardizationSettings GetCommonStandardizationSettings()
		{
			// SupportVersion is the executable's file version, the same value startup compares for
			// migrations.
			string supportVersion = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
			// The support directory inside the bundle is used only when non-standard manifest
			// compatibility is enabled.
			var cydaTraPESupportDirectory = Settings.Default.maximizeNonStandardManifestCompatibility ? new Uri(Utilities.GetBundleUri(), $"Manifest Support{Path.DirectorySeparatorChar}") : null;

			return new StandardizationSettings()
			{
				HidePayloadTopLevelKeys = true,
				IconSearchDirectories = default,
				SortOrder = GlobalConstants.SectionSortOrder,
				ScrubThirdPartyPlaceholders = true,
                SupportSearchDirectory = cydaTraPESupportDirectory,
				SupportVersion = supportVersion
			};
		}
		
		/// <summary>
		/// Remove local storage directories not present in keepers
		/// </summary>
		public void CleanUpManifestRepositoriesLocalStorageDirectories()
		{
			// Include the local storage directories of the active repositories
			List<Uri> repositoriesLocalStorageUrisToKeep = [];
			// The keepers are the storage roots of the active repositories; a main repository that
			// is not an UpdatingManifestRepository adds no keeper.
			if (MainManifestRepository is UpdatingManifestRepository mainUpdatingRepository)
			{
				repositoriesLocalStorageUrisToKeep.Add(mainUpdatingRepository.LocalStorageRootDirectory);
			}
			
			var overrideUpdatingRepository = OverrideManifestRepository;
			if (overrideUpdatingRepository is not null)
			{
				repositoriesLocalStorageUrisToKeep.Add(overrideUpdatingRepository.LocalStorageRootDirectory);
			}
			
			if (LinedUpManifestRepository is UpdatingManifestRepository linedUpUpdatingRepository)
			{
				repositoriesLocalStorageUrisToKeep.Add(linedUpUpdatingRepository.LocalStorageRootDirectory);
			}
			
			Uri? onlineManifestRepositoriesLocalStorageUri = GetGeneralOnlineManifestRepositoryLocalStorageDirectory();
			if (onlineManifestRepositoriesLocalStorageUri is not null)
			{
				// Both general storage folders are pruned against the same keeper list.
				CleanUpRepositoryStorageOtherThan(repositoriesLocalStorageUrisToKeep, onlineManifestRepositoriesLocalStorageUri);
			}
			
			Uri? localManifestRepositoriesLocalStorageUri = GetGeneralLocalManifestRepositoryLocalStorageDirectory();
			if (localManifestRepositoriesLocalStorageUri is not null)
			{
				CleanUpRepositoryStorageOtherThan(repositoriesLocalStorageUrisToKeep, localManifestRepositoriesLocalStorageUri);
			}
		}

		public static void CleanUpRepositoryStorageOtherThan(List<Uri> keepers, Uri localStorageDirectory)
		{
			localStorageDirectory = localStorageDirectory.FastenDirectoryUri();

			DirectoryInfo localStorageDirectoryInfo = new(localStorageDirectory.LocalPath);
			List<FileSystemInfo> contents = [];

			try
			{
				// A missing or unreadable directory leaves contents empty, so nothing is deleted.
				contents.AddRange(localStorageDirectoryInfo.GetFiles());
			} catch ( Exception ) {}
			try
			{
				contents.AddRange(localStorageDirectoryInfo.GetDirectories());
			} catch ( Exception ) {}

			var apppDataDirectory = GetManifestRepositoryAppDataDirectory();
			if (apppDataDirectory is null)
			{
				return;
			}

			foreach (var item in contents)
			{
				bool itemIsDirectory = item is DirectoryInfo;
				Uri itemUri;
				try
				{
					itemUri = new(item.FullName);
				} catch 
				{
					continue;
				}
				if (itemIsDirectory)
				{
					// Directory items are put in the same FastenDirectoryUri form as the storage
					// directories built above, so Contains and IsBaseOf compare them in one form.
					itemUri = itemUri.FastenDirectoryUri();
				}
				// The app can only operate on what is within its app data
				// It's also required for the item to be nested within the given storage directory
				if (apppDataDirectory.IsBaseOf(itemUri) == false || localStorageDirectory.IsBaseOf(itemUri) == false)
					continue;
				// Exact keepers stay whole, and a directory that is an ancestor of a keeper is
				// searched recursively instead of deleted. With keeper github/owner/repo/main/,
				// the owner and repo directories are descended, main is kept, and sibling branch
				// directories and stray files are deleted.
				if (keepers.Contains(itemUri))
					continue;

				// Is the item a directory with keepers as descendants?
				if (itemIsDirectory && keepers.Where(keeper => itemUri.IsBaseOf(keeper)).Any())
				{
					// Reconsider items within the item if there's anything in keepers other than for its root
					CleanUpRepositoryStorageOtherThan(keepers, itemUri);
				} else 
				// Item isn't needed here anymore, remove it
				{
					if (itemIsDirectory && item is DirectoryInfo directoryInfo)
					{
						// Directories are deleted with all their contents; files go through the
						// plain Delete below.
						directoryInfo.Delete(true);
						continue;
					}

					item.Delete();
				}
			}
		}
		
		public void ResetToFactorySettings()
		{
			App app = (Application.Current as App)!;
			var originalShutdownMode = app.ShutdownMode;

			// The explicit shutdown mode keeps the window close from ending the process before the
			// reset and restart.
			app.ShutdownMode = ShutdownMode.OnExplicitShutdown;
            Document.Window.Close();

			// If the window is still visible, the close was cancelled, so the original mode is
			// restored and nothing is reset.
			if (Document?.Window?.IsVisible == true)
			{
				app.ShutdownMode = originalShutdownMode;
				return;
			}

			SettingsHelper.ResetSettingsToFactory();

			// The thread only queues the work on the UI dispatcher. The new process is started
			// before this one shuts down, and a failed start is ignored while shutdown still
			// happens.
			Thread thread = new(new ThreadStart(() => Application.Current.Dispatcher.BeginInvoke(() =>
			{
				try
				{
					Process.Start(Environment.ProcessPath);
				} catch 
				{
				}
				app.Shutdown();
			})));
			thread.Start();
		}
		
		public static void SaveSigningIdentityToSettings(SigningIdentityDescriptor? signingIdentityDescriptor)
		{
			if (signingIdentityDescriptor is not null)
			{
				// Only the thumbprint is stored, and nothing is saved here; callers persist it, as
				// OnStartup does after its migrations.
				Settings.Default.preferencesDefaultsSigningIdentity_Thumbprint = signingIdentityDescriptor.Thumbprint;
			} else
			{
				Settings.Default.preferencesDefaultsSigningIdentity_Thumbprint = null;
			}
		}
		
		public static SigningIdentityDescriptor? GetSigningIdentityFromSettings()
		{
			string? thumbprint = Settings.Default.preferencesDefaultsSigningIdentity_Thumbprint;
			
			if (thumbprint is not null && string.IsNullOrEmpty(thumbprint) == false)
			{
				// When no installed identity matches, a descriptor is still built from the
				// thumbprint with an empty second field; only an empty or missing thumbprint gives
				// null.
				var descriptor = SigningServices.GetSigningIdentityDescriptorMatching(thumbprint);
				if (descriptor is not null)
				{
					return descriptor;
				}

				return new SigningIdentityDescriptor(thumbprint, "");
			}

			return null;
		}

		// The stored identity settings are updated for thumbprints if the new settings aren't set as expected
		static void MigrateSigningIdentitySettings()
		{
			// Was there only an issuer and serial number in the config? This is the 1.x representation.
			if (string.IsNullOrEmpty(Settings.Default.preferencesDefaultsSigningIdentity_Thumbprint))
			{
				// The 1.x serial number and issuer pair is converted only when both are non-empty
				// and no thumbprint is stored yet.
				if (Settings.Default.preferencesDefaultsSigningIdentity_SerialNumber is string serialNumber && string.IsNullOrEmpty(serialNumber) is false)
				{
					if (Settings.Default.preferencesDefaultsSigningIdentity_IssuerDN is string issuerName && string.IsNullOrEmpty(issuerName) is false)
					{
						if (SigningServices.GetSigningIdentityDescriptorMatching(serialNumber, issuerName) is SigningIdentityDescriptor convertedIdentity)
						{
							SaveSigningIdentityToSettings(convertedIdentity);
						}
					}
				}
			}
			
			// Prevent duplication of information by removing the 1.x values
			if (string.IsNullOrEmpty(Settings.Default.preferencesDefaultsSigningIdentity_Thumbprint) == false)
			{
				// The 1.x values are cleared only once a thumbprint exists, so a failed conversion
				// keeps them.
				Settings.Default.preferencesDefaultsSigningIdentity_SerialNumber = null;
				Settings.Default.preferencesDefaultsSigningIdentity_IssuerDN = null;
			}
		}
	}
}
