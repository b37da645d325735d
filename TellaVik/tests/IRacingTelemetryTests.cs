/*
 * Checks the IRSdk path from a telemetry file on disk, through variable mapping, to session and
 * lap results, and also tests three handler helpers on their own. WriteTelemetryFile lays out a
 * header, the variable headers, the session YAML and one data row per frame. The first test opens
 * that file with IRSdkTelemetryFileAccess, maps each row to a frame through IRSdkFrameMapper and
 * feeds the frames in order to IRacingTelemetryHandler after giving it the session info. The
 * theories pin down new-lap detection and position stepping on hand-made frames, and the last test
 * parses the YAML with one key removed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using TellaVik.Packets;
using TellaVik.Packets.iRacing;
using TellaVik.Utils.IRSdk;
using Xunit;

namespace TellaVik.Tests
{
    public class IRacingTelemetryTests
    {
        /// <summary>
        /// Session info in the shape the handler reads: WeekendInfo, DriverInfo, SplitTimeInfo with
        /// three sector start fractions, and SessionInfo. The YAML nesting rests on the
        /// indentation, so it is part of the data.
        /// </summary>
        internal const string SessionYaml = @"---
WeekendInfo:
 TrackName: nurburgring gp
 TrackID: 163
 TrackLength: 6.93 km
 TrackDisplayName: Nürburgring
 TrackConfigName: Grand-Prix-Strecke
 TrackAirTemp: 25.30 C
 TrackSurfaceTemp: 31.50 C
 TrackWindDir: 1.00 rad
 TrackSkies: Partly Cloudy
 Category: Road
 SeriesID: 0
 SeasonID: 0
 SessionID: 0
 SubSessionID: 0
 LeagueID: 0
 Official: 0
 EventType: Test
 SimMode: full
 BuildVersion: 2024.03.12.01
 WeekendOptions:
  TimeOfDay: 2:00 pm
  IsFixedSetup: 0
  RelativeHumidity: 55 %
DriverInfo:
 DriverCarIdx: 0
 DriverUserID: 4242
 Drivers:
 - CarIdx: 0
   UserName: Max Tester
   CarID: 67
   CarScreenName: Porsche 911 GT3 Cup
   CarScreenNameShort: 911 Cup
   CarClassID: 0
   CarClassShortName: Cup
   TeamName: Max Tester
SplitTimeInfo:
 Sectors:
 - SectorNum: 0
   SectorStartPct: 0.000000
 - SectorNum: 1
   SectorStartPct: 0.330000
 - SectorNum: 2
   SectorStartPct: 0.660000
SessionInfo:
 Sessions:
 - SessionNum: 0
   SessionLaps: unlimited
   SessionTime: 3600.0000 sec
   SessionName: TESTING
   SessionType: Offline Testing
...
";

        /// <summary>
        /// This order fixes the order of the variable headers, each value's byte offset within a
        /// row and the order of values in every Row.
        /// </summary>
        private static readonly (string Name, IRSdkVarTypes Type)[] Variables =
        {
            ("SessionTick", IRSdkVarTypes.Int), ("SessionTime", IRSdkVarTypes.Double), ("Lap", IRSdkVarTypes.Int),
            ("LapDistPct", IRSdkVarTypes.Float), ("LapDist", IRSdkVarTypes.Float), ("Speed", IRSdkVarTypes.Float),
            ("YawNorth", IRSdkVarTypes.Float), ("VelocityX", IRSdkVarTypes.Float), ("VelocityY", IRSdkVarTypes.Float),
            ("PlayerTrackSurface", IRSdkVarTypes.Int), ("LapLastLapTime", IRSdkVarTypes.Float), ("LongAccel", IRSdkVarTypes.Float),
            ("RRshockDefl", IRSdkVarTypes.Float), ("BrakeABSactive", IRSdkVarTypes.Bool), ("dcABSToggle", IRSdkVarTypes.Bool),
        };

        /// <summary>
        /// Bytes per type are 8 for double, 1 for bool and 4 for everything else, so the 15
        /// variables give rows of 4 + 8 + 11 × 4 + 1 + 1 = 58 bytes.
        /// </summary>
        private static int SizeOf(IRSdkVarTypes type) => type == IRSdkVarTypes.Double ? 8 : type == IRSdkVarTypes.Bool ? 1 : 4;

        /// <summary>
        /// Writes a telemetry file in the irsdk disk layout: the 112-byte header, the 32-byte disk
        /// sub-header, 144-byte variable headers, the session YAML (ISO-8859-1, as iRacing writes it)
        /// and one row per record.
        /// </summary>
        private static string WriteTelemetryFile(string yaml, double[][] rows)
        {
            // Variable headers start at 144, after the 112-byte header and the 32-byte sub-header.
            // With 15 headers of 144 bytes each, the YAML starts at 144 + 2160 = 2304, and the
            // rows follow it directly.
            int varHeaderOffset = 144, sessionInfoOffset = varHeaderOffset + 144 * Variables.Length;
            var yamlBytes = Encoding.Latin1.GetBytes(yaml);
            int bufOffset = sessionInfoOffset + yamlBytes.Length;
            int bufLen = Variables.Sum(v => SizeOf(v.Type));

            using var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Fourteen ints in the header's field order: version, status, tick rate 60,
            // session-info update count, then the YAML length and offset, the variable count and
            // offset, one buffer of bufLen bytes, two padding ints, and the buffer's tick count
            // and offset.
            foreach (var value in new[] { 2, 1, 60, 1, yamlBytes.Length, sessionInfoOffset, Variables.Length, varHeaderOffset, 1, bufLen, 0, 0, rows.Length, bufOffset })
            {
                writer.Write(value);
            }
            // Pads the 56 bytes written so far out to 112.
            writer.Write(new byte[112 - stream.Position]);
            // The sub-header adds 8 + 8 + 8 + 4 + 4 = 32 bytes, and its last int is the record
            // count.
            writer.Write(0L);                                   // disk sub-header: start date, times, lap count
            writer.Write(0d);
            writer.Write(0d);
            writer.Write(2);
            writer.Write(rows.Length);                          // record count

            int offset = 0;
            foreach (var (name, type) in Variables)
            {
                // Each variable header is the type, the byte offset within a row, a count of 1 and
                // four unused bytes, followed by the name zero-padded over the 128 bytes that also
                // cover description and unit, for 16 + 128 = 144 bytes.
                writer.Write((int)type);
                writer.Write(offset);
                writer.Write(1);
                writer.Write(new byte[4]);
                writer.Write(Encoding.ASCII.GetBytes(name.PadRight(32 + 64 + 32, '\0')));
                offset += SizeOf(type);
            }
            writer.Write(yamlBytes);
            foreach (var row in rows)
            {
                // Zip pairs each row value with its variable's type, so a row must list its values
                // in Variables order; each double is narrowed to the declared type on write.
                foreach (var ((_, type), value) in Variables.Zip(row))
                {
                    if (type == IRSdkVarTypes.Double) writer.Write(value);
                    else if (type == IRSdkVarTypes.Float) writer.Write((float)value);
                    else if (type == IRSdkVarTypes.Bool) writer.Write(value != 0);
                    else writer.Write((int)value);
                }
            }

            // Each call writes a new temp file, which the caller deletes in its finally block.
            var path = Path.GetTempFileName();
            File.WriteAllBytes(path, stream.ToArray());
            return path;
        }

        /// <summary>
        /// SessionTime advances 4 s per row from 100, and LapDist is the fraction of 6930. Every
        /// other value is constant, such as YawNorth at π/2, the last-lap time 27.5, LongAccel 3.5
        /// and both bool flags set.
        /// </summary>
        private static double[] Row(int i, double lapDistPct, int lap) =>
            new[] { 1000 + i, 100 + 4.0 * i, lap, lapDistPct, lapDistPct * 6930, 50, Math.PI / 2, 50, 0, (int)IRSdkTrkLoc.OnTrack, 27.5, 3.5, 0.25, 1, 1 };

        [Fact]
        public void RecordedTelemetry_GivesTheSessionAndALapWithItsSectors()
        {
            // Lap 1 ends after 0.995, lap 2 runs from 0.005 through 0.995 and lap 3 starts at
            // 0.005; the lap argument below switches at rows 2 and 8 to match.
            double[] pcts = { 0.90, 0.995, 0.005, 0.20, 0.40, 0.60, 0.80, 0.995, 0.005, 0.10 };
            var path = WriteTelemetryFile(SessionYaml, pcts.Select((pct, i) => Row(i, pct, i < 2 ? 1 : i < 8 ? 2 : 3)).ToArray());
            try
            {
                var access = new IRSdkTelemetryFileAccess(path);
                // A single UpdateData call comes before any row is read.
                access.UpdateData();
                var mapper = new IRSdkFrameMapper<IRacingTelemetryFrame>();
                // The mapping is built once from the file's variable headers and reused for every
                // row.
                mapper.CreateMapping(access.VariableHeaders);

                var handler = new IRacingTelemetryHandler();
                // The session info is handed over before any frame is processed.
                handler.UpdateSessionStatus(access.SessionInfo);
                var builder = new IRacingLapPackageBuilder();
                int frames = 0;
                while (access.NextBuffer())
                {
                    // Each row gets a new frame; AccelXYZ[0] and RShockDefl are filled from
                    // LongAccel and RRshockDefl through the mapping.
                    var frame = mapper.MapTo(new IRacingTelemetryFrame(), access);
                    Assert.Equal(1000 + frames, frame.SessionTick);
                    Assert.True(frame.ABSActive);
                    Assert.True(frame.ABSToggle);
                    Assert.Equal(3.5f, frame.AccelXYZ[0]);
                    Assert.Equal(0.25f, frame.RShockDefl);
                    // One builder receives every frame, so a lap is assembled across many rows.
                    handler.ProcessLapData(builder, frame);
                    frames++;
                }

                Assert.Equal(pcts.Length, frames);
                var session = handler.GetSession();
                Assert.Equal("Nürburgring - Grand-Prix-Strecke", handler.TrackName);
                Assert.Equal(163, session.TrackId);
                Assert.Equal("Max Tester", handler.PlayerName);
                Assert.Equal("Porsche 911 GT3 Cup", handler.Car);
                Assert.Equal(25.3, handler.AirTempC, 3);
                Assert.Equal(31.5, session.TrackTempC, 3);
                Assert.Equal("E", handler.WindDirection);
                Assert.Equal("Partly Cloudy", handler.Weather);
                Assert.Equal(new[] { 0f, 0.33f, 0.66f }, session.SectorsStartPct);
                Assert.Equal(TimeSpan.FromHours(14), session.TimeOfDay);

                // Lap 2 is the only lap with both its start and its end in the rows.
                var lap = handler.LastLap;
                Assert.True(lap.ValidLap);
                Assert.Equal(2, lap.LapNumber);
                Assert.Equal(new[] { 1, 2, 3 }, lap.SectorTimes.Select(x => x.SectorNumber));
                // With rows 4 s apart, straight-line interpolation puts 0.33 at 114.6 s and 0.66
                // at 121.2 s, which are 6.6 s apart. It puts the line, between 0.995 at 128 s and
                // 0.005 at 132 s, at 130 s, which is 8.8 s after 121.2.
                Assert.Equal(new[] { 8.616, 6.6, 8.8 }, lap.SectorTimes.Select(x => Math.Round(x.Time.TotalSeconds, 3)));
                Assert.Equal(DriverStatus.FlyingLap, handler.DriverStatus);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(0.995, 0.004, true)]
        [InlineData(0.0, 0.005, true)]
        [InlineData(null, 0.004, true)]
        [InlineData(0.5, 0.004, false)]
        [InlineData(0.995, 0.02, false)]
        public void DetectStartNewLap_OnlyJustPastTheLineFromTheLapEnd(double? last, double current, bool expected)
        {
            // A null last frame means there is no previous frame, and the third case expects a new
            // lap then.
            var lastFrame = last == null ? null : new IRacingTelemetryFrame { LapDistPct = (float)last };
            // Per the cases, a new lap is seen only when the current fraction is just past zero
            // (0.004 or 0.005) and the previous one was at the lap's end (0.995 or 0.0). A current
            // value of 0.02 is already too far past the line, and a previous 0.5 is mid-lap.
            Assert.Equal(expected, new IRacingTelemetryHandler().DetectStartNewLap(new IRacingTelemetryFrame { LapDistPct = (float)current }, lastFrame));
        }

        [Theory]
        [InlineData(1, 1.0)]
        [InlineData(2, 2.0)]
        [InlineData(0, 1.0)]
        [InlineData(-3, 1.0)]
        [InlineData(11, 1.0)]
        public void CalcVehicleXYPosition_FallsBackToOneTickForOddTimeSteps(int ticks, double expectedX)
        {
            // At a velocity of 60 along X, one tick gives 1.0 and two ticks give 2.0, so the
            // expected values treat a tick as 1/60 s. Steps of zero, negative or 11 ticks all fall
            // back to one tick.
            var last = new IRacingTelemetryFrame { SessionTick = 500, PositionXY = new[] { 0d, 0d }, VelocityXYZ = new[] { 60f, 0f, 0f } };
            var current = new IRacingTelemetryFrame { SessionTick = 500 + ticks, VelocityXYZ = new[] { 60f, 0f, 0f } };
            var position = new IRacingTelemetryHandler().CalcVehicleXYPosition(current, last);
            Assert.Equal(expectedX, position[0], 6);
            Assert.Equal(0, position[1], 6);
        }

        [Fact]
        public void UpdateSessionStatus_StopsAtAMissingKeyAndKeepsWhatItRead()
        {
            var handler = new IRacingTelemetryHandler();
            // Without TrackWindDir the parse stops at that key. Values read before it keep their
            // values, while later ones such as Weather stay null.
            var sessionInfo = new TellaVik.Utils.YamlParser().Parse(SessionYaml.Replace(" TrackWindDir: 1.00 rad\n", ""));
            handler.UpdateSessionStatus(sessionInfo);
            Assert.Equal("Max Tester", handler.PlayerName);
            Assert.Equal(25.3, handler.AirTempC, 3);
            Assert.Null(handler.WindDirection);
            Assert.Null(handler.Weather);
        }
    }
}
