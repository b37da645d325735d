/*
 * Checks the TellaVik utilities against real side effects instead of mocks. The tests write to and
 * read back from the per-user local application data folder, bind a real UDP port and read the
 * live log file. The dump and logger tests rebuild those folder paths by hand, so a change in
 * folder layout, file naming or log file prefix fails here first. The YAML test borrows its input
 * from IRacingTelemetryTests.SessionYaml. The other tests check fixed thresholds and mappings with
 * literal values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Numerics;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using TellaVik.ApiClient;
using TellaVik.Utils;
using Xunit;

namespace TellaVik.Tests
{
    public class LibraryUtilitiesTests
    {
        [Fact]
        public async Task DumpLapData_WritesTheLapUnderThePerSimPerDayFolder()
        {
            // trackId 7 and totalTime 83.5 are read back from the written JSON below to prove both
            // objects were dumped.
            var session = new DravevioSession("F1 dump test") { trackId = 7 };
            var lap = new DravevioLapTime { lapNumber = 4, totalTime = 83.5 };

            var response = await new DumpLapData<DravevioSession, DravevioLapTime>().SubmitLapAsync(session, lap);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "dravevio.io", "LapData", "F1 dump test");
            try
            {
                // The expected path is built from the lap's own Date rather than the clock, so a
                // minute rollover during the test cannot break it.
                var date = ((IDravevioLapTime)lap).Date;
                // Worked example: lap 4 with 83.5 seconds gives "#4" and 1 minute 23 seconds 500
                // milliseconds, so "01_23_500", after an HH_mm prefix, inside an MMddyy folder.
                var file = Path.Combine(folder, $"{date:MMddyy}", $"{date:HH_mm}_#4_01_23_500");
                var json = JObject.Parse(File.ReadAllText(file));
                Assert.Equal(7, (int)json["session"]["trackId"]);
                Assert.Equal(83.5, (double)json["lap"]["totalTime"]);
            }
            finally
            {
                // Deletes the whole session folder recursively so later runs start empty, even
                // when an assertion above fails.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void SessionClone_KeepsTheF1_22Fields()
        {
            // timeOfDay is cast to int to match the literal 780 in the expected tuple; one tuple
            // compare reports all four values on failure.
            var clone = new DravevioSession("F1") { gameMode = 5, ruleSet = 1, timeOfDay = 780, sessionLength = 3 }.Clone();
            Assert.Equal((5, 1, 780, 3), (clone.gameMode, clone.ruleSet, (int)clone.timeOfDay, clone.sessionLength));
        }

        [Fact]
        public void DravevioUDPClient_FreesItsPortWhenItStopsListening()
        {
            int port = F1Rig.FreeUdpPort();
            var client = new DravevioUDPClient(port);
            Assert.True(client.StartListening());
            Assert.True(client.IsListening);
            Assert.True(client.StopListening());

            // Binding a second socket to the same port throws SocketException if the old one still
            // holds it, so the test passes only if StopListening released the port.
            using var next = new UdpClient(new IPEndPoint(IPAddress.Any, port));
        }

        [Fact]
        public void YamlParser_ReadsNestedGroupsAndLists()
        {
            // The same session YAML used by IRacingTelemetryTests is reused here.
            var result = new YamlParser().Parse(IRacingTelemetryTests.SessionYaml);

            var weekend = (IDictionary<string, object>)result["WeekendInfo"];
            // Scalars come back as strings, not numbers: "163" and "0.660000" keep their source
            // text.
            Assert.Equal("163", weekend["TrackID"]);
            Assert.Equal("2:00 pm", ((IDictionary<string, object>)weekend["WeekendOptions"])["TimeOfDay"]);
            // Lists of mappings are expected as IList of IDictionary; index 2 is the third of the
            // three sectors.
            var sectors = (IList<IDictionary<string, object>>)((IDictionary<string, object>)result["SplitTimeInfo"])["Sectors"];
            Assert.Equal(3, sectors.Count);
            Assert.Equal("0.660000", sectors[2]["SectorStartPct"]);
            var drivers = (IList<IDictionary<string, object>>)((IDictionary<string, object>)result["DriverInfo"])["Drivers"];
            Assert.Equal("Porsche 911 GT3 Cup", Assert.Single(drivers)["CarScreenName"]);
        }

        [Fact]
        public void Logger_WritesItsMessagesToTheLogFile()
        {
            var message = $"logger test {Guid.NewGuid()}";
            DravevioLogger.Info(message);
            // Shutdown runs before reading, so the message is expected to be on disk once it
            // returns.
            DravevioLogger.Shutdown();

            var logs = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "dravevio.io", "Logs");
            // Picks the most recently written client log; Last throws if the folder holds none.
            var file = new DirectoryInfo(logs).GetFiles("dravevio_beta_client_*.log").OrderBy(x => x.LastWriteTimeUtc).Last();
            // FileShare.ReadWrite lets the file open even while another handle still has it open
            // for writing.
            using var reader = new StreamReader(new FileStream(file.FullName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            // The GUID makes the line unique, so Single fails on zero or repeated matches.
            Assert.Contains("[Info]", reader.ReadToEnd().Split('\n').Single(x => x.Contains(message)));
        }

        [Fact]
        public void Teleport_NeedsAJumpAndADistanceChangeOfThirtyEach()
        {
            // Distance 30 from the origin counts as a teleport and 29.9 does not, so the threshold
            // is inclusive at 30.
            Assert.True(TeleportationDetector.DidTeleport(new Vector3(30, 0, 0), Vector3.Zero));
            Assert.False(TeleportationDetector.DidTeleport(new Vector3(29.9f, 0, 0), Vector3.Zero));
            // With the two extra values, 130 against 100 differs by 30 and passes, while 110
            // against 100 differs by only 10 and fails, even though the distance is 40.
            Assert.True(TeleportationDetector.DidTeleport(new Vector3(40, 0, 0), Vector3.Zero, 130, 100));
            Assert.False(TeleportationDetector.DidTeleport(new Vector3(40, 0, 0), Vector3.Zero, 110, 100));
        }

        [Fact]
        public void GamePlatforms_CoerceKnownNumbersAndRejectOthers()
        {
            // 2u maps to Playstation, while an unknown number such as 7u yields null instead of
            // throwing.
            Assert.Equal(DravevioGamePlatform.Playstation, DravevioGamePlatforms.Coerce(2u));
            Assert.Null(DravevioGamePlatforms.Coerce(7u));
        }
    }
}
