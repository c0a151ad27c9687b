// STAND-IN for the download server of the program's self-update: it serves the appcast (the
// RSS feed naming the newest version and its installer) and the installer from
// <data folder>/updates/, e.g. /updates/appcast.xml and /updates/Setup.cmd. The program reads it
// when DevKit's user setting DevKitAppcastAddressOverride holds http://127.0.0.1:<port>/updates/appcast.xml.
using System.IO;
using System.Net;

namespace StubServer
{
    static class UpdatesRoute
    {
        public static void Handle(HttpListenerContext context, string rest, string dataFolder)
        {
            var path = Path.Combine(dataFolder, "updates", Path.GetFileName(rest));
            if (!File.Exists(path))
            {
                Server.Reply(context, 404, "text/plain", System.Text.Encoding.UTF8.GetBytes("not found"));
                return;
            }
            var contentType = Path.GetExtension(path) == ".xml" ? "application/rss+xml" : "application/octet-stream";
            Server.Reply(context, 200, contentType, File.ReadAllBytes(path));
        }
    }
}
