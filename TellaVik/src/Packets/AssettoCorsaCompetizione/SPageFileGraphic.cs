/*
 * Mirrors the game's graphics page so the whole page can be marshaled in one piece: fields are
 * laid out in declaration order with Pack = 4, strings are fixed UTF-16 buffers and arrays have
 * fixed lengths. Moving, inserting or resizing any field shifts every field after it. A default
 * instance holds null for every string and array; marshaling from the page fills them, and each
 * string ends at its first NUL.
 */
using System.Runtime.InteropServices;

namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    /// <summary>
    /// The graphics page of the shared memory ("Local\acpmf_graphics"). Strings are fixed UTF-16
    /// arrays; the slot of CarCoordinates whose CarID equals playerCarID is the player's car.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct SPageFileGraphic
    {
        public int packetId;
        public AC_STATUS status;
        public AC_SESSION_TYPE sessionType;
        /// <summary>
        /// ByValTStr with SizeConst 15 reserves 15 UTF-16 chars, 30 bytes, with the terminator
        /// counted in that length.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string currentTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string lastTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string bestTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string split;
        public int completedLaps;
        public int position;
        public int iCurrentTime;                        // milliseconds
        public int iLastTime;
        public int iBestTime;
        public float sessionTimeLeft;
        public float distanceTraveled;
        public int isInPit;
        public int currentSectorIndex;
        public int lastSectorTime;
        public int numberOfLaps;
        /// <summary>
        /// 33 UTF-16 chars take 66 bytes, not a multiple of 4, so Pack = 4 may insert padding
        /// before the next float.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string tyreCompound;
        public float replayTimeMultiplier;
        public float normalizedCarPosition;             // 0 to 1 around the lap
        public int activeCars;
        /// <summary>
        /// CarCoordinates[i] and CarID[i] describe the same slot, so both arrays have to keep 60
        /// entries; Coordinate's marshaled size times 60 sets where every later field sits.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public Coordinate[] CarCoordinates;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 60)]
        public int[] CarID;
        public int playerCarID;
        public float penaltyTime;
        public AC_FLAG_TYPE flag;
        /// <summary>
        /// penalty, trackGripStatus and the rain fields are int-based enums, 4 bytes each like the
        /// ints around them.
        /// </summary>
        public PenaltyShortcut penalty;
        public int idealLineOn;
        public int isInPitLane;
        public float surfaceGrip;
        public int mandatoryPitDone;
        public float windSpeed;
        public float windDirection;
        public int isSetupMenuVisible;
        public int mainDisplayIndex;
        public int secondaryDisplayIndex;
        public int TC;
        public int TCCut;
        public int EngineMap;
        public int ABS;
        public float fuelXLap;
        public int rainLights;
        public int flashingLights;
        public int lightsStage;
        public float exhaustTemperature;
        public int wiperLV;
        public int DriverStintTotalTimeLeft;
        public int DriverStintTimeLeft;
        public int rainTyres;
        public int sessionIndex;
        public float usedFuel;
        /// <summary>
        /// The same 30-byte buffer as currentTime; estimatedLapTime and trackStatus below follow
        /// the same rule for their sizes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string deltaLapTime;
        public int iDeltaLapTime;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string estimatedLapTime;
        public int iEstimatedLapTime;
        public int isDeltaPositive;
        public int iSplit;
        public int isValidLap;
        public float fuelEstimatedLaps;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string trackStatus;
        public int missingMandatoryPits;
        public float Clock;
        public int directionLightsLeft;
        public int directionLightsRight;
        public int GlobalYellow;
        public int GlobalYellow1;
        public int GlobalYellow2;
        public int GlobalYellow3;
        public int GlobalWhite;
        public int GlobalGreen;
        public int GlobalChequered;
        public int GlobalRed;
        public int mfdTyreSet;
        public float mfdFuelToAdd;
        public float mfdTyrePressureLF;
        public float mfdTyrePressureRF;
        public float mfdTyrePressureLR;
        public float mfdTyrePressureRR;
        public ACC_TRACK_GRIP_STATUS trackGripStatus;
        public ACC_RAIN_INTENSITY rainIntensity;
        public ACC_RAIN_INTENSITY rainIntensityIn10min;
        public ACC_RAIN_INTENSITY rainIntensityIn30min;
        public int currentTyreSet;
        public int strategyTyreSet;
        public int gapAhead;
        public int gapBehind;
    }
}
