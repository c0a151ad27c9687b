/*
 * Locates the application's per-user data and settings folders under the company folder inside the
 * local application data folder. It deletes these folders for a factory reset and carries settings
 * forward from earlier installations. GetCompanyDataDirectory is the root that other lookups and
 * deletions are checked against. GetAppSettingsDirectory is derived from the user.config path
 * reported by the configuration system, and GetAppDataDirectory is built from the company folder
 * plus the application name. Lookups return null when a path cannot be formed, and most
 * file-system steps catch exceptions and report the failure through false, null or an early
 * return.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using NORSANEX.CSharp.Windows;
using NORSANEX.Manifests;
using DevKit;

using static NORSANEX.Helpers.FS;

namespace brireBex.Helpers
{
    public class SettingsHelper
    {
        /// <summary>
        /// The constructor is private because all members are static.
        /// </summary>
        private SettingsHelper() { }

        /// <summary>
        /// Returns false when the company folder is unknown or a deletion throws. Otherwise it
        /// returns true, including when there was nothing to delete.
        /// </summary>
        internal static bool ResetSettingsToFactory()
        {
            // get the company configuration directory
            var companyDataDirectory = GetCompanyDataDirectory();
            if (companyDataDirectory is null)
            {
                // company configuration directory not found
                return false;
            }

            // delete the application data folder if it exists
            var appDataDirectory = GetAppDataDirectory();
            // Only folders lying under the company folder are deleted, so a wrongly derived path
            // cannot remove anything outside it.
            if (appDataDirectory is not null &&
                companyDataDirectory.IsBaseOf(appDataDirectory) && Directory.Exists(appDataDirectory.LocalPath))
            {
                try
                {
                    Directory.Delete(appDataDirectory.LocalPath, recursive: true);
                }
                catch
                {
                    return false;
                }
            }

            // get the application configuration folders
            var appSettingDirectory = GetAppSettingsDirectory();
            if (appSettingDirectory is not null &&
                companyDataDirectory.IsBaseOf(appSettingDirectory))
            {
                try
                {
                    Directory.Delete(appSettingDirectory.LocalPath, recursive: true);
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tri-state result: null when the settings folder, its listing or the running version
        /// cannot be determined; false when no earlier configuration exists; true when one does.
        /// </summary>
        internal static bool? IsPriorVersionConfigAvailableInCurrentInstallationConfigPath
        {
            get
            {
                // get a list of all the configuration directory versions
                var appSettingDirectory = GetAppSettingsDirectory()?.LocalPath;
                if (appSettingDirectory is null) { return null; }
                if (!Directory.Exists(appSettingDirectory)) { return false; }

                string[] allConfigSubdirectories;
                try
                {
                    allConfigSubdirectories = Directory.GetDirectories(appSettingDirectory);
                }
                catch
                {
                    return null;
                }

                // look for a subfolder that is a version less than the current version
                var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
                if (currentVersion is null) { return null; }
                foreach (var subfolder in allConfigSubdirectories)
                {
                    // get the version subfolder name
                    var subfolderName = Path.GetFileName(subfolder);
                    if (subfolderName is not null &&
                        Version.TryParse(subfolderName, out var subfolderVersion))
                    {
                        // check that the config is for a different version
                        // and there is a config file
                        if (currentVersion.CompareTo(subfolderVersion) > 0)
                        {
                            if (File.Exists(Path.Combine(subfolder, "user.config")))
                            {
                                return true;
                            };
                        }
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Copies settings from another installation folder under the company folder. Among folders
        /// whose name starts with the assembly-based prefix, it finds the highest version subfolder
        /// that is not newer than the running version and holds user.config. It then copies that
        /// version's whole parent folder over the current settings folder.
        /// </summary>
        internal static void FetchConfigFromNetFrameworkInstallations()
        {
            // get a list of all the directories with config subfolders
            var companyDataDirectory = GetCompanyDataDirectory()?.LocalPath;
            if (companyDataDirectory is null) { return; }
            string[] allAppDataSubdirectories;
            try
            {
                allAppDataSubdirectories = Directory.GetDirectories(companyDataDirectory);
            }
            catch
            {
                return;
            }

            var currentVersion = Assembly.GetExecutingAssembly().GetName().Version;
            if (currentVersion is null) { return; }
            var assemblyPrefix = Assembly.GetEntryAssembly()?.Name()?.Replace(' ', '_');
            if (assemblyPrefix is null) { return; }
            // The prefix uses the entry assembly's name with spaces replaced by underscores.
            var nameStart = assemblyPrefix + ".ex_Url_";

            var availableDirectories = new Dictionary<Version, string>();
            foreach (var subdirectory in allAppDataSubdirectories)
            {
                var subdirectoryName = Path.GetFileName(subdirectory);
                if (subdirectoryName is null) { continue; }
                if (!subdirectoryName.StartsWith(nameStart)) { continue; }

                string[] allVersionSubdirectories;
                try
                {
                    allVersionSubdirectories = Directory.GetDirectories(subdirectory);
                }
                catch
                {
                    continue;
                }

                foreach (var versionSubdirectory in allVersionSubdirectories)
                {
                    // get the version subfolder name
                    var versionString = Path.GetFileName(versionSubdirectory);
                    // Versions equal to the running one are accepted here, unlike the strict check
                    // in IsPriorVersionConfigAvailableInCurrentInstallationConfigPath.
                    if (versionString is not null &&
                        Version.TryParse(versionString, out var newVersion))
                    {
                        // check that the version is not greater than the current version
                        // and there is a config file
                        if (currentVersion.CompareTo(newVersion) >= 0)
                        {
                            if (File.Exists(Path.Combine(versionSubdirectory, "user.config")))
                            {
                                // The map stores the parent installation folder, not the version
                                // folder. If two installations hold the same version, the one
                                // listed later wins.
                                availableDirectories[newVersion] = subdirectory;
                            };
                        }
                    }
                }
            }

            // Max over Version, a reference type, returns null for an empty sequence instead of
            // throwing, so having no candidate leads to an early return. For example,
            // installations holding 1.2 and 1.5 under a 2.0 build make the folder holding 1.5 the
            // copy source.
            if (availableDirectories.Keys.Max() is not Version highestVersion) { return; }
            var copySourceDirectory = availableDirectories[highestVersion];

            var copyDestinationDirectory = GetAppSettingsDirectory()?.LocalPath;
            if (copyDestinationDirectory is null) { return; }
            // The existing settings folder is removed first, so copied files are not mixed with
            // files already there.
            if (Directory.Exists(copyDestinationDirectory))
            {
                DeleteDirectory(copyDestinationDirectory);
            }
            CopyDirectory(copySourceDirectory, copyDestinationDirectory);
        }

        internal static Uri GetAppSettingsDirectory()
        {
            var appSettingsFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.PerUserRoamingAndLocal).FilePath;
            var parentDirectories = Path.Combine("..", "..");
            // Two '..' segments after the user.config path lead past the file and its version
            // folder. The Uri resolves them, so it names the folder that holds the per-version
            // subfolders.
            var appSettingsDirectory = Path.Combine(appSettingsFile, parentDirectories);

            try
            {
                // Null is returned when the combined path is not a valid absolute Uri.
                return new Uri(appSettingsDirectory, UriKind.Absolute);
            }
            catch
            {
                return null;
            }
        }

        internal static Uri GetCompanyDataDirectory()
        {
            // The company folder is the local application data folder plus the company name, and
            // it is the boundary checked before any deletion.
            var companyDataDirectoryPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                NORSANEX.CSharp.Windows.Application.ApplicationCompany());
            try
            {
                var unFastenedUri = new Uri(companyDataDirectoryPath);
                return Utilities.FastenDirectoryUri(unFastenedUri);
            }
            catch
            {
                return null;
            }
        }

        public static Uri GetAppDataDirectory()
        {
            // The application folder is resolved relative to the company folder Uri. Null is
            // returned if the company folder is unavailable or the Uri construction throws.
            if (GetCompanyDataDirectory() is not Uri companyDataDirectory) { return null; }

            try
            {
                var appPathPart = NORSANEX.CSharp.Windows.Application.ApplicationName();
                var unFastenedUri = new Uri(companyDataDirectory, appPathPart);
                return Utilities.FastenDirectoryUri(unFastenedUri);
            }
            catch
            {
                return null;
            }
        }
    }
}
