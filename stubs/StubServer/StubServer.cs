// STAND-IN: one small web server for every outside address the program uses (the app store's
// search, GitHub's branch archives, the self-update appcast). It serves files from a data folder
// on 127.0.0.1 so that runs and tests need no outside network. Not part of the program.
//   dotnet run --project stubs/StubServer -- <prefix, e.g. http://127.0.0.1:8765/> <data folder>
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace StubServer
{
    public sealed class Server : IDisposable
    {
        // Each outside service is one route: a path prefix and the handler that answers below it.
        static readonly List<(string Path, Action<HttpListenerContext, string, string> Handle)> Routes = new()
        {
            ("/itunes/", ItunesSearchRoute.Handle),
            ("/updates/", UpdatesRoute.Handle),
            ("/github/", GitHubArchiveRoute.Handle),
        };

        readonly HttpListener listener = new();
        public string Prefix { get; }
        public string DataFolder { get; }

        public Server(string prefix, string dataFolder)
        {
            Prefix = prefix.EndsWith("/") ? prefix : prefix + "/";
            DataFolder = dataFolder;
            listener.Prefixes.Add(Prefix);
            listener.Start();
            Task.Run(Loop);
        }

        async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            try
            {
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                foreach (var (routePath, handle) in Routes)
                {
                    if (path.StartsWith(routePath, StringComparison.Ordinal))
                    {
                        handle(context, path.Substring(routePath.Length), DataFolder);
                        return;
                    }
                }
                Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
            }
            catch (Exception e)
            {
                try { Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(e.Message)); } catch (Exception) { }
            }
        }

        public static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        public void Dispose() => listener.Close();

        public static void Main(string[] args)
        {
            using var server = new Server(args.Length > 0 ? args[0] : "http://127.0.0.1:8765/", args.Length > 1 ? args[1] : ".");
            Console.WriteLine($"stub server on {server.Prefix}, serving {server.DataFolder}");
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
        }
    }
}
