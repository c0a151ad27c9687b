/*
 * Uses a folder the user picked as the update source: the path is handed to the base class as is,
 * so its manifests are standardized straight from there and nothing needs cleaning up afterwards.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// A folder of the user's manifests, standardized into the repository's storage folder.
    /// </summary>
    public class LocalManifestRepository : UpdatingManifestRepository
    {
        private readonly Uri originalFolder;

        public LocalManifestRepository(Uri localStorageDirectory, Uri originalFolder) : base(localStorageDirectory, new RepositoryStatus())
        {
            this.originalFolder = originalFolder;
        }

        protected override Task<string> FetchSourceDirectoryAsync(CancellationToken cancellationToken)
        {
            var path = originalFolder.LocalPath;
            if (!Directory.Exists(path)) throw new RepositoryOriginalFolderDoesNotExistException();
            // Both checks throw invalidating exceptions, so a missing or empty folder makes the
            // update check delete the stored standardized set.
            if (!Directory.EnumerateFileSystemEntries(path).Any()) throw new RepositoryOriginalFolderEmptyException();
            return Task.FromResult(path);
        }
    }
}
