// Stand-in for the game's web server, on 127.0.0.1: announce, version, the licence status (always
// refused: it stands in for the licence server), posted hiscores and their listing. Other paths 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace GameServerStub
{
    public class GameServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly List<(string nick, int score)> Scores = new List<(string, int)>();
        public string LatestVersion;
        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}/";

        public GameServer(int port, string latestVersion)
        {
            Port = port;
            LatestVersion = latestVersion;
            listener.Prefixes.Add(Url);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public GameServer Start()
        {
            listener.Start();
            Task.Run(Serve);
            return this;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Answer(ctx); }
                catch (Exception e) { Console.Error.WriteLine(e); }
            }
        }

        void Answer(HttpListenerContext ctx)
        {
            string path = ctx.Request.Url.AbsolutePath.Trim('/'), method = ctx.Request.HttpMethod;
            string reply = null;
            if (method == "GET" && path == "announce") reply = "1";
            else if (method == "GET" && path == "version") reply = LatestVersion;
            else if (method == "POST" && path == "status") reply = "0";
            else if (method == "POST" && path == "phs")
            {
                var form = Form(ctx.Request);
                if (form.TryGetValue("nick", out var nick) && form.TryGetValue("score", out var s) && int.TryParse(s, out int score))
                {
                    lock (Scores) Scores.Add((nick, score));
                    reply = "1";
                }
                else reply = "0";
            }
            else if (method == "GET" && path.StartsWith("hiscores/"))
            {
                lock (Scores)
                    reply = string.Join("\n", Scores.OrderByDescending(x => x.score).Select(x => $"{x.nick} {x.score}"));
            }
            byte[] body = Encoding.UTF8.GetBytes(reply ?? "not found");
            ctx.Response.StatusCode = reply == null ? 404 : 200;
            ctx.Response.ContentType = "text/plain";
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        }

        static Dictionary<string, string> Form(HttpListenerRequest request)
        {
            string text = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
            return text.Split('&', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('=', 2))
                .ToDictionary(p => WebUtility.UrlDecode(p[0]), p => p.Length > 1 ? WebUtility.UrlDecode(p[1]) : "");
        }

        public void Dispose() => listener.Close();

        /// <summary>GAME_SERVER_PORT (default 8642) and GAME_LATEST_VERSION (default the game's own).</summary>
        public static void Main()
        {
            int port = int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int p) ? p : 8642;
            string version = Environment.GetEnvironmentVariable("GAME_LATEST_VERSION") ?? SYSALIN.GlobalCfg.v;
            using var server = new GameServer(port, version).Start();
            Console.WriteLine("server stand-in listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
