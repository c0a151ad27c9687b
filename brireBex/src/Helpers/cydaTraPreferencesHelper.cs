using Claunia.PropertyList;
using System;
using System.IO;
using System.Threading;

namespace brireBex.Helpers
{
    /// <summary>
    /// Reads the preferences of the companion program cydaTra, which this program only reads from:
    /// its library folder, whose Profiles sub-folder receives the profiles saved to the library.
    /// The companion keeps its preferences in cydaTra\Preferences.plist in the user's local
    /// application data folder; "LibraryPath" there is the library folder, absolute or relative to
    /// that cydaTra folder.
    /// </summary>
    public partial class cydaTraPreferencesHelper
    {
        public static cydaTraPreferencesHelper Shared { get; } = new cydaTraPreferencesHelper();

        /// <summary>
        /// Raised on the thread that first used Shared whenever the companion's preferences come to
        /// name another library folder.
        /// </summary>
        public Action cydaTraLibraryUriChangeDelegate;

        private static string CompanionDirectory => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "cydaTra");
        private static string PreferencesFile => Path.Combine(CompanionDirectory, "Preferences.plist");

        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;
        private readonly FileSystemWatcher preferencesWatcher;
        private Uri? lastLibraryFolderUri;

        private cydaTraPreferencesHelper()
        {
            lastLibraryFolderUri = cydaTraLibraryFolderUri;
            // Only a companion installed before this program started is watched; its library
            // location is read afresh on every use anyway.
            if (Directory.Exists(CompanionDirectory))
            {
                preferencesWatcher = new FileSystemWatcher(CompanionDirectory, Path.GetFileName(PreferencesFile));
                preferencesWatcher.Changed += PreferencesChanged;
                preferencesWatcher.Created += PreferencesChanged;
                preferencesWatcher.Deleted += PreferencesChanged;
                preferencesWatcher.Renamed += PreferencesChanged;
                preferencesWatcher.EnableRaisingEvents = true;
            }
        }

        public bool IsCydaTraInstalled()
        {
            return File.Exists(PreferencesFile);
        }

        /// <summary>
        /// The companion's library folder, ending in a separator; null when the companion is not
        /// installed or its preferences name no library.
        /// </summary>
        public Uri? cydaTraLibraryFolderUri
        {
            get
            {
                try
                {
                    if (PropertyListParser.Parse(PreferencesFile) is NSDictionary preferences && preferences.ObjectForKey("LibraryPath") is NSString libraryPath)
                    {
                        var companionDirectoryUri = new Uri(CompanionDirectory + Path.DirectorySeparatorChar);
                        return new Uri(companionDirectoryUri, libraryPath.Content.TrimEnd('/', '\\') + "/");
                    }
                }
                catch
                {
                    // missing or unreadable preferences: no library
                }
                return null;
            }
        }

        private void PreferencesChanged(object sender, FileSystemEventArgs e)
        {
            Uri? libraryFolderUri = cydaTraLibraryFolderUri;
            if (libraryFolderUri == lastLibraryFolderUri)
            {
                return;
            }
            lastLibraryFolderUri = libraryFolderUri;
            if (synchronizationContext != null)
            {
                synchronizationContext.Post(_ => cydaTraLibraryUriChangeDelegate?.Invoke(), null);
            }
            else
            {
                cydaTraLibraryUriChangeDelegate?.Invoke();
            }
        }
    }
}
