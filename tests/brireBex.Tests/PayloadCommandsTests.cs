using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NORSANEX.Manifests.Serialization;
using Xunit;
using static brireBex.Utilities;

namespace brireBex.Tests
{
    // PayloadViewModel's serialization is out of reach here: every payload holds PreferenceKeys,
    // which are WPF DependencyObjects. These are the rules the payload commands rest on.
    public class PayloadCommandsTests
    {
        // A new payload gets only required defaults, so its type, identifier prefix and version
        // must be required and default to the domain, and its name to the title, which a second
        // payload of the type numbers.
        [Fact]
        public void BundledPayloadManifestsGiveNewPayloadsTheirTypeIdentifierVersionAndName()
        {
            foreach (var path in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Manifests"), "*.plist").Where(path => Path.GetFileName(path) != ".plist"))
            {
                var manifest = PFMSerialization.DeserializeFromXMLPlistFile(path);
                var keys = manifest.Subkeys.ToDictionary(key => key.Name);
                Assert.Equal(manifest.Domain, keys["PayloadType"].DefaultValue);
                Assert.Equal(manifest.Domain, keys["PayloadIdentifier"].DefaultValue);
                Assert.Equal(manifest.Title, keys["PayloadDisplayName"].DefaultValue);
                Assert.All(new[] { "PayloadType", "PayloadIdentifier", "PayloadVersion", "PayloadDisplayName" }, name => Assert.True(keys[name].Required));
            }
        }

        // Exporting several payloads into one folder numbers equal names.
        [Fact]
        public void ExportFileNamesCountUpFromTheBaseName()
        {
            var directory = Directory.CreateTempSubdirectory();
            try
            {
                var folderUri = new Uri(directory.FullName).FastenDirectoryUri();
                Assert.Equal(Path.Combine(directory.FullName, "Wi-Fi.plist"), GetAvailableLinearFileUri("Wi-Fi", "plist", folderUri).LocalPath);
                File.WriteAllText(Path.Combine(directory.FullName, "Wi-Fi.plist"), "");
                File.WriteAllText(Path.Combine(directory.FullName, "Wi-Fi(1).plist"), "");
                Assert.Equal(Path.Combine(directory.FullName, "Wi-Fi(2).plist"), GetAvailableLinearFileUri("Wi-Fi", "plist", folderUri).LocalPath);
            }
            finally
            {
                directory.Delete(true);
            }
        }

        // A file-based payload accepts a file only when it starts with one of the signatures; a
        // file shorter than the signature never matches.
        [Fact]
        public void FileMatchesAnyOfTheSignaturesOnlyByItsFirstBytes()
        {
            var path = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(path, new byte[] { 0x30, 0x82, 0x01 });
                var fileUri = new Uri(path);
                Assert.True(IsFileHavingAnySignature(fileUri, new List<byte[]> { new byte[] { 0x2D, 0x2D }, new byte[] { 0x30, 0x82 } }));
                Assert.False(IsFileHavingAnySignature(fileUri, new List<byte[]> { new byte[] { 0x82, 0x01 } }));
                Assert.False(IsFileHavingAnySignature(fileUri, new List<byte[]> { new byte[] { 0x30, 0x82, 0x01, 0x00 } }));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
