using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// One weather forecast sample of the session packet, 8 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct WeatherForecastSample2021
    {
        public byte m_sessionType;              // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P, 5 = Q1
                                                // 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ, 10 = R, 11 = R2, 12 = Time Trial
        public byte m_timeOffset;               // Time in minutes the forecast is for
        public byte m_weather;                  // Weather - 0 = clear, 1 = light cloud, 2 = overcast
                                                // 3 = light rain, 4 = heavy rain, 5 = storm
        public sbyte m_trackTemperature;        // Track temp. in degrees Celsius
        public sbyte m_trackTemperatureChange;  // Track temp. change - 0 = up, 1 = down, 2 = no change
        public sbyte m_airTemperature;          // Air temp. in degrees celsius
        public sbyte m_airTemperatureChange;    // Air temp. change - 0 = up, 1 = down, 2 = no change
        public byte m_rainPercentage;           // Rain percentage (0-100)
    }

    /// <summary>
    /// The session packet, 625 bytes in the 2021 format. F1 22 sends the same layout with the last
    /// four fields added (632 bytes); a 2021 datagram leaves them zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SessionPacket2021
    {
        public PacketHeader2021 m_header;           // Header

        public byte m_weather;                      // Weather - 0 = clear, 1 = light cloud, 2 = overcast
                                                    // 3 = light rain, 4 = heavy rain, 5 = storm
        public sbyte m_trackTemperature;            // Track temp. in degrees celsius
        public sbyte m_airTemperature;              // Air temp. in degrees celsius
        public byte m_totalLaps;                    // Total number of laps in this race
        public UInt16 m_trackLength;                // Track length in metres
        public byte m_sessionType;                  // 0 = unknown, 1 = P1, 2 = P2, 3 = P3, 4 = Short P
                                                    // 5 = Q1, 6 = Q2, 7 = Q3, 8 = Short Q, 9 = OSQ
                                                    // 10 = R, 11 = R2, 12 = R3, 13 = Time Trial
        public sbyte m_trackId;                     // -1 for unknown, 0-21 for tracks, see appendix
        public byte m_formula;                      // Formula, 0 = F1 Modern, 1 = F1 Classic, 2 = F2,
                                                    // 3 = F1 Generic
        public UInt16 m_sessionTimeLeft;            // Time left in session in seconds
        public UInt16 m_sessionDuration;            // Session duration in seconds
        public byte m_pitSpeedLimit;                // Pit speed limit in kilometres per hour
        public byte m_gamePaused;                   // Whether the game is paused
        public byte m_isSpectating;                 // Whether the player is spectating
        public byte m_spectatorCarIndex;            // Index of the car being spectated
        public byte m_sliProNativeSupport;          // SLI Pro support, 0 = inactive, 1 = active
        public byte m_numMarshalZones;              // Number of marshal zones to follow

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public MarshalZone2021[] m_marshalZones;    // List of marshal zones – max 21

        public byte m_safetyCarStatus;              // 0 = no safety car, 1 = full, 2 = virtual, 3 = formation lap
        public byte m_networkGame;                  // 0 = offline, 1 = online
        public byte m_numWeatherForecastSamples;    // Number of weather samples to follow

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public WeatherForecastSample2021[] m_weatherForecastSamples;   // Array of weather forecast samples

        public byte m_forecastAccuracy;             // 0 = Perfect, 1 = Approximate
        public byte m_aiDifficulty;                 // AI Difficulty rating – 0-110
        public uint m_seasonLinkIdentifier;         // Identifier for season - persists across saves
        public uint m_weekendLinkIdentifier;        // Identifier for weekend - persists across saves
        public uint m_sessionLinkIdentifier;        // Identifier for session - persists across saves
        public byte m_pitStopWindowIdealLap;        // Ideal lap to pit on for current strategy (player)
        public byte m_pitStopWindowLatestLap;       // Latest lap to pit on for current strategy (player)
        public byte m_pitStopRejoinPosition;        // Predicted position to rejoin at (player)
        public byte m_steeringAssist;               // 0 = off, 1 = on
        public byte m_brakingAssist;                // 0 = off, 1 = low, 2 = medium, 3 = high
        public byte m_gearboxAssist;                // 1 = manual, 2 = manual & suggested gear, 3 = auto
        public byte m_pitAssist;                    // 0 = off, 1 = on
        public byte m_pitReleaseAssist;             // 0 = off, 1 = on
        public byte m_ERSAssist;                    // 0 = off, 1 = on
        public byte m_DRSAssist;                    // 0 = off, 1 = on
        public byte m_dynamicRacingLine;            // 0 = off, 1 = corners only, 2 = full
        public byte m_dynamicRacingLineType;        // 0 = 2D, 1 = 3D

        public byte m_gameMode;                     // F1 22 only: game mode id
        public byte m_ruleSet;                      // F1 22 only: ruleset id
        public uint m_timeOfDay;                    // F1 22 only: local time of day - minutes since midnight
        public byte m_sessionLength;                // F1 22 only: 0 = none, 2 = very short, 3 = short, 4 = medium
                                                    // 5 = medium long, 6 = long, 7 = full
    }
}
