/*
 * Checks how the companion is detected under the local application data folder, which on Linux is
 * redirected through XDG_DATA_HOME to a fresh temporary folder for each test. Because the
 * environment variable is process-wide, the tests share a collection that runs alone and restore
 * the former value afterwards.
 */
using System;
using System.IO;
using brireBex.Helpers;
using Xunit;

namespace brireBex.Tests
{
    // Tests that point the local application data folder elsewhere run alone.
    [CollectionDefinition("Local application data", DisableParallelization = true)]
    public class LocalApplicationDataCollection { }

    // The companion's folder is looked up in the local application data folder, which on Linux is
    // $XDG_DATA_HOME: each test points it at a fresh folder.
    [Collection("Local application data")]
    public class cydaTraPreferencesHelperTests : IDisposable
    {
        readonly string localApplicationData = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        /// <summary>
        /// The former value may be null, and setting the variable back to null removes it again on
        /// Dispose.
        /// </summary>
        readonly string formerLocalApplicationData = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public cydaTraPreferencesHelperTests()
        {
            Directory.CreateDirectory(localApplicationData);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", localApplicationData);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", formerLocalApplicationData);
            Directory.Delete(localApplicationData, true);
        }

        [Fact]
        public void LibraryIsReadFromTheInstalledCompanion()
        {
            // The stand-in companion, stubs/cydaTra/cydaTra, as installed.
            string standIn = AppContext.BaseDirectory;
            // Walks up from the output folder to the directory holding the solution file.
            while (!File.Exists(Path.Combine(standIn, "brireBex.sln")))
            {
                standIn = Path.GetDirectoryName(standIn);
            }
            standIn = Path.Combine(standIn, "stubs", "cydaTra", "cydaTra");
            foreach (string file in Directory.GetFiles(standIn, "*", SearchOption.AllDirectories))
            {
                // Copies every file while keeping its path relative to the source folder, under a
                // cydaTra folder in the redirected location.
                string copy = Path.Combine(localApplicationData, "cydaTra", Path.GetRelativePath(standIn, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            Assert.True(cydaTraPreferencesHelper.Shared.IsCydaTraInstalled());
            // The library location is a folder URI ending in a slash.
            Assert.Equal(new Uri(Path.Combine(localApplicationData, "cydaTra", "Library") + "/"), cydaTraPreferencesHelper.Shared.cydaTraLibraryFolderUri);
        }

        [Fact]
        public void NoLibraryWithoutTheCompanion()
        {
            // With an empty data folder, the companion is not found and there is no library
            // location.
            Assert.False(cydaTraPreferencesHelper.Shared.IsCydaTraInstalled());
            Assert.Null(cydaTraPreferencesHelper.Shared.cydaTraLibraryFolderUri);
        }
    }
}
