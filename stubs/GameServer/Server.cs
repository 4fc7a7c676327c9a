// Stands in for the game's server (the real one can't be had here): an HTTP server on 127.0.0.1
// that answers the scripts' calls under /api/ from state kept in memory. This file is the HTTP
// side (listener, forms, token, routing, Main); Api.cs holds the state, the endpoints and the rules.
//
// Run: dotnet run -- [port, default 5080] [lowest supported game version, default 1]
// In-process: var server = new GameServer.Server(Server.FreePort()); server.Start(); ... server.Stop();
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Entities;
using LitJson;

namespace GameServer
{
    public partial class Server
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly object gate = new object();
        private readonly int lowestVersion;

        public int Port { get; private set; }

        // The address the server listens on, e.g. http://127.0.0.1:5080/ (the API is under api/).
        public string Url { get { return string.Format("http://127.0.0.1:{0}/", Port); } }

        // Today's date for the rules that count days (UTC now unless a test sets it).
        public Func<DateTime> Clock { get; set; }

        public Server(int port = 5080, int lowestVersion = 1)
        {
            Port = port;
            this.lowestVersion = lowestVersion;
            Clock = () => DateTime.UtcNow;
            listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }

        // A port on 127.0.0.1 that nothing listens on at the moment of asking.
        public static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 5080;
            int lowest = args.Length > 1 ? int.Parse(args[1]) : 1;
            Server server = new Server(port, lowest);
            server.Start();
            Console.WriteLine("listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }

        private async Task AcceptLoop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await listener.GetContextAsync();
                }
                catch (Exception)
                {
                    break;
                }
                _ = Task.Run(() => Serve(context));
            }
        }

        // An answer other than 200: the status code and the message written in a Response.
        private class HttpError : Exception
        {
            public int Status;

            public HttpError(int status, string message) : base(message)
            {
                Status = status;
            }
        }

        private void Serve(HttpListenerContext context)
        {
            int status = 200;
            string body;
            string contentType = "application/json; charset=utf-8";
            try
            {
                HttpListenerRequest request = context.Request;
                Dictionary<string, string> form = ParseForm(new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());

                string path = Uri.UnescapeDataString(request.Url.AbsolutePath).Trim('/');
                if (path.Length == 0)
                {
                    body = "OK";
                    contentType = "text/plain; charset=utf-8";
                }
                else if (path.StartsWith("api/", StringComparison.OrdinalIgnoreCase))
                {
                    string[] route = path.Substring(4).ToLowerInvariant().Split('/');
                    object answer;
                    lock (gate)
                    {
                        answer = Dispatch(request.HttpMethod.ToUpperInvariant(), route, new Request(form, TokenOf(request.Headers["Authorization"])));
                    }
                    body = JsonMapper.ToJson(answer);
                }
                else
                {
                    throw new HttpError(404, "Not found");
                }
            }
            catch (HttpError e)
            {
                status = e.Status;
                body = JsonMapper.ToJson(new Response { Success = false, Message = e.Message });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e);
                status = 500;
                body = JsonMapper.ToJson(new Response { Success = false, Message = e.Message });
            }

            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                context.Response.StatusCode = status;
                context.Response.ContentType = contentType;
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
            }
        }

        // application/x-www-form-urlencoded (as WWWForm sends it): name=value pairs joined by '&'.
        private static Dictionary<string, string> ParseForm(string text)
        {
            Dictionary<string, string> form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = equals < 0 ? pair : pair.Substring(0, equals);
                string value = equals < 0 ? string.Empty : pair.Substring(equals + 1);
                form[WebUtility.UrlDecode(name)] = WebUtility.UrlDecode(value);
            }
            return form;
        }

        // The header is "Authorization <token>"; an empty token counts as none.
        private static string TokenOf(string header)
        {
            if (string.IsNullOrWhiteSpace(header))
            {
                return null;
            }
            string[] parts = header.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || !parts[0].Equals("Authorization", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return parts[1];
        }

        // One request's form fields (case-insensitive names) and token.
        private class Request
        {
            private readonly Dictionary<string, string> form;
            public readonly string Token;

            public Request(Dictionary<string, string> form, string token)
            {
                this.form = form;
                Token = token;
            }

            // A missing field reads as "".
            public string this[string name]
            {
                get
                {
                    string value;
                    return form.TryGetValue(name, out value) ? value : string.Empty;
                }
            }

            public string Text(string name)
            {
                return this[name].Trim();
            }

            public int Int(string name)
            {
                int value;
                return int.TryParse(this[name], out value) ? value : 0;
            }
        }
    }
}
