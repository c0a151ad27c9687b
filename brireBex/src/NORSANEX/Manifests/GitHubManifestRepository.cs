/*
 * Downloads one branch of a GitHub repository as a zip archive and unpacks it into a Download
 * folder below the local storage directory, returning that folder's path to the base class.
 * FetchSourceDirectoryAsync first checks the address, the branch name and the built archive
 * address. It then maps timeouts, request failures, 404 responses and corrupt archives to
 * repository exceptions. A successful check that found changes writes LastUpdates.json, which the
 * LastUpdates property reads back. A failure marks the status invalid only when the exception
 * invalidates the repository.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace NORSANEX.Manifests
{
    /// <summary>
    /// The manifests of a branch of a GitHub repository, downloaded as the branch's archive.
    /// </summary>
    public class GitHubManifestRepository : UpdatingManifestRepository
    {
        /// <summary>
        /// Used when the constructor receives a null branch name.
        /// </summary>
        public static string DefaultBranchName = "main";

        /// <summary>
        /// Where branch archives are downloaded from: "&lt;owner&gt;/&lt;repository&gt;/archive/refs/heads/&lt;branch&gt;.zip"
        /// below it. The app sets it from the setting gitHubDownloadAddress, so that runs can use
        /// a stand-in.
        /// </summary>
        public static Uri DownloadAddress = new Uri("https://github.com/");

        private static readonly TimeSpan DownloadTimeout = TimeSpan.FromSeconds(60);

        private const string LastUpdatesFileName = "LastUpdates.json";

        public GitHubManifestRepository(Uri localStorageDirectory, Uri repositoryAddress, string branchName) : base(localStorageDirectory, new GitHubRepositoryStatus())
        {
            RepositoryAddress = repositoryAddress;
            // Only null falls back to the default; an empty name is kept and later rejected by
            // IsBranchNameValid.
            Branch = branchName ?? DefaultBranchName;
        }

        public Uri RepositoryAddress { get; }

        public string Branch { get; }

        /// <summary>
        /// The cast holds because the constructor always passes a GitHubRepositoryStatus to the
        /// base.
        /// </summary>
        public new GitHubRepositoryStatus Status => (GitHubRepositoryStatus)base.Status;

        /// <summary>
        /// The branch's commit list on the repository's page.
        /// </summary>
        public Uri CommitLogUri => RepositoryAddress == null ? null : new Uri(RepositoryAddress.AbsoluteUri.TrimEnd('/') + "/commits/" + Branch);

        /// <summary>
        /// The last check that found changes, kept in the storage folder across launches.
        /// </summary>
        public LastUpdates LastUpdates
        {
            get
            {
                try
                {
                    // A missing file or unreadable JSON gives null rather than an exception.
                    return JsonSerializer.Deserialize<LastUpdates>(File.ReadAllText(Path.Combine(LocalStorageRootDirectory.LocalPath, LastUpdatesFileName)));
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// "https://github.com/&lt;owner&gt;/&lt;repository&gt;", with or without "www." and a final
        /// slash.
        /// </summary>
        public static bool IsAddressValid(string address)
        {
            return Uri.TryCreate(address, UriKind.Absolute, out var uri)
                && uri.Scheme == Uri.UriSchemeHttps
                && (uri.IdnHost == "github.com" || uri.IdnHost == "www.github.com")
                && string.IsNullOrEmpty(uri.Query) && string.IsNullOrEmpty(uri.Fragment)
                && uri.AbsolutePath.Trim('/').Split('/') is { Length: 2 } segments
                && segments.All(segment => segment.Length > 0 && segment != "." && segment != "..");
        }

        /// <summary>
        /// Git's rules for branch names: no "..", "@{", "//", control characters, space or any of
        /// ~^:?*[\, no part starting with "." or ending with ".lock", no leading "-" or "/" and no
        /// trailing "/" or ".".
        /// </summary>
        public static bool IsBranchNameValid(string branchName)
        {
            // For example, "release/1.0" passes every check, while "feature/x.lock" fails on its
            // last part and "a..b" fails on the double dot.
            if (string.IsNullOrEmpty(branchName) || branchName == "@") return false;
            if (branchName.Contains("..") || branchName.Contains("@{") || branchName.Contains("//")) return false;
            if (branchName.Any(character => character < 0x20 || character == 0x7f || " ~^:?*[\\".Contains(character))) return false;
            if (branchName.StartsWith("-") || branchName.StartsWith("/") || branchName.EndsWith("/") || branchName.EndsWith(".")) return false;
            return branchName.Split('/').All(part => !part.StartsWith(".") && !part.EndsWith(".lock"));
        }

        private string DownloadDirectory => Path.Combine(LocalStorageRootDirectory.LocalPath, "Download");

        protected override async Task<string> FetchSourceDirectoryAsync(CancellationToken cancellationToken)
        {
            // The checks run in this order, so a null address is reported before an invalid one
            // and an invalid branch name.
            if (RepositoryAddress == null) throw new RepositoryAddressUriNullException();
            if (!IsAddressValid(RepositoryAddress.AbsoluteUri)) throw new RepositoryAddressIsInvalidException();
            if (!IsBranchNameValid(Branch)) throw new RepositoryBranchNameIsInvalidException();
            // The owner and repository part, such as "owner/repo", is reused below
            // DownloadAddress.
            var ownerAndRepository = RepositoryAddress.AbsolutePath.Trim('/');
            // For example, branch main of owner/repo becomes DownloadAddress followed by
            // "owner/repo/archive/refs/heads/main.zip".
            if (!Uri.TryCreate($"{DownloadAddress?.AbsoluteUri.TrimEnd('/')}/{ownerAndRepository}/archive/refs/heads/{Branch}.zip", UriKind.Absolute, out var archiveUri)) throw new RepositoryNoGitHubIndexUriException();

            // Each fetch uses its own client, disposed when the method returns.
            using var client = new HttpClient { Timeout = DownloadTimeout };
            HttpResponseMessage response;
            try
            {
                // HttpClient reports its own timeout as a TaskCanceledException. The filter below
                // tells that apart from cancellation by the caller, whose exception propagates
                // unchanged.
                response = await client.GetAsync(archiveUri, cancellationToken).ConfigureAwait(false);
            }
            catch (TaskCanceledException) when (!cancellationToken.IsCancellationRequested)
            {
                throw new RepositoryGitHubTimedOut();
            }
            catch (HttpRequestException exception)
            {
                throw new RepositoryGitHubRequestFailedException(exception.Message);
            }
            using (response)
            {
                // A missing repository or branch gets its own exception before the general status
                // check.
                if (response.StatusCode == HttpStatusCode.NotFound) throw new RepositoryGitHubCouldNotFindException();
                if (!response.IsSuccessStatusCode) throw new RepositoryGitHubRequestFailedException($"The download failed with status {(int)response.StatusCode}.");

                // The storage folder must exist before the old download inside it is removed and
                // the new archive extracted.
                Directory.CreateDirectory(LocalStorageRootDirectory.LocalPath);
                // Earlier files are deleted first, because extracting over files that already
                // exist would fail.
                CleanUpSource();
                try
                {
                    // The archive is read straight from the response stream, and the response is
                    // disposed only after extraction finishes.
                    using var archive = new ZipArchive(await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false));
                    archive.ExtractToDirectory(DownloadDirectory);
                }
                catch (InvalidDataException exception)
                {
                    // A corrupt or non-zip response body is reported as a failed request.
                    throw new RepositoryGitHubRequestFailedException(exception.Message);
                }
            }
            return DownloadDirectory;
        }

        protected override void CleanUpSource()
        {
            // Deletes the folder and everything in it; does nothing if the folder is absent.
            if (Directory.Exists(DownloadDirectory)) Directory.Delete(DownloadDirectory, true);
        }

        protected override void CheckSucceeded(Dictionary<string, UpdateResultsItem> results)
        {
            // With no results the file is not rewritten, so the last check that found changes
            // stays on record.
            if (results.Count > 0)
            {
                // Whole seconds, as the setting lastShownOnlineManifestsUpdates keeps the time it is compared with.
                var lastUpdates = new LastUpdates { UpdateTime = new DateTime(DateTime.Now.Ticks / TimeSpan.TicksPerSecond * TimeSpan.TicksPerSecond, DateTimeKind.Local), UpdateResultsItems = results.Values.ToList() };
                File.WriteAllText(Path.Combine(LocalStorageRootDirectory.LocalPath, LastUpdatesFileName), JsonSerializer.Serialize(lastUpdates));
            }
            // Any completed check, with or without changes, marks the repository valid.
            Status.ValidationStatus = GitHubRepositoryStatus.ValidationStatuses.Valid;
        }

        protected override void CheckFailed(Exception exception)
        {
            // Any other exception leaves the status as it was.
            if (exception is RepositoryInvalidatingException)
            {
                Status.ValidationStatus = GitHubRepositoryStatus.ValidationStatuses.Invalid;
            }
        }
    }
}
