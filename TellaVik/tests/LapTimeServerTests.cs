/*
 * Runs the API clients and LapUploader against a local lap-time server that is started once for
 * the whole class. LapTimeServerFixture starts the server on a free port with a temp folder for
 * stored laps and one account, and points the clients at it through the DRAVEVIO_SERVER
 * environment variable. Tests log in for a token, send laps through F1Rig or the client's
 * endpoints, then read the stored JSON back from the folder. Retries are checked with short waits
 * and an endpoint that throws once, and the last tests cover update checks, an unreachable server
 * and header providers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DravevioServer;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TellaVik.ApiClient;
using TellaVik.Packets.AssettoCorsaCompetizione;
using TellaVik.Packets.iRacing;
using TellaVik.Utils;
using Xunit;

namespace TellaVik.Tests
{
    /// <summary>
    /// Returns whatever Token holds at the moment of the call, so a test can change the token
    /// between calls.
    /// </summary>
    internal sealed class TestTokenProvider : ITokenProvider
    {
        public string Token { get; set; }
        public event EventHandler TokenChanged;
        public string GetToken() => Token;
    }

    /// <summary>
    /// The lap-time server stand-in on a free loopback port, with DRAVEVIO_SERVER pointing the
    /// library's clients at it.
    /// </summary>
    public sealed class LapTimeServerFixture : IDisposable
    {
        public LapTimeServer Server { get; }

        public LapTimeServerFixture()
        {
            // Laps land in a fresh, randomly named folder under the temp path. The server reports
            // version 2.0.0, which the update-check test compares against.
            Server = new LapTimeServer($"http://127.0.0.1:{FreeTcpPort()}", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), "2.0.0",
                new[] { new Account("demo@example.com", "secret", "Demo Driver") });
            Server.Start();
            // Set after Start, so clients created from here on reach this server. The variable is
            // process-wide and shared by every test in the class.
            Environment.SetEnvironmentVariable("DRAVEVIO_SERVER", Server.Address);
        }

        /// <summary>
        /// Starting and stopping a listener on port 0 yields a port the OS just had free, which is
        /// released again before the server binds it.
        /// </summary>
        public static int FreeTcpPort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public JObject StoredLap(string game, int lapNumber)
        {
            // Stored file names end in _game_lapN.json, and Single fails the test unless exactly
            // one file matches. All tests in the class share this folder.
            var file = Directory.GetFiles(Server.LapFolder, $"*_{game}_lap{lapNumber}.json").Single();
            return JObject.Parse(File.ReadAllText(file));
        }

        public void Dispose()
        {
            // Cleared before the server stops; the folder and every stored lap are removed last.
            Environment.SetEnvironmentVariable("DRAVEVIO_SERVER", null);
            Server.Dispose();
            Directory.Delete(Server.LapFolder, true);
        }
    }

    public class LapTimeServerTests : IClassFixture<LapTimeServerFixture>
    {
        private readonly LapTimeServerFixture fixture;

        public LapTimeServerTests(LapTimeServerFixture fixture)
        {
            this.fixture = fixture;
        }

        private static async Task<TokenHeaderProvider> LogIn()
        {
            var response = await new DravevioLoginClient(new HttpClient()).LoginRequestAsync("demo@example.com", "secret");
            // The login response carries the token in Message, and TokenHeaderProvider wraps it in
            // the form the API client and validator take.
            return new TokenHeaderProvider(new TestTokenProvider { Token = response.Message });
        }

        [Fact]
        public async Task Login_GivesATokenThatValidates_WrongPasswordAndUnknownTokenAreRefused()
        {
            var login = new DravevioLoginClient(new HttpClient());
            var accepted = await login.LoginRequestAsync("demo@example.com", "secret");
            Assert.Equal(HttpStatusCode.OK, accepted.StatusCode);
            Assert.False(accepted.HasErrors());

            var refused = await login.LoginRequestAsync("demo@example.com", "wrong");
            // A wrong password gives 401 with the single error "Unauthorized", which counts as a
            // user error.
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Equal(new object[] { "Unauthorized" }, refused.Errors);
            Assert.True(refused.IsUserError());

            var tokens = new TestTokenProvider { Token = accepted.Message };
            // Validation yields a success flag with the account's display name, or false with an
            // empty string for a token the server never issued.
            Assert.Equal((true, "Demo Driver"), await new DravevioTokenValidator(new TokenHeaderProvider(tokens)).ValidateAsync(tokens.Token));
            tokens.Token = "unknown";
            Assert.Equal((false, ""), await new DravevioTokenValidator(new TokenHeaderProvider(tokens)).ValidateAsync(tokens.Token));
        }

        [Fact]
        public async Task LapUploader_UploadsAnF1LapToTheServer()
        {
            using var apiClient = new DravevioApiClient(await LogIn());
            // The rig sends to the real API client instead of recording laps itself, so Submitted
            // stays empty and Uploaded is the queue to wait on.
            using var rig = new F1Rig(apiClient);
            rig.Send(F1Datagrams.Session(trackId: 7, gearboxAssist: 2),
                F1Datagrams.LapData(1, 0, 1000, 0, 0, 10),
                F1Datagrams.CarTelemetry(280),
                F1Datagrams.LapData(2, 88123, 100, 0, 0, 5));

            F1Rig.WaitFor(() => rig.Uploaded.Count == 1);
            var stored = fixture.StoredLap("F1", 1);
            // The 88123 ms in the lap-2 frame's last-lap field is stored as 88.123 s, and the log
            // shows the same time as 1:28.123.
            Assert.Equal(88.123, (double)stored["lap"]["totalTime"], 3);
            Assert.Equal(280, (int)stored["lap"]["data"][0]["data"]["m_speed"]);
            Assert.Equal(7, (int)stored["session"]["trackId"]);
            // The stored user is the logged-in account's display name.
            Assert.Equal("Demo Driver", (string)stored["user"]);
            Assert.Contains(rig.Uploader.UploadLog, x => x.Contains("1:28.123 Lap uploaded for F1"));
        }

        [Fact]
        public void FailingUpload_IsRetriedThenGivenUp()
        {
            // The server refuses this token, so every submit comes back as a failure.
            using var apiClient = new DravevioApiClient(new TokenHeaderProvider(new TestTokenProvider { Token = "unknown" }));
            using var rig = new F1Rig(apiClient);
            // One-second waits and two retries keep the test short: two "retrying again" entries,
            // then the skip at 2/2.
            rig.Uploader.WaitSeconds = 1;
            rig.Uploader.MaxRetries = 2;
            rig.Send(F1Datagrams.LapData(1, 0, 1000, 0, 0, 10), F1Datagrams.LapData(2, 90000, 100, 0, 0, 5));

            // Reads the log under a lock on the list itself while the uploader may still be adding
            // to it.
            F1Rig.WaitFor(() => { lock (rig.Uploader.UploadLog) return rig.Uploader.UploadLog.Any(x => x.Contains("lap skipped")); });
            Assert.Equal(2, rig.Uploader.UploadLog.Count(x => x.Contains("retrying again")));
            Assert.Contains(rig.Uploader.UploadLog, x => x.Contains("2/2 retries - lap skipped"));
            Assert.Empty(rig.Uploaded);
        }

        private sealed class FailingOnceEndpoint : IApiEndpoint<DravevioSession, DravevioLapTime>
        {
            /// <summary>
            /// A public field so that Interlocked can update it; only the call that raises it to 1
            /// throws.
            /// </summary>
            public int Calls;

            public Task<IDravevioApiResponse> SubmitLapAsync(DravevioSession session, DravevioLapTime lap)
            {
                if (Interlocked.Increment(ref Calls) == 1)
                {
                    // Thrown synchronously, before any task exists, so the call itself fails
                    // rather than a returned task.
                    throw new IOException("disk full");
                }
                return Task.FromResult<IDravevioApiResponse>(new NewDravevioApiResponse { StatusCode = HttpStatusCode.OK });
            }
        }

        [Fact]
        public void ThrowingUpload_IsRetried()
        {
            var endpoint = new FailingOnceEndpoint();
            using var rig = new F1Rig(endpoint);
            rig.Uploader.WaitSeconds = 1;
            rig.Send(F1Datagrams.LapData(1, 0, 1000, 0, 0, 10), F1Datagrams.LapData(2, 90000, 100, 0, 0, 5));

            F1Rig.WaitFor(() => rig.Uploaded.Count == 1);
            Assert.Equal(2, endpoint.Calls);
            // The first failure logs 0/3 under the default limit, and the second call succeeds,
            // which leaves Calls at 2.
            Assert.Contains(rig.Uploader.UploadLog, x => x.Contains("0/3 retries - retrying again"));
        }

        [Fact]
        public async Task ParseJsonResponse_AnEmptyBodyIsAJsonFailure()
        {
            var empty = new HttpResponseMessage(HttpStatusCode.BadGateway) { Content = new StringContent("") };
            // An empty body cannot be read as JSON, and this failure surfaces as
            // JsonSerializationException even though the status is BadGateway.
            await Assert.ThrowsAsync<JsonSerializationException>(() => DravevioApiClient.ParseJsonResponse<NewDravevioApiResponse>(empty));
        }

        [Fact]
        public async Task AccAndIRacingSubmits_PostWhatTheServerStores()
        {
            using var apiClient = new DravevioApiClient(await LogIn());

            var accLap = new ACCLapPackage(new Dictionary<int, AssettoCorsaCompetizioneTelemetryFrame>
            {
                [10] = new AssettoCorsaCompetizioneTelemetryFrame { PacketId = 10, LapNumber = 4, Speed = 210, CurrentLapTime = 1000 },
                [11] = new AssettoCorsaCompetizioneTelemetryFrame { PacketId = 11, LapNumber = 4, Speed = 212, CurrentLapTime = 104321 },
            });
            var accSession = new ACCSession { TrackName = "monza", SessionType = AC_SESSION_TYPE.AC_HOTLAP };
            // The client implements several endpoint interfaces, and the cast selects the ACC
            // SubmitLapAsync.
            var accResponse = await ((IApiEndpoint<ACCSession, ACCLapPackage>)apiClient).SubmitLapAsync(accSession, accLap);
            Assert.Equal(HttpStatusCode.OK, accResponse.StatusCode);
            var acc = fixture.StoredLap("ACC", 4);
            // Telemetry is stored keyed by packet id, here "11", the frame with speed 212, while
            // lap number 4 sets the file name.
            Assert.Equal(212, (double)acc["telemetry"]["11"]["Speed"]);
            Assert.Equal("monza", (string)acc["session"]["TrackName"]);

            // The single frame's lap number 6 and last-lap time of 137.25 s become the stored lap
            // number and time.
            var iRacingLap = new IRacingLapPackage(new[] { new IRacingTelemetryFrame { LapNumber = 6, LastLapTime = TimeSpan.FromSeconds(137.25), Speed = 50 } });
            var iRacingResponse = await ((IApiEndpoint<IRacingSession, IRacingLapPackage>)apiClient).SubmitLapAsync(new IRacingSession(), iRacingLap);
            Assert.Equal(HttpStatusCode.OK, iRacingResponse.StatusCode);
            var iRacing = fixture.StoredLap("iRacing", 6);
            Assert.Equal(137.25, (double)iRacing["lap"]["Time"]);
            Assert.Equal("iRacing Motorsports Simulations", (string)iRacing["session"]["SimName"]);
            // Unset session and frame fields are stored as null rather than left out.
            Assert.Null(iRacing["session"]["TrackName"]);
            Assert.Null(iRacing["lap"]["Data"][0]["DRS"]);
            Assert.Equal(50, (double)iRacing["lap"]["Data"][0]["Speed"]);
        }

        [Fact]
        public async Task UpdateCheckAndHello_ReportTheServersAnswer_OrErrorsWhenItIsUnreachable()
        {
            using (var apiClient = new DravevioApiClient(await LogIn()))
            {
                // 1.4.2 is older than the server's 2.0.0, so an update is offered, with a download
                // path built from the platform and the version.
                var older = await apiClient.CheckForUpdateAsync("1.4.2", "windows");
                Assert.True(older.IsUpdateAvailable);
                Assert.Equal("2.0.0", older.LatestVersion);
                Assert.EndsWith("/windows/dravevio-2.0.0.msi", older.UpdateDownloadUrl);
                var newest = await apiClient.CheckForUpdateAsync("2.0.0", "windows");
                Assert.False(newest.IsUpdateAvailable);
                Assert.True(newest.IsLatest);
            }

            // Points at a port with no listener; clients created after this cannot connect.
            Environment.SetEnvironmentVariable("DRAVEVIO_SERVER", $"http://127.0.0.1:{LapTimeServerFixture.FreeTcpPort()}");
            try
            {
                using var unreachable = new DravevioApiClient(await LogIn());
                var update = await unreachable.CheckForUpdateAsync("1.0.0", "windows");
                Assert.False(update.IsUpdateAvailable);
                Assert.NotEmpty(update.Errors);
                var hello = await unreachable.GetInfoAsync();
                // An unreachable server comes back as status 500 with errors set, not as an
                // exception.
                Assert.Equal(HttpStatusCode.InternalServerError, hello._StatusCode);
                Assert.NotEmpty(hello.Errors);
            }
            finally
            {
                // Restored in finally so that later tests in the class still reach the fixture's
                // server.
                Environment.SetEnvironmentVariable("DRAVEVIO_SERVER", fixture.Server.Address);
            }
        }

        [Fact]
        public void HeaderProviders_HoldExactlyOneKey_NoneForABlankToken()
        {
            var tokens = new TestTokenProvider { Token = "first" };
            foreach (IAuthHeaderProvider provider in new IAuthHeaderProvider[] { new TokenHeaderProvider(tokens), new ApiKeyHeaderProvider(tokens) })
            {
                var headers = new HttpRequestMessage().Headers;
                tokens.Token = "first";
                // Adding twice must replace the value rather than append, so only "second" remains
                // under X-DRAVEVIO-API-KEY.
                provider.AddAuthenticationHeader(headers);
                tokens.Token = "second";
                provider.AddAuthenticationHeader(headers);
                Assert.Equal(new[] { "second" }, headers.GetValues("X-DRAVEVIO-API-KEY"));

                var blank = new HttpRequestMessage().Headers;
                // For both provider kinds, a whitespace-only token adds no header and leaves
                // CanAuthenticate false.
                tokens.Token = " ";
                provider.AddAuthenticationHeader(blank);
                Assert.False(blank.Contains("X-DRAVEVIO-API-KEY"));
                Assert.False(provider.CanAuthenticate);
            }
        }
    }
}
