using System;

namespace brireBex.Helpers
{
    public partial class cydaTraPreferencesHelper
    {
        /// <summary>
        /// The library's Profiles sub-folder, ending in a separator, where library profiles are
        /// saved as &lt;identifier&gt;.mobileconfig; null without a library.
        /// </summary>
        public Uri? cydaTraLibraryUri => cydaTraLibraryFolderUri is Uri libraryFolderUri ? new Uri(libraryFolderUri, GlobalConstants.cydaTraLibraryProfilesSubfodler + "/") : null;
    }
}
