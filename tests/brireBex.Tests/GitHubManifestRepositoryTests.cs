using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using NORSANEX.Manifests;
using Xunit;

namespace brireBex.Tests
{
    public class GitHubManifestRepositoryTests : IDisposable
    {
        readonly DirectoryInfo root = Directory.CreateTempSubdirectory();
        readonly StubServer.Server server;

        public GitHubManifestRepositoryTests()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = new StubServer.Server($"http://127.0.0.1:{port}/", Path.Combine(root.FullName, "served"));
            GitHubManifestRepository.DownloadAddress = new Uri(server.Prefix + "github");
        }

        public void Dispose()
        {
            server.Dispose();
            root.Delete(true);
        }

        string Served(string branch) => Path.Combine(root.FullName, "served", "github", "example-org", "Manifests", branch);

        GitHubManifestRepository Repository(string branch) => new GitHubManifestRepository(
            new Uri(Path.Combine(root.FullName, "storage", branch) + Path.DirectorySeparatorChar), new Uri("https://github.com/example-org/Manifests"), branch);

        // A check downloads the branch, becomes ready and reports every domain as added; a
        // second check after one manifest changed reports just that one, and the last updates
        // are kept for a new repository object on the same storage.
        [Fact]
        public async Task CheckDownloadsBranchAndReportsChanges()
        {
            LocalManifestRepositoryTests.WriteThirdPartyManifests(Served("feature/x"));
            var repository = Repository("feature/x");
            var changes = new List<string>();
            repository.Status.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            await repository.CheckForUpdatesAndUpdateAsync(CancellationToken.None);

            Assert.Empty(repository.Status.Exceptions);
            Assert.True(repository.IsReady);
            Assert.Equal(2, repository.EnumerateStandardizedManifests().Count);
            Assert.Equal(2, repository.Status.LastResults.Count);
            Assert.Equal(GitHubRepositoryStatus.ValidationStatuses.Valid, repository.Status.ValidationStatus);
            Assert.Contains("ValidationStatus", changes);
            Assert.Equal("IsCheckingForUpdates", changes.Last());
            Assert.False(Directory.Exists(Path.Combine(root.FullName, "storage", "feature/x", "Download")));

            LocalManifestRepositoryTests.WriteThirdPartyManifests(Served("feature/x"), modeTitle: "Zwei");
            await repository.CheckForUpdatesAndUpdateAsync(CancellationToken.None);

            var updated = Assert.Single(repository.Status.LastResults.Values);
            Assert.Equal("com.example.thirdparty", updated.Domain);
            Assert.Equal("Example", updated.Title);
            Assert.Equal(UpdateResultsItem.Kinds.Updated, updated.Kind);
            Assert.NotNull(updated.ModificationTime);

            var lastUpdates = Repository("feature/x").LastUpdates;
            Assert.Equal(UpdateResultsItem.Kinds.Updated, Assert.Single(lastUpdates.UpdateResultsItems).Kind);
            Assert.True(lastUpdates.UpdateTime > DateTime.Now.AddMinutes(-5));

            File.Delete(Path.Combine(Served("feature/x"), "Manifests", "com.example.thirdparty.plist"));
            await repository.CheckForUpdatesAndUpdateAsync(CancellationToken.None);
            Assert.Equal(UpdateResultsItem.Kinds.Removed, Assert.Single(repository.Status.LastResults.Values).Kind);
            Assert.Single(repository.EnumerateStandardizedManifests());
        }

        [Fact]
        public async Task UnknownBranchIsNotFoundAndInvalid()
        {
            var repository = Repository("missing");

            await repository.CheckForUpdatesAndUpdateAsync(CancellationToken.None);

            Assert.IsType<RepositoryGitHubCouldNotFindException>(Assert.Single(repository.Status.Exceptions));
            Assert.Equal(GitHubRepositoryStatus.ValidationStatuses.Invalid, repository.Status.ValidationStatus);
            Assert.False(repository.IsReady);
            Assert.Null(repository.LastUpdates);
        }

        [Theory]
        [InlineData("main", true)]
        [InlineData("feature/x-1", true)]
        [InlineData("..", false)]
        [InlineData("a/../b", false)]
        [InlineData(".hidden", false)]
        [InlineData("a//b", false)]
        [InlineData("a/", false)]
        [InlineData("a.lock", false)]
        [InlineData("a b", false)]
        [InlineData("a@{1}", false)]
        [InlineData("-a", false)]
        [InlineData("@", false)]
        [InlineData(null, false)]
        public void BranchNamesFollowGitRules(string branchName, bool valid)
        {
            Assert.Equal(valid, GitHubManifestRepository.IsBranchNameValid(branchName));
        }

        [Fact]
        public void AddressMustNameARepositoryOnGitHub()
        {
            Assert.True(GitHubManifestRepository.IsAddressValid("https://github.com/example-org/ProfileManifests"));
            Assert.True(GitHubManifestRepository.IsAddressValid("https://www.github.com/example-org/ProfileManifests/"));
            Assert.False(GitHubManifestRepository.IsAddressValid("http://github.com/example-org/ProfileManifests"));
            Assert.False(GitHubManifestRepository.IsAddressValid("https://example.com/example-org/ProfileManifests"));
            Assert.False(GitHubManifestRepository.IsAddressValid("https://github.com/example-org"));
            Assert.False(GitHubManifestRepository.IsAddressValid("https://github.com/example-org/ProfileManifests/tree"));
            Assert.False(GitHubManifestRepository.IsAddressValid("not an address"));
        }
    }
}
