/*
 * Checks the manifest set read from the "Manifests" folder beside the test binaries, and a
 * temporary folder built from one of its files. A repository is ready only when its folder holds
 * the General manifest. Listing a folder returns a new list on every call, and a folder that does
 * not exist lists nothing. Icons are looked up by domain, and the newest file write time is
 * reported as the set's modification date.
 */
using System;
using System.IO;
using System.Linq;
using NORSANEX.Manifests;
using System.Threading.Tasks;
using Xunit;

namespace brireBex.Tests
{
    public class BundledManifestRepositoryTests
    {
        /// <summary>
        /// Resolved from the test output directory, so the bundled manifests must be present there
        /// when the tests run.
        /// </summary>
        static readonly Uri BundledDirectory = new Uri(Path.Combine(AppContext.BaseDirectory, "Manifests"));

        [Fact]
        public void BundledSetIsReadyWithTheGeneralManifestAndGivesIcons()
        {
            var repository = new BundledManifestRepository(BundledDirectory);
            var manifests = repository.EnumerateStandardizedManifests();

            Assert.True(repository.IsReady);
            // The General manifest is stored under the empty domain, so its file name is just the
            // extension.
            Assert.Contains(manifests, uri => Path.GetFileName(uri.LocalPath) == ".plist");
            Assert.All(manifests, uri => Assert.True(uri.IsFile));
            // Each call builds a new list rather than handing out a shared one.
            Assert.NotSame(manifests, repository.EnumerateStandardizedManifests());

            var icon = repository.IconDataForDomain("com.apple.wifi.managed");
            Assert.Equal(0x89, icon.Data[0]);
            Assert.True(icon.IsTemplate);
            // A domain that has a manifest but no icon gives null, the same as a domain that is
            // not known at all.
            Assert.Null(repository.IconDataForDomain("com.apple.loginwindow"));
            Assert.Null(repository.IconDataForDomain("com.example.none"));
        }

        [Fact]
        public async Task FolderWithoutGeneralManifestIsNotReady()
        {
            var directory = Directory.CreateTempSubdirectory();
            try
            {
                // Copying only this manifest gives a folder that has domains but no General
                // manifest.
                File.Copy(Path.Combine(BundledDirectory.LocalPath, "com.apple.loginwindow.plist"), Path.Combine(directory.FullName, "com.apple.loginwindow.plist"));
                var repository = new BundledManifestRepository(new Uri(directory.FullName));
                Assert.False(repository.IsReady);
                Assert.Single(repository.EnumerateStandardizedManifests());

                var written = new DateTime(2020, 5, 1, 12, 0, 0, DateTimeKind.Utc);
                File.SetLastWriteTimeUtc(Path.Combine(directory.FullName, "com.apple.loginwindow.plist"), written);
                // The date comes from the file system's write time, here set to a known UTC
                // instant.
                Assert.Equal(written, await repository.FindMostRecentModificationDate());

                // A missing folder enumerates as empty instead of throwing.
                Assert.Empty(new BundledManifestRepository(new Uri(Path.Combine(directory.FullName, "missing"))).EnumerateStandardizedManifests());
            }
            finally
            {
                directory.Delete(true);
            }
        }
    }
}
