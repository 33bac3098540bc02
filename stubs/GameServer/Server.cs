// Stand-in for the game's library server, game server and CDN: a small HTTP server on 127.0.0.1 that answers what the client sends.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServerStandIn
{
    /// <summary>
    /// Answers the library GET, the game-server methods (POST /td-platform/[pid/]method/ with a form),
    /// the ping files, the static files from CdnDir and a control surface for tests under /_standin/.
    /// What it keeps lives in memory. The client's requests keep their original host in the Host
    /// header, so any Host is accepted (System.Net.HttpListener routes by Host and would need a
    /// wildcard prefix, which binds every interface; this binds the loopback address only).
    /// </summary>
    public class Server : IDisposable
    {
        /// <summary>Holds lib.&lt;locale&gt;.json.</summary>
        public string DataDir = Path.Combine(AppContext.BaseDirectory, "data");
        /// <summary>Files served under /static/.</summary>
        public string CdnDir = Path.Combine(AppContext.BaseDirectory, "cdn");
        /// <summary>One line per request when set.</summary>
        public TextWriter Log;

        public int Port { get; private set; }

        private class Request
        {
            public string verb;
            public string target;
            public string path;
            public string host;
            public NameValueCollection fields;
            public byte[] body;
        }

        private class Reply
        {
            public int code;
            public string type;
            public byte[] body;
        }

        private class Failure
        {
            public int count;
            public string kind;
            public string host;
            public string pid;
        }

        private readonly object _lock = new object();
        private TcpListener _listener;
        private readonly Dictionary<string, JToken> _saves = new Dictionary<string, JToken>();
        private readonly JArray _registrations = new JArray();
        private readonly JArray _stats = new JArray();
        private readonly JArray _billing = new JArray();
        private readonly Dictionary<string, JArray> _compensations = new Dictionary<string, JArray>();
        private JArray _compensationAll;
        private readonly HashSet<string> _compensationAllTaken = new HashSet<string>();
        private readonly Dictionary<string, Failure> _failures = new Dictionary<string, Failure>();

        /// <summary>
        /// Listens on 127.0.0.1; port 0 picks a free one. Returns the port bound.
        /// </summary>
        public int Start(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            TcpListener listener = _listener;
            new Thread(() => Accept(listener)) { IsBackground = true }.Start();
            return Port;
        }

        public void Stop()
        {
            if (_listener != null)
            {
                _listener.Stop();
                _listener = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// A pending compensation (a JSON array of lib Drop items) for one player, or for everybody
        /// when player is null or empty. user.get reports it until compensation.get hands it out.
        /// </summary>
        public void SetCompensation(string player, string dropJson)
        {
            JArray drop = JArray.Parse(dropJson);
            lock (_lock)
            {
                if (string.IsNullOrEmpty(player))
                {
                    _compensationAll = drop;
                    _compensationAllTaken.Clear();
                }
                else
                {
                    _compensations[player] = drop;
                }
            }
        }

        /// <summary>
        /// The next count requests of a game-server method answer an error envelope (kind "error")
        /// or a redirect envelope (kind "redirect", to host, default the request's own Host, and pid).
        /// </summary>
        public void FailNext(string method, int count, string kind = "error", string host = null, string pid = null)
        {
            lock (_lock)
            {
                _failures[method] = new Failure { count = count, kind = kind, host = host, pid = pid };
            }
        }

        /// <summary>
        /// What was kept, as JSON: registrations, stat (stat.log records), billing (billing.callback
        /// records) and saves (by player).
        /// </summary>
        public string Kept()
        {
            lock (_lock)
            {
                var saves = new JObject();
                foreach (KeyValuePair<string, JToken> pair in _saves)
                {
                    saves[pair.Key] = pair.Value.DeepClone();
                }
                var kept = new JObject
                {
                    ["registrations"] = _registrations.DeepClone(),
                    ["stat"] = _stats.DeepClone(),
                    ["billing"] = _billing.DeepClone(),
                    ["saves"] = saves
                };
                return kept.ToString(Formatting.None);
            }
        }

        /// <summary>Forgets everything kept, pending and forced.</summary>
        public void Reset()
        {
            lock (_lock)
            {
                _saves.Clear();
                _registrations.Clear();
                _stats.Clear();
                _billing.Clear();
                _compensations.Clear();
                _compensationAll = null;
                _compensationAllTaken.Clear();
                _failures.Clear();
            }
        }

        private void Accept(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    return;
                }
                Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    NetworkStream stream = client.GetStream();
                    Request request = Read(new BufferedStream(stream), stream);
                    if (request == null)
                    {
                        return;
                    }
                    Reply reply;
                    try
                    {
                        reply = Handle(request);
                    }
                    catch (Exception e)
                    {
                        reply = Text(500, e.ToString());
                    }
                    if (Log != null)
                    {
                        Log.WriteLine(request.verb + " " + request.host + request.target + " -> " + reply.code);
                    }
                    string head = "HTTP/1.1 " + reply.code + " " + (reply.code == 200 ? "OK" : reply.code == 404 ? "Not Found" : "Internal Server Error")
                        + "\r\nContent-Type: " + reply.type + "\r\nContent-Length: " + reply.body.Length + "\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(head));
                    stream.Write(reply.body);
                }
                catch (IOException)
                {
                    // The client went away.
                }
            }
        }

        private Request Read(Stream input, Stream output)
        {
            string line = ReadLine(input);
            string[] parts = line == null ? new string[0] : line.Split(' ');
            if (parts.Length < 2)
            {
                return null;
            }
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            while (!string.IsNullOrEmpty(line = ReadLine(input)))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                {
                    headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
            }
            string value;
            if (headers.TryGetValue("Expect", out value) && value.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
            {
                output.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            }
            byte[] body = new byte[headers.TryGetValue("Content-Length", out value) ? int.Parse(value) : 0];
            input.ReadExactly(body);

            var request = new Request { verb = parts[0], target = parts[1], body = body };
            int query = request.target.IndexOf('?');
            request.path = Uri.UnescapeDataString(query < 0 ? request.target : request.target.Substring(0, query));
            request.fields = HttpUtility.ParseQueryString(query < 0 ? "" : request.target.Substring(query + 1));
            request.host = headers.TryGetValue("Host", out value) ? value : "127.0.0.1:" + Port;
            return request;
        }

        private static string ReadLine(Stream input)
        {
            var line = new StringBuilder();
            int b;
            while ((b = input.ReadByte()) >= 0 && b != '\n')
            {
                if (b != '\r')
                {
                    line.Append((char)b);
                }
            }
            return b < 0 && line.Length == 0 ? null : line.ToString();
        }

        private Reply Handle(Request request)
        {
            string[] segments = request.path.Trim('/').Split('/');
            if (request.path == "/ping.txt")
            {
                return Text(200, "OK");
            }
            if (request.path.StartsWith("/static/"))
            {
                return FileReply(CdnDir, request.path.Substring("/static/".Length), "application/octet-stream");
            }
            if (segments[0] == "_standin" && segments.Length == 2)
            {
                return Control(segments[1], request);
            }
            if (segments[0].StartsWith("td-") && (segments.Length == 2 || segments.Length == 3))
            {
                string method = segments[segments.Length - 1];
                request.fields.Add(HttpUtility.ParseQueryString(Encoding.UTF8.GetString(request.body)));
                JObject auth = ParseObject(request.fields["authvars"]);
                if (method == "lib" && request.verb == "GET")
                {
                    return FileReply(DataDir, "lib." + Locale(auth) + ".json", "application/json; charset=utf-8");
                }
                string pid = segments.Length == 3 ? segments[1] : "";
                JObject answer = Game(method, pid, auth, request);
                return Json(answer);
            }
            return Text(404, "Not Found");
        }

        private Reply Control(string action, Request request)
        {
            JObject body = ParseObject(Encoding.UTF8.GetString(request.body)) ?? new JObject();
            switch (action)
            {
                case "compensation":
                    SetCompensation((string)body["player"], (body["drop"] ?? new JArray()).ToString(Formatting.None));
                    break;
                case "fail":
                    FailNext((string)body["method"], (int?)body["count"] ?? 1, (string)body["kind"] ?? "error", (string)body["host"], (string)body["pid"]);
                    break;
                case "kept":
                    return Json(JObject.Parse(Kept()));
                case "reset":
                    Reset();
                    break;
                default:
                    return Text(404, "Not Found");
            }
            return Json(new JObject { ["ok"] = true });
        }

        /// <summary>
        /// One game-server method; the player is platformId inside authvars.
        /// </summary>
        private JObject Game(string method, string pid, JObject auth, Request request)
        {
            NameValueCollection fields = request.fields;
            string player = auth == null ? "" : (string)auth["platformId"] ?? "";
            lock (_lock)
            {
                Failure failure;
                if (_failures.TryGetValue(method, out failure) && failure.count > 0)
                {
                    failure.count--;
                    if (failure.kind == "redirect")
                    {
                        return new JObject { ["redirect"] = new JObject { ["host"] = failure.host ?? request.host, ["pid"] = failure.pid ?? "" } };
                    }
                    return Error("forced", "forced error for " + method);
                }

                switch (method)
                {
                    case "register":
                    {
                        string id = Guid.NewGuid().ToString("N");
                        _registrations.Add(new JObject { ["platformId"] = id, ["host"] = request.host });
                        return Ok(new JObject { ["platformId"] = id });
                    }
                    case "canvas":
                        return Ok(new JObject { ["_game"] = new JObject { ["game"] = new JObject { ["staticUrl"] = request.host + "/static/" } } });
                    case "lib":
                        return Library(Locale(auth), ParseObject(fields["filter"]) ?? new JObject());
                    case "syncGame":
                    {
                        if (player == "")
                        {
                            return Error("auth", "no platformId in authvars");
                        }
                        JToken save;
                        if (fields["safeMode"] == "true")
                        {
                            // No stored save: an error, so that the client starts a new game.
                            return _saves.TryGetValue(player, out save) ? Ok(save.DeepClone()) : Error("not_found", "no save for " + player);
                        }
                        save = ParseObject(fields["game"]);
                        if (save == null)
                        {
                            return Error("bad_game", "game is not a JSON object");
                        }
                        _saves[player] = save;
                        return Ok(save.DeepClone());
                    }
                    case "user.get":
                    {
                        if (player == "")
                        {
                            return Error("auth", "no platformId in authvars");
                        }
                        bool active = _compensations.ContainsKey(player) || (_compensationAll != null && !_compensationAllTaken.Contains(player));
                        return Ok(new JObject { ["user"] = new JObject { ["compensation"] = new JObject { ["active"] = active } } });
                    }
                    case "compensation.get":
                    {
                        if (player == "")
                        {
                            return Error("auth", "no platformId in authvars");
                        }
                        var drop = new JArray();
                        JArray own;
                        if (_compensations.TryGetValue(player, out own))
                        {
                            drop.Merge(own);
                            _compensations.Remove(player);
                        }
                        if (_compensationAll != null && _compensationAllTaken.Add(player))
                        {
                            drop.Merge(_compensationAll);
                        }
                        return Ok(new JObject { ["drop"] = drop });
                    }
                    case "stat.log":
                    case "billing.callback":
                    {
                        var form = new JObject();
                        foreach (string key in fields.AllKeys)
                        {
                            form[key ?? ""] = fields[key];
                        }
                        var record = new JObject { ["player"] = player, ["pid"] = pid, ["host"] = request.host, ["form"] = form };
                        (method == "stat.log" ? _stats : _billing).Add(record);
                        return Ok("ok");
                    }
                    default:
                        return Error("unknown_method", "unknown method " + method);
                }
            }
        }

        /// <summary>
        /// The lib POST: for each table in the filter, the dotted ids of its first list, read from
        /// the locale's library; an id the library lacks answers 0.
        /// </summary>
        private JObject Library(string locale, JObject filter)
        {
            string file = LibraryFile(locale);
            JObject lib = file == null ? null : ParseObject(File.ReadAllText(file));
            if (lib == null || !(lib["response"] is JObject))
            {
                return Error("no_library", "no library for locale " + locale);
            }
            var result = new JObject();
            foreach (JProperty table in filter.Properties())
            {
                var outTable = new JObject();
                result[table.Name] = outTable;
                JArray ids = (table.Value as JObject)?["ids"]?[0] as JArray ?? new JArray();
                foreach (JToken id in ids)
                {
                    string[] keys = ((string)id).Split('.');
                    JToken value = lib["response"][table.Name];
                    JObject target = outTable;
                    for (int i = 0; i < keys.Length; i++)
                    {
                        value = (value as JObject)?[keys[i]];
                        if (i == keys.Length - 1)
                        {
                            target[keys[i]] = value != null ? value.DeepClone() : new JValue(0);
                            break;
                        }
                        var next = target[keys[i]] as JObject;
                        if (next == null)
                        {
                            next = new JObject();
                            target[keys[i]] = next;
                        }
                        target = next;
                    }
                }
            }
            return Ok(result);
        }

        private static string Locale(JObject auth)
        {
            string locale = auth == null ? null : (string)auth["locale"];
            return string.IsNullOrEmpty(locale) ? "ru" : locale;
        }

        private string LibraryFile(string locale)
        {
            string file = Path.Combine(DataDir, "lib." + locale + ".json");
            return Path.GetFileName(file) == "lib." + locale + ".json" && File.Exists(file) ? file : null;
        }

        private static JObject ParseObject(string text)
        {
            try
            {
                return string.IsNullOrEmpty(text) ? null : JObject.Parse(text);
            }
            catch (JsonReaderException)
            {
                return null;
            }
        }

        private static JObject Ok(JToken response)
        {
            return new JObject { ["response"] = response };
        }

        private static JObject Error(string type, string message)
        {
            return new JObject { ["error"] = new JObject { ["type"] = type, ["message"] = message } };
        }

        private static Reply Json(JObject json)
        {
            return new Reply { code = 200, type = "application/json; charset=utf-8", body = Encoding.UTF8.GetBytes(json.ToString(Formatting.None)) };
        }

        private static Reply Text(int code, string text)
        {
            return new Reply { code = code, type = "text/plain; charset=utf-8", body = Encoding.UTF8.GetBytes(text) };
        }

        /// <summary>A file inside the folder, or 404.</summary>
        private static Reply FileReply(string folder, string relative, string type)
        {
            string root = Path.GetFullPath(folder) + Path.DirectorySeparatorChar;
            string file = Path.GetFullPath(Path.Combine(root, relative));
            if (!file.StartsWith(root) || !File.Exists(file))
            {
                return Text(404, "Not Found");
            }
            return new Reply { code = 200, type = type, body = File.ReadAllBytes(file) };
        }
    }
}
