/*
 * Runs the updater against a stub HTTP server on a free loopback port, serving files from a
 * per-test temporary folder. The process-wide appcast address setting is pointed at that server.
 * The tests check that only a newer version is offered, that malformed appcasts make the check
 * throw, and that the installer downloads into a temporary folder. A separate class checks when
 * the licence agreement is shown, based on the accepted-version setting.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using DevKit.EULA;
using DevKit.Updates;
using Xunit;

namespace brireBex.Tests
{
    public class UpdaterTests : IDisposable
    {
        /// <summary>
        /// A random folder name keeps each test instance's served files apart.
        /// </summary>
        readonly string dataFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        readonly StubServer.Server server;

        public UpdaterTests()
        {
            Directory.CreateDirectory(Path.Combine(dataFolder, "updates"));
            // Port 0 lets the system pick a free port; the listener is stopped at once so the stub
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var prefix = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            server = new StubServer.Server(prefix, dataFolder);
            // A process-wide setting, so each test points it at its own server; the address maps
            // to the updates subfolder that Serve writes into.
            DevKit.Properties.Settings.Default.DevKitAppcastAddressOverride = prefix + "updates/appcast.xml";
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(dataFolder, true);
        }

        void Serve(string name, string content) => File.WriteAllText(Path.Combine(dataFolder, "updates", name), content);

        // Two items, the newest first by version but not by position; versions given both ways.
        const string Appcast = "<rss version=\"2.0\" xmlns:sparkle=\"http://www.andymatuschak.org/xml-namespaces/sparkle\"><channel>"
            + "<item><sparkle:version>2.0.3</sparkle:version><enclosure url=\"old/Setup.exe\" /></item>"
            + "<item><enclosure url=\"Setup.exe\" sparkle:version=\"2.1.0.0\" /></item>"
            + "</channel></rss>";

        [Theory]
        [InlineData("2.0.9.0", true)]
        [InlineData("2.1", false)]
        [InlineData("3.0", false)]
        public async Task OnlyANewerVersionIsOffered(string runningVersion, bool offered)
        {
            Serve("appcast.xml", Appcast);
            var update = await Updater.Shared.FindUpdateAsync(Version.Parse(runningVersion));
            Assert.Equal(offered, update != null);
            if (offered)
                Assert.Equal(new Version(2, 1, 0, 0), update.Version);
        }

        [Theory]
        [InlineData("<rss><channel><item><enclosure url=\"Setup.exe\"")]
        [InlineData("<rss><channel><item><enclosure url=\"Setup.exe\" /></item></channel></rss>")]
        [InlineData("<rss><channel></channel></rss>")]
        public async Task AMalformedAppcastFailsTheCheck(string appcast)
        {
            Serve("appcast.xml", appcast);
            // A truncated document, an item without any version, and a channel with no items must
            // all throw rather than return null.
            await Assert.ThrowsAnyAsync<Exception>(() => Updater.Shared.FindUpdateAsync(new Version(1, 0)));
        }

        // The enclosure's relative address is taken from the appcast's; the file lands in a new temporary folder.
        [Fact]
        public async Task TheInstallerIsDownloadedToATemporaryFolder()
        {
            Serve("appcast.xml", Appcast);
            Serve("Setup.exe", "installer");
            // The relative enclosure Setup.exe resolves against the appcast address to the file
            // served under updates.
            var path = await Updater.Shared.DownloadInstallerAsync(await Updater.Shared.FindUpdateAsync(new Version(1, 0)));
            Assert.Equal("installer", File.ReadAllText(path));
            Assert.StartsWith(Path.GetTempPath(), path);
            // Removes the temporary folder that the download created.
            Directory.Delete(Path.GetDirectoryName(path), true);
        }
    }

    public class EULAAgreementTests
    {
        [Theory]
        [InlineData(4, true)]
        [InlineData(5, false)]
        [InlineData(6, false)]
        public void TheLicenceAgreementIsShownOnlyBelowTheRequiredVersion(int acceptedVersion, bool shown)
        {
            // Sets a process-wide setting; with 5 required, only an accepted version below 5 shows
            // the agreement.
            DevKit.Properties.Settings.Default.DevKitAcceptedEULAVersion = acceptedVersion;
            Assert.Equal(shown, EULAAgreement.IsNeeded(5));
        }
    }
}
