/*
 * Connects to the iRacing shared memory, polls its telemetry buffers and turns each frame into lap
 * packages with sector times, a dead-reckoned XY track and the player's session details. A 3 s
 * timer opens the memory-mapped file and reads its header. Once the header reports a connected
 * sim, the timer stops and a long-running task waits on the data-valid event, running one poll per
 * iteration. Each poll lazily builds the shared-memory reader and frame mapping, maps every new
 * buffer into a frame and feeds it to ProcessLapData, which shares one lap builder across all
 * frames. A finished lap is kept in LastLap and raised through OnLapCompleted a few seconds later,
 * while session-info updates from the reader fill Session through UpdateSessionStatus. A closed
 * session or a faulted loop sends the handler back to searching, and StopHandler also releases the
 * mapped file.
 */
using TellaVik.Handler;
using TellaVik.Packets;
using TellaVik.Packets.iRacing;
using TellaVik.Utils;
using TellaVik.Utils.IRSdk;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Timer = System.Timers.Timer;

namespace TellaVik
{
    /// <summary>
    /// Connection state, shared-memory readers and the lap builder are instance state shared by the
    /// timer callback, the polling task and the public methods; the observable properties report
    /// changes through the base class's SetProperty.
    /// </summary>
    public class IRacingTelemetryHandler : TelemetryHandlerBase, IDravevioTelemetryHandler<IRacingSession, IRacingLapPackage>
    {
        #region Constants 
        /// <summary>
        /// Samples per second. Its reciprocal, TimeStep, is multiplied by the session-tick
        /// difference in CalcVehicleXYPosition, so one tick counts as 1/60 s, about 0.0167 s.
        /// </summary>
        private const int _pollingRate = 60;
        private const int _filePollingRateOffset = 1;
        private double TimeStep { get; } = 1 / (double)_pollingRate;  // time offset between polling events in s
        /// <summary>
        /// Interval of the timer that looks for the mapped file and a connected header. The timer
        /// restarts after a closed session or a faulted loop and stops once connected.
        /// </summary>
        private static readonly TimeSpan _updateConnectionInterval = TimeSpan.FromSeconds(3);
        /// <summary>
        /// Nominal poll period. A poll starting more than 1.5 times this (24 ms) after the previous
        /// one is logged, as is a poll lasting longer than this. It is also subtracted from each
        /// estimated lap start.
        /// </summary>
        private static readonly TimeSpan _pollingInterval = TimeSpan.FromMilliseconds(16);
        /// <summary>
        /// Init becomes SearchMapFile on the first timer tick, and Disconnected once the mapped
        /// file is open. It becomes Connected when the header reports a running sim, and
        /// Disconnected again after Disconnect or a faulted loop.
        /// </summary>
        public enum ConnectionStatusEnum
        {
            Init = 0,
            SearchMapFile = 1,
            Connected = 2,
            Disconnected = 3
        }
        #endregion Constants


        #region Observed Properties
        private IRacingSession _currentSession;
        private IRacingTelemetryFrame _liveFrame;

        private HandlerStatus _handlerStatus;
        private string _sessionType;
        private string _playerName;
        private string _trackName;
        private string _car;
        public int _currentLap;
        public int _totalLaps;
        public DriverStatus _driverStatus;
        public double _airTempC;
        public double _trackTempC;
        public string _windDirection;
        public string _weather;

        #endregion Observed Properties

        #region Fields
        private int PollCounter { get; set; } = 0;
        /// <summary>
        /// Set at the end of every poll that gets past the overlap check; the next poll measures
        /// its lateness from it.
        /// </summary>
        private DateTime LastUpdate { get; set; }
        private Timer UpdateConnectionTimer { get; }
        /// <summary>
        /// Rejects a poll that starts while another is still inside its try block; Disconnect also
        /// reads it to decide whether polling has finished.
        /// </summary>
        private bool PollingTimerElapsedRunning { get; set; }
        private int FilePollingCounter { get; set; }
        private Task PollingTask { get; set; }
        /// <summary>
        /// Token source of the running polling task: StartLoop replaces it, StopLoop cancels and
        /// clears it.
        /// </summary>
        private CancellationTokenSource PollingTokenSource { get; set; }
        /// <summary>
        /// Created on the first connected poll and cleared by Disconnect, so a reconnect opens a
        /// new reader.
        /// </summary>
        private IRSdkSharedMemoryAccess SharedMemAccess { get; set; }
        private IRSdkTelemetryFileAccess FileAccess { get; set; }
        /// <summary>
        /// Opened by UpdateConnectionStatus and disposed by StopHandler; every poll returns early
        /// while it is null.
        /// </summary>
        private MemoryMappedFile MemoryMappedFile { get; set; }

        #endregion Fields

        #region Properties
        public ConnectionStatusEnum ConnectionStatus { get; private set; }

        /// <summary>
        /// One builder reused for every lap. It is reset, not replaced, at garage frames, out-lap
        /// frames and lap starts.
        /// </summary>
        public IRacingLapPackageBuilder CurrentLapBuilder { get; private set; }

        public IRacingTelemetryFrameMapper FrameMapper { get; private set; }

        /// <summary>
        /// Maps the reader's variable headers onto frame members. It is built once per connection
        /// on the first poll.
        /// </summary>
        public IRSdkFrameMapper<IRacingTelemetryFrame> IRSdkFrameMapper { get; private set; }

        /// <summary>
        /// The most recently packaged lap. It stays set after OnLapCompleted, so GetLastLap still
        /// returns it.
        /// </summary>
        public IRacingLapPackage LastLap { get; private set; }

        /// <summary>
        /// True from the moment a lap is packaged until OnLapCompleted has been raised for it, at
        /// least 4 s later.
        /// </summary>
        public bool FinishingLapPackage { get; private set; }

        public IRacingSession Session
        {
            get => _currentSession;
            private set => SetProperty(ref _currentSession, value);
        }

        /// <summary>
        /// Set from each frame before any lap logic, so it keeps updating in the garage too.
        /// </summary>
        public IRacingTelemetryFrame LiveFrame
        {
            get => _liveFrame;
            private set => SetProperty(ref _liveFrame, value);
        }

        public HandlerStatus HandlerStatus
        {
            get => _handlerStatus;
            private set => SetProperty(ref _handlerStatus, value);
        }

        public string SessionType
        {
            get => _sessionType;
            set => SetProperty(ref _sessionType, value);
        }

        public string PlayerName
        {
            get => _playerName;
            // Logs only when SetProperty reports a change, so repeated session updates carrying
            // the same name stay quiet.
            set
            {
                if (SetProperty(ref _playerName, value))
                {
                    DravevioLogger.Info(@$"Player name changed to {_playerName}");
                }
            }
        }

        public string TrackName
        {
            get => _trackName;
            // Same change-only logging as PlayerName; the value is the display name joined with
            // the configuration in UpdateSessionStatus.
            set
            {
                if (SetProperty(ref _trackName, value))
                {
                    DravevioLogger.Info(@$"Track changed to {_trackName}");
                }
            }

        }

        public string Car
        {
            get { return _car; }
            set { SetProperty(ref _car, value); }
        }

        public int CurrentLap
        {
            get { return _currentLap; }
            set { SetProperty(ref _currentLap, value); }
        }

        public int TotalLaps
        {
            get { return _totalLaps; }
            set { SetProperty(ref _totalLaps, value); }
        }

        public DriverStatus DriverStatus
        {
            get { return _driverStatus; }
            // Logs only on a change: a garage entry, or any of the three on-track states. Unknown
            // and any other value are set silently.
            set
            {
                if (SetProperty(ref _driverStatus, value))
                {
                    switch (_driverStatus)
                    {
                        case DriverStatus.InGarage:
                            DravevioLogger.Info("Driver entered Garage");
                            break;
                        case DriverStatus.OutLap:
                        case DriverStatus.FlyingLap:
                        case DriverStatus.InLap:
                            DravevioLogger.Info("Driver on track");
                            break;
                    }
                }
            }
        }

        public double AirTempC
        {
            get { return _airTempC; }
            set { SetProperty(ref _airTempC, value); }
        }
        public double TrackTempC
        {
            get { return _trackTempC; }
            set { SetProperty(ref _trackTempC, value); }
        }

        public string WindDirection
        {
            get { return _windDirection; }
            set { SetProperty(ref _windDirection, value); }
        }

        public string Weather
        {
            get { return _weather; }
            set { SetProperty(ref _weather, value); }
        }

        /// <summary>
        /// Collects the exceptions of faulted polling tasks. Once it holds more than 10 entries,
        /// overlapping polls are no longer logged.
        /// </summary>
        public List<Object> Errors { get; }
        IEnumerable<Object> IDravevioTelemetryHandler.Errors => Errors;

        /// <summary>
        /// Raised on the polling task from ProcessLapData, with the session and LastLap, on the
        /// first frame at least 4 s after the lap was packaged.
        /// </summary>
        public event EventHandler<LapCompletedEventArgs<IRacingSession, IRacingLapPackage>> OnLapCompleted;
        #endregion Properties
        #region Statics

        public string ServiceName { get; } = "iRacing";

        #endregion Statics


        #region Constructors

        /// <summary>
        /// Sets the starting statuses and an empty session, and prepares the auto-resetting 3 s
        /// connection timer. Nothing polls until StartHandler starts that timer.
        /// </summary>
        public IRacingTelemetryHandler()
        {
            this.Errors = new List<Object>();
            HandlerStatus = HandlerStatus.Initialized;
            ConnectionStatus = ConnectionStatusEnum.Init;
            DriverStatus = DriverStatus.Unknown;

            Session = new IRacingSession();
            UpdateConnectionTimer = new Timer()
            {
                AutoReset = true,
                Interval = _updateConnectionInterval.TotalMilliseconds
            };
            UpdateConnectionTimer.Elapsed += UpdateConnectionTimer_Elapsed;
        }
        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Runs on the long-running task from StartLoop and polls once per iteration until its
        /// token is cancelled. It opens the sim's data-valid event and waits at most 1 s for it
        /// each time. A poll runs after the wait whether or not the event arrived. Any exception
        /// leaves the loop and faults the task, and StartLoop's continuation handles it.
        /// </summary>
        private void PollingLoop(CancellationToken cancellationToken)
        {
            try
            {
                Thread.CurrentThread.Priority = ThreadPriority.AboveNormal;
                DravevioLogger.Info($"Enter iracing telemetry watcher loop - polling interval: {_pollingInterval.TotalMilliseconds} ms");
                using EventWaitHandle dataValidEvent = EventWaitHandle.OpenExisting(IRSdkDefines.DataValidEventName);
                // Counts timeouts over the whole life of the loop and is never reset. The tenth
                // timeout in total, not the tenth in a row, ends the loop with an exception.
                int retryCounter = 0;

                while (true)
                {
                    // Checked once per iteration, so after cancellation one more wait of up to 1 s
                    // and one more poll can still run.
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }
                    if (!dataValidEvent.WaitOne(TimeSpan.FromSeconds(1)))
                    {
                        retryCounter++;
                        DravevioLogger.Error($"Failed sync with irsdk shared memory: did not receive data valid event - timeout after 1 econd");
                        Analytics.TrackEvent($"Failed irsdk sync - timed out after 1 second");
                        if (retryCounter >= 10)
                        {
                            throw new InvalidOperationException($"Too many failed syncs - exiting telemetry watcher loop");
                        }
                    }
                    // PollingTimer_Elapsed is async void and not awaited. The loop moves on as
                    // soon as the poll returns or reaches its first await, which only happens on
                    // the disconnect path.
                    PollingTimer_Elapsed();
                }
            }
            finally
            {
                DravevioLogger.Info("Exit iracing telemetry watcher loop");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread every 3 s while the timer is started; each tick retries
        /// finding and connecting to the sim.
        /// </summary>
        private void UpdateConnectionTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UpdateConnectionStatus();
        }

        /// <summary>
        /// One poll: checks timing and overlap, lazily sets up the reader and mappers, and
        /// disconnects if the header no longer reports connected. Otherwise it processes every new
        /// buffer through UpdatePackages.
        /// </summary>
        private async void PollingTimer_Elapsed()
        {
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();

            TimeSpan lastUpdateDiff = DateTime.Now - LastUpdate;
            // The threshold is 24 ms after the end of the previous poll. The first poll of a
            // connection measures from LastUpdate's default or from the last poll of an earlier
            // connection, so it is usually logged as late.
            if (lastUpdateDiff > new TimeSpan((long)(_pollingInterval.Ticks * 1.5)))
            {
                DravevioLogger.Error($"Polling timer fired too late after {lastUpdateDiff.TotalMilliseconds} ms");
            }

            // An overlapping call returns before the try block, leaving the flag, LastUpdate and
            // the duration log untouched. With more than 10 recorded errors it returns without
            // logging.
            if (PollingTimerElapsedRunning)
            {
                if (Errors.Count > 10)
                {
                    return;
                }
                DravevioLogger.Error($"Poll {PollCounter}: Overlapping poll timer events - check for skipped frames at {DateTime.Now}");

                return;
            }
            PollingTimerElapsedRunning = true;

            try
            {

                // Skipped when the sim is not connected or the mapped file is gone, as after a
                // stop.
                if (ConnectionStatus != ConnectionStatusEnum.Connected || MemoryMappedFile == null)
                {
                    // no connection to iracing 
                    return;
                }


                // The reader is created only after the header has been seen as connected;
                // OpenSharedMemAccess also subscribes it to session-info updates.
                if (SharedMemAccess == null)
                {
                    SharedMemAccess = OpenSharedMemAccess(MemoryMappedFile);
                }
                // Called before the status check below, which reads Header from this reader, and
                // before the buffers are read.
                SharedMemAccess.UpdateData();

                if (FrameMapper == null)
                {
                    FrameMapper = new IRacingTelemetryFrameMapper(SharedMemAccess);
                }
                // The mapping is built once per connection. Disconnect clears it, so the next
                // connection maps the variable headers again.
                if (IRSdkFrameMapper == null)
                {
                    IRSdkFrameMapper = new IRSdkFrameMapper<IRacingTelemetryFrame>();
                    IRSdkFrameMapper.CreateMapping(SharedMemAccess.VariableHeaders);
                }

                // The sim session has closed. The flag is cleared before the await so that
                // Disconnect does not see this poll as still running, then the search timer
                // restarts to wait for the next session.
                if (SharedMemAccess.Header.status != IRSdkStatusField.Connected)
                {
                    DravevioLogger.Info("IRacing session has closed");
                    PollingTimerElapsedRunning = false;
                    await Disconnect();
                    UpdateConnectionTimer.Start();
                    return;

                }
                // loop to filter buffer updates that have synced succesfully
                UpdatePackages(SharedMemAccess);
            }

            finally
            {
                PollingTimerElapsedRunning = false;
                stopWatch.Stop();
                // The measured duration covers the whole poll, including every buffer processed in
                // UpdatePackages.
                if (stopWatch.ElapsedMilliseconds > _pollingInterval.TotalMilliseconds)
                {
                    DravevioLogger.Error($"Update tick took longer than 16ms - Total duration: {stopWatch.Elapsed.TotalMilliseconds} ms");
                }
                LastUpdate = DateTime.Now;
            }
        }

        /// <summary>
        /// Wraps the mapped file in a reader and subscribes to its session-data event, which drives
        /// UpdateSessionStatus.
        /// </summary>
        private IRSdkSharedMemoryAccess OpenSharedMemAccess(MemoryMappedFile memoryMappedFile)
        {
            var result = new IRSdkSharedMemoryAccess(memoryMappedFile);
            result.SessionDataUpdated += TelemetryAccess_SessionDataUpdated;
            return result;
        }

        /// <summary>
        /// Passes the sender's parsed session info to UpdateSessionStatus and throws if the sender
        /// is not an IRSdkTelemetryAccess.
        /// </summary>
        private void TelemetryAccess_SessionDataUpdated(object sender, int e)
        {
            if (sender is IRSdkTelemetryAccess telemetryAccess)
            {
                UpdateSessionStatus(telemetryAccess.SessionInfo);
            }
            else
            {
                throw new InvalidOperationException($"Sender of {nameof(telemetryAccess.SessionDataUpdated)} event was not of type {typeof(IRSdkTelemetryAccess)}");
            }
        }

        /// <summary>
        /// Copies driver, weekend, sector and event-session details from the parsed session-info
        /// dictionaries into Session and the matching observable properties. Values are assigned in
        /// order, so a missing key or a bad cast stops the update part way and leaves the earlier
        /// fields updated. The exception types listed in the catch are only logged.
        /// </summary>
        public void UpdateSessionStatus(IDictionary<string, object> sessionInfo)
        {
            DravevioLogger.Debug($"Updating iRacing session Status");
            try
            {
                IDictionary<string, object> driverInfo = (IDictionary<string, object>)sessionInfo["DriverInfo"];
                string driverUserId = (string)driverInfo["DriverUserID"];
                // DriverCarIdx is used as a position in the Drivers list through ElementAt. An
                // index past the end throws ArgumentOutOfRangeException, which the catch below
                // handles as an ArgumentException.
                if (!int.TryParse((string)driverInfo["DriverCarIdx"], out int playerCarIdx))
                {
                    throw new InvalidCastException($"Failed to read track id from session string - could not cast {(string)driverInfo["DriverCarIdx"]} to int");
                }
                IDictionary<string, object> driver = ((IList<IDictionary<string, object>>)driverInfo["Drivers"]).ElementAt(playerCarIdx);
                Session.PlayerName = PlayerName = (string)driver["UserName"];
                Session.PlayerCarId = (string)driver["CarID"];
                Session.PlayerCarName = Car = (string)driver["CarScreenName"];
                Session.PlayerCarNameShort = (string)driver["CarScreenNameShort"];
                Session.PlayerCarClassId = (string)driver["CarClassID"];
                Session.PlayerCarClassNameShort = (string)driver["CarClassShortName"];
                Session.TeamName = (string)driver["TeamName"];

                IDictionary<string, object> weekendInfo = (IDictionary<string, object>)sessionInfo["WeekendInfo"];
                Session.EventType = SessionType = (string)weekendInfo["EventType"];
                Session.Version = (string)weekendInfo["BuildVersion"];
                Session.TrackConfigName = (string)weekendInfo["TrackConfigName"];
                Session.TrackName = (string)weekendInfo["TrackDisplayName"];
                // Joins the display name and the configuration: A and B give "A - B", while an
                // empty configuration gives just A.
                TrackName = Session.TrackName + (string.IsNullOrEmpty(Session.TrackConfigName) ? string.Empty : " - " + Session.TrackConfigName);
                // The " C" suffix is stripped and the rest parsed with the invariant culture, so
                // "21.50 C" gives 21.5 and a failed parse gives -1. These styles allow a decimal
                // point but no sign, so a negative reading also fails and gives -1.
                AirTempC = Session.AirTempC = (float.TryParse(((string)weekendInfo["TrackAirTemp"]).Replace(" C", ""), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out float fAirTempC)) ? fAirTempC : -1;
                TrackTempC = Session.TrackTempC = (float.TryParse(((string)weekendInfo["TrackSurfaceTemp"]).Replace(" C", ""), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out float fTrackTempC)) ? fTrackTempC : -1;
                // A failed parse leaves trackWindDir at 0, which maps to N below.
                float.TryParse(((string)weekendInfo["TrackWindDir"]).Replace(" rad", ""), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out float trackWindDir);
                // Each compass point covers a quarter turn centred on it. For example, 1.0 rad is
                // at least π/4 (0.785) and below 3π/4 (2.356), so it gives E. Anything from 7π/4
                // (5.498) upward, or below π/4, gives N.
                Session.WindDirection = WindDirection = trackWindDir >= 7 * Math.PI / 4 || trackWindDir < Math.PI / 4 ? "N" :
                                                        trackWindDir >= Math.PI / 4 && trackWindDir < 3 * Math.PI / 4 ? "E" :
                                                        trackWindDir >= 3 * Math.PI / 4 && trackWindDir < 5 * Math.PI / 4 ? "S" :
                                                        trackWindDir >= 5 * Math.PI / 4 && trackWindDir < 7 * Math.PI / 4 ? "W" :
                                                        "-";
                Session.Weather = Weather = (string)weekendInfo["TrackSkies"];
                // Unlike the parsed values above, a bad track id aborts the rest of the update
                // through the catch below.
                if (!int.TryParse((string)weekendInfo["TrackID"], out int trackId))
                {
                    throw new InvalidCastException($"Failed to read track id from session string - could not cast {(string)weekendInfo["TrackID"]} to int");
                }

                Session.TrackId = trackId;
                // The " km" suffix is stripped, so "5.80 km" gives 5.8; a failed parse gives 0.
                Session.TrackLength = (float.TryParse(((string)weekendInfo["TrackLength"]).Replace(" km", ""), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out float trackLength)) ? trackLength : 0;
                Session.RoadCategory = (string)weekendInfo["Category"];
                Session.SeriesId = (string)weekendInfo["SeriesID"];
                Session.SeasonId = (string)weekendInfo["SeasonID"];
                Session.SessionId = (string)weekendInfo["SessionID"];
                Session.SubSessionId = (string)weekendInfo["SubSessionID"];
                Session.LeagueId = (string)weekendInfo["LeagueID"];
                Session.IsOfficial = (string)weekendInfo["Official"] == "1";
                Session.SimMode = (string)weekendInfo["SimMode"];
                IDictionary<string, object> weekendOptions = (IDictionary<string, object>)weekendInfo["WeekendOptions"];
                // Only the time-of-day part of the parsed value is kept; an unparsable string
                // gives TimeSpan.Zero.
                Session.TimeOfDay = DateTime.TryParse((string)weekendOptions["TimeOfDay"], CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out DateTime timeOfDay) ? timeOfDay.TimeOfDay : TimeSpan.Zero;
                Session.IsFixedSetup = (string)weekendOptions["IsFixedSetup"] == "1";
                // Stored as a fraction: "55 %" gives 0.55, and a failed parse gives 0.
                Session.Humidity = (float.TryParse(((string)weekendOptions["RelativeHumidity"]).Replace(" %", ""), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out float humidity)) ? humidity / 100 : 0;

                IList<IDictionary<string, object>> sectors = (IList<IDictionary<string, object>>)((IDictionary<string, object>)sessionInfo["SplitTimeInfo"])["Sectors"];
                // One start fraction per sector, in list order; a start that fails to parse
                // becomes 1. ProcessLapData hands these to the builder at every lap start.
                Session.SectorsStartPct = sectors.Select(x =>
                {
                    return float.TryParse((string)x["SectorStartPct"], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out float sectorStart) ? sectorStart : 1;
                }).ToArray();
                Session.NSectors = Session.SectorsStartPct.Count();

                IList<IDictionary<string, object>> sessions = (IList<IDictionary<string, object>>)((IDictionary<string, object>)sessionInfo["SessionInfo"])["Sessions"];
                // For each event session, an unparsable lap count or number becomes -1 and an
                // unparsable time becomes zero; "600.0000 sec" gives 10 minutes.
                Session.EventSessions = sessions.Select(x =>
                {
                    return new IRacingEventSession()
                    {
                        Laps = int.TryParse((string)x["SessionLaps"], out int laps) ? laps : -1,
                        Name = (string)x["SessionName"],
                        Number = int.TryParse((string)x["SessionNum"], out int number) ? number : -1,
                        Time = TimeSpan.FromSeconds((Double.TryParse(((string)x["SessionTime"]).Replace(" sec", ""), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out double time)) ? time : 0),
                        Type = (string)x["SessionType"],
                    };
                }).ToArray();
            }
            catch (Exception e) when (e is ArgumentException or InvalidOperationException or InvalidCastException or KeyNotFoundException)
            {
                DravevioLogger.Error($"Failed to update session data. Reason: " + e.Message);
            }
        }

        /// <summary>
        /// Reads every buffer the reader holds and turns each non-null one into a frame for
        /// ProcessLapData. It logs gaps, repeats and backward steps in the session tick and buffer
        /// number, but processes those frames anyway. Every call returns before reading anything
        /// until UpdateSessionStatus has set Session.SimMode to the full sim mode.
        /// </summary>
        public void UpdatePackages(IRSdkTelemetryAccess telemetryAccess)
        {
            if (CurrentLapBuilder == null)
            {
                CurrentLapBuilder = new IRacingLapPackageBuilder();
            }

            Stopwatch stopWatch = new Stopwatch();

            // Start point for the buffer-number checks. It advances after each processed buffer,
            // so every check compares neighbours.
            int lastBufferNumber = telemetryAccess.CurrentBufferNumber;
            if (Session.SimMode != IRSdkDefines.SimModeFull)
            {
                return;
            }

            telemetryAccess.ReadBuffers();
            while (telemetryAccess.NextBuffer())
            {
                if (telemetryAccess.IsNullBuffer)
                {
                    DravevioLogger.Error("Skipped NULL buffer");
                    continue;
                }

                if (telemetryAccess.CurrentBufferNumber < lastBufferNumber)
                {
                    DravevioLogger.Error($"Current buffer number is smaller than last buffer number {telemetryAccess.CurrentBufferNumber}-{lastBufferNumber}");
                }

                stopWatch.Reset();
                stopWatch.Start();


                IRacingTelemetryFrame frame = new IRacingTelemetryFrame();
                IRSdkFrameMapper.MapTo(frame, telemetryAccess);

                // The differences are nullable because LastFrame can be null. With no previous
                // frame every comparison is false, so the first frame logs nothing.
                if (frame.SessionTick - CurrentLapBuilder.LastFrame?.SessionTick == 1)
                {
                    // sucessive update
                }
                else if (frame.SessionTick - CurrentLapBuilder.LastFrame?.SessionTick > 1)
                {
                    // A gap in ticks should match the gap in buffer numbers: ticks 100 to 103 with
                    // buffers 7 to 10 match. A mismatch is only logged.
                    if (telemetryAccess.CurrentBufferNumber - lastBufferNumber != frame.SessionTick - CurrentLapBuilder.LastFrame.SessionTick)
                    {
                        DravevioLogger.Error($"Session tick skipped but is different to buffer number difference - Session ticks: {frame.SessionTick}-{CurrentLapBuilder.LastFrame.SessionTick} - Buffer numbers: {telemetryAccess.CurrentBufferNumber}-{lastBufferNumber}");
                    }

                }
                else if (frame.SessionTick - CurrentLapBuilder.LastFrame?.SessionTick < 0)
                {
                    DravevioLogger.Error($"Session tick differece negative - Session ticks: {frame.SessionTick}-{CurrentLapBuilder.LastFrame.SessionTick} - Buffer numbers: {telemetryAccess.CurrentBufferNumber}-{lastBufferNumber}");
                }
                else if (frame.SessionTick - CurrentLapBuilder.LastFrame?.SessionTick == 0)
                {
                    DravevioLogger.Error($"Session tick identical - Session ticks: {frame.SessionTick} -  Buffer numbers: {telemetryAccess.CurrentBufferNumber}-{lastBufferNumber}");
                }

                // Captured before processing so the error report can attach the frame that came
                // before the failing one.
                var lastFrame = CurrentLapBuilder.LastFrame;
                try
                {
                    ProcessLapData(CurrentLapBuilder, frame);
                }
                catch (Exception e) when (e is InvalidOperationException or ArgumentException or NullReferenceException)
                {
                    // Errors from one frame are reported with both frames as JSON, and the loop
                    // continues with the next buffer. Exception types outside the filter escape
                    // and fault the polling task.
                    DravevioLogger.Error($"Error while processing lap data with frame from buffer #{telemetryAccess.CurrentBufferNumber}:\n" + e.Message);

                    var attachments = new[]
                    {
                            ErrorAttachmentLog.AttachmentWithText(lastFrame != null ? JsonConvert.SerializeObject(lastFrame, Formatting.Indented) : string.Empty, "lastFrame"),
                            ErrorAttachmentLog.AttachmentWithText(JsonConvert.SerializeObject(frame, Formatting.Indented), "currentFrame")
                        };
                    Crashes.TrackError(e,  null, attachments);
                }

                stopWatch.Stop();

                // Only whole milliseconds are compared, so the log starts at 2 ms per frame.
                if (stopWatch.ElapsedMilliseconds > 1)
                {
                    DravevioLogger.Error($"Time to update frame exceeded 1 ms - update Time: {stopWatch.Elapsed.TotalMilliseconds} ms");
                }

                lastBufferNumber = telemetryAccess.CurrentBufferNumber;
            }

        }

        /// <summary>
        /// Advances the lap state by one frame. It sets driver status from the track surface,
        /// packages the lap at the start/finish line, times sectors, and fills the frame's XY
        /// position and current lap time. Frames must arrive in order, because the builder's last
        /// frame is the previous sample for crossing interpolation and dead reckoning.
        /// </summary>
        public void ProcessLapData(IRacingLapPackageBuilder builder, IRacingTelemetryFrame currentFrame)
        {
            if (builder == null)
            {
                throw new ArgumentNullException(nameof(builder));
            }

            if (currentFrame == null)
            {
                throw new ArgumentNullException(nameof(currentFrame));
            }

            LiveFrame = currentFrame;

            // Right after a reset there is no previous frame, so the current frame is compared
            // with itself.
            IRacingTelemetryFrame lastFrame = builder.LastFrame ?? currentFrame;
            // The frame is added before the status checks, so the garage and out-lap resets below
            // discard it again.
            builder.AddFrame(currentFrame, GetCurrentTelemetryFileName());


            // The lap is raised on the first frame at least 4 s after the package's Date. Its time
            // comes from LastLapTime in that later frame, not in the crossing frame. The flag is
            // cleared even if a handler throws.
            if (FinishingLapPackage && DateTime.Now - LastLap.Date > TimeSpan.FromSeconds(4))
            {
                try
                {
                    LastLap.Time = currentFrame.LastLapTime;   // pulls the lap time from the telemetry API 
                    DravevioLogger.Debug($"Finished lap {LastLap.Data.Last().LapNumber} - laptime {LastLap.Time}");

                    OnLapCompleted?.Invoke(this, new LapCompletedEventArgs<IRacingSession, IRacingLapPackage>(Session, LastLap, true));
                }
                finally
                {
                    FinishingLapPackage = false;
                }
            }

            // Pit approach, pit stall and not-in-world all count as the garage and end any lap in
            // progress.
            if (currentFrame.TrackSurface == IRSdkTrkLoc.NotInWorld ||
                currentFrame.TrackSurface == IRSdkTrkLoc.InPitStall ||
                currentFrame.TrackSurface == IRSdkTrkLoc.AproachingPits)
            {
                DriverStatus = DriverStatus.InGarage;
            }
            if (DriverStatus == DriverStatus.InGarage && currentFrame.TrackSurface == IRSdkTrkLoc.OnTrack)    // Not in World = back in menus from in car or driver disconnected
            {
                DriverStatus = DriverStatus.OutLap;
            }

            // Nothing is timed in the garage; the builder is cleared on every such frame.
            if (DriverStatus == DriverStatus.InGarage)
            {
                builder.Reset();
                return;
            }


            // A previous fraction of 0.995 followed by 0.004 starts a new lap; 0.5 followed by
            // 0.005 does not.
            bool startNewLap = DetectStartNewLap(currentFrame, lastFrame);
            if (startNewLap)
            {
                DriverStatus = DriverStatus.FlyingLap;

                // set last sector
                if (builder.Active)
                {
                    if (builder.CurrentSector != null)
                    {
                        builder.CurrentSector.Time = (ApproximateTimeAtCrossing(currentFrame, lastFrame, 1) - builder.CurrentSector.SectorStartOffset);    // estimate time at the crossing with lap time - estimates should be accurate within 16ms / polling rate
                    }
                    // The package is taken from the builder's frames before the Reset below.
                    IRacingLapPackage package = builder.GetPackage();
                    // A package still waiting out its 4 s is replaced by this one, and only this
                    // one is raised.
                    if (FinishingLapPackage)
                    {
                        DravevioLogger.Error($"Could not register lap Nr. {package.Data.Last().LapNumber} - not finished processing previous lap");
                    }
                    LastLap = package;

                    FinishingLapPackage = true;

                }
                DravevioLogger.Debug($"New lap started");
                builder.Reset();
                // The lap start is the interpolated time at fraction 0, less one 16 ms interval.
                // The first sector's start and each frame's current lap time are measured from it.
                builder.StartLap(ApproximateTimeAtCrossing(currentFrame, lastFrame, 0) - _pollingInterval);
                builder.SetSectors(Session.SectorsStartPct);
            }

            // A sector ends when the fraction passes the next sector's start, or at a new lap.
            // With no next sector the threshold is 1, which a fraction of at most 1 never passes,
            // so the lap start closes the last sector.
            if (currentFrame.LapDistPct > (builder.NextSector?.StartPct ?? 1) || startNewLap)
            {
                if (builder.CurrentSector != null)
                {
                    try
                    {
                        builder.CurrentSector.Time = (ApproximateTimeAtCrossing(currentFrame, lastFrame, builder.NextSector?.StartPct ?? 1) - builder.CurrentSector.SectorStartOffset);    // estimate time at the crossing with lap time - estimates should be accurate within 16ms / polling rate
                    }
                    catch (Exception e) when (e is ArgumentException or InvalidOperationException)
                    {
                        DravevioLogger.Error($"Failed to calculate sector time for Sector #{CurrentLapBuilder.CurrentSector.SectorStartOffset} defaulting to 00:00\nReason: {e.Message}");
                        // A failed estimate records a zero sector time rather than aborting the
                        // frame.
                        builder.CurrentSector.Time = TimeSpan.Zero;
                    }
                }
                builder.MoveToNextSector();
                if (builder.CurrentSector != null)
                {
                    if (startNewLap)
                    {
                        // The first sector of a lap reuses the lap start offset instead of a fresh
                        // interpolation.
                        builder.CurrentSector.SectorStartOffset = builder.LapStartOffset;
                    }
                    else
                    {
                        try
                        {
                            builder.CurrentSector.SectorStartOffset = ApproximateTimeAtCrossing(currentFrame, lastFrame, builder.CurrentSector.StartPct);
                        }
                        catch (Exception e) when (e is ArgumentException or InvalidOperationException)
                        {
                            DravevioLogger.Error($"Failed to calculate start time for Sector #{CurrentLapBuilder.CurrentSector.SectorStartOffset} defaulting to time in current frame\nReason: {e.Message}");
                            // Falls back to the current frame's session time as the sector start.
                            builder.CurrentSector.SectorStartOffset = currentFrame.SessionTime;
                        }

                    }
                }
            }

            // Out-laps and Unknown status are not recorded. The builder is reset and the current
            // frame re-added, so the next call's lap-start and sector checks use this frame as the
            // previous one.
            if (DriverStatus != DriverStatus.FlyingLap)
            {
                builder.Reset();
                builder.AddFrame(currentFrame, GetCurrentTelemetryFileName());
                return;
            }

            // Positions are relative to the last lap start. The first frame of a lap, or one after
            // a frame without a position, is placed at (0,0).
            if (lastFrame?.PositionXY == null || startNewLap)
            {
                currentFrame.PositionXY = new double[] { 0, 0 };
            }
            else
            {
                currentFrame.PositionXY = CalcVehicleXYPosition(currentFrame, lastFrame);
                // A jump marks the whole lap through builder.DriverTeleported; the computed
                // position is still kept.
                if (TeleportationDetector.DidTeleport(new Vector3((float)currentFrame.PositionXY[0], (float)currentFrame.PositionXY[1], 0), new Vector3((float)lastFrame.PositionXY[0], (float)lastFrame.PositionXY[1], 0), currentFrame.LapDist, lastFrame.LapDist))
                {
                    DravevioLogger.Debug($"Driver teleportation detected - Old: [{lastFrame.PositionXY[0]:0.00},{lastFrame.PositionXY[1]:0.00}-{lastFrame.LapDistPct:00.0}% | New [{currentFrame.PositionXY[0]:0.00},{currentFrame.PositionXY[1]:0.00}-{currentFrame.LapDistPct:00.0}%");
                    builder.DriverTeleported = true;
                }
            }

            // Time since the lap start estimate: a session time of 95.2 s with a start offset of
            // 10.0 s gives 85.2 s.
            currentFrame.CurrentLapTime = currentFrame.SessionTime - builder.LapStartOffset;
        }

        /// <summary>
        /// True when the current fraction lies strictly between 0 and 0.01 and the previous one is
        /// above 0.99 or at most 0. With no previous frame, the previous fraction counts as 1.
        /// </summary>
        public bool DetectStartNewLap(IRacingTelemetryFrame currentFrame, IRacingTelemetryFrame? lastFrame)
        {
            double lastLapPct = lastFrame?.LapDistPct ?? 1;
            return currentFrame.LapDistPct > 0 && currentFrame.LapDistPct < 0.01 && (lastLapPct > 0.99 || lastLapPct <= 0);    // check if current frame is at beginning and last frame was near the end - discontinuity at s/f line
        }

        /// <summary>
        /// Passes both frames and the lap fraction to interpolate at to
        /// TimingHelper.ApproximateTime. The result is used as a session time, both for lap and
        /// sector starts and for sector ends.
        /// </summary>
        TimeSpan ApproximateTimeAtCrossing(IRacingTelemetryFrame currentFrame, IRacingTelemetryFrame lastFrame, double crossingDistPct)
        {
            return TimingHelper.ApproximateTime(currentFrame, lastFrame, crossingDistPct);
        }


        /// <summary>
        /// Dead-reckons the next position. Both frames' velocities are rotated by their own yaw,
        /// averaged, multiplied by the time between the frames and added to the previous position.
        /// For example, yaw 0, velocity (30, 0) in both frames and one tick apart (1/60 s) moves x
        /// by 0.5.
        /// </summary>
        public double[] CalcVehicleXYPosition(IRacingTelemetryFrame currentFrame, IRacingTelemetryFrame lastFrame)
        {
            // A step of 0, a negative step or one beyond 10 ticks (about 0.167 s) is replaced by
            // one tick. Steps of 2 to 10 ticks are logged and used as they are: 3 ticks give 0.05
            // s.
            double timeStep = TimeStep * (currentFrame.SessionTick - lastFrame.SessionTick);
            if (timeStep != TimeStep)
            {
                if (timeStep == 0)
                {

                    DravevioLogger.Error($"Frame time step was null - identical session tick between two frames: use default time step");
                    timeStep = TimeStep;

                }
                else if (timeStep < 0)
                {
                    DravevioLogger.Error($"Frame time step negative {timeStep:0.000}s - using default time step");
                    timeStep = TimeStep;
                }
                else if (Math.Abs(timeStep) > 10 * TimeStep)
                {
                    DravevioLogger.Error($"Frame time step bigger than 10 * default time step {timeStep:0.000}s - using default time step");
                    timeStep = TimeStep;
                }
                else
                {
                    DravevioLogger.Info($"Frame time step different than default {timeStep:0.000}s - Session ticks current: {currentFrame.SessionTick}, last: {lastFrame.SessionTick}");
                }
            }

            float lastYaw = lastFrame.Yaw;
            double sinLastRotation = Math.Sin(lastYaw);
            double cosLastRotation = Math.Cos(lastYaw);


            // Rotation by yaw θ: x = vx·cosθ − vy·sinθ and y = vx·sinθ + vy·cosθ, using only the
            // first two velocity components.
            var lastRotatedVelocity = new double[2]
            {
                lastFrame.VelocityXYZ[0] * cosLastRotation + lastFrame.VelocityXYZ[1] * -sinLastRotation,
                lastFrame.VelocityXYZ[0] * sinLastRotation + lastFrame.VelocityXYZ[1] * cosLastRotation,
            };

            float currentYaw = currentFrame.Yaw;
            double sinCurrentRotation = Math.Sin(currentYaw);
            double cosCurrentRotation = Math.Cos(currentYaw);

            var currentRotatedVelocity = new double[2]
            {
                currentFrame.VelocityXYZ[0] * cosCurrentRotation + currentFrame.VelocityXYZ[1] * -sinCurrentRotation,
                currentFrame.VelocityXYZ[0] * sinCurrentRotation + currentFrame.VelocityXYZ[1] * cosCurrentRotation,
            };

            // Averaging the velocities at both ends of the step gives a trapezoidal estimate of
            // the distance covered.
            double[] averageRotatedVelocity = lastRotatedVelocity.Zip(currentRotatedVelocity, (last, current) => (last + current) / 2).ToArray();

            double xPosition = lastFrame.PositionXY[0] + averageRotatedVelocity[0] * timeStep;
            double yPosition = lastFrame.PositionXY[1] + averageRotatedVelocity[1] * timeStep;

            return new double[] { xPosition, yPosition };
        }

        /// <summary>
        /// Returns the sim's telemetry disk file path from session info, or an empty string before
        /// any session info exists. Quotes are removed, "C " becomes "C:" and forward slashes
        /// become backslashes, so "C /x/y.ibt" gives C:\x\y.ibt. It is recomputed for each frame
        /// added to the builder.
        /// </summary>
        public string GetCurrentTelemetryFileName()
        {
            IDictionary<string, object> sessionInfo = SharedMemAccess?.SessionInfo;
            if (sessionInfo == null || sessionInfo.Count == 0)
            {
                return string.Empty;
            }
            IDictionary<string, object> weekendInfo = (IDictionary<string, object>)sessionInfo["WeekendInfo"];
            IDictionary<string, object> telemetryOptions = (IDictionary<string, object>)weekendInfo["TelemetryOptions"];
            return ((string)telemetryOptions["TelemetryDiskFile"]).Replace("\"", "").Replace("C ", "C:").Replace(@"/", @"\");
        }

        /// <summary>
        /// Opens the mapped file if needed, tries to connect, and stops the timer once connected.
        /// While the sim has not created the file, OpenExisting throws FileNotFoundException. That
        /// exception is swallowed, so the status stays SearchMapFile and the next tick retries.
        /// </summary>
        public void UpdateConnectionStatus()
        {
            if (ConnectionStatus == ConnectionStatusEnum.Init)
            {
                ConnectionStatus = ConnectionStatusEnum.SearchMapFile;
            }
            try
            {
                if (MemoryMappedFile == null)
                {
                    MemoryMappedFile = MemoryMappedFile.OpenExisting(IRSdkDefines.MemMapFilename);
                    DravevioLogger.Debug($"Found and opened iRacing shared memory file");
                    ConnectionStatus = ConnectionStatusEnum.Disconnected;
                }
                Connect();
                if (ConnectionStatus == ConnectionStatusEnum.Connected)
                {
                    UpdateConnectionTimer.Stop();
                }
            }
            catch (FileNotFoundException)
            {
                // no connection
            }
        }

        /// <summary>
        /// Reads the header struct from the start of the mapped file. Only a header reporting
        /// connected starts the polling task; otherwise the status is left as it was and the timer
        /// tries again.
        /// </summary>
        private void Connect()
        {
            if (MemoryMappedFile == null)
            {
                DravevioLogger.Error($"Failed to connect to iRacing: no handle for the shared memory present");
                return;
            }
            else
            {
                using var headerReader = new BinaryReader(MemoryMappedFile.CreateViewStream());
                IRSdkHeader header = PacketConversionUtils.ByteArrayToStructure<IRSdkHeader>(headerReader.ReadBytes(Marshal.SizeOf(typeof(IRSdkHeader))));

                if (header.status == IRSdkStatusField.Connected)
                {
                    DravevioLogger.Info("Connected to iRacing");
                    ConnectionStatus = ConnectionStatusEnum.Connected;
                    HandlerStatus = HandlerStatus.ReceivingData;

                    // Reset so a new connection starts from Unknown. ProcessLapData treats Unknown
                    // like an out-lap until the first line crossing or a garage surface.
                    DriverStatus = DriverStatus.Unknown;

                    StartLoop();
                }
            }
        }

        /// <summary>
        /// Cancels the polling task and waits 100 ms. Unless a poll is still marked running, it
        /// then drops the reader and frame mapping so the next connection rebuilds them. It returns
        /// false only when a poll is still running; when not connected it changes nothing and
        /// returns true.
        /// </summary>
        private async Task<bool> Disconnect()
        {
            // wait till polling timer has asynch finished
            if (ConnectionStatus == ConnectionStatusEnum.Connected)
            {
                StopLoop();

                await Task.Delay(100).ConfigureAwait(false);
                if (PollingTimerElapsedRunning)
                {
                    DravevioLogger.Error($"Could not stop IRacingTelemetryHandler - data polling not finished");
                    return false;
                }

                SharedMemAccess = null;
                IRSdkFrameMapper = null;
                FileAccess = null;
                DravevioLogger.Info("Disconnected from iRacing");
                ConnectionStatus = ConnectionStatusEnum.Disconnected;
                HandlerStatus = HandlerStatus.Running;
            }

            return true;
        }

        /// <summary>
        /// Cancels any previous loop and starts PollingLoop with a new token on a dedicated
        /// long-running task.
        /// </summary>
        private void StartLoop()
        {
            if (PollingTokenSource != null)
            {
                PollingTokenSource.Cancel();
            }
            var pollingTokenSource = PollingTokenSource = new CancellationTokenSource();
            var pollingToken = PollingTokenSource.Token;

            _ = Task.Factory.StartNew(
                    () => { PollingLoop(pollingToken); },
                    TaskCreationOptions.LongRunning)
                .ContinueWith(
                    task =>
                    {
                        // Runs only when PollingLoop threw. The error is logged, reported and kept
                        // in Errors, and the handler goes back to searching.
                        var exception = task.Exception.Flatten();
                        DravevioLogger.Error("Unhandled Exeption in Polling task: " + exception.Message);
                        Crashes.TrackError(exception);
                        Errors.Add(exception);
                        HandlerStatus = HandlerStatus.Error;
                        // The loop is gone, so the sim counts as disconnected and the 3 s search
                        // looks for it again, as after a closed session.
                        ConnectionStatus = ConnectionStatusEnum.Disconnected;
                        UpdateConnectionTimer.Start();
                    },
                    TaskContinuationOptions.OnlyOnFaulted)
                .ContinueWith(
                    task =>
                    {
                        // Runs after the fault continuation has finished or been cancelled, so
                        // after every loop exit. It cancels whatever source PollingTokenSource
                        // holds at that moment and disposes the one this loop started with.
                        StopLoop();
                        pollingTokenSource.Dispose();
                    });

        }

        /// <summary>
        /// Signals the current loop without waiting for it; PollingLoop notices at the top of its
        /// next iteration.
        /// </summary>
        private void StopLoop()
        {
            if (PollingTokenSource != null)
            {
                PollingTokenSource.Cancel();
                PollingTokenSource = null;
            }
        }

        /// <summary>
        /// Starts the 3 s search unless already connected, clearing any leftover loop first; it
        /// returns true in both cases.
        /// </summary>
        public bool StartHandler()
        {
            if (ConnectionStatus == ConnectionStatusEnum.Connected)
            {
                return true;
            }
            StopLoop();
            UpdateConnectionTimer.Start();
            FilePollingCounter = 0;
            HandlerStatus = HandlerStatus.Running;
            DravevioLogger.Info("iRacing telemetry handler started");
            return true;
        }

        /// <summary>
        /// Blocks on Disconnect and stops nothing if a poll is still running. Otherwise it stops
        /// the search timer, cancels the loop and disposes the mapped file. Setting the file to
        /// null makes any later poll return at once.
        /// </summary>
        public bool StopHandler(bool force = false)
        {
            if (!Disconnect().Result)
            {
                return false;
            }
            UpdateConnectionTimer.Stop();
            StopLoop();

            MemoryMappedFile?.Dispose();
            MemoryMappedFile = null;
            HandlerStatus = HandlerStatus.Stopped;
            DravevioLogger.Info("iRacing telemetry handler stopped");
            return true;
        }

        public IRacingSession GetSession()
        {
            return Session;
        }

        public IRacingLapPackage GetLastLap()
        {
            return LastLap;
        }

        public void SetInputType(string inputType)
        {
            Session.InputType = inputType;
        }

        public void SetPlatform(string platform)
        {
            Session.Platform = platform;
        }
        #endregion Public Methods
    }
}
