/*
 * Keeps a stored, standardized copy of a manifest source up to date. A check, serialized by a
 * one-slot semaphore, asks the subclass for a source folder. It standardizes every plist below
 * that folder into a sibling ".new" folder, compares the results with the stored files byte by
 * byte, and swaps the new folder in. Hooks let subclasses react to success, failure and clean-up,
 * and Status carries the progress, last results and errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Claunia.PropertyList;
using NORSANEX.Manifests.Extensions;
using NORSANEX.Manifests.Serialization;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// A repository that standardizes manifests from a source into its own storage folder
    /// ("Manifests/" below LocalStorageRootDirectory) and reports what each update changed.
    /// </summary>
    public abstract class UpdatingManifestRepository : ManifestRepository
    {
        /// <summary>
        /// The domain third-party sources use for the General manifest; standardization rewrites it
        /// to the app's own General domain.
        /// </summary>
        private const string GeneralConfigurationThirdPartyDomainString = "Configuration";
        /// <summary>
        /// Hidden on every manifest except General when HidePayloadTopLevelKeys is set.
        /// </summary>
        private static readonly string[] CommonPayloadKeyNames = { "PayloadDescription", "PayloadDisplayName", "PayloadIdentifier", "PayloadOrganization", "PayloadType", "PayloadUUID", "PayloadVersion" };
        private static readonly string[] PlaceholderDefaultKeyNames = { "PayloadIdentifier", "PayloadOrganization", "PayloadUUID" };

        /// <summary>
        /// Admits one check at a time; a second caller waits rather than failing.
        /// </summary>
        private readonly SemaphoreSlim checkLock = new SemaphoreSlim(1);
        /// <summary>
        /// Replaced at the start of every check, so a cancel issued while no check runs has no
        /// effect on the next one.
        /// </summary>
        private CancellationTokenSource checkCancellation = new CancellationTokenSource();

        protected UpdatingManifestRepository(Uri localStorageDirectory, RepositoryStatus status)
        {
            LocalStorageRootDirectory = localStorageDirectory;
            Status = status;
        }

        /// <summary>
        /// The folder holding everything the repository stores.
        /// </summary>
        public Uri LocalStorageRootDirectory { get; }

        public StandardizationSettings StandardizationSettings { get; set; } = new StandardizationSettings();

        public RepositoryStatus Status { get; }

        protected override Uri StandardizedManifestsDirectory => new Uri(Path.Combine(LocalStorageRootDirectory.LocalPath, "Manifests") + Path.DirectorySeparatorChar);

        /// <summary>
        /// Starts a check without waiting for it.
        /// </summary>
        public void InitiateUpdatesCheck()
        {
            // The returned task is discarded, so the outcome has to be read from Status.
            _ = CheckForUpdatesAndUpdateAsync(CancellationToken.None);
        }

        public void CancelCheckForUpdates()
        {
            // Cancels the token of the latest check; that check then ends without recording an
            // error.
            checkCancellation.Cancel();
        }

        /// <summary>
        /// Fetches the source, standardizes it and replaces the stored set with the result,
        /// filling Status. An error goes into Status.Exceptions; an invalidating one also removes
        /// the stored set, except a missing General manifest, which only keeps the repository
        /// from being ready. Checks run one at a time.
        /// </summary>
        public async Task CheckForUpdatesAndUpdateAsync(CancellationToken cancellationToken)
        {
            // Waits without the caller's token, so a cancelled caller still queues until the
            // previous check finishes.
            await checkLock.WaitAsync().ConfigureAwait(false);
            checkCancellation = new CancellationTokenSource();
            using var linkedCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, checkCancellation.Token);
            try
            {
                Status.Exceptions.Clear();
                Status.IsCheckingForUpdates = true;
                var sourceDirectory = await FetchSourceDirectoryAsync(linkedCancellation.Token).ConfigureAwait(false);
                var results = await Task.Run(() => Update(sourceDirectory, linkedCancellation.Token)).ConfigureAwait(false);
                // The hook runs before LastResults is set, so if the hook throws, the check counts
                // as failed and keeps the previous results.
                CheckSucceeded(results);
                Status.LastResults = results;
            }
            catch (OperationCanceledException) when (linkedCancellation.IsCancellationRequested)
            {
            }
            catch (Exception exception)
            {
                // A cancellation from any other token ends up here and is recorded like an error.
                // The missing-General case is excluded from the delete because Update has already
                // moved the new set into place.
                if (exception is RepositoryInvalidatingException and not RepositoryNoGeneralConfigurationManifestException && Directory.Exists(StandardizedManifestsDirectory.LocalPath))
                {
                    Directory.Delete(StandardizedManifestsDirectory.LocalPath, true);
                }
                CheckFailed(exception);
                Status.Exceptions.Add(exception);
            }
            finally
            {
                // Runs after success, failure and cancellation alike; the lock is released last,
                // so a waiting check cannot start before clean-up ends.
                CleanUpSource();
                Status.IsCheckingForUpdates = false;
                checkLock.Release();
            }
        }

        /// <summary>
        /// True when the folder holds a General manifest, standardized or third-party.
        /// </summary>
        public static bool CheckManifestDirectoryPathIsReady(string path)
        {
            if (!Directory.Exists(path)) return false;
            // Any stops at the first match, and SourceManifests skips unreadable files.
            return SourceManifests(path).Any(manifest => manifest.Dictionary.Get("pfm_domain") is string domain && (domain == GlobalConstants.GeneralConfigurationDomainString || domain == GeneralConfigurationThirdPartyDomainString));
        }

        /// <summary>
        /// The folder whose manifests (in any sub-folder) are standardized.
        /// </summary>
        protected abstract Task<string> FetchSourceDirectoryAsync(CancellationToken cancellationToken);

        protected virtual void CleanUpSource() { }

        protected virtual void CheckSucceeded(Dictionary<string, UpdateResultsItem> results) { }

        protected virtual void CheckFailed(Exception exception) { }

        /// <summary>
        /// Standardizes the source into a new folder, compares it with the stored set, then puts
        /// it in its place.
        /// </summary>
        private Dictionary<string, UpdateResultsItem> Update(string sourceDirectory, CancellationToken cancellationToken)
        {
            // The two folders are siblings, such as …/Manifests and …/Manifests.new, so the final
            // Move stays within one parent folder.
            var storedDirectory = StandardizedManifestsDirectory.LocalPath;
            var newDirectory = Path.TrimEndingDirectorySeparator(storedDirectory) + ".new";
            // A .new folder left behind, for example by a cancelled run, is wiped first.
            if (Directory.Exists(newDirectory)) Directory.Delete(newDirectory, true);
            Directory.CreateDirectory(newDirectory);

            var standardized = new Dictionary<string, (Dictionary<string, object> Manifest, DateTime ModificationTime)>();
            foreach (var (dictionary, path) in SourceManifests(sourceDirectory))
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Paths are visited in ordinal order, so on a duplicate domain the later file
                // wins: a/x.plist is replaced by b/x.plist, timestamp included.
                if (Standardize(dictionary) is Dictionary<string, object> manifest && manifest.Get("pfm_domain") is string domain)
                {
                    standardized[domain] = (manifest, File.GetLastWriteTimeUtc(path));
                }
            }
            // Checked before any manifest is written; the caller then deletes the stored set,
            // because this error is invalidating.
            if (standardized.Count == 0) throw new RepositoryNoStandardizedManifestsException();

            var results = new Dictionary<string, UpdateResultsItem>();
            foreach (var (domain, (manifest, modificationTime)) in standardized)
            {
                var fileName = domain + "." + GlobalConstants.PlistFileExtension;
                var newPath = Path.Combine(newDirectory, fileName);
                // PlistObject drops null entries and writes any list as an array, so the
                // comparison below sees the serialized form, not the source file.
                File.WriteAllText(newPath, PFMSerialization.PlistObject(manifest).ToXmlPropertyList());
                var storedPath = Path.Combine(storedDirectory, fileName);
                // A manifest is Added when no stored file exists and Updated when the bytes
                // differ; identical bytes leave it out of the results.
                if (!File.Exists(storedPath) || !File.ReadAllBytes(storedPath).SequenceEqual(File.ReadAllBytes(newPath)))
                {
                    results[domain] = new UpdateResultsItem { Domain = domain, Title = manifest.Get("pfm_title") as string, Kind = File.Exists(storedPath) ? UpdateResultsItem.Kinds.Updated : UpdateResultsItem.Kinds.Added, ModificationTime = modificationTime };
                }
            }
            // Stored domains missing from the new set are reported Removed, with the title read
            // from the old file before it is deleted.
            foreach (var storedUri in EnumerateStandardizedManifests())
            {
                var domain = Path.GetFileNameWithoutExtension(storedUri.LocalPath);
                if (!standardized.ContainsKey(domain))
                {
                    results[domain] = new UpdateResultsItem { Domain = domain, Title = PFMSerialization.DeserializeFromXMLPlistFile(storedUri.LocalPath)?.Title, Kind = UpdateResultsItem.Kinds.Removed };
                }
            }

            // This is the last point where a cancel has effect; after it the old folder is
            // replaced without further checks.
            cancellationToken.ThrowIfCancellationRequested();
            // Directory.Move fails when the target exists, hence the delete first.
            if (Directory.Exists(storedDirectory)) Directory.Delete(storedDirectory, true);
            Directory.Move(newDirectory, storedDirectory);
            // The set is kept without it: an override folder lists its domains all the same.
            if (!standardized.ContainsKey(GlobalConstants.GeneralConfigurationDomainString)) throw new RepositoryNoGeneralConfigurationManifestException();
            // Keys are domains, and only changed ones appear; an unchanged run returns an empty
            // dictionary.
            return results;
        }

        /// <summary>
        /// Every readable plist dictionary below the folder, in path order, with the values the
        /// third-party converter expects.
        /// </summary>
        private static IEnumerable<(Dictionary<string, object> Dictionary, string Path)> SourceManifests(string directory)
        {
            // Ordinal order makes each run visit files the same way and decides which file wins a
            // duplicate domain.
            foreach (var path in Directory.EnumerateFiles(directory, "*." + GlobalConstants.PlistFileExtension, SearchOption.AllDirectories).OrderBy(path => path, StringComparer.Ordinal))
            {
                Dictionary<string, object> dictionary = null;
                try
                {
                    // Narrowing turns an integer that fits into an int, so 7 becomes int 7 while
                    // 5000000000 stays long. A non-dictionary root gives null and is skipped.
                    dictionary = PFMSerialization.FrameworkObject(PropertyListParser.Parse(path), narrowIntegers: true) as Dictionary<string, object>;
                }
                catch (Exception)
                {
                }
                // The yield sits outside the try because C# does not allow yield return inside a
                // try that has a catch.
                if (dictionary != null) yield return (dictionary, path);
            }
        }

        /// <summary>
        /// The standardized form of a source manifest, or null when it has no domain. The
        /// third-party General domain becomes "".
        /// </summary>
        private Dictionary<string, object> Standardize(Dictionary<string, object> source)
        {
            // Only sources with third-party extended markers are converted, and a null conversion
            // falls back to the source as is.
            var manifest = ThirdPartyManifest.ContainsThirdPartyExtendedMarkers(source) ? ThirdPartyManifest.ConvertToCydaTra(source) ?? source : source;
            if (!(manifest.Get("pfm_domain") is string domain)) return null;
            // The domain is rewritten inside the dictionary itself, so both the written file and
            // the result key carry the app's General domain.
            if (domain == GeneralConfigurationThirdPartyDomainString) manifest["pfm_domain"] = domain = GlobalConstants.GeneralConfigurationDomainString;

            var settings = StandardizationSettings ?? new StandardizationSettings();
            foreach (var key in (manifest.Get("pfm_subkeys") as List<object> ?? new List<object>()).OfType<Dictionary<string, object>>())
            {
                var name = key.Get("pfm_name") as string;
                // General shows its own Name, Description, Identifier and Organization.
                if (settings.HidePayloadTopLevelKeys && domain != GlobalConstants.GeneralConfigurationDomainString && CommonPayloadKeyNames.Contains(name))
                {
                    // The key is only hidden, not removed, and a hidden PayloadUUID is also marked
                    // to have its value generated.
                    key["pfm_cydatra_user_visible"] = false;
                    if (name == "PayloadUUID") key["pfm_cydatra_default_generate"] = "uuid";
                }
                // Applies to every manifest, General included.
                if (settings.ScrubThirdPartyPlaceholders && PlaceholderDefaultKeyNames.Contains(name))
                {
                    key.Remove("pfm_default");
                }
            }
            // Each SortOrder entry may list several domains joined by ", ", and the entry's index
            // becomes the priority, so a domain in the third entry gets 2. FindIndex gives -1 when
            // nothing matches, which is skipped, and a priority the manifest already has is kept.
            if (settings.SortOrder?.FindIndex(entry => entry.Split(", ").Contains(domain)) is int sortPriority && sortPriority >= 0 && !manifest.ContainsKey("pfm_cydatra_sort_priority"))
            {
                manifest["pfm_cydatra_sort_priority"] = sortPriority;
            }
            // The first search folder holding the domain's .png file wins, and an icon already in
            // the manifest is never replaced.
            if (!manifest.ContainsKey("pfm_cydatra_icon") && settings.IconSearchDirectories?.Select(directory => Path.Combine(directory.LocalPath, domain + ".png")).FirstOrDefault(File.Exists) is string iconPath)
            {
                manifest["pfm_cydatra_icon"] = File.ReadAllBytes(iconPath);
            }
            return manifest;
        }
    }
}
