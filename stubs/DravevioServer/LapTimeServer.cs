// Stand-in for the product's lap-time web server, which can't be had here. It serves the paths the
// client's HTTP classes call (login, hello, the three lap submits, the version check) on the
// framework's own HttpListener, checks logins against the accounts it was started with, keeps the
// tokens it hands out in memory and stores each submitted lap as a JSON file in its lap folder.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;

namespace DravevioServer
{
    public record Account(string Email, string Password, string UserName);

    public sealed class LapTimeServer : IDisposable
    {
        private const string ApiKeyHeader = "X-DRAVEVIO-API-KEY";

        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, Account> tokens = new ConcurrentDictionary<string, Account>();
        private readonly IReadOnlyList<Account> accounts;
        private readonly Version latestVersion;
        private int lapCount;

        public string Address { get; }
        public string LapFolder { get; }

        public LapTimeServer(string address, string lapFolder, string latestVersion, IEnumerable<Account> accounts)
        {
            Address = address.TrimEnd('/');
            LapFolder = lapFolder;
            this.latestVersion = Version.Parse(latestVersion);
            this.accounts = accounts.ToList();
            listener.Prefixes.Add(Address + "/");
        }

        public void Start()
        {
            Directory.CreateDirectory(LapFolder);
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await listener.GetContextAsync();
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
                    {
                        return;
                    }
                    _ = Task.Run(() => Handle(context));
                }
            });
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            var request = context.Request;
            var (status, body) = (request.HttpMethod, request.Url.AbsolutePath.TrimEnd('/')) switch
            {
                ("POST", "/api/client-login") => Login(ReadBody(request)),
                ("GET", "/api/v1.0/hello") => Hello(request),
                ("POST", "/api/v1.0/submit") => Submit(request, "F1", "lap"),
                ("POST", "/api/v1.0/assetto-corsa-competizione/submit") => Submit(request, "ACC", "telemetry"),
                ("POST", "/api/v1.0/iracing/submit") => Submit(request, "iRacing", "lap"),
                ("POST", "/api/version-check") => VersionCheck(ReadBody(request)),
                _ => (HttpStatusCode.NotFound, new JsonObject { ["Message"] = "Not found" }),
            };

            var bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
            context.Response.StatusCode = (int)status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static JsonObject ReadBody(HttpListenerRequest request)
        {
            using var reader = new StreamReader(request.InputStream, Encoding.UTF8);
            try
            {
                return JsonNode.Parse(reader.ReadToEnd()) as JsonObject ?? new JsonObject();
            }
            catch (JsonException)
            {
                return new JsonObject();
            }
        }

        private (HttpStatusCode, JsonObject) Login(JsonObject body)
        {
            var email = (string)body["email"];
            var password = (string)body["password"];
            var account = accounts.FirstOrDefault(x => string.Equals(x.Email, email, StringComparison.OrdinalIgnoreCase) && x.Password == password);
            if (account == null)
            {
                return (HttpStatusCode.Unauthorized, new JsonObject { ["message"] = "These credentials do not match our records." });
            }

            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant();
            tokens[token] = account;
            return (HttpStatusCode.OK, new JsonObject { ["token"] = token });
        }

        private Account Authenticate(HttpListenerRequest request)
        {
            var token = request.Headers[ApiKeyHeader];
            return token != null && tokens.TryGetValue(token, out var account) ? account : null;
        }

        private static (HttpStatusCode, JsonObject) Forbidden() =>
            (HttpStatusCode.Forbidden, new JsonObject { ["Errors"] = new JsonArray("Missing or invalid API key") });

        private (HttpStatusCode, JsonObject) Hello(HttpListenerRequest request)
        {
            var account = Authenticate(request);
            if (account == null)
            {
                return Forbidden();
            }

            return (HttpStatusCode.OK, new JsonObject
            {
                ["Username"] = account.UserName,
                ["Announcements"] = new JsonArray($"{lapCount} laps stored on this server"),
            });
        }

        /// <summary>
        /// Stores the posted session and lap (the telemetry frames for ACC) as one JSON file and
        /// prints a line with the game, the lap number and the lap time.
        /// </summary>
        private (HttpStatusCode, JsonObject) Submit(HttpListenerRequest request, string game, string lapKey)
        {
            var account = Authenticate(request);
            var body = ReadBody(request);
            if (account == null)
            {
                return Forbidden();
            }

            var missing = new[] { "session", lapKey }.Where(key => body[key] == null).ToArray();
            if (missing.Length > 0)
            {
                var errors = new JsonObject();
                foreach (var key in missing)
                {
                    errors[key] = new JsonArray($"The {key} field is required.");
                }
                return (HttpStatusCode.UnprocessableEntity, new JsonObject { ["Message"] = "The given data was invalid.", ["Errors"] = errors });
            }

            var (lapNumber, lapTime) = LapSummary(game, body[lapKey]);
            var number = Interlocked.Increment(ref lapCount);
            body["user"] = account.UserName;
            File.WriteAllText(Path.Combine(LapFolder, $"{number:0000}_{game}_lap{lapNumber}.json"), body.ToJsonString());
            Console.WriteLine($"{game} lap {lapNumber}: {lapTime:m\\:ss\\.fff} ({account.UserName})");
            return (HttpStatusCode.OK, new JsonObject { ["Message"] = $"Lap {lapNumber} saved" });
        }

        /// <summary>
        /// The lap number and time as each game's client sends them: F1 in lapNumber and totalTime
        /// (seconds), iRacing in LapNumber and Time (seconds), ACC in its last frame's LapNumber and
        /// CurrentLapTime (milliseconds).
        /// </summary>
        private static (int, TimeSpan) LapSummary(string game, JsonNode lap)
        {
            static double Number(JsonNode node) => node?.GetValueKind() == JsonValueKind.Number ? node.GetValue<double>() : 0;

            switch (game)
            {
                case "F1":
                    return ((int)Number(lap["lapNumber"]), TimeSpan.FromSeconds(Number(lap["totalTime"])));
                case "iRacing":
                    return ((int)Number(lap["LapNumber"]), TimeSpan.FromSeconds(Number(lap["Time"])));
                default:
                    var last = (lap as JsonObject)?.LastOrDefault().Value;
                    return ((int)Number(last?["LapNumber"]), TimeSpan.FromMilliseconds(Number(last?["CurrentLapTime"])));
            }
        }

        private (HttpStatusCode, JsonObject) VersionCheck(JsonObject body)
        {
            var platform = (string)body["platform"] ?? "windows";
            // An installed version that can't be read is offered the latest one.
            var updateAvailable = !Version.TryParse((string)body["installed_version"], out var installed) || installed < latestVersion;
            var downloadUrl = $"{Address}/downloads/{platform}/dravevio-{latestVersion}.msi";
            return (HttpStatusCode.OK, new JsonObject
            {
                ["IsUpdateAvailable"] = updateAvailable,
                ["IsLatest"] = !updateAvailable,
                ["LatestVersion"] = latestVersion.ToString(),
                ["UpdateDownloadUrl"] = updateAvailable ? downloadUrl : null,
                ["DownloadUrl"] = downloadUrl,
            });
        }
    }
}
