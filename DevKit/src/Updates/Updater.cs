using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace DevKit.Updates
{
    /// <summary>
    /// Self-update from an appcast: an RSS feed whose items give a version and the installer's
    /// download address. The checks touch no WPF type; only the prompts do.
    /// </summary>
    public class Updater
    {
        public static Updater Shared { get; } = new Updater();

        static readonly XNamespace SparkleNamespace = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        /// <summary>
        /// A packaged install is updated by the store, never by itself.
        /// </summary>
        public static bool ShouldSelfUpdate() => DesktopBridgeHelper.CorrectUpdateMethod == DesktopBridgeHelper.UpdateMethods.Self;

        string appcastAddress;

        /// <summary>
        /// The setting's address when one is set, else the one given to Setup.
        /// </summary>
        public string AppcastAddress
        {
            get
            {
                var overrideAddress = Properties.Settings.Default.DevKitAppcastAddressOverride;
                return string.IsNullOrEmpty(overrideAddress) ? appcastAddress : overrideAddress;
            }
        }

        /// <summary>
        /// Command-line arguments the downloaded installer is started with.
        /// </summary>
        public string InstallerArguments { get; set; } = "";

        /// <summary>
        /// The "Check for updates automatically" preference; a change is saved at once.
        /// </summary>
        public bool CheckForUpdatesAutomatically
        {
            get => Properties.Settings.Default.DevKitCheckForUpdatesAutomatically;
            set
            {
                Properties.Settings.Default.DevKitCheckForUpdatesAutomatically = value;
                try { Properties.Settings.Default.Save(); } catch {}
            }
        }

        /// <summary>
        /// Sets the appcast and, when the settings ask for it, checks at once. A launch check
        /// stays silent unless there is an update.
        /// </summary>
        public void Setup(string appcastAddress)
        {
            this.appcastAddress = appcastAddress;
            if (CheckForUpdatesAutomatically)
                _ = CheckForUpdatesAsync(false);
        }

        /// <summary>
        /// Help › Check for Updates: checks always and tells the user when there is no update and
        /// when the check failed.
        /// </summary>
        public void CheckForUpdates() => _ = CheckForUpdatesAsync(true);

        async Task CheckForUpdatesAsync(bool userInitiated)
        {
            var runningVersion = RunningVersion();
            AppcastItem update;
            try
            {
                update = await FindUpdateAsync(runningVersion);
            }
            catch (Exception e)
            {
                if (userInitiated)
                    UpdatesPrompts.CheckFailed(e.Message);
                return;
            }

            if (update == null)
            {
                if (userInitiated)
                    UpdatesPrompts.UpToDate(runningVersion.ToString());
                return;
            }

            if (!UpdatesPrompts.AskToInstall(update.Version.ToString(), runningVersion.ToString()))
                return;

            try
            {
                Process.Start(new ProcessStartInfo(await DownloadInstallerAsync(update), InstallerArguments) { UseShellExecute = true });
            }
            catch (Exception e)
            {
                UpdatesPrompts.CheckFailed(e.Message);
                return;
            }
            UpdatesPrompts.EndProgram();
        }

        /// <summary>
        /// The running program's file version.
        /// </summary>
        static Version RunningVersion()
        {
            return Version.TryParse(FileVersionInfo.GetVersionInfo(Assembly.GetEntryAssembly().Location).FileVersion, out var version) ? version : new Version(0, 0);
        }

        /// <summary>
        /// Reads the appcast and returns its newest item when that is newer than runningVersion,
        /// else null. Throws when the appcast can't be had or read.
        /// </summary>
        public async Task<AppcastItem> FindUpdateAsync(Version runningVersion)
        {
            var address = AppcastAddress ?? throw new InvalidOperationException("No appcast address is set.");
            using var client = new HttpClient();
            var newest = ReadAppcast(await client.GetStringAsync(address), new Uri(address));
            return Normalized(newest.Version) > Normalized(runningVersion) ? newest : null;
        }

        /// <summary>
        /// The newest item of an appcast. The version is the enclosure's sparkle:version or the
        /// item's sparkle:version element; a relative enclosure URL is taken from the feed's address.
        /// </summary>
        static AppcastItem ReadAppcast(string feed, Uri feedAddress)
        {
            var items = new List<AppcastItem>();
            foreach (var item in XDocument.Parse(feed).Descendants("item"))
            {
                var enclosure = item.Element("enclosure");
                var versionText = (string)enclosure?.Attribute(SparkleNamespace + "version") ?? (string)item.Element(SparkleNamespace + "version");
                var url = (string)enclosure?.Attribute("url");
                if (url == null || !Version.TryParse(versionText?.Trim(), out var version))
                    throw new FormatException("An appcast item has no version or no enclosure URL.");
                items.Add(new AppcastItem(version, new Uri(feedAddress, url)));
            }

            return items.OrderByDescending(item => Normalized(item.Version)).FirstOrDefault()
                ?? throw new FormatException("The appcast has no item.");
        }

        /// <summary>
        /// "2.0" and "2.0.0.0" are the same version.
        /// </summary>
        static Version Normalized(Version version) => new Version(version.Major, version.Minor, Math.Max(version.Build, 0), Math.Max(version.Revision, 0));

        /// <summary>
        /// Downloads the installer into a new temporary folder and returns its path.
        /// </summary>
        public async Task<string> DownloadInstallerAsync(AppcastItem update)
        {
            var folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            var fileName = Path.GetFileName(update.InstallerAddress.LocalPath);
            var path = Path.Combine(folder, string.IsNullOrEmpty(fileName) ? "Setup.exe" : fileName);
            using var client = new HttpClient();
            using (var response = await client.GetAsync(update.InstallerAddress))
            {
                response.EnsureSuccessStatusCode();
                using var file = File.Create(path);
                await response.Content.CopyToAsync(file);
            }
            return path;
        }
    }

    public sealed class AppcastItem
    {
        public AppcastItem(Version version, Uri installerAddress)
        {
            Version = version;
            InstallerAddress = installerAddress;
        }

        public Version Version { get; }
        public Uri InstallerAddress { get; }
    }
}
