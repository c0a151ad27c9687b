/*
 * Checks a repository that converts a user folder of third-party manifests into standardized ones
 * inside its own storage folder. A helper writes a General manifest and one payload manifest with
 * segments, range lists, platform limits and excluded keys. The tests run an update check, then
 * read the standardized files back to check domains, groups, platforms, titles, flags and
 * visibility. They also check that each kind of unusable folder fails the check with its own
 * exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Claunia.PropertyList;
using NORSANEX.Manifests;
using NORSANEX.Manifests.Serialization;
using Xunit;

namespace brireBex.Tests
{
    public class LocalManifestRepositoryTests : IDisposable
    {
        readonly DirectoryInfo root = Directory.CreateTempSubdirectory();
        string Source => Path.Combine(root.FullName, "source");
        /// <summary>
        /// The trailing separator makes the URI name a folder.
        /// </summary>
        Uri Storage => new Uri(Path.Combine(root.FullName, "storage") + Path.DirectorySeparatorChar);

        /// <summary>
        /// Deletes the whole temporary tree, both the source folder and the storage folder.
        /// </summary>
        public void Dispose() => root.Delete(true);

        // Manifests in the third-party (profile-manifest) form, as a user folder holds them.
        internal static void WriteThirdPartyManifests(string folder, string modeTitle = "Two")
        {
            // The manifests go in a Manifests subfolder. The same layout serves as the branch
            // contents in the GitHub tests.
            Directory.CreateDirectory(Path.Combine(folder, "Manifests"));
            // The domain "Configuration" is standardized into the General manifest with the empty
            // domain.
            File.WriteAllText(Path.Combine(folder, "Manifests", "Configuration.plist"), new NSDictionary
            {
                { "pfm_domain", "Configuration" }, { "pfm_title", "General" }, { "pfm_description", "Profile settings." },
                { "pfm_subkeys", new NSArray(Key("PayloadIdentifier", "string", ("pfm_default", new NSString("com.example.placeholder")))) },
            }.ToXmlPropertyList());
            File.WriteAllText(Path.Combine(folder, "Manifests", "com.example.thirdparty.plist"), new NSDictionary
            {
                { "pfm_domain", "com.example.thirdparty" }, { "pfm_title", "Example" }, { "pfm_description", "An example." },
                { "pfm_platforms", new NSArray(new NSString("macOS"), new NSString("iOS")) }, { "pfm_macos_min", "11.0" }, { "pfm_unique", true },
                { "pfm_last_modified", "dropped" },
                { "pfm_subkeys", new NSArray(
                    Key("PayloadUUID", "string"),
                    new NSDictionary
                    {
                        { "pfm_segments", new NSDictionary { { "Basics", new NSArray(new NSString("Mode")) }, { "More", new NSArray(new NSString("Hidden")) } } },
                        { "pfm_range_list_titles", new NSArray(new NSString("Basics"), new NSString("More")) }
                    },
                    Key("Mode", "integer", ("pfm_default", new NSNumber(1)), ("pfm_range_list", new NSArray(new NSNumber(1), new NSNumber(2))),
                        ("pfm_range_list_titles", new NSArray(new NSString("One"), new NSString(modeTitle))), ("pfm_n_platforms", new NSArray(new NSString("iOS")))),
                    Key("Hidden", "boolean", ("pfm_excluded", new NSNumber(true)))) },
            }.ToXmlPropertyList());
        }

        /// <summary>
        /// Builds one key from its name and type. Extra pairs are set after these two, so a pair
        /// that repeats a key replaces its value.
        /// </summary>
        static NSDictionary Key(string name, string type, params (string Key, NSObject Value)[] more)
        {
            var key = new NSDictionary { { "pfm_name", name }, { "pfm_type", type } };
            foreach (var (k, v) in more) key[k] = v;
            return key;
        }

        // The folder's manifests are converted into the storage folder and read as standardized
        // ones: General as domain "", groups from segments, platforms inverted per key, pretty
        // titles, renamed flags, hidden payload keys without placeholder defaults.
        [Fact]
        public async Task FolderStandardizesIntoStorage()
        {
            WriteThirdPartyManifests(Source);
            // SortOrder entries may list several domains separated by commas, and a domain's
            // priority is the index of its entry. So com.example.thirdparty, in entry 1, gets
            // SortPriority 1.
            var repository = new LocalManifestRepository(Storage, new Uri(Source)) { StandardizationSettings = new StandardizationSettings { HidePayloadTopLevelKeys = true, ScrubThirdPartyPlaceholders = true, SortOrder = new List<string> { "", "com.apple.a, com.example.thirdparty" } } };

            Assert.True(UpdatingManifestRepository.CheckManifestDirectoryPathIsReady(Source));
            await repository.CheckForUpdatesAndUpdateAsync(CancellationToken.None);

            Assert.Empty(repository.Status.Exceptions);
            Assert.True(repository.IsReady);
            // General, stored as ".plist", is listed first, and the enumeration indexes below
            // depend on that order.
            Assert.Equal(new[] { ".plist", "com.example.thirdparty.plist" }, repository.EnumerateStandardizedManifests().Select(uri => Path.GetFileName(uri.LocalPath)));
            // LastResults is keyed by standardized domain, so General appears as the empty string.
            Assert.Equal(new[] { "", "com.example.thirdparty" }, repository.Status.LastResults.Keys.OrderBy(key => key));
            Assert.All(repository.Status.LastResults.Values, item => Assert.Equal(UpdateResultsItem.Kinds.Added, item.Kind));

            var general = PFMSerialization.DeserializeFromXMLPlistFile(repository.EnumerateStandardizedManifests()[0].LocalPath);
            Assert.Equal("", general.Domain);
            Assert.Null(general.Subkeys.Single().DefaultValue);

            var manifest = PFMSerialization.DeserializeFromXMLPlistFile(repository.EnumerateStandardizedManifests()[1].LocalPath);
            Assert.Equal(1u, manifest.SortPriority);
            Assert.Equal(new[] { "PayloadUUID", "Mode", "Hidden" }, manifest.Subkeys.Select(key => key.Name));
            Assert.Equal(new[] { "Basics", "More" }, manifest.Groups.Value.Select(group => group.Title));
            Assert.Equal("Mode", manifest.Groups.Value[0].KeySchemas.Single().Name);
            Assert.False(manifest.SupportedOSes[SupportedOSes.Models.macOS].Multiple);
            var mode = manifest.Subkeys[1];
            Assert.Equal(new HashSet<SupportedOSes.Models> { SupportedOSes.Models.macOS }, mode.SupportedOSes.AllModels);
            Assert.Equal("11.0", mode.SupportedOSes[SupportedOSes.Models.macOS].Introduced);
            // PrettyRangeList is keyed by the value as a string, so value 2 maps to the title
            // "Two".
            Assert.Equal("Two", mode.PrettyRangeList["2"]);
            // The plist number 1 reads back as a long.
            Assert.Equal(1L, mode.DefaultValue);
            Assert.True(manifest.Subkeys[2].Ghost);
            // PayloadUUID is a payload top-level key, so HidePayloadTopLevelKeys makes it not
            // user-visible.
            Assert.False(manifest.Subkeys[0].UserVisible);
        }

        // General keeps its Name, Description, Identifier and Organization fields, as the bundled
        // one shows them, while a payload domain's common keys are hidden.
        [Fact]
        public async Task GeneralKeepsItsCommonKeysVisible()
        {
            Directory.CreateDirectory(Source);
            // The same four common payload keys are given to General and to a payload domain.
            var keys = new NSArray(new[] { "PayloadDisplayName", "PayloadDescription", "PayloadIdentifier", "PayloadOrganization" }.Select(name => (NSObject)Key(name, "string")).ToArray());
            foreach (var domain in new[] { "", "com.example.payload" })
            {
                File.WriteAllText(Path.Combine(Source, domain + ".plist"), new NSDictionary { { "pfm_domain", domain }, { "pfm_title", "Title" }, { "pfm_subkeys", keys } }.ToXmlPropertyList());
            }
            var repository = new LocalManifestRepository(Storage, new Uri(Source)) { StandardizationSettings = new StandardizationSettings { HidePayloadTopLevelKeys = true } };
            await repository.CheckForUpdatesAndUpdateAsync(CancellationToken.None);

            var manifests = repository.EnumerateStandardizedManifests().Select(uri => PFMSerialization.DeserializeFromXMLPlistFile(uri.LocalPath)).ToList();
            Assert.Equal(new[] { "", "com.example.payload" }, manifests.Select(manifest => manifest.Domain));
            // General's keys keep UserVisible unset, while the payload domain's keys are set to
            // false.
            Assert.All(manifests[0].Subkeys, key => Assert.Null(key.UserVisible));
            Assert.All(manifests[1].Subkeys, key => Assert.False(key.UserVisible));
        }

        // Each unusable folder reports its own exception and leaves the repository not ready.
        [Fact]
        public async Task UnusableFoldersReportTheirExceptions()
        {
            // Each case makes a new repository on the shared storage and checks that a failed
            // check leaves it not ready and no longer checking.
            async Task AssertCheckFails<T>(string folder)
            {
                var repository = new LocalManifestRepository(Storage, new Uri(folder));
                await repository.CheckForUpdatesAndUpdateAsync(CancellationToken.None);
                Assert.IsType<T>(Assert.Single(repository.Status.Exceptions));
                Assert.False(repository.IsReady);
                Assert.False(repository.Status.IsCheckingForUpdates);
                // The static readiness check rejects the same folders without running an update.
                Assert.False(UpdatingManifestRepository.CheckManifestDirectoryPathIsReady(folder));
            }

            await AssertCheckFails<RepositoryOriginalFolderDoesNotExistException>(Path.Combine(root.FullName, "missing"));
            await AssertCheckFails<RepositoryOriginalFolderEmptyException>(Directory.CreateDirectory(Path.Combine(root.FullName, "empty")).FullName);

            var noManifests = Directory.CreateDirectory(Path.Combine(root.FullName, "noManifests")).FullName;
            // A malformed plist is the only file, so nothing can be standardized.
            File.WriteAllText(Path.Combine(noManifests, "broken.plist"), "<plist><dict>");
            await AssertCheckFails<RepositoryNoStandardizedManifestsException>(noManifests);

            // Without a General manifest the folder still lists its domains, as an override set.
            WriteThirdPartyManifests(Source);
            File.Delete(Path.Combine(Source, "Manifests", "Configuration.plist"));
            await AssertCheckFails<RepositoryNoGeneralConfigurationManifestException>(Source);
            // A new repository on the same storage enumerates the single converted domain, even
            // though the check failed.
            Assert.Single(new LocalManifestRepository(Storage, new Uri(Source)).EnumerateStandardizedManifests());
        }
    }
}
