// STAND-IN for the app store's search service: answers <route>search?term=... and
// <route>lookup?bundleId=... the way the store's search API does (JSON {"resultCount": n,
// "results": [...]}) from the catalogue data/itunes/catalogue.json, and serves the artwork the
// results name from data/itunes/artwork/. Not part of the program.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace StubServer
{
    static class ItunesSearchRoute
    {
        public static void Handle(HttpListenerContext context, string subPath, string dataFolder)
        {
            string folder = Path.Combine(dataFolder, "itunes");
            if (subPath.StartsWith("artwork/", StringComparison.Ordinal) && !subPath.Contains(".."))
            {
                string artworkFile = Path.Combine(folder, subPath);
                if (File.Exists(artworkFile))
                {
                    Server.Reply(context, 200, "image/png", File.ReadAllBytes(artworkFile));
                    return;
                }
                Server.Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            var query = HttpUtility.ParseQueryString(context.Request.Url.Query);
            var catalogue = JsonNode.Parse(File.ReadAllText(Path.Combine(folder, "catalogue.json")), null, new JsonDocumentOptions() { CommentHandling = JsonCommentHandling.Skip }).AsArray();
            Func<JsonNode, bool> matches;
            if (subPath == "search")
            {
                // Every word of the term must appear in the app's name, seller or bundle identifier.
                string[] words = (query["term"] ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                matches = app => words.Length > 0 && words.All(word => $"{app["trackName"]} {app["sellerName"]} {app["bundleId"]}".Contains(word, StringComparison.OrdinalIgnoreCase));
            }
            else if (subPath == "lookup")
            {
                matches = app => string.Equals((string)app["bundleId"], query["bundleId"], StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                Server.Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                return;
            }
            var results = new JsonArray();
            foreach (var app in catalogue.Where(matches))
            {
                var result = app.DeepClone();
                // The catalogue names artwork relative to this route; answers carry full addresses.
                result["artworkUrl60"] = new Uri(context.Request.Url, (string)app["artworkUrl60"]).AbsoluteUri;
                results.Add(result);
            }
            var answer = new JsonObject() { ["resultCount"] = results.Count, ["results"] = results };
            Server.Reply(context, 200, "text/javascript; charset=utf-8", Encoding.UTF8.GetBytes(answer.ToJsonString()));
        }
    }
}
