/*
 * Polls the game's three shared-memory pages on a timer, turns each poll into one telemetry frame
 * for the player's car, and collects frames per lap until the completed-lap count changes. Each
 * tick reads the static page first and stops if it looks empty. It then reads the physics and
 * graphics pages, fills a frame, and pushes position, pit state, lap count and game status through
 * property setters whose side effects do the bookkeeping. The CurrentLap setter hands the
 * collected frames to BeginNewLap, which raises the delegate callback and the interface event with
 * an ACCLapPackage. The pit, teleport and off-status setters instead throw the frames away. The
 * pit flag also drives DriverStatus through garage, out lap and flying lap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using TellaVik.Handler;
using TellaVik.Packets;
using TellaVik.Packets.AssettoCorsaCompetizione;
using TellaVik.Utils;

namespace TellaVik
{
    /// <summary>
    /// Implements the generic handler interface; the non-generic IDravevioTelemetryHandler members
    /// are implemented explicitly and report fixed values such as 0, -1 or "Not supported" where
    /// the game gives nothing.
    /// </summary>
    public class AssettoCorsaCompetizioneTelemetryHandler : TelemetryHandlerBase, IDravevioTelemetryHandler<ACCSession, ACCLapPackage>
    {
        public string ServiceName { get; } = "Assetto Corsa Competizione";
        #region Callbacks

        // Info
        public delegate void OnPlayernameDidChangeCallback(string playerName);

        public OnPlayernameDidChangeCallback? OnPlayernameDidChange;

        public delegate void OnSessionTypeDidChangeCallback(AC_SESSION_TYPE sessionType);

        public OnSessionTypeDidChangeCallback? OnSessionTypeDidChange;

        // Lap
        public delegate void OnLapCompletedCallback(int lapNumber,
            IDictionary<int, AssettoCorsaCompetizioneTelemetryFrame> telemetryFrames, ACCSession session);

        /// <summary>
        /// Raised from BeginNewLap with the lap number and the frames sorted by PacketId, before
        /// the lap package is built and the interface event fires.
        /// </summary>
        public OnLapCompletedCallback? OnLapCompleted;

        // Track
        public delegate void OnTrackDidChangeCallback(string trackName);

        public OnTrackDidChangeCallback? OnTrackDidChange;

        public delegate void OnTrackConditionDidChangeCallback(string trackCondition);

        public OnTrackConditionDidChangeCallback? OnTrackConditionDidChange;

        // Data
        public delegate void OnDidStartReceivingDataCallback();

        /// <summary>
        /// Start and stop share one parameterless delegate type; the CurrentStatus setter fires
        /// start on every change to AC_LIVE and stop on every change to AC_OFF.
        /// </summary>
        public OnDidStartReceivingDataCallback? OnDidStartReceivingData;
        public OnDidStartReceivingDataCallback? OnDidStopReceivingData;
        public delegate void OnDriverStatusDidChangeCallback(ACCDriverStatus driverStatus);

        /// <summary>
        /// Raised by the IsInPits setter and when a session starts; the constructor subscribes
        /// DriverStatusChanged so DriverStatus follows these reports.
        /// </summary>
        public OnDriverStatusDidChangeCallback? OnDriverStatusDidChange;

        #endregion

        #region Lifecycle Events

        /// <summary>
        /// Opened by name in TryInitSharedMemory; each tick maps a fresh view stream over each
        /// page.
        /// </summary>
        private MemoryMappedFile PhysicsFile;
        private MemoryMappedFile GraphicsFile;
        private MemoryMappedFile StaticFile;
        /// <summary>
        /// Stays null until all three pages open, so Start and Stop do nothing before then.
        /// </summary>
        private Timer UpdateTimer;

        #endregion Lifecycle Events
        private int? _CurrentLap;
        private int? CurrentLap
        {
            get => _CurrentLap;
            set
            {
                if (_CurrentLap == value) return;
                var wasNull = _CurrentLap == null;
                // A count that goes down (a session restart or the menu) ends no lap.
                var wentDown = value < _CurrentLap;
                _CurrentLap = value;
                // The lap just left is the new count minus one; e.g. moving from 3 to 4 completed
                // laps hands 3 to BeginNewLap, and going back to null passes 1. The first non-null
                // value and a lower count report no lap; their frames are dropped.
                BeginNewLap((CurrentLap - 1) ?? 1, wasNull || wentDown);
            }
        }
        /// <summary>
        /// Reads as 0 until a tick has set a lap count.
        /// </summary>
        int IDravevioTelemetryHandler.CurrentLap => CurrentLap ?? 0;
        int IDravevioTelemetryHandler.TotalLaps => 0;
        /// <summary>
        /// Set only by StartHandler and StopHandler; it changes the reported HandlerStatus but
        /// neither starts nor stops the timer.
        /// </summary>
        private bool IsRunning { get; set; }

        private HandlerStatus _handlerStatus;
        public HandlerStatus HandlerStatus
        {
            get => _handlerStatus;
            set => SetProperty(ref _handlerStatus, value);
        }

        #region Status Flags

        /// <summary>
        /// Replaced on every switch to AC_OFF and on a switch from AC_OFF to AC_LIVE, keeping only
        /// Platform and InputDevice; each tick refills the rest from the static and graphics pages.
        /// </summary>
        private ACCSession Session = new ACCSession();

        private AC_STATUS _Status;
        public AC_STATUS CurrentStatus
        {
            get => _Status;
            set
            {
                if (_Status == value)
                {
                    // Nothing changed, do nothing
                    return;
                }

                // status changed
                if (value == AC_STATUS.AC_LIVE)
                {
                    // started recieving data
                    OnDidStartReceivingData?.Invoke();

                    // Only a jump straight from AC_OFF counts as a new session; reaching AC_LIVE
                    // from any other status keeps the current Session.
                    if (_Status == AC_STATUS.AC_OFF)
                    {
                        // session started
                        Session = new ACCSession { Platform = Session.Platform, InputDevice = Session.InputDevice };
                        
                        // Pit state is reported here because the IsInPits setter only fires on a
                        // change; this runs while _Status still holds the old value.
                        OnDriverStatusDidChange?.Invoke(IsInPits ? ACCDriverStatus.InPits : ACCDriverStatus.OnTrack);
                    }
                }
                else if (value == AC_STATUS.AC_OFF)
                {
                    // stopped recieving data
                    OnDidStopReceivingData?.Invoke();

                    Session = new ACCSession { Platform = Session.Platform, InputDevice = Session.InputDevice };
                    // Goes through the LastKnownPosition setter, so the teleport check runs
                    // against the old position before LapData is cleared anyway.
                    LastKnownPosition = default;
                    // Resetting to Unknown means the next OnTrack report moves the driver to
                    // OutLap.
                    DriverStatus = DriverStatus.Unknown;
                    
                    LapData.Clear();
                }

                // _Status is written after the callbacks, so they still see the previous status;
                // UpdateHandlerStatus runs after and sees the new one.
                _Status = value;
                UpdateHandlerStatus();
            }
        }

        private bool _InPits;

        private bool IsInPits
        {
            get => _InPits;
            set
            {
                if (value == _InPits)
                {
                    // nothing changed
                    return;
                }

                // With DriverStatusChanged subscribed, entering the pits sets DriverStatus to
                // InGarage, and leaving them sets OutLap when coming from InGarage or Unknown.
                OnDriverStatusDidChange?.Invoke(value ? ACCDriverStatus.InPits : ACCDriverStatus.OnTrack);
                // inpits status changed
                _InPits = value;

                if (_InPits)
                {
                    DravevioLogger.Debug("Entered pits");

                    // we entered the pits - so we shouldn't have saved this lap
                    LapData.Clear();
                }
                else
                {
                    DravevioLogger.Debug("Left pits");
                }
            }
        }

        private float _completionPercentage;

        private float LapCompletionPercentage
        {
            get => _completionPercentage;
            set
            {
                if (value == _completionPercentage) return;
                _completionPercentage = value;
            }
        }


        private Coordinate _LastKnownPosition;

        public Coordinate LastKnownPosition
        {
            get => _LastKnownPosition;
            set
            {
                // TeleportationDetector judges the jump from the two points; on a teleport the lap
                // in progress is dropped, but the new position is still stored so the next check
                // starts from it.
                if (TeleportationDetector.DidTeleport(new Vector3(value.X, value.Y, value.Z),
                    new Vector3(_LastKnownPosition.X, _LastKnownPosition.Y, _LastKnownPosition.Z)))
                {
                    // teleported - lap times would be worthless!
                    DravevioLogger.Debug("[ACC] User teleported");
                    LapData.Clear();
                }

                _LastKnownPosition = value;
            }
        }

        private string _playerName;

        public string PlayerName
        {
            get => _playerName;
            set
            {
                // The callback fires only when SetProperty reports a change, so writing the same
                // name every tick raises nothing.
                if (SetProperty(ref _playerName, value))
                {
                    OnPlayernameDidChange?.Invoke(_playerName);
                }
            }
        }

        private string _trackName;

        public string TrackName
        {
            get => _trackName;
            set
            {
                if (SetProperty(ref _trackName, value))
                {
                    OnTrackDidChange?.Invoke(_trackName);
                }
            }
        }

        private string _car;

        public string Car
        {
            get => _car;
            set => SetProperty(ref _car, value);
        }

        private AC_SESSION_TYPE _SessionType;

        /// <summary>
        /// Written at the end of every tick; it raises OnSessionTypeDidChange and then
        /// OnPropertyChanged only on a real change.
        /// </summary>
        private AC_SESSION_TYPE SessionType
        {
            get => _SessionType;
            set
            {
                if (value == _SessionType)
                {
                    return;
                }

                _SessionType = value;
                OnSessionTypeDidChange?.Invoke(_SessionType);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Exposes the enum member name, e.g. AC_UNKNOWN.
        /// </summary>
        string IDravevioTelemetryHandler.SessionType => SessionType.ToString();

        // Handler Errors
        private List<object> Errors { get; }
        /// <summary>
        /// UpdateHandlerStatus reports Error whenever this list is non-empty.
        /// </summary>
        IEnumerable<object> IDravevioTelemetryHandler.Errors => Errors;

        private DriverStatus _driverStatus;

        public DriverStatus DriverStatus
        {
            get => _driverStatus;
            // The setter logs only real changes; a lap package copies the value held when its lap
            // is reported.
            private set
            {
                if (_driverStatus != value)
                {
                    _driverStatus = value;
                    DravevioLogger.Info($"Driver status changed to {_driverStatus}");
                }
            }
        }

        double IDravevioTelemetryHandler.AirTempC => -1;
        double IDravevioTelemetryHandler.TrackTempC => -1;
        string IDravevioTelemetryHandler.WindDirection => "Not supported";
        string IDravevioTelemetryHandler.Weather => "Not supported";

        #endregion
        #region LapData

        /// <summary>
        /// Holds the frames of the lap in progress, keyed by PacketId; TryAdd ignores a key already
        /// present, so a tick that reads an unchanged PacketId adds nothing. It is cleared on lap
        /// change, pit entry, teleport and AC_OFF.
        /// </summary>
        private ConcurrentDictionary<int, AssettoCorsaCompetizioneTelemetryFrame> LapData = new();

        #endregion LapData

        public AssettoCorsaCompetizioneTelemetryHandler()
        {
            // Errors is created before anything can reach UpdateHandlerStatus, which reads its
            // Count.
            Errors = new List<object>();

            // Subscribed before any tick runs, so every pit-state report updates DriverStatus.
            OnDriverStatusDidChange += DriverStatusChanged;
            DriverStatus = DriverStatus.Unknown;
            // Returns at once if the pages are missing; retries then run in the background.
            TryInitSharedMemory();
        }


        private void TryInitSharedMemory()
        {
            try
            {
                // OpenExisting throws FileNotFoundException while a page does not exist; all three
                // open before the timer is built, so a failure on any page retries all three.
                PhysicsFile = MemoryMappedFile.OpenExisting("Local\\acpmf_physics");
                GraphicsFile = MemoryMappedFile.OpenExisting("Local\\acpmf_graphics");
                StaticFile = MemoryMappedFile.OpenExisting("Local\\acpmf_static");
                // An interval of 16 ms gives about 62 ticks per second.
                UpdateTimer = new Timer
                {
                    Interval = 16,
                };
                // A tick that outlasts the interval makes the next one skip, so two ticks never
                // share the lap and status state.
                UpdateTimer.Elapsed += (sender, e) =>
                {
                    if (!System.Threading.Monitor.TryEnter(UpdateTimer)) return;
                    try
                    {
                        UpdateTimer_Elapsed(sender, e);
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(UpdateTimer);
                    }
                };
                // Polling starts as soon as the pages open, whatever IsRunning says.
                UpdateTimer.Enabled = true;
            }
            catch (FileNotFoundException)
            {
                // Retries every 5 seconds for as long as FileNotFoundException recurs; other
                // exceptions are not caught here.
                Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(t =>
                {
                    // Retry after 5 seconds
                    TryInitSharedMemory();
                });
            }
        }


        private void UpdateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The static page is read first because HasACData decides from it whether the other
            // two pages are worth reading.
            using var staticViewStream = StaticFile.CreateViewStream();
            using var staticReader = new BinaryReader(staticViewStream);
            var sizeStatic = Marshal.SizeOf(typeof(SPageFileStatic));
            // Reads exactly the marshalled size of the struct and turns those bytes into it
            // through ByteArrayToStructure.
            var staticData = staticReader.ReadBytes(sizeStatic).ByteArrayToStructure<SPageFileStatic>();


            if (!HasACData(staticData)) 
            {
                // Just in case this is null for some reason, we don't want to track / attempt to send the telemetry!
                return;
            }
            using var physicsViewStream = PhysicsFile.CreateViewStream();
            using var physicsReader = new BinaryReader(physicsViewStream);
            var sizePhysics = Marshal.SizeOf(typeof(SPageFilePhysics));
            var physicsData = physicsReader.ReadBytes(sizePhysics).ByteArrayToStructure<SPageFilePhysics>();

            using var graphicsViewStream = GraphicsFile.CreateViewStream();
            using var graphicsReader = new BinaryReader(graphicsViewStream);
            var sizeGraphics = Marshal.SizeOf(typeof(SPageFileGraphic));
            var gfxData = graphicsReader.ReadBytes(sizeGraphics).ByteArrayToStructure<SPageFileGraphic>();

            // RecordedAt is whole seconds since the Unix epoch in UTC, truncated to an int.
            var frame = new AssettoCorsaCompetizioneTelemetryFrame()
            {
                RecordedAt = (int)DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1)).TotalSeconds
            };

            // The player's slot is the index whose CarID equals playerCarID, and that index picks
            // the player's coordinates. First throws if no slot matches, which ends the tick
            // before any state changes.
            var playerCarIndex = gfxData.CarID.Select((x, i) => new { Id = x, Index = i })
                .First(x => x.Id == gfxData.playerCarID).Index;

            #region OnTrack Data

            frame.PacketId = physicsData.PacketId;
            // Throttle, brake and steering are multiplied by 100, so a reading of 0.5 becomes 50.
            frame.Throttle = physicsData.Throttle * 100.0f;
            frame.Brake = physicsData.Brake * 100.0f;
            frame.CurrentGear = physicsData.Gear;
            frame.RPM = physicsData.RPM;
            frame.SteeringAngle = physicsData.SteerAngle * 100.0f;
            frame.Speed = physicsData.SpeedKmh;
            frame.ActiveTractionControl = physicsData.TractionControl;
            frame.ABS = physicsData.ABS;
            frame.BrakeBias = physicsData.brakeBias;
            frame.SlipRatio = physicsData.slipRatio;
            frame.TractionControlInAction = physicsData.tcinAction;
            frame.ABSInAction = physicsData.absInAction;
            frame.AutoShifterOn = physicsData.autoShifterOn;
            frame.AccG = physicsData.AccG;
            frame.CurrentLapTime = gfxData.iCurrentTime;
            frame.CurrentSector = gfxData.currentSectorIndex;
            frame.CurrentLocation = gfxData.CarCoordinates[playerCarIndex];
            frame.IdealLineOn = gfxData.idealLineOn;
            frame.TractionControlLevel = gfxData.TC;
            frame.ABSLevel = gfxData.ABS;
            frame.IsValidLap = gfxData.isValidLap;
            // Scaled the same way, e.g. a normalized position of 0.25 becomes 25.
            frame.Distance = gfxData.normalizedCarPosition * 100.0f;
            frame.DistanceTravelled = gfxData.distanceTraveled;
            frame.Penalty = gfxData.penalty;
            frame.PenaltyTime = gfxData.penaltyTime;
            // Laps count from 0: the lap driven after 4 completed laps is lap 4, the number
            // BeginNewLap reports for it when completedLaps reaches 5.
            frame.LapNumber = gfxData.completedLaps;

            #endregion OnTrack Data

            // Update full status
            LastKnownPosition = gfxData.CarCoordinates[playerCarIndex];
            // The teleport and pit checks can clear LapData before CurrentLap decides whether to
            // report it. A lap with a teleport or pit entry then reaches BeginNewLap holding only
            // the frames stored after that point.
            IsInPits = gfxData.isInPitLane == 1;
            // Example: when completedLaps goes from 4 to 5, the setter calls BeginNewLap(4, false)
            // with lap 4's frames. This tick's frame, numbered 5, then becomes the first frame of
            // the next lap.
            CurrentLap = gfxData.completedLaps;
            // The frame is stored after the lap counter moves, so the tick that raises
            // completedLaps starts the next lap and the finished lap ends on its own last frame.
            // Frames are kept only while live and out of the pit box, so the stored lap holds only
            // driving data.
            if (gfxData.isInPit == 0 && gfxData.status == AC_STATUS.AC_LIVE) {
                // Rounded to one decimal, e.g. a position of 0.12345 gives 12.3.
                LapCompletionPercentage = (float)Math.Round(gfxData.normalizedCarPosition * 100, 1);

                LapData.TryAdd(frame.PacketId, frame);
            }

            // Set after the frame is stored, so the first AC_LIVE tick after AC_OFF keeps its
            // frame while a new Session replaces the old one.
            CurrentStatus = gfxData.status;
            
            // Update in-memory session
            Car = Session.CarName = staticData.carModel;
            Session.TrackName = staticData.track;
            Session.TrackConfiguration = staticData.trackConfiguration;
            Session.PenaltiesEnabled = staticData.penaltiesEnabled;
            Session.AidFuelRate = staticData.aidFuelRate;
            Session.AidTireRate = staticData.aidTireRate;
            Session.AidMechanicalDamage = staticData.aidMechanicalDamage;
            Session.AllowTyreBlankets = staticData.aidAllowTyreBlankets;
            Session.AidStability = staticData.aidStability;
            Session.AidAutoclutch = staticData.aidAutoClutch;
            Session.SMVersion = staticData.smVersion;
            Session.ACCVersion = staticData.acVersion;
            // BeginNewLap checks this value, but it is written after CurrentLap has run, so a lap
            // change is judged by the session type read on the previous tick.
            Session.SessionType = gfxData.sessionType;
            Session.TrackCondition = gfxData.trackStatus;
            Session.TyreCompound = gfxData.tyreCompound;
            Session.WindSpeed = gfxData.windSpeed;
            Session.WindDirection = gfxData.windDirection;

            // Update Property
            PlayerName = staticData.playerName + " " + staticData.playerSurname;
            // PlayerName joins first name and surname with one space; it, TrackName and
            // SessionType raise callbacks only on change.
            TrackName = staticData.track;
            SessionType = gfxData.sessionType;
        }

        /// <summary>
        /// The tick is skipped only when both checks match: the spline length is zero and the
        /// configuration equals the literal "track config".
        /// </summary>
        private bool HasACData(SPageFileStatic staticData) => staticData.trackSPlineLength != 0 ||
                                                              staticData.trackConfiguration != "track config";


        public void Start()
        {
            UpdateTimer?.Start();
        }

        public void Stop()
        {
            UpdateTimer?.Stop();
        }

        /// <summary>
        /// Stored on the current Session and carried into each replacement Session that
        /// CurrentStatus creates.
        /// </summary>
        public void SetPlatform(string platform)
        {
            Session.Platform = platform;
        }

        public void SetInputType(string inputType)
        {
            Session.InputDevice = inputType;
        }


        ACCSession IDravevioTelemetryHandler<ACCSession, ACCLapPackage>.GetSession() => Session;

        #region IDravevioTelemetryHandler

        private event EventHandler<LapCompletedEventArgs<ACCSession, ACCLapPackage>>? onLapCompleted;

        /// <summary>
        /// The interface event forwards to the private onLapCompleted, which BeginNewLap raises for
        /// each reported lap.
        /// </summary>
        event EventHandler<LapCompletedEventArgs<ACCSession, ACCLapPackage>>? IDravevioTelemetryHandler<ACCSession, ACCLapPackage>.
            OnLapCompleted
        {
            add => onLapCompleted += value;
            remove => onLapCompleted -= value;
        }
        /// <summary>
        /// Holds the package from the most recent reported lap; dropped laps leave it unchanged.
        /// </summary>
        ACCLapPackage IDravevioTelemetryHandler<ACCSession, ACCLapPackage>.GetLastLap() => LastLapPackage;

        #endregion

        private ACCLapPackage LastLapPackage { get; set; }

        /// <summary>
        /// Checks in priority order: any error, then not running, then live data, otherwise
        /// running. It both sets HandlerStatus and returns the value.
        /// </summary>
        private HandlerStatus UpdateHandlerStatus()
        {
            // make it easier for a client to predict a fatal error is a possibility
            if (Errors.Count > 0) return HandlerStatus = HandlerStatus.Error;

            // no --then start the handler
            if (!IsRunning) return HandlerStatus = HandlerStatus.Initialized;

            // A running handler counts as receiving data only while the game reports live data.
            if (CurrentStatus == AC_STATUS.AC_LIVE) return HandlerStatus = HandlerStatus.ReceivingData;
            
            return HandlerStatus = HandlerStatus.Running;
        }

        #region IDravevioTelemetryHandler

        /// <summary>
        /// Always succeeds; the timer already polls, so this only changes the reported status.
        /// </summary>
        bool IDravevioTelemetryHandler.StartHandler()
        {
            IsRunning = true;

            UpdateHandlerStatus();

            return true;
        }

        // force can be used to stop straight away
        bool IDravevioTelemetryHandler.StopHandler(bool force)
        {
            // Without force, stopping is refused while the game reports AC_LIVE, and the caller
            // must try again later.
            if (CurrentStatus == AC_STATUS.AC_LIVE && !force)
            {
                // don't disconnect, wait until there isn't any telemetry comeing in before disconnecting
                return false;
            }

            IsRunning = false;
            UpdateHandlerStatus();

            return true;
        }

        #endregion

        private bool IsDrivingSession(AC_SESSION_TYPE sessionType)
        {
            // Any session type except AC_UNKNOWN counts as driving.
            return sessionType != AC_SESSION_TYPE.AC_UNKNOWN;
        }

        private void BeginNewLap(int completedLapNumber, bool dropLap)
        {
            if (IsDrivingSession(Session.SessionType))
            {

                // ConcurrentDictionary gives no enumeration order, so the frames are sorted by
                // PacketId into a plain dictionary before LapData is emptied.
                var lapData = LapData.OrderBy(o => o.Value.PacketId).ToDictionary(entry => entry.Key, entry => entry.Value);
                // Cleared even when the lap is dropped, so a dropped lap's frames never reach the
                // next lap.
                LapData.Clear();

                DravevioLogger.Debug($"Current lap: {completedLapNumber}");

                // Note: When you first enter the track, the game sets your current lap to 1 --this lap won't track data
                if (!dropLap)
                {
                    DravevioLogger.Debug($"{completedLapNumber} completed");

                    // Callback the lap --we need to do this before we re-init the lapData var
                    OnLapCompleted?.Invoke(completedLapNumber, lapData, Session);

                    // The package takes DriverStatus before the promotion below, so the first lap
                    // after leaving the pits is labelled OutLap and later ones FlyingLap.
                    var lapPackage = new ACCLapPackage(lapData);
                    lapPackage.DriverStatus = DriverStatus;
                    LastLapPackage = lapPackage;
                    this.onLapCompleted?.Invoke(this,
                        new LapCompletedEventArgs<ACCSession, ACCLapPackage>(Session,
                            lapPackage, true));
                    if (DriverStatus == DriverStatus.OutLap || DriverStatus == DriverStatus.Unknown)
                    {
                        DriverStatus = DriverStatus.FlyingLap;
                    }
                }
            }
            else
            {
                // On this path LapData is not cleared, so its frames carry into the next lap until
                // something else clears them.
                DravevioLogger.Debug($"Not in Hotlap mode, ignoring lap time - Mode: {Session.SessionType}");
            }
        }

        private void DriverStatusChanged(ACCDriverStatus driverStatus)
        {
            // Example: starting from Unknown, leaving the pits sends OnTrack and gives OutLap.
            // Completing that lap promotes it to FlyingLap in BeginNewLap, later OnTrack reports
            // keep FlyingLap, and entering the pits gives InGarage.
            switch (driverStatus)
            {
                case ACCDriverStatus.InPits:
                    DriverStatus = DriverStatus.InGarage;
                    break;
                case ACCDriverStatus.OnTrack when DriverStatus == DriverStatus.InGarage ||
                                                  DriverStatus == DriverStatus.Unknown:
                    DriverStatus = DriverStatus.OutLap;
                    break;
                case ACCDriverStatus.OnTrack:
                    break;
                case ACCDriverStatus.Unknown:
                default:
                    DriverStatus = DriverStatus.Unknown;
                    break;
            }
        }
    }
}
