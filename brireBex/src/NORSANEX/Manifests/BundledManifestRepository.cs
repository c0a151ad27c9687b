using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NORSANEX.Manifests.Serialization;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// The read-only manifests shipped next to the program.
    /// </summary>
    public class BundledManifestRepository : ManifestRepository
    {
        private readonly Uri manifestsDirectory;

        public BundledManifestRepository(Uri manifestsDirectory)
        {
            this.manifestsDirectory = manifestsDirectory;
        }

        protected override Uri StandardizedManifestsDirectory => manifestsDirectory;

        /// <summary>
        /// The icon of the bundled manifest of the domain; null when there is none.
        /// </summary>
        public DomainIconRecord IconDataForDomain(string domain)
        {
            if (manifestsDirectory == null) return null;
            var manifest = PFMSerialization.DeserializeFromXMLPlistFile(Path.Combine(manifestsDirectory.LocalPath, domain + "." + GlobalConstants.PlistFileExtension));
            if (!(manifest?.Icon is { } icon)) return null;
            return new DomainIconRecord { Data = icon.ToArray(), IsTemplate = manifest.IconIsTemplate.GetValueOrDefault() };
        }

        /// <summary>
        /// The latest modification time of the bundled manifests; DateTime.MinValue when there are
        /// none.
        /// </summary>
        public Task<DateTime> FindMostRecentModificationDate()
        {
            return Task.Run(() => EnumerateStandardizedManifests().Select(uri => File.GetLastWriteTimeUtc(uri.LocalPath)).DefaultIfEmpty(DateTime.MinValue).Max());
        }
    }
}
