using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// A folder of standardized manifests, one "&lt;domain&gt;.plist" per payload domain.
    /// </summary>
    public abstract class ManifestRepository
    {
        protected abstract Uri StandardizedManifestsDirectory { get; }

        /// <summary>
        /// True when the folder holds the General manifest, which every profile needs.
        /// </summary>
        public virtual bool IsReady => StandardizedManifestsDirectory is Uri directory && File.Exists(Path.Combine(directory.LocalPath, GlobalConstants.GeneralConfigurationDomainString + "." + GlobalConstants.PlistFileExtension));

        /// <summary>
        /// A new list on each call, in file-name order; empty when the folder is missing.
        /// </summary>
        public List<Uri> EnumerateStandardizedManifests()
        {
            if (!(StandardizedManifestsDirectory is Uri directory) || !Directory.Exists(directory.LocalPath)) return new List<Uri>();
            return Directory.EnumerateFiles(directory.LocalPath, "*." + GlobalConstants.PlistFileExtension).OrderBy(path => path, StringComparer.Ordinal).Select(path => new Uri(path)).ToList();
        }
    }
}
