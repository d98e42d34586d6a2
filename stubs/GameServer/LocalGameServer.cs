// A plain stand-in for the game's server (not the real server): an HTTP listener on 127.0.0.1
// that answers each route the client calls from what it keeps for each player, serves the files
// the client downloads, and carries the chat and push channels. Tests and the host start it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace GameServer
{
    /// <summary>
    /// The stand-in server. Start(port) listens on http://127.0.0.1:port/ (port 0 picks a free
    /// one; BaseUrl tells which). Every request goes through one dispatcher that finds the route's
    /// handler; handlers run one at a time over the players kept in memory (and in DataFile, when
    /// one is given, so a returning player is known across runs). The public members below the
    /// "Test hooks" mark change what it answers; only tests set them.
    /// </summary>
    public sealed partial class LocalGameServer : IDisposable
    {
        /// <summary>The error code of a message whose route the stand-in does not model.</summary>
        public const int NOT_SERVED = -9999;

        private readonly object gate = new object();
        private readonly Dictionary<string, Func<ServerRequest, ServerReply>> routes = new Dictionary<string, Func<ServerRequest, ServerReply>>();
        private readonly HashSet<string> openRoutes = new HashSet<string>();
        private readonly List<PlayerRecord> players = new List<PlayerRecord>();
        private readonly Dictionary<string, List<JsonObject>> channels = new Dictionary<string, List<JsonObject>>();
        /// <summary>The clients that polled each channel, with when they last did (Unix seconds).</summary>
        private readonly Dictionary<string, Dictionary<string, long>> presence = new Dictionary<string, Dictionary<string, long>>();
        private const int PresenceSeconds = 30;
        private readonly ConcurrentQueue<string> requestLog = new ConcurrentQueue<string>();
        private HttpListener listener;
        private Task loop;
        private int nextPlayer = 1;
        private long lastTimetoken;

        /// <param name="filesFolder">The folder whose files are served under files/ (may be null).</param>
        /// <param name="dataFile">Where the players are kept between runs (null: memory only).</param>
        public LocalGameServer(string filesFolder = null, string dataFile = null)
        {
            FilesFolder = filesFolder;
            DataFile = dataFile;
            LoadData();
            AddAccountRoutes();
            AddOpRoutes();
            AddStoreRoutes();
            AddInventoryRoutes();
            AddMailRoutes();
            AddAllianceRoutes();
            AddRosterRoutes();
            AddPvpRoutes();
            AddPveRoutes();
            AddBattleRoutes();
            AddFeudRoutes();
            AddConsumableRoutes();
        }

        public string FilesFolder { get; set; }
        public string DataFile { get; private set; }
        public int Port { get; private set; }
        /// <summary>"http://127.0.0.1:PORT/": what the client's server_url setting must be.</summary>
        public string BaseUrl { get { return "http://127.0.0.1:" + Port + "/"; } }
        public bool IsRunning { get { return listener != null && listener.IsListening; } }

        #region Test hooks

        /// <summary>While set, logins are answered 503 {"success": false, "error": ...}.</summary>
        public bool RefuseLogins { get; set; }

        /// <summary>Runs on each new player before its first reply (to give it posters, currency...).</summary>
        public Action<PlayerRecord> NewPlayerSetup { get; set; }

        /// <summary>Poster id to the wrestler it recruits, where the "Poster_X" to "SS_X" rule is wrong.</summary>
        public Dictionary<string, string> RecruitMap { get; } = new Dictionary<string, string>();

        /// <summary>
        /// Bans a player: from now on the save in its load-game reply carries the ban. banType is
        /// the client's BanType number (0 = the whole app); until null means permanent.
        /// </summary>
        public void Ban(string playerId, string reason = "", DateTime? until = null, int banType = 0)
        {
            lock (gate)
            {
                PlayerRecord p = Need(playerId);
                p.Banned = true;
                p.BanType = banType;
                p.BanReason = reason ?? "";
                p.BannedUntil = until.HasValue ? new DateTimeOffset(until.Value.ToUniversalTime()).ToUnixTimeSeconds() : 0;
                SaveData();
            }
        }

        public void Unban(string playerId)
        {
            lock (gate)
            {
                Need(playerId).Banned = false;
                SaveData();
            }
        }

        /// <summary>Drops the player's session token, so its next call is refused (401).</summary>
        public void RevokeSession(string playerId)
        {
            lock (gate)
            {
                Need(playerId).SessionToken = null;
            }
        }

        /// <summary>Publishes a message on the player's own channel ("user_" + id).</summary>
        public void Push(string playerId, string message)
        {
            lock (gate)
            {
                Publish("user_" + playerId, message);
            }
        }

        /// <summary>A copy of the players kept.</summary>
        public List<PlayerRecord> Players
        {
            get { lock (gate) { return players.ToList(); } }
        }

        public PlayerRecord FindPlayer(string playerId)
        {
            lock (gate) { return players.FirstOrDefault(p => p.PlayerId == playerId); }
        }

        public PlayerRecord FindPlayerByDevice(string deviceId)
        {
            lock (gate) { return players.FirstOrDefault(p => p.DeviceId == deviceId); }
        }

        /// <summary>The routes asked for so far, in order ("GET gamedata", "POST pve/progress"...).</summary>
        public List<string> Requests { get { return requestLog.ToList(); } }

        #endregion

        #region Listening

        /// <summary>Starts listening on 127.0.0.1; 0 picks a free port. Returns the port.</summary>
        public int Start(int port = 0)
        {
            if (IsRunning)
                return Port;
            for (int attempt = 0; ; attempt++)
            {
                int tryPort = port != 0 ? port : FreePort();
                var l = new HttpListener();
                l.Prefixes.Add("http://127.0.0.1:" + tryPort + "/");
                try
                {
                    l.Start();
                }
                catch (HttpListenerException)
                {
                    l.Close();
                    if (port != 0 || attempt >= 9)
                        throw;
                    continue;
                }
                listener = l;
                Port = tryPort;
                break;
            }
            HttpListener running = listener;
            loop = Task.Run(() => Listen(running));
            return Port;
        }

        public void Stop()
        {
            HttpListener l = listener;
            listener = null;
            if (l == null)
                return;
            try { l.Stop(); } catch (ObjectDisposedException) { }
            // The framework's listener can throw while it takes down its endpoint; it is closed
            // either way.
            try { l.Close(); } catch (ArgumentNullException) { }
            try { if (loop != null) loop.Wait(2000); } catch (AggregateException) { }
        }

        public void Dispose()
        {
            Stop();
        }

        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int p = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return p;
        }

        private async Task Listen(HttpListener l)
        {
            while (l.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = await l.GetContextAsync().ConfigureAwait(false);
                }
                catch (Exception)
                {
                    return;   // stopped
                }
                HttpListenerContext c = context;
                Task ignored = Task.Run(() => Answer(c));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            ServerReply reply;
            try
            {
                reply = Handle(ReadRequest(context.Request));
            }
            catch (Exception e)
            {
                reply = ServerReply.Error(500, e.GetType().Name + ": " + e.Message);
            }
            try
            {
                HttpListenerResponse response = context.Response;
                response.StatusCode = reply.Status;
                response.ContentType = reply.ContentType;
                foreach (KeyValuePair<string, string> h in reply.Headers)
                    response.AddHeader(h.Key, h.Value);
                response.ContentLength64 = reply.Body.Length;
                response.OutputStream.Write(reply.Body, 0, reply.Body.Length);
                response.Close();
            }
            catch (Exception)
            {
                // the client went away
            }
        }

        private static ServerRequest ReadRequest(HttpListenerRequest r)
        {
            var request = new ServerRequest { Method = r.HttpMethod, Route = r.Url.AbsolutePath.Trim('/') };
            foreach (string key in r.QueryString.AllKeys)
            {
                if (key != null)
                    request.Query[key] = r.QueryString[key];
            }
            foreach (string key in r.Headers.AllKeys)
                request.Headers[key] = r.Headers[key];
            using (var reader = new StreamReader(r.InputStream, Encoding.UTF8))
                request.Body = reader.ReadToEnd();
            request.BodyJson = Json.TryParseObject(request.Body) ?? new JsonObject();
            return request;
        }

        #endregion

        /// <summary>
        /// The dispatcher: files under files/, else the route's handler. A route that is not open
        /// (login, version, settings, time, files and chat are) needs the player's session token
        /// (header X-Session-Token, or session_token in the body); when the player's id comes too
        /// (header X-User-Id or user_id), the token must be that player's.
        /// </summary>
        public ServerReply Handle(ServerRequest request)
        {
            requestLog.Enqueue(request.Method + " " + request.Route);
            if (request.Route.StartsWith("files/", StringComparison.Ordinal))
                return ServeFile(request.Route.Substring("files/".Length));

            Func<ServerRequest, ServerReply> handler;
            if (!routes.TryGetValue(request.Route, out handler))
                return ServerReply.Error(404, "unknown route " + request.Route);

            lock (gate)
            {
                if (!openRoutes.Contains(request.Route))
                {
                    string userId = request.Header("X-User-Id") ?? Json.Str(request.BodyJson, "user_id");
                    string token = request.Header("X-Session-Token") ?? Json.Str(request.BodyJson, "session_token");
                    PlayerRecord p = string.IsNullOrEmpty(userId)
                        ? players.FirstOrDefault(x => x.SessionToken != null && x.SessionToken == token)
                        : players.FirstOrDefault(x => x.PlayerId == userId);
                    if (p == null || string.IsNullOrEmpty(token) || p.SessionToken != token)
                        return ServerReply.Error(401, "invalid session token");
                    request.Player = p;
                }
                ServerReply reply = handler(request);
                if (request.Method != "GET")
                    SaveData();
                return reply;
            }
        }

        private void Route(string route, Func<ServerRequest, ServerReply> handler, bool open = false)
        {
            routes[route.Trim('/')] = handler;
            if (open)
                openRoutes.Add(route.Trim('/'));
        }

        #region Account, save file, settings, chat

        private void AddAccountRoutes()
        {
            Route("account/userLogin", Login, true);
            Route("account/checkAuth", CheckAuth, true);
            Route("account/serverVersion", r => ServerReply.JsonReply(200, new JsonObject { ["version"] = "1.0", ["android_version"] = "1.0", ["amazon_version"] = "1.0" }), true);
            Route("account/serverSettings", r => ServerReply.JsonReply(200, new JsonObject { ["success"] = true, ["data"] = new JsonObject() }), true);
            Route("account/serverTime", r => ServerReply.JsonReply(200, new JsonObject { ["success"] = true, ["data"] = new JsonObject { ["server_time"] = DateTime.UtcNow.ToString("o") } }), true);
            Route("account/authFacebook", r => LinkSocial(r, false));
            Route("account/remapAuthFacebook", r => LinkSocial(r, true));
            Route("account/disconnectAuthFacebook", r =>
            {
                if (r.Player.SocialId == r.Param("connect_id"))
                    r.Player.SocialId = null;
                return Ok();
            });
            Route("account/featureGates", r => { r.Player.FeatureGates = r.Param("feature_gates") ?? ""; return Ok(); });
            Route("account/userInfo", r => ServerReply.JsonReply(200, new JsonObject { ["user_id"] = r.Player.PlayerId, ["player_name"] = r.Player.PlayerName, ["auth_method"] = r.Player.AuthMethod }));
            Route("gamedata", GameData);
            Route("messages/list", r => ServerReply.JsonReply(200, new JsonObject { ["messages"] = new JsonArray() }));
            Route("messages/get", r => ServerReply.Error(404, "no message " + r.Param("id")));
            Route("chat/updateChat", r => Ok(), true);
            Route("chat/publish", r => { Publish(r.Param("channel"), r.Param("message")); return Ok(); }, true);
            Route("chat/history", History, true);
            Route("chat/hereNow", HereNow, true);
        }

        /// <summary>
        /// The login: body {"device_id", "alias_id", "platform"}. A new device gets a new player; a
        /// known one its own. Each login issues a new session token. Reply {"success": true,
        /// "data": {"user_id", "is_new", "session_token", "session_token_time", "auth_method"}}.
        /// </summary>
        private ServerReply Login(ServerRequest r)
        {
            if (RefuseLogins)
                return ServerReply.Error(503, "The server is not taking logins");
            string deviceId = r.Param("device_id");
            if (string.IsNullOrEmpty(deviceId))
                return ServerReply.Error(400, "no device_id");

            PlayerRecord p = players.FirstOrDefault(x => x.DeviceId == deviceId);
            if (p == null)
            {
                p = new PlayerRecord { PlayerId = NewPlayerId(), DeviceId = deviceId, AliasId = r.Param("alias_id") };
                players.Add(p);
                if (NewPlayerSetup != null)
                    NewPlayerSetup(p);
            }
            p.SessionToken = NewToken();
            p.SessionTokenTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            return ServerReply.JsonReply(200, new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonObject
                {
                    ["user_id"] = p.PlayerId,
                    ["is_new"] = p.IsNew,
                    ["session_token"] = p.SessionToken,
                    ["session_token_time"] = p.SessionTokenTime,
                    ["auth_method"] = p.AuthMethod,
                },
            });
        }

        /// <summary>Whether a social id belongs to a player: {"data": {"is_new", "user_id"}}.</summary>
        private ServerReply CheckAuth(ServerRequest r)
        {
            string connectId = r.Param("connect_id");
            PlayerRecord p = string.IsNullOrEmpty(connectId) ? null : players.FirstOrDefault(x => x.SocialId == connectId);
            return ServerReply.JsonReply(200, new JsonObject
            {
                ["success"] = true,
                ["data"] = new JsonObject { ["is_new"] = p == null, ["user_id"] = p == null ? "" : p.PlayerId },
            });
        }

        /// <summary>
        /// Links a social account (body {"connect_id"}) to the player. One that is another player's
        /// is refused (409) unless remap moves it over.
        /// </summary>
        private ServerReply LinkSocial(ServerRequest r, bool remap)
        {
            string connectId = r.Param("connect_id");
            if (string.IsNullOrEmpty(connectId))
                return ServerReply.Error(400, "no connect_id");
            PlayerRecord owner = players.FirstOrDefault(x => x.SocialId == connectId);
            if (owner != null && owner != r.Player)
            {
                if (!remap)
                    return ServerReply.Error(409, "the account belongs to another player");
                owner.SocialId = null;
            }
            r.Player.SocialId = connectId;
            return Ok();
        }

        /// <summary>
        /// The save file. GET: {"version": n, "data": {"client_data": save or "new", "user_id"}},
        /// with an ETag; If-None-Match with the same tag gives 304. DELETE drops the save.
        /// </summary>
        private ServerReply GameData(ServerRequest r)
        {
            PlayerRecord p = r.Player;
            if (r.Method == "DELETE")
            {
                p.Save = null;
                p.SaveVersion++;
                return Ok();
            }
            var body = new JsonObject
            {
                ["version"] = p.SaveVersion,
                ["data"] = new JsonObject { ["client_data"] = p.SaveForReply(), ["user_id"] = p.PlayerId },
            };
            ServerReply reply = ServerReply.JsonReply(200, body);
            string etag = "\"" + Convert.ToHexString(SHA256.HashData(reply.Body)).Substring(0, 16) + "\"";
            if (r.Header("If-None-Match") == etag)
                return new ServerReply { Status = 304, Headers = { { "ETag", etag } } };
            reply.Headers["ETag"] = etag;
            return reply;
        }

        private void Publish(string channel, string message)
        {
            if (string.IsNullOrEmpty(channel))
                return;
            List<JsonObject> list;
            if (!channels.TryGetValue(channel, out list))
                channels[channel] = list = new List<JsonObject>();
            long t = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() * 10000, lastTimetoken + 1);
            lastTimetoken = t;
            list.Add(new JsonObject { ["timetoken"] = t, ["message"] = message });
        }

        /// <summary>
        /// A channel's messages after a timetoken: body {"channel", "since"} gives
        /// {"messages": [{"timetoken", "message"}...], "timetoken": the newest}.
        /// </summary>
        private ServerReply History(ServerRequest r)
        {
            string channel = r.Param("channel") ?? "";
            string uuid = r.Param("uuid");
            if (!string.IsNullOrEmpty(uuid))
            {
                Dictionary<string, long> seen;
                if (!presence.TryGetValue(channel, out seen))
                    presence[channel] = seen = new Dictionary<string, long>();
                seen[uuid] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            long since = Json.Long(r.BodyJson, "since");
            List<JsonObject> list;
            channels.TryGetValue(channel, out list);
            var found = (list ?? new List<JsonObject>()).Where(m => Json.Long(m, "timetoken") > since).ToList();
            return ServerReply.JsonReply(200, new JsonObject
            {
                ["success"] = true,
                ["messages"] = new JsonArray(found.Select(m => (JsonNode)m.DeepClone()).ToArray()),
                ["timetoken"] = found.Count > 0 ? Json.Long(found[found.Count - 1], "timetoken") : since,
            });
        }

        /// <summary>
        /// Who is on a channel: the clients that polled it in the last PresenceSeconds. Body
        /// {"channel"} gives {"uuids": [...], "occupancy": n}.
        /// </summary>
        private ServerReply HereNow(ServerRequest r)
        {
            Dictionary<string, long> seen;
            presence.TryGetValue(r.Param("channel") ?? "", out seen);
            long since = DateTimeOffset.UtcNow.ToUnixTimeSeconds() - PresenceSeconds;
            var here = (seen ?? new Dictionary<string, long>()).Where(p => p.Value >= since).Select(p => (JsonNode)p.Key).ToArray();
            return ServerReply.JsonReply(200, new JsonObject { ["success"] = true, ["uuids"] = new JsonArray(here), ["occupancy"] = here.Length });
        }

        private ServerReply ServeFile(string relative)
        {
            if (string.IsNullOrEmpty(FilesFolder))
                return ServerReply.Error(404, "no files are served");
            string root = Path.GetFullPath(FilesFolder);
            string path = Path.GetFullPath(Path.Combine(root, Uri.UnescapeDataString(relative)));
            if (!path.StartsWith(root.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(path))
                return ServerReply.Error(404, "no file " + relative);
            return new ServerReply
            {
                Body = File.ReadAllBytes(path),
                ContentType = path.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json" : "application/octet-stream",
            };
        }

        #endregion

        #region Players

        private static ServerReply Ok()
        {
            return ServerReply.JsonReply(200, new JsonObject { ["success"] = true });
        }

        private PlayerRecord Need(string playerId)
        {
            PlayerRecord p = players.FirstOrDefault(x => x.PlayerId == playerId);
            if (p == null)
                throw new ArgumentException("no player " + playerId);
            return p;
        }

        private string NewPlayerId()
        {
            string id;
            do
            {
                id = "p" + (nextPlayer++).ToString("D6");
            } while (players.Any(x => x.PlayerId == id));
            return id;
        }

        private static string NewToken()
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
        }

        private void LoadData()
        {
            if (string.IsNullOrEmpty(DataFile) || !File.Exists(DataFile))
                return;
            JsonObject root = Json.TryParseObject(File.ReadAllText(DataFile));
            JsonArray list = root == null ? null : root["players"] as JsonArray;
            if (list == null)
                return;
            foreach (JsonObject o in list.OfType<JsonObject>())
                players.Add(PlayerRecord.FromJson(o));
            nextPlayer = players.Count + 1;
            LoadFactions(root["factions"] as JsonArray);
            LoadChannels(root["channels"] as JsonObject);
            feudRecord = root["feud"] as JsonObject;
        }

        private void SaveData()
        {
            if (string.IsNullOrEmpty(DataFile))
                return;
            var root = new JsonObject { ["players"] = new JsonArray(players.Select(p => (JsonNode)p.ToJson()).ToArray()) };
            root["factions"] = FactionsToJson();
            root["channels"] = ChannelsToJson();
            root["feud"] = feudRecord?.DeepClone();
            string dir = Path.GetDirectoryName(Path.GetFullPath(DataFile));
            Directory.CreateDirectory(dir);
            // A server being stopped may still be saving a late request: each write has its own temp file.
            string temp = DataFile + "." + Guid.NewGuid().ToString("N") + ".tmp";
            File.WriteAllText(temp, root.ToJsonString());
            File.Move(temp, DataFile, true);
        }

        #endregion
    }
}
