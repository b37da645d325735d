/*
 * Holds one session's description: sim name, track, player, assists, game version and similar
 * values. Four properties (sessionType, trackId, teamId, driverStatus) raise PropertyChanged on
 * assignment. Every other value is a plain public field that notifies nobody. Clone copies all of
 * them into a new instance with the same sim name.
 */
using TellaVik.Packets;
using System.ComponentModel;

namespace TellaVik.Utils
{
    ///<inheritdoc/>
    public class DravevioSession : IDravevioSession, INotifyPropertyChanged
    {
        /// <summary>
        /// The sim name is exposed only through the interface. The private get-only property backs
        /// it.
        /// </summary>
        string IDravevioSession.SimName => SimName;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged,
        /// because it never compares with the old value.
        /// </summary>
        public int sessionType
        {
            get => _sessionType;
            set
            {
                this._sessionType = value;
                OnPropertyChanged("sessionType");
            }
        }

        public int trackId
        {
            get => _trackId;
            set
            {
                this._trackId = value;
                OnPropertyChanged("trackId");
            }
        }
        /// <summary>
        /// This and the following plain fields can change without any notification. Listeners only
        /// learn about the four wrapped properties.
        /// </summary>
        public int playerCarIndex;
        public int weather;
        public int teamId
        {
            get => _teamId;
            set
            {
                this._teamId = value;
                OnPropertyChanged("teamId");
            }
        }
        public string playerName;
        public DriverStatus driverStatus
        {
            get => _driverStatus;
            set
            {
                this._driverStatus = value;
                OnPropertyChanged("driverStatus");
            }
        }
        public int trackLength;
        public int format;
        public int era;
        public string inputType;
        public string platform;
        public byte tractionControlStatus;
        public byte antiLockBrakesStatus;
        /// <summary>
        /// This starts as null until a constructor or caller sets it.
        /// </summary>
        public string sessionUUID = default;
        public int steeringAssistUsed;
        public int brakingAssistUsed;
        /// <summary>
        /// A fresh instance reports gearbox type 1 unless it is overwritten. Clone carries the
        /// current value over.
        /// </summary>
        public int gearboxType = 1;
        public int dynamicRacingLineAssist;
        public int dynamicRacingLineType;
        public int ersAssist;
        public int drsAssist;
        /// <summary>
        /// This is returned as IDravevioSession.Version, so an unset session reports "0.0".
        /// </summary>
        public string gameVersion = "0.0";
        public int gameMode;
        public int ruleSet;
        public uint timeOfDay;
        public int sessionLength;


        string IDravevioSession.Version => gameVersion;

        /// <summary>
        /// Get-only, so it is fixed at construction and reachable from outside only through
        /// IDravevioSession.SimName.
        /// </summary>
        private string SimName { get; }

        public DravevioSession(string simName)
        {
            SimName = simName;
        }
        /// <summary>
        /// Builds a new instance through the single-argument constructor and copies every value
        /// across. Its initializer runs the notifying setters, but the new object has no
        /// subscribers yet. Handlers attached to this instance are not carried over.
        /// </summary>
        public DravevioSession Clone()
        {
            return (new DravevioSession(SimName)
            {
                sessionType = sessionType,
                trackId = trackId,
                playerCarIndex = playerCarIndex,
                weather = weather,
                teamId = teamId,
                playerName = playerName,
                driverStatus = driverStatus,
                trackLength = trackLength,
                format = format,
                era = era,
                inputType = inputType,
                platform = platform,
                antiLockBrakesStatus = antiLockBrakesStatus,
                tractionControlStatus = tractionControlStatus,
                sessionUUID = sessionUUID,
                steeringAssistUsed = steeringAssistUsed,
                brakingAssistUsed = brakingAssistUsed,
                gearboxType = gearboxType,
                dynamicRacingLineAssist = dynamicRacingLineAssist,
                dynamicRacingLineType = dynamicRacingLineType,
                ersAssist = ersAssist,
                drsAssist = drsAssist,
                gameVersion = gameVersion,
                gameMode = gameMode,
                ruleSet = ruleSet,
                timeOfDay = timeOfDay,
                sessionLength = sessionLength
            });
        }

        /// <summary>
        /// packetFormat is stored in format and formula in era. inputType and platform are always
        /// set to "controller" and "pc". Any field not listed keeps its declared default, for
        /// example gearboxType 1 and gameVersion "0.0".
        /// </summary>
        public DravevioSession(
            string simName,
            int sessionType,
            int trackId,
            int playerCarIndex,
            int weather,
            int teamId,
            string playerName,
            DriverStatus driverStatus,
            int trackLength,
            int packetFormat,
            int formula,
            string sessionUUID
        )
        {
            SimName = simName;
            this.sessionType = sessionType;
            this.trackId = trackId;
            this.playerCarIndex = playerCarIndex;
            this.weather = weather;
            this.teamId = teamId;
            this.playerName = playerName;
            this.driverStatus = driverStatus;
            this.trackLength = trackLength;
            this.format = packetFormat;
            this.era = formula;
            this.inputType = "controller";
            this.platform = "pc";
            this.sessionUUID = sessionUUID;
        }
        /// <summary>
        /// Backing fields for the four notifying properties follow this event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private int _sessionType;
        private int _trackId;
        private int _teamId;
        private DriverStatus _driverStatus;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
