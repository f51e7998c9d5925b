// Stand-in for the game's server (not to be had): a plain HTTP server on 127.0.0.1 that keeps accounts, player state,
// friends, messages, scores and analytics events in memory (all but the events also in a state file when given one),
// serves configs from data files and assets from its asset folder (each fetch logged), and verifies no purchase.
// Protocol: JSON bodies, answers {"Error": "..."} on failure; X-Auth-Token names the logged-in account. A path may carry
// any prefix (the client's API path) before its first known part.
//   POST accounts/authenticate  {Upsert, Providers:[{Provider,Uid,...}]} -> {Account}; finds the account by a provider,
//                               links the others, creates one when Upsert (404 without), 409 when they belong to two
//   GET  accounts/me            -> {Account}
//   PUT  accounts/{id}          the account (player state) -> {Account} with Version+1; 409 when Version is stale
//   PUT  accounts/{id}/friends  {Networks:{provider:[{Uid,...}]}} -> {}; keeps the friends' uids
//   GET  accounts/{id}/friends  -> {Accounts:[...]}: the accounts logged in with those uids (without token or private data),
//                               each with FriendData {provider in lower case: its provider entry's Data}
//   GET  messages               -> {Messages:[...]} sent to the account and not accepted
//   POST messages/accept        {MessageIds:[...]} -> {}
//   POST leaderboards           {Leaderboards:{board:[{Name,Score}]}} -> {}; keeps each account's best score a board
//   GET  leaderboards/{board}?filter=ALL|FRIENDS -> {Leaderboards:[{Name,Scores:[{AccountId,Name,Score}]}]}, best first
//   POST purchases/verify       -> 400: no purchase is verified
//   GET  configs/{path}         the data file {folder}/{path}(.json|.txt), or a folder's files as one array; 404 if none.
//                               The data's loopback addresses (http://127.0.0.1:port) name this server, at its port
//   GET  assets/{path}          the asset server: a file of AssetFolder, or a folder named *.unity3d as an asset bundle
//                               (a zip archive of its files); 404 if none. Art there is blank (empty files)
//   POST metrics                [event, ...] -> {}; kept in Events, their names logged
//   Facebook's app requests (no token; the Facebook stand-in's calls), kept as messages to "facebook:{uid}":
//   POST apprequests            {from:{id,name}, to:[uid], message, title, data} -> {request, to}
//   GET  apprequests/{uid}      -> {data:[{id, from, to:{id}, message, title, data}]}
//   DELETE apprequests/{id}     -> {success}; 404 if none
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    public class GameServer
    {
        static readonly string[] Roots = { "accounts", "messages", "leaderboards", "purchases", "configs", "metrics", "apprequests", "assets" };
        const StringComparison NoCase = StringComparison.OrdinalIgnoreCase;

        readonly object _lock = new object();
        readonly string _configFolder;
        readonly List<JObject> _accounts = new List<JObject>();
        readonly List<JObject> _events = new List<JObject>();
        readonly Dictionary<string, List<JObject>> _messages = new Dictionary<string, List<JObject>>();
        readonly Dictionary<string, Dictionary<string, HashSet<string>>> _friends = new Dictionary<string, Dictionary<string, HashSet<string>>>();
        readonly Dictionary<string, Dictionary<string, JObject>> _scores = new Dictionary<string, Dictionary<string, JObject>>();
        HttpListener _listener;

        readonly string _stateFile;

        // With a state file, the accounts, friends, messages and scores outlive the server: read here, written after each call.
        public GameServer(int port, string configFolder, string stateFile = null)
        {
            Port = port;
            _configFolder = configFolder;
            _stateFile = stateFile;
            if (stateFile != null && File.Exists(stateFile)) JsonConvert.PopulateObject(File.ReadAllText(stateFile), State());
        }

        object State() { return new { Accounts = _accounts, Friends = _friends, Messages = _messages, Scores = _scores }; }

        // The asset server's files (stubs/Server/Assets, copied beside the program).
        public string AssetFolder = Path.Combine(AppContext.BaseDirectory, "Server", "Assets");

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        public IList<JObject> Accounts { get { lock (_lock) return _accounts.Select(a => (JObject)a.DeepClone()).ToList(); } }
        public IList<JObject> Events { get { lock (_lock) return _events.Select(e => (JObject)e.DeepClone()).ToList(); } }

        // Starts listening; with port 0 it takes a free port (Port tells which).
        public void Start()
        {
            for (int attempt = 0; ; attempt++)
            {
                int port = Port == 0 ? FreePort() : Port;
                var listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try { listener.Start(); }
                catch (HttpListenerException) when (Port == 0 && attempt < 5) { continue; }
                Port = port;
                _listener = listener;
                break;
            }
            HttpListener l = _listener;
            Task.Run(async () =>
            {
                while (l.IsListening)
                {
                    HttpListenerContext context;
                    try { context = await l.GetContextAsync().ConfigureAwait(false); }
                    catch (Exception) { break; }
                    Handle(context);
                }
            });
        }

        public void Stop()
        {
            if (_listener == null) return;
            _listener.Close();
            _listener = null;
        }

        // Sends a message to an account's inbox (as a server operator would); answers its id.
        public string SendMessage(string accountId, string type, string text, JObject data = null)
        {
            string id = NewId();
            lock (_lock) Inbox(accountId).Add(new JObject { ["_id"] = id, ["Type"] = type, ["text"] = text, ["Data"] = data });
            return id;
        }

        List<JObject> Inbox(string key)
        {
            if (!_messages.TryGetValue(key, out List<JObject> list)) _messages[key] = list = new List<JObject>();
            return list;
        }

        static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        static string NewId() { return Guid.NewGuid().ToString("N"); }

        void Handle(HttpListenerContext context)
        {
            int status;
            JToken answer;
            try
            {
                string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                JToken json = string.IsNullOrWhiteSpace(body) ? new JObject() : JToken.Parse(body);
                List<string> path = context.Request.Url.AbsolutePath.Split('/').Where(s => s.Length > 0).Select(Uri.UnescapeDataString).ToList();
                int root = path.FindIndex(s => Roots.Contains(s));
                if (root >= 0 && path[root] == "assets")
                {
                    Asset(context, path.Skip(root + 1).ToList());
                    return;
                }
                lock (_lock)
                {
                    (status, answer) = root < 0 ? Fail(404, "no such call") : Route(context.Request, path.Skip(root).ToList(), json);
                    if (_stateFile != null) File.WriteAllText(_stateFile, JsonConvert.SerializeObject(State()));
                }
            }
            catch (JsonException e) { (status, answer) = Fail(400, "bad JSON: " + e.Message); }
            catch (Exception e) { (status, answer) = Fail(500, e.Message); }
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString(Formatting.None));
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }   // the client went away
        }

        void Asset(HttpListenerContext context, List<string> parts)
        {
            string path = parts.Contains("..") ? "" : Path.Combine(new[] { AssetFolder }.Concat(parts).ToArray());
            byte[] bytes = null;
            if (File.Exists(path)) bytes = File.ReadAllBytes(path);
            else if (path.EndsWith(".unity3d") && Directory.Exists(path))
                using (var zip = new MemoryStream())
                {
                    using (var archive = new ZipArchive(zip, ZipArchiveMode.Create))
                        foreach (string file in Directory.GetFiles(path))
                            using (Stream entry = archive.CreateEntry(Path.GetFileName(file)).Open())
                            {
                                byte[] data = File.ReadAllBytes(file);
                                entry.Write(data, 0, data.Length);
                            }
                    bytes = zip.ToArray();
                }
            Console.WriteLine("server: asset " + string.Join("/", parts) + (bytes == null ? " (none)" : ""));
            try
            {
                context.Response.StatusCode = bytes == null ? 404 : 200;
                bytes = bytes ?? new byte[0];
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
            catch (Exception) { }   // the client went away
        }

        static (int, JToken) Fail(int status, string message) { return (status, new JObject { ["Error"] = message }); }
        static (int, JToken) Ok(JToken answer) { return (200, answer); }

        static JToken Get(JToken o, string name) { return (o as JObject)?.GetValue(name, NoCase); }

        // The call's pattern: its verb and path with the account or board id as {id}.
        static string Pattern(string method, List<string> path)
        {
            if (path[0] == "configs") return method + " configs";
            if (path.Count == 1) return method + " " + path[0];
            string second = (path[0] == "accounts" && path[1] != "me" && path[1] != "authenticate") || path[0] == "leaderboards" || path[0] == "apprequests" ? "{id}" : path[1];
            return method + " " + path[0] + "/" + second + (path.Count > 2 ? "/" + path[2] : "");
        }

        (int, JToken) Route(HttpListenerRequest request, List<string> path, JToken body)
        {
            string call = Pattern(request.HttpMethod, path);
            switch (call)
            {
                case "POST accounts/authenticate": return Authenticate(body);
                case "GET configs": return Config(path.Skip(1).ToList());
                case "POST purchases/verify": return Fail(400, "purchase not verified: this server verifies no purchase");
                case "POST metrics":
                    foreach (JToken e in body is JArray a ? a : new JArray(body)) if (e is JObject o) _events.Add(o);
                    Console.WriteLine("server: events " + string.Join(", ", (body is JArray l ? l : new JArray(body)).Select(e => (string)e["Event"])));
                    return Ok(new JObject());
                case "POST apprequests":
                    string requestId = NewId();
                    foreach (string uid in (Get(body, "to") as JArray ?? new JArray()).Select(t => (string)t))
                        Inbox("facebook:" + uid).Add(new JObject { ["id"] = requestId + "_" + uid, ["from"] = Get(body, "from"), ["to"] = new JObject { ["id"] = uid },
                            ["message"] = Get(body, "message"), ["title"] = Get(body, "title"), ["data"] = Get(body, "data") });
                    return Ok(new JObject { ["request"] = requestId, ["to"] = Get(body, "to") });
                case "GET apprequests/{id}": return Ok(new JObject { ["data"] = new JArray(Inbox("facebook:" + path[1])) });
                case "DELETE apprequests/{id}":
                    return _messages.Values.Sum(l => l.RemoveAll(m => (string)m["id"] == path[1])) > 0 ? Ok(new JObject { ["success"] = true }) : Fail(404, "no such request");
            }

            string token = request.Headers["X-Auth-Token"];
            JObject me = token == null ? null : _accounts.FirstOrDefault(a => (string)Get(a, "AuthToken") == token);
            if (me == null) return Fail(401, "not logged in");
            string myId = (string)Get(me, "Id");
            if (call.StartsWith(request.HttpMethod + " accounts/{id}") && path[1] != myId) return Fail(401, "not this account's token");
            switch (call)
            {
                case "GET accounts/me": return Ok(new JObject { ["Account"] = me });
                case "PUT accounts/{id}": return UpdateAccount(me, body);
                case "PUT accounts/{id}/friends":
                    if (!_friends.TryGetValue(myId, out var networks)) _friends[myId] = networks = new Dictionary<string, HashSet<string>>();
                    foreach (JProperty network in (Get(body, "Networks") as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                    {
                        if (!networks.TryGetValue(network.Name, out var uids)) networks[network.Name] = uids = new HashSet<string>();
                        foreach (JToken friend in network.Value as JArray ?? new JArray()) uids.Add((string)Get(friend, "Uid"));
                    }
                    return Ok(new JObject());
                case "GET accounts/{id}/friends":
                    return Ok(new JObject { ["Accounts"] = new JArray(FriendsOf(myId).Select(Public).Select(WithFriendData)) });
                case "GET messages":
                    return Ok(new JObject { ["Messages"] = new JArray(_messages.TryGetValue(myId, out var inbox) ? inbox : new List<JObject>()) });
                case "POST messages/accept":
                    var ids = (Get(body, "MessageIds") as JArray ?? new JArray()).Select(t => (string)t).ToList();
                    if (_messages.TryGetValue(myId, out var messages)) messages.RemoveAll(m => ids.Contains((string)m["_id"]));
                    return Ok(new JObject());
                case "POST leaderboards":
                    foreach (JProperty board in (Get(body, "Leaderboards") as JObject)?.Properties() ?? Enumerable.Empty<JProperty>())
                    {
                        if (!_scores.TryGetValue(board.Name, out var scores)) _scores[board.Name] = scores = new Dictionary<string, JObject>();
                        foreach (JToken entry in board.Value as JArray ?? new JArray())
                        {
                            int score = (int?)Get(entry, "Score") ?? 0;
                            if (!scores.TryGetValue(myId, out JObject best) || (int)best["Score"] < score)
                                scores[myId] = new JObject { ["AccountId"] = myId, ["Name"] = Get(entry, "Name") ?? Get(me, "DisplayName"), ["Score"] = score };
                        }
                    }
                    return Ok(new JObject());
                case "GET leaderboards/{id}":
                    var circle = new HashSet<string>(FriendsOf(myId).Select(a => (string)Get(a, "Id"))) { myId };
                    bool friendsOnly = string.Equals(request.QueryString["filter"], "FRIENDS", NoCase);
                    IEnumerable<JObject> all = _scores.TryGetValue(path[1], out var boardScores) ? boardScores.Values : Enumerable.Empty<JObject>();
                    var shown = all.Where(s => !friendsOnly || circle.Contains((string)s["AccountId"])).OrderByDescending(s => (int)s["Score"]);
                    return Ok(new JObject { ["Leaderboards"] = new JArray(new JObject { ["Name"] = path[1], ["Scores"] = new JArray(shown) }) });
            }
            return Fail(404, "no such call: " + call);
        }

        (int, JToken) Authenticate(JToken body)
        {
            var providers = (Get(body, "Providers") as JArray ?? new JArray()).OfType<JObject>().ToList();
            if (providers.Count == 0) return Fail(400, "no provider given");
            var found = _accounts.Where(a => Providers(a).Any(p => providers.Any(q => SameLogin(p, q)))).ToList();
            if (found.Count > 1) return Fail(409, "these providers belong to different accounts");
            JObject account = found.FirstOrDefault();
            if (account == null)
            {
                if (!((bool?)Get(body, "Upsert") ?? false)) return Fail(404, "no account logs in with these providers");
                account = new JObject
                {
                    ["Id"] = NewId(), ["AuthToken"] = NewId(), ["Version"] = 1, ["CreatedAt"] = DateTime.UtcNow,
                    ["DisplayName"] = Get(Get(providers[0], "Data"), "Name"), ["Providers"] = new JArray(),
                };
                _accounts.Add(account);
            }
            JArray linked = Providers(account);
            foreach (JObject p in providers.Where(q => !linked.Any(l => SameLogin(l, q))))
            {
                if (linked.Any(l => (string)Get(l, "Provider") == (string)Get(p, "Provider")))
                    return Fail(409, "the account is linked to another " + Get(p, "Provider") + " login");
                linked.Add(p);
            }
            return Ok(new JObject { ["Account"] = account });
        }

        (int, JToken) UpdateAccount(JObject stored, JToken body)
        {
            if (!(body is JObject account)) return Fail(400, "no account given");
            if ((int?)Get(account, "Version") != (int?)Get(stored, "Version")) return Fail(409, "stale account version");
            var kept = new[] { "Id", "AuthToken", "CreatedAt", "Providers" }.ToDictionary(n => n, n => Get(stored, n));
            foreach (JProperty p in account.Properties().Where(p => !kept.Keys.Contains(p.Name, StringComparer.OrdinalIgnoreCase)).ToList())
                stored[p.Name] = p.Value;
            stored["Version"] = (int)Get(stored, "Version") + 1;
            return Ok(new JObject { ["Account"] = stored });
        }

        static JArray Providers(JObject account)
        {
            if (!(Get(account, "Providers") is JArray list)) account["Providers"] = list = new JArray();
            return list;
        }

        static bool SameLogin(JToken a, JToken b)
        {
            return (string)Get(a, "Provider") == (string)Get(b, "Provider") && (string)Get(a, "Uid") == (string)Get(b, "Uid");
        }

        IEnumerable<JObject> FriendsOf(string accountId)
        {
            if (!_friends.TryGetValue(accountId, out var networks)) return Enumerable.Empty<JObject>();
            return _accounts.Where(a => (string)Get(a, "Id") != accountId && Providers(a).Any(p =>
                networks.TryGetValue((string)Get(p, "Provider") ?? "", out var uids) && uids.Contains((string)Get(p, "Uid"))));
        }

        // Another player's account as friends see it: no token, no private data.
        static JObject Public(JObject account)
        {
            var copy = (JObject)account.DeepClone();
            foreach (string name in new[] { "AuthToken", "PrivateData" })
                copy.Properties().Where(p => string.Equals(p.Name, name, NoCase)).ToList().ForEach(p => p.Remove());
            foreach (JToken p in Providers(copy)) (p as JObject)?.Remove("AuthToken");
            return copy;
        }

        // A friend's account with its providers' data as FriendData, by network name in lower case ("FB": "facebook").
        static JObject WithFriendData(JObject account)
        {
            string Network(JToken p) { string name = ((string)Get(p, "Provider") ?? "").ToLowerInvariant(); return name == "fb" ? "facebook" : name; }
            account["FriendData"] = new JObject(Providers(account).Select(p => new JProperty(Network(p), Get(p, "Data") as JObject ?? new JObject { ["Uid"] = Get(p, "Uid") })));
            return account;
        }

        // A data file under the config folder (.json, .txt or as named), or every file of a folder as one array.
        (int, JToken) Config(List<string> parts)
        {
            if (_configFolder == null || parts.Count == 0 || parts.Any(p => p == ".." || p.Contains("\\"))) return Fail(404, "no such config");
            string path = Path.Combine(new[] { _configFolder }.Concat(parts).ToArray());
            if (Directory.Exists(path))
                return Ok(new JArray(Directory.GetFiles(path).OrderBy(f => f, StringComparer.Ordinal).Select(f => JToken.Parse(Data(f)))));
            foreach (string file in new[] { path + ".json", path + ".txt", path })
                if (File.Exists(file)) return Ok(JToken.Parse(Data(file)));
            return Fail(404, "no such config: " + string.Join("/", parts));
        }

        // A data file as served: the addresses it names on 127.0.0.1 are this server's.
        string Data(string file) { return Regex.Replace(File.ReadAllText(file), @"http://127\.0\.0\.1:\d+/", Url); }
    }
}
