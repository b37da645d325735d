/*
 * Turns the F1 game's UDP telemetry into completed laps for the player's car. Each datagram goes
 * to DidReceivePacket, which checks the header's format and the datagram's size, then passes the
 * player's entry to UpdateSession, UpdateParticipant, UpdateLapData, OnEvent or AddSample
 * according to the packet id. Samples and penalties build up for the lap in progress until a
 * lap-data entry with a higher lap number closes that lap and raises OnLapCompleted with it. A
 * one-second timer, under the same lock as packet handling, sets the link back to offline after
 * five seconds without data. StartHandler starts the listener and the timer, and StopHandler stops
 * both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Timers;
using TellaVik.Handler;
using TellaVik.Packets;
using TellaVik.Utils;

namespace TellaVik
{
    /// <summary>
    /// Reads the F1 game's UDP telemetry (packet formats 2021 and 2022) and cuts the player's data
    /// into laps. Every datagram is read under one lock, since the UDP client can hand on the next
    /// datagram before the last one is processed.
    /// </summary>
    public class DravevioTelemetryHandler : TelemetryHandlerBase, IDravevioTelemetryHandler<DravevioSession, DravevioLapTime>
    {
        /// <summary>
        /// Bytes before the first car entry of every packet; this is the minimum datagram length
        /// and the default offset of each car array.
        /// </summary>
        private const int HeaderSize = 24;
        /// <summary>
        /// Entries per car array; a player index of 22 or more is never read.
        /// </summary>
        private const int CarCount = 22;
        /// <summary>
        /// Minimum length at which an event datagram is passed to GetPenaltyEventDetails; shorter
        /// ones never add a penalty.
        /// </summary>
        private const int EventPacketSize = 36;
        /// <summary>
        /// With the one-second timer, offline is reported between five and about six seconds after
        /// the last datagram.
        /// </summary>
        private static readonly TimeSpan DataTimeout = TimeSpan.FromSeconds(5);

        #region Callbacks

        public DidChangeDataLinkStatus OnDataLinkStatusChanged;
        public DidReceivePlayerName OnPlayerNameReceived;
        public DidReceiveSessionTypeCallback OnSessionTypeReceived;
        public DidReceiveTrackId OnTrackIdReceived;
        public DidReceiveWeatherCallback OnWeatherReceived;
        public DidStartListeningForDataDelegate OnStartListening;
        public DidStopListeningForDataDelegate OnStopListening;
        public DidSubmitLapTime OnLapTimeSubmitted;
        public DriverStatusDidChange OnDriverStatusChanged;

        public event EventHandler<LapCompletedEventArgs<DravevioSession, DravevioLapTime>> OnLapCompleted;

        #endregion

        /// <summary>
        /// Shared by DidReceivePacket and DataTimeoutTimer_Elapsed, so LastPacketAt and
        /// HandlerStatus change under one lock whichever thread runs them.
        /// </summary>
        private readonly object _lock = new object();
        private AsyncUDPClient UdpClient { get; }
        private Timer DataTimeoutTimer { get; }
        /// <summary>
        /// DateTime.MinValue until the first datagram; the timer still does nothing then, because
        /// it only acts while the status is ReceivingData.
        /// </summary>
        private DateTime LastPacketAt { get; set; }

        /// <summary>
        /// Replaced, not cleared, when a session starts; only inputType and platform carry over.
        /// </summary>
        private DravevioSession Session { get; set; } = new DravevioSession("F1");
        /// <summary>
        /// Null until the first lap completes.
        /// </summary>
        private DravevioLapTime LastLap { get; set; }

        // The lap in progress: the player's last lap data entry, its samples and penalties
        private LapData2021 CurrentLapData { get; set; }
        /// <summary>
        /// Sticky for the lap: once a lap-data flag or a flashback sets it, it stays true until
        /// DropLapInProgress.
        /// </summary>
        private bool CurrentLapInvalid { get; set; }
        /// <summary>
        /// Filled by AddSample and OnEvent for the lap in progress only.
        /// </summary>
        private List<DravevioDataPacket> Samples { get; set; } = new List<DravevioDataPacket>();
        private List<KeyValuePair<int, int>> Penalties { get; set; } = new List<KeyValuePair<int, int>>();
        /// <summary>
        /// Never reset, so a lap carries the latest setup received, even one from an earlier lap or
        /// session, or null if none has come.
        /// </summary>
        private CarSetupData2021? CarSetup { get; set; }

        #region Observed Properties

        public string ServiceName { get; } = "F1";

        private HandlerStatus _handlerStatus;
        /// <summary>
        /// Goes from Initialized to Running on start, to ReceivingData on data, back to Running on
        /// a timeout or a session end, and to Stopped.
        /// </summary>
        public HandlerStatus HandlerStatus
        {
            get => _handlerStatus;
            private set => SetProperty(ref _handlerStatus, value);
        }

        private string _sessionType;
        public string SessionType
        {
            get => _sessionType;
            private set => SetProperty(ref _sessionType, value);
        }

        private string _playerName;
        public string PlayerName
        {
            get => _playerName;
            private set
            {
                // OnPlayerNameReceived fires only when SetProperty returns true, so a repeated
                // name is not reported again.
                if (SetProperty(ref _playerName, value))
                {
                    OnPlayerNameReceived?.Invoke(_playerName);
                }
            }
        }

        private string _trackName;
        public string TrackName
        {
            get => _trackName;
            private set => SetProperty(ref _trackName, value);
        }

        private string _car;
        public string Car
        {
            get => _car;
            private set => SetProperty(ref _car, value);
        }

        private int _currentLap;
        public int CurrentLap
        {
            get => _currentLap;
            private set => SetProperty(ref _currentLap, value);
        }

        private int _totalLaps;
        public int TotalLaps
        {
            get => _totalLaps;
            private set => SetProperty(ref _totalLaps, value);
        }

        private DriverStatus _driverStatus;
        public DriverStatus DriverStatus
        {
            get => _driverStatus;
            private set
            {
                // Written before the change test, so a Session replaced at session start still
                // gets the current value even when the property itself is unchanged.
                Session.driverStatus = value;
                if (SetProperty(ref _driverStatus, value))
                {
                    DravevioLogger.Info($"Driver status changed to {value}");
                    OnDriverStatusChanged?.Invoke(value);
                }
            }
        }

        private double _airTempC;
        public double AirTempC
        {
            get => _airTempC;
            private set => SetProperty(ref _airTempC, value);
        }

        private double _trackTempC;
        public double TrackTempC
        {
            get => _trackTempC;
            private set => SetProperty(ref _trackTempC, value);
        }

        /// <summary>
        /// Wind direction is not read from this telemetry; the interface gets this fixed text.
        /// </summary>
        string IDravevioTelemetryHandler.WindDirection => "Not supported";

        private string _weather;
        public string Weather
        {
            get => _weather;
            private set => SetProperty(ref _weather, value);
        }

        /// <summary>
        /// Gets an entry when the UDP port cannot be listened on; the interface exposes it
        /// read-only.
        /// </summary>
        private List<object> Errors { get; } = new List<object>();
        IEnumerable<object> IDravevioTelemetryHandler.Errors => Errors;

        #endregion

        public DravevioTelemetryHandler(int port)
        {
            // The UDP client calls DidReceivePacket for each datagram; the timer is created here
            // but starts only in StartHandler.
            UdpClient = new AsyncUDPClient(port, DidReceivePacket);
            DataTimeoutTimer = new Timer(1000) { AutoReset = true };
            DataTimeoutTimer.Elapsed += DataTimeoutTimer_Elapsed;
            HandlerStatus = HandlerStatus.Initialized;
            // Set through the property so Session.driverStatus becomes Unknown as well.
            DriverStatus = DriverStatus.Unknown;
        }

        #region IDravevioTelemetryHandler

        public bool StartHandler()
        {
            // Already listening: returns true without restarting the timer or raising
            // OnStartListening again.
            if (UdpClient.isListening)
            {
                return true;
            }

            UdpClient.StartClient();
            // Failure is read from isListening after StartClient; HandlerStatus then keeps its
            // previous value and the timer stays off.
            if (!UdpClient.isListening)
            {
                DravevioLogger.Error("F1 telemetry handler could not listen for UDP data");
                Errors.Add("Could not listen for UDP data - the port is in use");
                return false;
            }

            DataTimeoutTimer.Start();
            HandlerStatus = HandlerStatus.Running;
            OnStartListening?.Invoke();
            DravevioLogger.Info("F1 telemetry handler started");
            return true;
        }

        public bool StopHandler(bool force = false)
        {
            // Always returns true and sets Stopped, whether or not the client was listening;
            // DidReceivePacket moves the status only from Running, so later datagrams leave
            // Stopped as it is.
            UdpClient.StopClient();
            DataTimeoutTimer.Stop();
            HandlerStatus = HandlerStatus.Stopped;
            OnStopListening?.Invoke();
            DravevioLogger.Info("F1 telemetry handler stopped");
            return true;
        }

        /// <summary>
        /// Kept across SessionStarted, which copies inputType and platform into the new Session.
        /// </summary>
        public void SetInputType(string inputType)
        {
            Session.inputType = inputType;
        }

        public void SetPlatform(string platform)
        {
            Session.platform = platform;
        }

        public DravevioSession GetSession() => Session;

        public DravevioLapTime GetLastLap() => LastLap;

        #endregion

        #region Packets

        private void DidReceivePacket(byte[] bytes)
        {
            // Shorter than the header, so nothing can be read and the datagram is dropped.
            if (bytes.Length < HeaderSize)
            {
                return;
            }

            // The sparse header is read first so that unknown formats are rejected before the full
            // header is marshaled.
            var sparseHeader = bytes.ByteArrayToStructure<SparseHeader>();
            if (sparseHeader.m_packetFormat != 2021 && sparseHeader.m_packetFormat != 2022)
            {
                DravevioLogger.Debug($"Ignored packet of unknown format {sparseHeader.m_packetFormat}");
                return;
            }

            lock (_lock)
            {
                LastPacketAt = DateTime.Now;
                // The first datagram after a start or a timeout turns the link online; later ones
                // leave the status alone.
                if (HandlerStatus == HandlerStatus.Running)
                {
                    HandlerStatus = HandlerStatus.ReceivingData;
                    OnDataLinkStatusChanged?.Invoke(UDPConnectivityStatus.Online);
                }

                var header = bytes.ByteArrayToStructure<PacketHeader2021>();
                // Every car array below is indexed by this player index.
                int player = header.m_playerCarIndex;
                bool is2022 = sparseHeader.m_packetFormat == 2022;

                // Packet ids not listed here are ignored, though their datagrams still refresh
                // LastPacketAt.
                switch ((PacketTypes)sparseHeader.m_packetId)
                {
                    case PacketTypes.Session:
                        // A session datagram has to reach at least the start of m_gameMode; Read
                        // zero-fills anything past its end.
                        if (bytes.Length >= Marshal.OffsetOf<SessionPacket2021>(nameof(SessionPacket2021.m_gameMode)).ToInt32())
                        {
                            UpdateSession(Read<SessionPacket2021>(bytes));
                        }
                        break;
                    case PacketTypes.Participants:
                        // The participant array starts one byte after the header, so its offset is
                        // 25, not 24.
                        if (HoldsEntry<ParticipantData2021>(bytes, player, HeaderSize + 1))
                        {
                            UpdateParticipant(Read<ParticipantsDataPacket2021>(bytes).m_participants[player]);
                        }
                        break;
                    case PacketTypes.LapData:
                        if (HoldsEntry<LapData2021>(bytes, player))
                        {
                            // Both formats yield a LapData2021 entry under the same length check;
                            // only the packet struct differs.
                            UpdateLapData(is2022 ? Read<LapDataPacket2022>(bytes).m_lapData[player] : Read<LapDataPacket2021>(bytes).m_lapData[player]);
                        }
                        break;
                    case PacketTypes.Event:
                        // OnEvent makes its own length checks.
                        OnEvent(header, bytes);
                        break;
                    case PacketTypes.Motion:
                        if (HoldsEntry<CarMotionData2021>(bytes, player))
                        {
                            // Motion, telemetry, status, setup and damage entries only become
                            // samples; AddSample decides whether a lap is in progress.
                            AddSample(header, Read<MotionPacket2021>(bytes).m_carMotionData[player]);
                        }
                        break;
                    case PacketTypes.CarTelemetry:
                        if (HoldsEntry<CarTelemetryData2021>(bytes, player))
                        {
                            AddSample(header, Read<CarTelemetryPacket2021>(bytes).m_carTelemetryData[player]);
                        }
                        break;
                    case PacketTypes.CarStatus:
                        if (HoldsEntry<CarStatusData2021>(bytes, player))
                        {
                            var status = Read<CarStatusDataPacket2021>(bytes).m_carStatusData[player];
                            // The assist states are copied into Session on every status datagram,
                            // so a completed lap takes the last values seen.
                            Session.tractionControlStatus = status.m_tractionControl;
                            Session.antiLockBrakesStatus = status.m_antiLockBrakes;
                            AddSample(header, status);
                        }
                        break;
                    case PacketTypes.CarSetups:
                        if (HoldsEntry<CarSetupData2021>(bytes, player))
                        {
                            var setup = Read<CarSetupPacket2021>(bytes).m_carSetups[player];
                            CarSetup = setup;
                            AddSample(header, setup);
                        }
                        break;
                    case PacketTypes.CarDamage:
                        // Damage entries differ between the formats, so both the struct and its
                        // size check follow is2022.
                        if (is2022 && HoldsEntry<CarDamageData2022>(bytes, player))
                        {
                            AddSample(header, Read<CarDamagePacket2022>(bytes).m_carDamageData[player]);
                        }
                        else if (!is2022 && HoldsEntry<CarDamageData2021>(bytes, player))
                        {
                            AddSample(header, Read<CarDamagePacket2021>(bytes).m_carDamageData[player]);
                        }
                        break;
                }
            }
        }

        private void UpdateSession(SessionPacket2021 packet)
        {
            // Header fields are copied on every session datagram; session type, track and weather
            // below are updated only when their values differ.
            var header = packet.m_header;
            Session.playerCarIndex = header.m_playerCarIndex;
            Session.format = header.m_packetFormat;
            Session.sessionUUID = header.m_sessionUUID.ToString();
            Session.gameVersion = $"{header.m_gameMajorVersion}.{header.m_gameMinorVersion}";
            Session.trackLength = packet.m_trackLength;
            Session.era = packet.m_formula;
            Session.gameMode = packet.m_gameMode;
            Session.ruleSet = packet.m_ruleSet;
            Session.timeOfDay = packet.m_timeOfDay;
            Session.sessionLength = packet.m_sessionLength;
            Session.steeringAssistUsed = packet.m_steeringAssist;
            Session.brakingAssistUsed = packet.m_brakingAssist;
            Session.gearboxType = packet.m_gearboxAssist;
            Session.dynamicRacingLineAssist = packet.m_dynamicRacingLine;
            Session.dynamicRacingLineType = packet.m_dynamicRacingLineType;
            Session.ersAssist = packet.m_ERSAssist;
            Session.drsAssist = packet.m_DRSAssist;

            // The null test forces the name and the callback on the first datagram after a reset,
            // even if Session already holds the same number.
            if (SessionType == null || Session.sessionType != packet.m_sessionType)
            {
                Session.sessionType = packet.m_sessionType;
                SessionType = GetSessionTypeName(packet.m_sessionType, header.m_packetFormat);
                OnSessionTypeReceived?.Invoke(packet.m_sessionType, header.m_packetFormat);
            }

            if (TrackName == null || Session.trackId != packet.m_trackId)
            {
                Session.trackId = packet.m_trackId;
                // Track id 7 gives "Silverstone"; 40 or a negative id gives "Unknown".
                TrackName = packet.m_trackId >= 0 && packet.m_trackId < TrackNames.Length ? TrackNames[packet.m_trackId] : "Unknown";
                OnTrackIdReceived?.Invoke(packet.m_trackId);
            }

            if (Weather == null || Session.weather != packet.m_weather)
            {
                Session.weather = packet.m_weather;
                // Weather 4 gives "Heavy rain"; 6 or more gives "Unknown".
                Weather = packet.m_weather < WeatherNames.Length ? WeatherNames[packet.m_weather] : "Unknown";
                OnWeatherReceived?.Invoke(packet.m_weather);
            }

            // Set on every session datagram, with no change test in this method.
            AirTempC = packet.m_airTemperature;
            TrackTempC = packet.m_trackTemperature;
            TotalLaps = packet.m_totalLaps;
        }

        private void UpdateParticipant(ParticipantData2021 participant)
        {
            // The name is a fixed char array and is cut at its first NUL, so trailing padding
            // never reaches PlayerName.
            Session.playerName = new string(participant.m_name.TakeWhile(x => x != '\0').ToArray());
            Session.teamId = participant.m_teamId;
            PlayerName = Session.playerName;
            // Team id 2 gives "Red Bull Racing"; 12 gives "Team 12".
            Car = participant.m_teamId < TeamNames.Length ? TeamNames[participant.m_teamId] : $"Team {participant.m_teamId}";
        }

        /// <summary>
        /// The lap just finished is built when the lap number goes up: its sector times and
        /// distance come from its last entry, its lap time from the new entry's last lap time.
        /// </summary>
        private void UpdateLapData(LapData2021 lapData)
        {
            // CurrentLap > 0 keeps the first entry after a start or a session reset from closing a
            // lap whose start was never seen. Example: with CurrentLap 3, a new entry on lap 4
            // with a last lap of 92345 ms and sectors of 30120 and 31005 ms gives 92.345, 30.12
            // and 31.005 s, and sector 3 = 31.22 s.
            if (CurrentLap > 0 && lapData.m_currentLapNum > CurrentLap)
            {
                var totalTime = lapData.m_lastLapTimeInMS / 1000.0;
                var sector1 = CurrentLapData.m_sector1TimeInMS / 1000.0;
                var sector2 = CurrentLapData.m_sector2TimeInMS / 1000.0;
                var lap = new DravevioLapTime
                {
                    lapNumber = CurrentLap,
                    totalTime = totalTime,
                    sector1 = sector1,
                    sector2 = sector2,
                    sector3 = totalTime - sector1 - sector2,
                    validLap = !CurrentLapInvalid,
                    trackId = Session.trackId,
                    distanceDriven = CurrentLapData.m_lapDistance,
                    carSetup = CarSetup,
                    tractionControl = Session.tractionControlStatus,
                    antiLockBrakes = Session.antiLockBrakesStatus,
                    data = Samples,
                    penalties = Penalties,
                };
                // Runs after the lap is built: because it swaps in fresh lists rather than
                // clearing them, lap.data and lap.penalties keep this lap's entries and the next
                // lap starts empty.
                DropLapInProgress();
                LastLap = lap;
                DravevioLogger.Info($"Lap {lap.lapNumber} completed in {lap.totalTime:0.000}s");
                // Subscribers get Session.Clone() rather than the Session field, which a later
                // SessionStarted replaces.
                OnLapCompleted?.Invoke(this, new LapCompletedEventArgs<DravevioSession, DravevioLapTime>(Session.Clone(), lap));
                OnLapTimeSubmitted?.Invoke();
            }
            else if (lapData.m_currentLapNum != CurrentLap)
            {
                // Any other change of lap number, such as going back or the first entry after a
                // start, discards the lap in progress without emitting it.
                DropLapInProgress();
            }

            CurrentLap = lapData.m_currentLapNum;
            CurrentLapData = lapData;
            // OR-ed in after the drop, so the new entry's flag marks the new lap, and a valid
            // entry never clears an earlier invalid one.
            CurrentLapInvalid |= lapData.m_currentLapInvalid == 1;
            // Set last, so AddSample calls on later datagrams see this entry's status.
            DriverStatus = (DriverStatus)lapData.m_driverStatus;
        }

        private void OnEvent(PacketHeader2021 header, byte[] bytes)
        {
            // The four-character event code has to lie past the header before the packet is read.
            if (bytes.Length < HeaderSize + 4)
            {
                return;
            }

            var packet = Read<EventDataPacket2021>(bytes);
            switch (new string(packet.m_eventStringCode))
            {
                case EventCodes.SessionStarted:
                    DravevioLogger.Info("Session started");
                    // inputType and platform come from SetInputType and SetPlatform, not from
                    // telemetry, so they move into the new session.
                    Session = new DravevioSession("F1") { inputType = Session.inputType, platform = Session.platform };
                    // Nulling these makes the next session datagram set them again and fire their
                    // callbacks.
                    SessionType = TrackName = Weather = null;
                    CurrentLap = 0;
                    DriverStatus = DriverStatus.Unknown;
                    DropLapInProgress();
                    break;
                case EventCodes.SessionEnded:
                    DravevioLogger.Info("Session ended");
                    // With CurrentLap at 0, the next lap-data entry only starts tracking, and
                    // AddSample keeps nothing until then.
                    CurrentLap = 0;
                    DropLapInProgress();
                    // Reports offline at once instead of waiting for the timeout.
                    StopReceiving();
                    break;
                case EventCodes.FlashbackUsed:
                    // Marks the whole lap in progress invalid until it is closed or dropped.
                    CurrentLapInvalid = true;
                    break;
                default:
                    // A short event gives null, and a null penalty compares unequal to the player
                    // index, so no penalty is added.
                    var penalty = bytes.Length >= EventPacketSize ? packet.GetPenaltyEventDetails(bytes) : null;
                    if (penalty?.VehicleIdx == header.m_playerCarIndex)
                    {
                        Penalties.Add(new KeyValuePair<int, int>(penalty.Value.PenaltyType, penalty.Value.InfringementType));
                    }
                    break;
            }
        }

        /// <summary>
        /// Keeps one of the player's entries as a sample of the lap in progress, while on a lap.
        /// </summary>
        private void AddSample<TEntry>(PacketHeader2021 header, TEntry entry)
        {
            // Nothing is kept before a lap number is known, while in the garage, or while the
            // status is unknown.
            if (CurrentLap == 0 || DriverStatus == DriverStatus.InGarage || DriverStatus == DriverStatus.Unknown)
            {
                return;
            }

            // The entry's public fields become a name-to-value map by reflection, so any packet
            // struct fits; array fields go in as their array objects.
            var data = typeof(TEntry).GetFields().ToDictionary(field => field.Name, field => field.GetValue(entry));
            // Time and distance come from the last lap-data entry, not from this packet; with
            // m_currentLapTimeInMS at 45500 the sample time is 45.5.
            Samples.Add(new DravevioDataPacket(CurrentLap, header.m_frameIdentifier, (PacketTypes)header.m_packetId,
                CurrentLapData.m_currentLapTimeInMS / 1000f, CurrentLapData.m_lapDistance, data));
        }

        private void DropLapInProgress()
        {
            Samples = new List<DravevioDataPacket>();
            Penalties = new List<KeyValuePair<int, int>>();
            CurrentLapInvalid = false;
        }

        private void StopReceiving()
        {
            if (HandlerStatus == HandlerStatus.ReceivingData)
            {
                HandlerStatus = HandlerStatus.Running;
                OnDataLinkStatusChanged?.Invoke(UDPConnectivityStatus.Offline);
            }
        }

        private void DataTimeoutTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            lock (_lock)
            {
                // Example: last datagram at 12.0 s and a tick at 17.5 s gives 5.5 s, which exceeds
                // 5, so offline is reported; a tick at 16.9 s does nothing.
                if (DateTime.Now - LastPacketAt > DataTimeout)
                {
                    StopReceiving();
                }
            }
        }

        /// <summary>
        /// Marshals the datagram into T. A datagram shorter than T (the 2021 session packet, for
        /// one) is zero-filled to T's size first, so nothing past its end is read.
        /// </summary>
        private static T Read<T>(byte[] bytes) where T : struct
        {
            // Array.Resize gives the local parameter a new, longer array; the caller's array keeps
            // its length.
            var size = Marshal.SizeOf<T>();
            if (bytes.Length < size)
            {
                Array.Resize(ref bytes, size);
            }
            return bytes.ByteArrayToStructure<T>();
        }

        /// <summary>
        /// Whether the datagram holds the whole entry of car <paramref name="index"/> in an array of
        /// TEntry that starts at <paramref name="offset"/>.
        /// </summary>
        private static bool HoldsEntry<TEntry>(byte[] bytes, int index, int offset = HeaderSize)
        {
            // Car 3 at the default offset needs 24 bytes plus four entries; any index of 22 or
            // more fails however long the datagram is.
            return index < CarCount && bytes.Length >= offset + (index + 1) * Marshal.SizeOf<TEntry>();
        }

        #endregion

        #region Names

        /// <summary>
        /// Indexed by the game's track id, so the order here decides every name; ids past the end
        /// read as "Unknown".
        /// </summary>
        private static readonly string[] TrackNames =
        {
            "Melbourne", "Paul Ricard", "Shanghai", "Sakhir (Bahrain)", "Catalunya", "Monaco", "Montreal",
            "Silverstone", "Hockenheim", "Hungaroring", "Spa", "Monza", "Singapore", "Suzuka", "Abu Dhabi",
            "Texas", "Brazil", "Austria", "Sochi", "Mexico", "Baku (Azerbaijan)", "Sakhir Short",
            "Silverstone Short", "Texas Short", "Suzuka Short", "Hanoi", "Zandvoort", "Imola", "Portimão",
            "Jeddah", "Miami"
        };

        private static readonly string[] WeatherNames = { "Clear", "Light cloud", "Overcast", "Light rain", "Heavy rain", "Storm" };

        private static readonly string[] TeamNames =
        {
            "Mercedes", "Ferrari", "Red Bull Racing", "Williams", "Aston Martin", "Alpine", "Alpha Tauri", "Haas",
            "McLaren", "Alfa Romeo"
        };

        /// <summary>
        /// Session types 0 to 11 are the same in both formats; 2021 has time trial at 12, while F1 22
        /// puts a third race there and time trial at 13.
        /// </summary>
        private static string GetSessionTypeName(int sessionType, int gameYear)
        {
            // Indexes 0 to 11 map straight to these names in both formats.
            string[] names = { "Unknown", "P1", "P2", "P3", "Short P", "Q1", "Q2", "Q3", "Short Q", "OSQ", "R", "R2" };
            if (sessionType < names.Length)
            {
                return names[sessionType];
            }
            if (gameYear == 2022 && sessionType == 12)
            {
                return "R3";
            }
            // 2021 with 12 gives "Time Trial"; 2022 gives "R3" for 12 and "Time Trial" for 13;
            // 2021 with 13 gives "Unknown".
            return sessionType == (gameYear == 2022 ? 13 : 12) ? "Time Trial" : "Unknown";
        }

        #endregion
    }
}
