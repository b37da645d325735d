/*
 * Drives the telemetry handler end to end by sending hand-built UDP datagrams over loopback and
 * checking what it passes on. F1Datagrams writes each packet at fixed byte offsets, with the
 * player car fixed at index 3. F1Rig binds a handler to a free port and joins it to a LapUploader
 * with the rig itself as the default endpoint. It records submitted laps and upload events in
 * concurrent queues, because they arrive on other threads. Each test sends a sequence, polls with
 * WaitFor until a count or status appears, then asserts on the recorded laps, the session and the
 * handler's properties.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TellaVik.ApiClient;
using TellaVik.Packets;
using TellaVik.Utils;
using Xunit;

namespace TellaVik.Tests
{
    /// <summary>
    /// Builds F1 2021 datagrams byte by byte at the spec's offsets, not from the library's structs.
    /// </summary>
    internal static class F1Datagrams
    {
        /// <summary>
        /// Index of the player's car. Byte 22 of every header carries it, and every per-car entry
        /// is written at the payload start plus this index times the entry size.
        /// </summary>
        public const byte Player = 3;

        /// <summary>
        /// Returns a zeroed buffer of the given size with only the common header filled in. The
        /// format goes into bytes 0 and 1 in BitConverter's byte order, the packet id into byte 5
        /// and the session uid 77 into bytes 6 to 13; callers then write payload bytes from offset
        /// 24 on.
        /// </summary>
        public static byte[] Packet(PacketTypes id, int size, ushort format = 2021)
        {
            var bytes = new byte[size];
            BitConverter.GetBytes(format).CopyTo(bytes, 0);
            bytes[2] = 1;                                   // game version 1.05
            bytes[3] = 5;
            bytes[5] = (byte)id;
            // The first test expects this uid back as the string "77".
            BitConverter.GetBytes(77UL).CopyTo(bytes, 6);   // session uid
            bytes[22] = Player;
            bytes[23] = 255;
            return bytes;
        }

        public static byte[] Session(sbyte trackId, byte gearboxAssist)
        {
            // Only the weather, temperatures, lap count, session type, track id and gearbox assist
            // byte are set; every other byte of the 625 stays zero.
            var bytes = Packet(PacketTypes.Session, 625);
            bytes[24] = 1;                                  // weather: light cloud
            bytes[25] = 30;                                 // track temperature
            bytes[26] = 22;                                 // air temperature
            bytes[27] = 5;                                  // total laps
            BitConverter.GetBytes((ushort)5891).CopyTo(bytes, 28);
            bytes[30] = 12;                                 // session type: time trial
            bytes[31] = (byte)trackId;
            bytes[618] = gearboxAssist;
            return bytes;
        }

        public static byte[] Participants(string name, byte teamId)
        {
            var bytes = Packet(PacketTypes.Participants, 1257);
            // Participant entries start at 25, one byte after the header, and are 56 bytes each,
            // so player 3 starts at 25 + 168 = 193. The team id sits 3 bytes in and the name 7
            // bytes in.
            int entry = 25 + Player * 56;
            bytes[entry + 3] = teamId;
            // The ASCII bytes are copied with no terminator; the zero bytes already in the buffer
            // follow them.
            Encoding.ASCII.GetBytes(name).CopyTo(bytes, entry + 7);
            return bytes;
        }

        public static byte[] LapData(byte lap, uint lastLapMs, uint currentLapMs, ushort sector1Ms, ushort sector2Ms, float lapDistance, byte invalid = 0, ushort format = 2021)
        {
            // Format 2022 makes the packet two bytes longer, 972 instead of 970, while the player
            // entry written below keeps the same layout.
            var bytes = Packet(PacketTypes.LapData, format == 2022 ? 972 : 970, format);
            // Lap entries are 43 bytes, so player 3 starts at 24 + 129 = 153. The two lap times go
            // at +0 and +4 as uint milliseconds, the sectors at +8 and +10 as ushort milliseconds,
            // and the distance at +12 as a float.
            int entry = 24 + Player * 43;
            BitConverter.GetBytes(lastLapMs).CopyTo(bytes, entry);
            BitConverter.GetBytes(currentLapMs).CopyTo(bytes, entry + 4);
            BitConverter.GetBytes(sector1Ms).CopyTo(bytes, entry + 8);
            BitConverter.GetBytes(sector2Ms).CopyTo(bytes, entry + 10);
            BitConverter.GetBytes(lapDistance).CopyTo(bytes, entry + 12);
            // The lap number goes at +25 and the invalid flag at +29; the flag is 0 unless a
            // caller passes another value.
            bytes[entry + 25] = lap;
            bytes[entry + 29] = invalid;
            bytes[entry + 35] = 1;                          // driver status: flying lap
            return bytes;
        }

        public static byte[] CarTelemetry(ushort speed)
        {
            var bytes = Packet(PacketTypes.CarTelemetry, 1347);
            // Car telemetry entries are 60 bytes with speed as the first field, so player 3's
            // speed lands at 24 + 180 = 204.
            BitConverter.GetBytes(speed).CopyTo(bytes, 24 + Player * 60);
            return bytes;
        }

        public static byte[] Event(string code, byte penaltyType = 0, byte infringement = 0, byte vehicle = 0)
        {
            var bytes = Packet(PacketTypes.Event, 36);
            // The event code goes in as ASCII at offset 24, and the penalty type, infringement and
            // vehicle index fill the next three bytes.
            Encoding.ASCII.GetBytes(code).CopyTo(bytes, 24);
            bytes[28] = penaltyType;
            bytes[29] = infringement;
            bytes[30] = vehicle;
            return bytes;
        }
    }

    /// <summary>
    /// The handler joined to a LapUploader as the client joins it, against an endpoint that keeps
    /// what it is sent; datagrams go to it over loopback UDP.
    /// </summary>
    internal sealed class F1Rig : IDisposable, IApiEndpoint<DravevioSession, DravevioLapTime>
    {
        public DravevioTelemetryHandler Handler { get; }
        public LapUploader Uploader { get; } = new LapUploader();
        /// <summary>
        /// SubmitLapAsync fills this queue only when the rig is its own endpoint; it stays empty
        /// when another endpoint is passed in.
        /// </summary>
        public ConcurrentQueue<(DravevioSession Session, DravevioLapTime Lap)> Submitted { get; } = new();
        /// <summary>
        /// Filled from OnLapUploaded whatever endpoint is used, so it counts completed uploads
        /// rather than submissions.
        /// </summary>
        public ConcurrentQueue<IDravevioLapTime> Uploaded { get; } = new();
        private readonly UdpClient sender = new UdpClient();
        private readonly int port;

        public F1Rig(IApiEndpoint<DravevioSession, DravevioLapTime> endpoint = null)
        {
            // FreeUdpPort releases the port before returning, which lets the handler bind it next.
            port = FreeUdpPort();
            Handler = new DravevioTelemetryHandler(port);
            // With no endpoint given, the rig itself receives the laps, so Submitted records them
            // without any network.
            Uploader.RegisterHandler(Handler, endpoint ?? this);
            Uploader.OnLapUploaded += (s, lap) => Uploaded.Enqueue(lap);
            // If binding fails, the assertion throws out of the constructor, so every constructed
            // rig has a started handler.
            Assert.True(Handler.StartHandler());
        }

        public static int FreeUdpPort()
        {
            // Binding to port 0 lets the OS choose a free port, and the using declaration closes
            // the probe when the method returns.
            using var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
        }

        public void Send(params byte[][] datagrams)
        {
            foreach (var datagram in datagrams)
            {
                sender.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, port));
                // Spaces the datagrams 15 ms apart; the tests rely on them being taken in the
                // order listed.
                Thread.Sleep(15);
            }
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Polls every 10 ms for at most 5 seconds of wall-clock time. The final assertion
            // evaluates the condition again, so a timeout fails the test instead of returning
            // quietly.
            var until = DateTime.Now.AddSeconds(5);
            while (!condition() && DateTime.Now < until)
            {
                Thread.Sleep(10);
            }
            Assert.True(condition());
        }

        public Task<IDravevioApiResponse> SubmitLapAsync(DravevioSession session, DravevioLapTime lap)
        {
            Submitted.Enqueue((session, lap));
            // Answers OK synchronously for every lap.
            return Task.FromResult<IDravevioApiResponse>(new NewDravevioApiResponse { StatusCode = HttpStatusCode.OK });
        }

        public void Dispose()
        {
            // Stops the handler first, which frees the listening port; the sender is only the
            // sending socket.
            Handler.StopHandler();
            sender.Dispose();
        }
    }

    public class DravevioTelemetryHandlerTests
    {
        [Fact]
        public void TwoLapSession_UploadsEachLapWithSectorsSamplesAndSession()
        {
            using var rig = new F1Rig();
            rig.Handler.SetPlatform("xbox");

            // Lap 1 closes when a datagram with lap 2 arrives. Its time comes from that datagram's
            // last-lap field, 90500 ms, and its sectors come from the last lap-1 frame, 30000 and
            // 31000 ms; lap 2 closes the same way on the lap-3 frame.
            rig.Send(F1Datagrams.Session(trackId: 7, gearboxAssist: 3),
                F1Datagrams.Participants("Lando", 8),
                F1Datagrams.LapData(1, 0, 1000, 0, 0, 10),
                F1Datagrams.CarTelemetry(250),
                F1Datagrams.LapData(1, 0, 88000, 30000, 31000, 5850),
                F1Datagrams.LapData(2, 90500, 100, 0, 0, 5),
                F1Datagrams.CarTelemetry(251),
                F1Datagrams.LapData(2, 90500, 87000, 29000, 30000, 5850),
                F1Datagrams.LapData(3, 89000, 100, 0, 0, 5));

            // Both laps must be submitted and both upload events raised before the first lap is
            // inspected; the queues keep arrival order.
            F1Rig.WaitFor(() => rig.Submitted.Count == 2 && rig.Uploaded.Count == 2);
            var (session, lap) = rig.Submitted.First();
            Assert.Equal(1, lap.lapNumber);
            Assert.Equal(90.5, lap.totalTime, 3);
            Assert.Equal(30.0, lap.sector1, 3);
            Assert.Equal(31.0, lap.sector2, 3);
            // Sector 3 is the remainder of the lap: 90.5 - 30.0 - 31.0 = 29.5 seconds.
            Assert.Equal(29.5, lap.sector3, 3);
            Assert.True(lap.validLap);
            Assert.Equal(7, lap.trackId);
            // This is the distance of the last lap-1 frame, not the 5 of the first lap-2 frame.
            Assert.Equal(5850, lap.distanceDriven, 1);
            // Only the sample sent while on lap 1 is attached here; the speed-251 sample belongs
            // to lap 2.
            var sample = Assert.Single(lap.data);
            Assert.Equal(PacketTypes.CarTelemetry, sample.packetType);
            Assert.Equal(1, sample.recordedOnLap);
            Assert.Equal((ushort)250, sample.data["m_speed"]);

            Assert.Equal("Lando", session.playerName);
            Assert.Equal(8, session.teamId);
            Assert.Equal("xbox", session.platform);
            Assert.Equal(2021, session.format);
            Assert.Equal(3, session.gearboxType);
            // Header bytes 2 and 3, which hold 1 and 5, come back joined with a dot.
            Assert.Equal("1.5", session.gameVersion);
            Assert.Equal("77", session.sessionUUID);
            Assert.Equal(2, rig.Submitted.Last().Lap.lapNumber);
            // The lap-3 frame carries 89000 ms as its last lap, so the handler's last lap is lap 2
            // at 89 seconds.
            Assert.Equal(89.0, rig.Handler.GetLastLap().totalTime, 3);

            // These names are looked up from the ids sent: track 7, session type 12, weather 1 and
            // team 8.
            Assert.Equal("Silverstone", rig.Handler.TrackName);
            Assert.Equal("Time Trial", rig.Handler.SessionType);
            Assert.Equal("Light cloud", rig.Handler.Weather);
            Assert.Equal("McLaren", rig.Handler.Car);
            Assert.Equal(22, rig.Handler.AirTempC);
            Assert.Equal(5, rig.Handler.TotalLaps);
            Assert.Equal(3, rig.Handler.CurrentLap);
            Assert.Equal(DriverStatus.FlyingLap, rig.Handler.DriverStatus);
            Assert.Equal(HandlerStatus.ReceivingData, rig.Handler.HandlerStatus);
        }

        [Fact]
        public void Events_FlashbackInvalidatesTheLap_PenaltiesOnThePlayerAreKept_SessionEndDropsTheLap()
        {
            using var rig = new F1Rig();
            // The flashback and both penalties arrive during lap 1, so they all bear on the lap
            // that the lap-2 frame closes.
            rig.Send(F1Datagrams.LapData(1, 0, 1000, 0, 0, 10),
                F1Datagrams.Event(EventCodes.FlashbackUsed),
                F1Datagrams.Event("PENA", penaltyType: 4, infringement: 7, vehicle: F1Datagrams.Player),
                F1Datagrams.Event("PENA", penaltyType: 5, infringement: 3, vehicle: 9),
                F1Datagrams.LapData(2, 91000, 100, 0, 0, 5));

            F1Rig.WaitFor(() => rig.Submitted.Count == 1);
            var lap = rig.Submitted.Single().Lap;
            Assert.False(lap.validLap);
            // Only the penalty on the player's vehicle index is kept, as a pair of penalty type
            // and infringement; the one on vehicle 9 is not.
            Assert.Equal(new[] { new KeyValuePair<int, int>(4, 7) }, lap.penalties);

            // Session end leaves the handler Running with its lap counter at 0, and neither the
            // open lap 2 nor this sample ever produces a submission.
            rig.Send(F1Datagrams.CarTelemetry(200), F1Datagrams.Event(EventCodes.SessionEnded));
            F1Rig.WaitFor(() => rig.Handler.HandlerStatus == HandlerStatus.Running && rig.Handler.CurrentLap == 0);
            // A lap-3 frame after session end brings the status back to ReceivingData. The single
            // submission asserted below shows it did not close lap 2.
            rig.Send(F1Datagrams.LapData(3, 90000, 100, 0, 0, 5));
            F1Rig.WaitFor(() => rig.Handler.CurrentLap == 3);
            Assert.Equal(HandlerStatus.ReceivingData, rig.Handler.HandlerStatus);
            Assert.Single(rig.Submitted);
        }

        [Fact]
        public void SessionStart_BeginsANewSessionAndDropsEarlierSamples()
        {
            using var rig = new F1Rig();
            // This is set before any datagram, and the last assertion shows it carries over into
            // the session begun by the start event.
            rig.Handler.SetInputType("wheel");
            rig.Send(F1Datagrams.Session(trackId: 11, gearboxAssist: 1), F1Datagrams.LapData(1, 0, 1000, 0, 0, 10));
            F1Rig.WaitFor(() => rig.Handler.CurrentLap == 1);
            // Kept so a reference comparison can show that the start event replaces the session
            // object.
            var firstSession = rig.Handler.GetSession();

            // The speed-100 sample comes before the session-start event and the speed-200 sample
            // after it; only the latter may appear in the submitted lap.
            rig.Send(F1Datagrams.CarTelemetry(100),
                F1Datagrams.Event(EventCodes.SessionStarted),
                F1Datagrams.LapData(1, 0, 1000, 0, 0, 10),
                F1Datagrams.CarTelemetry(200),
                F1Datagrams.LapData(2, 95000, 100, 0, 0, 5));

            F1Rig.WaitFor(() => rig.Submitted.Count == 1);
            var (session, lap) = rig.Submitted.Single();
            Assert.Equal((ushort)200, Assert.Single(lap.data).data["m_speed"]);
            Assert.NotSame(firstSession, rig.Handler.GetSession());
            // The new session has seen no session packet, so its track id is 0 rather than the 11
            // sent earlier.
            Assert.Equal(0, session.trackId);
            Assert.Equal("wheel", session.inputType);
        }

        [Fact]
        public void ShortDatagramsAndUnknownFormatsAreIgnored_F1_22LapDataIsRead()
        {
            using var rig = new F1Rig();
            rig.Send(F1Datagrams.LapData(1, 0, 1000, 0, 0, 10));
            F1Rig.WaitFor(() => rig.Handler.CurrentLap == 1);

            // Read as zeros, the cut entry would reset the lap count and the next lap would not close.
            var cutInPlayerEntry = F1Datagrams.LapData(7, 0, 100, 0, 0, 5).Take(24 + F1Datagrams.Player * 43 + 20).ToArray();
            // The cut datagram is 24 + 129 + 20 = 173 bytes long and ends before the lap number at
            // +25 of the player entry.
            var format2020 = F1Datagrams.LapData(2, 11111, 100, 0, 0, 5);
            // Format 2021 is 0x07E5, so replacing the low byte with 0xE4 gives 0x07E4. If this
            // packet were read, it would close lap 1 at 11.111 s.
            format2020[0] = 0xE4;   // 2020
            // Ten bytes cannot hold the 24-byte header. The last datagram, in format 2022, is the
            // only one that should close lap 1, at 90.0 s.
            rig.Send(cutInPlayerEntry, format2020, new byte[10], F1Datagrams.LapData(2, 90000, 100, 0, 0, 5, format: 2022));

            F1Rig.WaitFor(() => rig.Submitted.Count == 1);
            Assert.Equal(90.0, rig.Submitted.Single().Lap.totalTime, 3);
            // A lap count of 2 shows that the cut datagram's lap 7 was never taken.
            Assert.Equal(2, rig.Handler.CurrentLap);
        }

        [Fact]
        public void AsyncUDPClient_WithoutACallback_ListensOnItsPort()
        {
            // While the client listens, a second bind on the same port must fail, which proves it
            // bound without a receive callback.
            int port = F1Rig.FreeUdpPort();
            var client = new AsyncUDPClient(port);
            client.StartClient();
            try
            {
                // UdpClient(port) binds on all interfaces, so the conflict with the listening
                // client surfaces as a SocketException.
                Assert.Throws<SocketException>(() => new UdpClient(port));
            }
            finally
            {
                client.StopClient();
            }
        }

        [Fact]
        public void StartHandler_FailsWhenThePortIsTaken()
        {
            // Port 0 lets the OS choose, and keeping this socket open keeps that port busy for the
            // handler.
            using var taken = new UdpClient(0);
            var handler = new DravevioTelemetryHandler(((IPEndPoint)taken.Client.LocalEndPoint).Port);
            Assert.False(handler.StartHandler());
            // A failed start leaves the status at Initialized, and StopHandler still succeeds from
            // there, moving it to Stopped.
            Assert.Equal(HandlerStatus.Initialized, handler.HandlerStatus);
            Assert.True(handler.StopHandler());
            Assert.Equal(HandlerStatus.Stopped, handler.HandlerStatus);
        }
    }
}
