// STAND-IN for GitHub's branch archives: answers <route><owner>/<repository>/archive/refs/heads/<branch>.zip
// the way GitHub does, with a zip of the folder data/github/<owner>/<repository>/<branch>/ under a
// top folder "<repository>-<branch>" (slashes of the branch as "-"); 404 for an unknown
// repository or branch. Not part of the program.
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;

namespace StubServer
{
    /// <summary>
    /// Zips every file under the branch's folder in memory and answers 200 directly, where GitHub
    /// redirects first; anything but owner/repository before the marker, an empty branch or a
    /// missing folder gets 404.
    /// </summary>
    static class GitHubArchiveRoute
    {
        const string ArchiveMarker = "/archive/refs/heads/";

        public static void Handle(HttpListenerContext context, string subPath, string dataFolder)
        {
            int marker = subPath.IndexOf(ArchiveMarker, StringComparison.Ordinal);
            if (marker > 0 && subPath.EndsWith(".zip", StringComparison.Ordinal) && !subPath.Contains(".."))
            {
                string[] ownerAndRepository = subPath.Substring(0, marker).Split('/');
                string branch = subPath.Substring(marker + ArchiveMarker.Length, subPath.Length - marker - ArchiveMarker.Length - ".zip".Length);
                string folder = Path.Combine(dataFolder, "github", subPath.Substring(0, marker), branch);
                if (ownerAndRepository.Length == 2 && branch.Length > 0 && Directory.Exists(folder))
                {
                    using var archive = new MemoryStream();
                    using (var zip = new ZipArchive(archive, ZipArchiveMode.Create, true))
                    {
                        string top = ownerAndRepository[1] + "-" + branch.Replace('/', '-') + "/";
                        foreach (string file in Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories))
                        {
                            zip.CreateEntryFromFile(file, top + Path.GetRelativePath(folder, file).Replace('\\', '/'));
                        }
                    }
                    Server.Reply(context, 200, "application/zip", archive.ToArray());
                    return;
                }
            }
            Server.Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
        }
    }
}
