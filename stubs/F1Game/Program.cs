// Plain stand-in for the F1 game: it sends the UDP telemetry of a short time-trial session in the
// 2021 packet format, built from TellaVik.Packets. Simulated time runs faster than real time: each
// lap takes about a second to send.
using System;
using System.Net.Sockets;
using System.Threading;
using TellaVik.Packets;
using TellaVik.Utils;

namespace F1Game
{
    public static class Program
    {
        private const byte Player = 0;
        private const int StepsPerLap = 40;
        private const float TrackLength = 5891;
        private static uint frame;

        /// <summary>
        /// Arguments: host (127.0.0.1), port (20777), number of laps (3).
        /// </summary>
        public static void Main(string[] args)
        {
            var host = args.Length > 0 ? args[0] : "127.0.0.1";
            var port = args.Length > 1 ? int.Parse(args[1]) : 20777;
            var laps = args.Length > 2 ? int.Parse(args[2]) : 3;

            using var udp = new UdpClient();
            udp.Connect(host, port);
            void Send(byte[] datagram)
            {
                udp.Send(datagram, datagram.Length);
                Thread.Sleep(5);
            }

            // Session and participant data go out only once, before the laps, while the game
            // repeats session packets about twice a second and participants about every five
            // seconds, so a listener that starts after these two datagrams never receives them.
            Send(SessionPacket());
            Send(ParticipantsPacket("Test Driver", 8));

            uint lastLapMs = 0;
            for (int lap = 1; lap <= laps; lap++)
            {
                uint lapMs = (uint)(80000 + 700 * lap);
                for (int step = 0; step < StepsPerLap; step++)
                {
                    frame++;
                    float fraction = step / (float)StepsPerLap;
                    Send(LapDataPacket(lap, lastLapMs, lapMs, fraction));
                    Send(CarTelemetryPacket(fraction));
                    Send(MotionPacket(fraction));
                    Send(Bytes(new CarStatusDataPacket2021 { m_header = Header(PacketTypes.CarStatus), m_carStatusData = Cars(new CarStatusData2021 { m_tractionControl = 1, m_antiLockBrakes = 1, m_fuelInTank = 10 }) }));
                    Send(Bytes(new CarSetupPacket2021 { m_header = Header(PacketTypes.CarSetups), m_carSetups = Cars(new CarSetupData2021 { m_frontWing = 5, m_rearWing = 6, m_brakeBias = 56, m_fuelLoad = 10 }) }));
                    Thread.Sleep(10);
                }
                lastLapMs = lapMs;
                Console.WriteLine($"Lap {lap} sent: {TimeSpan.FromMilliseconds(lapMs):m\\:ss\\.fff}");
            }

            frame++;
            Send(LapDataPacket(laps + 1, lastLapMs, lastLapMs, 0));
            Send(EventPacket(EventCodes.SessionEnded));
            Console.WriteLine("Session ended");
        }

        private static byte[] Bytes<T>(T packet) where T : struct => PacketConversionUtils.StructToBytes(packet);

        private static T[] Cars<T>(T player)
        {
            var cars = new T[22];
            cars[Player] = player;
            return cars;
        }

        private static PacketHeader2021 Header(PacketTypes id) => new PacketHeader2021
        {
            m_packetFormat = 2021,
            m_gameMajorVersion = 1,
            m_gameMinorVersion = 16,
            m_packetVersion = 1,
            m_packetId = (byte)id,
            m_sessionUUID = 20211999,
            m_sessionTime = frame / 60f,
            m_frameIdentifier = frame,
            m_playerCarIndex = Player,
            m_secondaryPlayerCarIndex = 255,
        };

        private static byte[] SessionPacket() => Bytes(new SessionPacket2021
        {
            m_header = Header(PacketTypes.Session),
            m_weather = 0,
            m_trackTemperature = 33,
            m_airTemperature = 24,
            m_totalLaps = 3,
            m_trackLength = (ushort)TrackLength,
            m_sessionType = 12,                         // time trial
            m_trackId = 7,                              // Silverstone
            m_gearboxAssist = 1,
        });

        private static byte[] ParticipantsPacket(string name, byte teamId) => Bytes(new ParticipantsDataPacket2021
        {
            m_header = Header(PacketTypes.Participants),
            m_numActiveCars = 1,
            m_participants = Cars(new ParticipantData2021 { m_teamId = teamId, m_name = name.PadRight(48, '\0').ToCharArray() }),
        });

        private static byte[] LapDataPacket(int lap, uint lastLapMs, uint lapMs, float fraction) => Bytes(new LapDataPacket2021
        {
            m_header = Header(PacketTypes.LapData),
            m_lapData = Cars(new LapData2021
            {
                m_lastLapTimeInMS = lastLapMs,
                m_currentLapTimeInMS = (uint)(lapMs * fraction),
                m_sector1TimeInMS = fraction >= 1 / 3f ? (ushort)(lapMs * 0.32) : (ushort)0,
                m_sector2TimeInMS = fraction >= 2 / 3f ? (ushort)(lapMs * 0.35) : (ushort)0,
                m_lapDistance = TrackLength * fraction,
                m_totalDistance = TrackLength * (lap - 1 + fraction),
                m_currentLapNum = (byte)lap,
                m_sector = (byte)(fraction * 3),
                m_driverStatus = 1,                     // flying lap
                m_resultStatus = 2,                     // active
            }),
        });

        private static byte[] CarTelemetryPacket(float fraction) => Bytes(new CarTelemetryPacket2021
        {
            m_header = Header(PacketTypes.CarTelemetry),
            m_carTelemetryData = Cars(new CarTelemetryData2021
            {
                m_speed = (ushort)(200 + 100 * MathF.Sin(fraction * 12)),
                m_throttle = 0.8f,
                m_gear = 7,
                m_engineRPM = 11000,
            }),
            m_mfdPanelIndex = 255,
        });

        private static byte[] MotionPacket(float fraction) => Bytes(new MotionPacket2021
        {
            m_header = Header(PacketTypes.Motion),
            m_carMotionData = Cars(new CarMotionData2021
            {
                m_worldPositionX = 500 * MathF.Cos(fraction * 2 * MathF.PI),
                m_worldPositionZ = 500 * MathF.Sin(fraction * 2 * MathF.PI),
                m_yaw = fraction * 2 * MathF.PI,
            }),
        });

        private static byte[] EventPacket(string code)
        {
            var bytes = Bytes(new EventDataPacket2021 { m_header = Header(PacketTypes.Event), m_eventStringCode = code.ToCharArray() });
            Array.Resize(ref bytes, 36);                // header, code and the 8-byte details
            return bytes;
        }
    }
}
