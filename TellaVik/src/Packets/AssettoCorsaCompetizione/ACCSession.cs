/*
 * Holds the metadata of one ACC session as public fields, exposes a fixed sim name and the ACC
 * version through IDravevioSession, and tracks whether the session is still open through a
 * nullable finish time.
 */
using TellaVik.Packets.AssettoCorsaCompetizione;
using TellaVik.Utils;
using System;

namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    public class ACCSession : IDravevioSession
    {
        public string SessionGuid;
        public string TrackName;
        public string TrackConfiguration;
        public string CarName;
        public string Platform;
        public string InputDevice;
        public int PenaltiesEnabled;
        public float AidFuelRate;
        public float AidTireRate;
        public float AidMechanicalDamage;
        public float AllowTyreBlankets;
        public float AidStability;
        public int AidAutoclutch;
        public string SMVersion;
        public string ACCVersion;
        public string TrackCondition;
        public AC_SESSION_TYPE SessionType;
        public string TyreCompound;
        public float WindSpeed;
        public float WindDirection;
        public DateTime StartedAt;
        public DateTime? FinishedAt;

        string IDravevioSession.SimName
        {
            get
            {
                return "Assetto Corsa Competizione";
            }
        }

        string IDravevioSession.Version { get { return ACCVersion; } }

        public ACCSession()
        {
            // Each instance gets a fresh GUID and a UTC start time; platform and input device
            // default to pc and wheel and can be overwritten afterwards.
            SessionGuid = Guid.NewGuid().ToString();
            StartedAt = DateTime.UtcNow;
            Platform = "pc";
            InputDevice = "wheel";
        }

        public void Finished()
        {
            // A second call overwrites the earlier finish time.
            this.FinishedAt = DateTime.UtcNow;
        }

        public bool IsOpen()
        {
            // Stays true until Finished has been called.
            return this.FinishedAt == null;
        }
    }
}
