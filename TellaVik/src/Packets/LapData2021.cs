using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// One car's lap entry, 43 bytes; the 2022 lap packet uses the same entry.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapData2021
    {
        public uint m_lastLapTimeInMS;              // time of the previous lap, ms
        public uint m_currentLapTimeInMS;           // time into the lap in progress, ms
        public UInt16 m_sector1TimeInMS;            // first sector of the lap in progress, ms (0 until it is done)
        public UInt16 m_sector2TimeInMS;            // second sector of the lap in progress, ms (0 until it is done)
        public float m_lapDistance;                 // metres into the lap
        public float m_totalDistance;               // metres driven in the session
        public float m_safetyCarDelta;              // seconds, against the safety car
        public byte m_carPosition;                  // race position
        public byte m_currentLapNum;                // number of the lap in progress
        public byte m_pitStatus;                    // 0 none, 1 pitting, 2 in the pit area
        public byte m_numPitStops;                  // pit stops made
        public byte m_sector;                       // 0, 1 or 2
        public byte m_currentLapInvalid;            // 1 once the lap in progress is invalid
        public byte m_penalties;                    // time penalties to add, s
        public byte m_warnings;                     // warnings given
        public byte m_numUnservedDriveThroughPens;  // drive-throughs still to serve
        public byte m_numUnservedStopGoPens;        // stop-gos still to serve
        public byte m_gridPosition;                 // starting position
        public byte m_driverStatus;                 // values of DriverStatus, 0 to 4
        public byte m_resultStatus;                 // 0 invalid, 1 inactive, 2 active, 3 finished, 4 did not finish, 5 disqualified, 6 not classified, 7 retired
        public byte m_pitLaneTimerActive;           // 1 while in the pit lane
        public UInt16 m_pitLaneTimeInLaneInMS;      // time in the pit lane so far, ms
        public UInt16 m_pitStopTimerInMS;           // time stationary in the pit stop, ms
        public byte m_pitStopShouldServePen;        // 1 if a penalty is served at this stop
    }
}
