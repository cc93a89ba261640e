// Stand-in of the Cyvinor VPN service's HTTP API (v1), on http://localhost:<port>/.
// Accounts, favourites and realtime channels live in memory; servers, plans, the pre-shared secret,
// quick connects and versions come from the data folder, whose updates/ folder it serves (each version with
// its file's SHA-256).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StandIn.Api
{
    public class Account
    {
        public string Id, Name, Email, Username, Password, Token, PlanCode, PushToken, Channel;
        public DateTime PlanExpires;
        public List<string> Favourites = new List<string>();
    }

    public class ApiServer
    {
        static readonly string[] OpenEndpoints = { "auth", "account/challenge", "version" };
        readonly string _dataDir;
        readonly JObject _service;
        readonly JArray _servers;
        readonly List<Account> _accounts = new List<Account>();
        readonly HashSet<string> _challenges = new HashSet<string>();
        readonly ConcurrentDictionary<string, Tuple<DateTime, string>> _fileHashes = new ConcurrentDictionary<string, Tuple<DateTime, string>>();
        readonly ConcurrentDictionary<string, List<BlockingCollection<string>>> _listeners = new ConcurrentDictionary<string, List<BlockingCollection<string>>>();
        HttpListener _listener;

        public ApiServer(string dataDir)
        {
            _dataDir = dataDir;
            _service = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "service.json")));
            _servers = JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "servers.json")));
        }

        public int Port { get; private set; }

        public static void Main(string[] args)
        {
            var server = new ApiServer(args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 8370);
            Console.WriteLine("API stand-in listening on http://localhost:{0}/", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start(int port)
        {
            Port = port;
            _listener = new HttpListener();
            _listener.Prefixes.Add(string.Format("http://localhost:{0}/", port));
            _listener.Start();
            new Thread(() =>
            {
                while (_listener.IsListening)
                {
                    try
                    {
                        var context = _listener.GetContext();
                        new Thread(() => Handle(context)) { IsBackground = true }.Start();
                    }
                    catch (Exception)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
            foreach (var queues in _listeners.Values)
            {
                lock (queues)
                    queues.ForEach(queue => queue.CompleteAdding());
            }
        }

        /// <summary>Changes an account's plan: only a test's own call does this (no HTTP route).</summary>
        public void SetPlan(string email, string planCode)
        {
            var account = Find(email);
            lock (account)
            {
                account.PlanCode = planCode;
                account.PlanExpires = DateTime.UtcNow.AddDays((int)Plan(planCode)["days"]);
            }
            Publish(account, new JObject { ["type"] = "refreshAccount" });
        }

        Account Find(string email)
        {
            lock (_accounts)
                return _accounts.FirstOrDefault(i => string.Equals(i.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        JObject Plan(string planCode)
        {
            return (JObject)_service["plans"][planCode];
        }

        static string NewToken()
        {
            return Guid.NewGuid().ToString("N") + Guid.NewGuid().ToString("N");
        }

        static string Hash(string value)
        {
            using (var sha = SHA256.Create())
                return BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(value))).Replace("-", string.Empty).ToLowerInvariant();
        }

        /// <summary>
        /// The SHA-256 of an update file, published with its url on every answer: computed again only when the file
        /// changes; null when there is no such file.
        /// </summary>
        string FileHash(string path)
        {
            if (!File.Exists(path))
                return null;
            var written = File.GetLastWriteTimeUtc(path);
            if (_fileHashes.TryGetValue(path, out var known) && known.Item1 == written)
                return known.Item2;
            using (var sha = SHA256.Create())
            using (var stream = File.OpenRead(path))
            {
                var hash = BitConverter.ToString(sha.ComputeHash(stream)).Replace("-", string.Empty).ToLowerInvariant();
                _fileHashes[path] = Tuple.Create(written, hash);
                return hash;
            }
        }

        class Failure : Exception
        {
            public readonly int Code;

            public Failure(int code, string message) : base(message)
            {
                Code = code;
            }
        }

        void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.RawUrl.Split('?')[0].TrimStart('/');
            try
            {
                if (path.StartsWith("updates/"))
                    ServeUpdate(context, Uri.UnescapeDataString(path.Substring("updates/".Length)));
                else if (path.StartsWith("v1/realtime/"))
                    Stream(context, Uri.UnescapeDataString(path.Substring("v1/realtime/".Length)));
                else if (path.StartsWith("v1/"))
                    Answer(context, path.Substring(3));
                else
                    throw new Failure(404, "Not found");
            }
            catch (Failure failure)
            {
                Write(context.Response, failure.Code, failure.Message, null, null);
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
                try
                {
                    Write(context.Response, 500, "Internal error", null, null);
                }
                catch (Exception)
                {
                }
            }
        }

        void Answer(HttpListenerContext context, string endpoint)
        {
            var request = context.Request;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            var account = Find(request.Headers["X-Email"]);
            var tokens = new List<string>();
            if (account != null)
                tokens.Add(account.Token);
            if (OpenEndpoints.Contains(endpoint) || (endpoint == "account" && request.HttpMethod == "POST"))
                tokens.Add(string.Empty);
            else if (account == null)
                throw new Failure(401, "Your account could not be found, please log in again");
            if (!tokens.Any(token => token != null && Hash(string.Format("{0}:/v1/{1}:{2}:{3}", token, endpoint, body, request.Headers["X-Time"])) == request.Headers["X-Token"]))
                throw new Failure(401, "Your session has expired, please log in again");

            var input = string.IsNullOrEmpty(body) ? new JObject() : JObject.Parse(body);
            var response = Route(request.HttpMethod, endpoint, input, ref account);
            Write(context.Response, 200, "OK", account, response);
        }

        JToken Route(string method, string endpoint, JObject input, ref Account account)
        {
            var route = method + " " + (endpoint.StartsWith("favourite/") ? "favourite/" : endpoint);
            switch (route)
            {
                case "POST auth":
                    if (account == null || account.Password != (string)input["password"])
                        throw new Failure(403, "The email address or password is incorrect");
                    account.Token = NewToken();
                    return new JObject { ["token"] = account.Token };
                case "GET account/challenge":
                    var challenge = NewToken();
                    lock (_challenges)
                        _challenges.Add(challenge);
                    return new JObject { ["challengeToken"] = challenge };
                case "POST account":
                    return CreateAccount(input, out account);
                case "GET account":
                    return AccountJson(account);
                case "PUT account":
                    var password = (string)input["password"];
                    if (string.IsNullOrEmpty(password) || password.Length < 6)
                        throw new Failure(400, "The password must be at least 6 characters");
                    account.Password = password;
                    return new JObject { ["result"] = "ok", ["message"] = "Password changed" };
                case "GET account/sso":
                    var sso = NewToken();
                    return new JObject { ["token"] = sso, ["ttl"] = 3600, ["urlQuery"] = "sso=" + sso };
                case "GET server":
                    return _servers;
                case "GET quickconnect":
                    var cities = _service["quickConnect"].Values<string>().ToList();
                    return new JArray(cities.Select(city => _servers.First(s => (string)s["City"] == city)));
                case "GET favourite":
                    lock (account)
                        return new JObject { ["cities"] = new JArray(account.Favourites) };
                case "POST favourite":
                    return ChangeFavourite(account, (string)input["name"], true);
                case "DELETE favourite/":
                    return ChangeFavourite(account, Uri.UnescapeDataString(endpoint.Substring("favourite/".Length)), false);
                case "GET config":
                    return new JObject { ["secret"] = _service["secret"], ["certificate"] = null };
                case "GET version":
                    return Versions();
                case "GET plan":
                    return PlanJson(account);
                case "GET push/token":
                    lock (account)
                    {
                        account.PushToken = NewToken();
                        account.Channel = account.Channel ?? "account-" + account.Id;
                        return new JObject { ["authToken"] = account.PushToken, ["remainingTtl"] = 86400, ["channelName"] = account.Channel };
                    }
                default:
                    throw new Failure(404, "Unknown endpoint " + route);
            }
        }

        JToken CreateAccount(JObject input, out Account account)
        {
            lock (_challenges)
            {
                if (!_challenges.Remove((string)input["challengeToken"] ?? string.Empty))
                    throw new Failure(400, "The account challenge is missing or was used");
            }
            var email = ((string)input["email"] ?? string.Empty).Trim();
            if (email.Length == 0 || string.IsNullOrEmpty((string)input["password"]))
                throw new Failure(400, "An email address and a password are needed");
            lock (_accounts)
            {
                if (Find(email) != null)
                    throw new Failure(409, "An account with this email address exists");
                var id = (_accounts.Count + 1).ToString();
                var trial = (string)_service["trialPlan"];
                account = new Account
                {
                    Id = id, Name = (string)input["name"], Email = email, Username = "cyv" + id.PadLeft(6, '0'),
                    Password = (string)input["password"], Token = NewToken(), PlanCode = trial,
                    PlanExpires = DateTime.UtcNow.AddDays((int)Plan(trial)["days"]),
                };
                _accounts.Add(account);
            }
            return new JObject { ["result"] = "ok", ["username"] = account.Username, ["authToken"] = account.Token };
        }

        JToken ChangeFavourite(Account account, string city, bool add)
        {
            if (string.IsNullOrEmpty(city) || !_servers.Any(s => (string)s["City"] == city))
                throw new Failure(404, "Unknown city " + city);
            lock (account)
            {
                account.Favourites.Remove(city);
                if (add)
                    account.Favourites.Add(city);
            }
            Publish(account, new JObject { ["type"] = add ? "favouriteAdded" : "favouriteRemoved", ["name"] = city });
            return new JObject { ["result"] = "ok" };
        }

        JObject Versions()
        {
            var versions = new JObject();
            foreach (var stream in (JObject)_service["versions"])
            {
                versions[stream.Key] = new JObject
                {
                    ["version"] = stream.Value["version"],
                    ["url"] = string.Format("http://localhost:{0}/updates/{1}", Port, Uri.EscapeDataString((string)stream.Value["file"])),
                    ["sha256"] = FileHash(Path.Combine(_dataDir, "updates", (string)stream.Value["file"])),
                };
            }
            return versions;
        }

        static JObject AccountJson(Account account)
        {
            return new JObject
            {
                ["id"] = account.Id, ["name"] = account.Name, ["email"] = account.Email,
                ["username"] = account.Username, ["status"] = "active",
            };
        }

        JObject PlanJson(Account account)
        {
            var plan = Plan(account.PlanCode);
            return new JObject
            {
                ["name"] = plan["name"], ["planCode"] = account.PlanCode,
                ["expiry"] = account.PlanExpires, ["discountPercentage"] = plan["discountPercentage"],
            };
        }

        void Write(HttpListenerResponse response, int code, string message, Account account, JToken result)
        {
            var data = new JObject { ["versions"] = Versions(), ["response"] = result };
            if (account != null)
            {
                lock (account)
                {
                    data["account"] = AccountJson(account);
                    data["plan"] = PlanJson(account);
                }
            }
            var envelope = new JObject
            {
                ["meta"] = new JObject { ["statusCode"] = code, ["statusMessage"] = message },
                ["messages"] = new JArray(),
                ["data"] = data,
            };
            var bytes = Encoding.UTF8.GetBytes(envelope.ToString(Formatting.None));
            response.StatusCode = code;
            response.StatusDescription = message;
            response.ContentType = "application/json";
            response.ContentLength64 = bytes.Length;
            response.OutputStream.Write(bytes, 0, bytes.Length);
            response.Close();
        }

        void ServeUpdate(HttpListenerContext context, string file)
        {
            var path = Path.Combine(_dataDir, "updates", Path.GetFileName(file));
            if (!File.Exists(path))
                throw new Failure(404, "No such update " + file);
            var bytes = File.ReadAllBytes(path);
            context.Response.ContentType = "application/gzip";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        void Publish(Account account, JObject message)
        {
            if (account.Channel != null && _listeners.TryGetValue(account.Channel, out var queues))
            {
                lock (queues)
                {
                    foreach (var queue in queues)
                        queue.Add(message.ToString(Formatting.None));
                }
            }
        }

        /// <summary>The realtime stream of a channel: one JSON message a line, while the client listens.</summary>
        void Stream(HttpListenerContext context, string channel)
        {
            Account account;
            lock (_accounts)
                account = _accounts.FirstOrDefault(i => i.Channel == channel);
            if (account == null || account.PushToken != context.Request.Headers["X-Push-Token"])
                throw new Failure(401, "Unknown push token");
            var queue = new BlockingCollection<string>();
            var queues = _listeners.GetOrAdd(channel, c => new List<BlockingCollection<string>>());
            lock (queues)
                queues.Add(queue);
            try
            {
                var response = context.Response;
                response.SendChunked = true;
                response.ContentType = "application/x-ndjson";
                var writer = new StreamWriter(response.OutputStream, new UTF8Encoding(false));
                writer.WriteLine();
                writer.Flush();
                foreach (var line in queue.GetConsumingEnumerable())
                {
                    writer.WriteLine(line);
                    writer.Flush();
                }
                response.Close();
            }
            catch (Exception)
            {
            }
            finally
            {
                lock (queues)
                    queues.Remove(queue);
            }
        }
    }
}
