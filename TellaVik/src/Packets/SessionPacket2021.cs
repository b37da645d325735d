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
        public byte m_sessionType;              // same codes as the session packet's m_sessionType
        public byte m_timeOffset;               // minutes ahead
        public byte m_weather;                  // 0 clear, 1 light cloud, 2 overcast, 3 light rain, 4 heavy rain, 5 storm
        public sbyte m_trackTemperature;        // °C
        public sbyte m_trackTemperatureChange;  // 0 up, 1 down, 2 no change
        public sbyte m_airTemperature;          // °C
        public sbyte m_airTemperatureChange;    // 0 up, 1 down, 2 no change
        public byte m_rainPercentage;           // 0 to 100
    }

    /// <summary>
    /// The session packet, 625 bytes in the 2021 format. F1 22 sends the same layout with the last
    /// four fields added (632 bytes); a 2021 datagram leaves them zero.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SessionPacket2021
    {
        public PacketHeader2021 m_header;           // Header

        public byte m_weather;                      // 0 clear, 1 light cloud, 2 overcast, 3 light rain, 4 heavy rain, 5 storm
        public sbyte m_trackTemperature;            // °C
        public sbyte m_airTemperature;              // °C
        public byte m_totalLaps;                    // laps of a race
        public UInt16 m_trackLength;                // metres
        public byte m_sessionType;                  // 0 unknown, 1-3 P1-P3, 4 short P, 5-7 Q1-Q3, 8 short Q, 9 one-shot Q,
                                                    // 10 R, 11 R2, then 12 time trial (2021) or 12 R3, 13 time trial (F1 22)
        public sbyte m_trackId;                     // -1 unknown, else the track id
        public byte m_formula;                      // 0 F1 modern, 1 F1 classic, 2 F2, 3 F1 generic
        public UInt16 m_sessionTimeLeft;            // s
        public UInt16 m_sessionDuration;            // s
        public byte m_pitSpeedLimit;                // km/h
        public byte m_gamePaused;
        public byte m_isSpectating;
        public byte m_spectatorCarIndex;
        public byte m_sliProNativeSupport;
        public byte m_numMarshalZones;              // zones in use of the 21

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 21)]
        public MarshalZone2021[] m_marshalZones;

        public byte m_safetyCarStatus;              // 0 none, 1 full, 2 virtual, 3 formation lap
        public byte m_networkGame;                  // 0 offline, 1 online
        public byte m_numWeatherForecastSamples;    // samples in use of the 56

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 56)]
        public WeatherForecastSample2021[] m_weatherForecastSamples;

        public byte m_forecastAccuracy;             // 0 perfect, 1 approximate
        public byte m_aiDifficulty;                 // 0 to 110
        public uint m_seasonLinkIdentifier;
        public uint m_weekendLinkIdentifier;
        public uint m_sessionLinkIdentifier;
        public byte m_pitStopWindowIdealLap;
        public byte m_pitStopWindowLatestLap;
        public byte m_pitStopRejoinPosition;
        public byte m_steeringAssist;               // 0 off, 1 on
        public byte m_brakingAssist;                // 0 off, 1 low, 2 medium, 3 high
        public byte m_gearboxAssist;                // 1 manual, 2 manual with suggested gear, 3 automatic
        public byte m_pitAssist;                    // 0 off, 1 on
        public byte m_pitReleaseAssist;             // 0 off, 1 on
        public byte m_ERSAssist;                    // 0 off, 1 on
        public byte m_DRSAssist;                    // 0 off, 1 on
        public byte m_dynamicRacingLine;            // 0 off, 1 corners only, 2 full
        public byte m_dynamicRacingLineType;        // 0 2D, 1 3D

        public byte m_gameMode;                     // F1 22 on
        public byte m_ruleSet;                      // F1 22 on
        public uint m_timeOfDay;                    // F1 22 on: minutes after midnight
        public byte m_sessionLength;                // F1 22 on: 0 none, 2 very short, 3 short, 4 medium, 5 medium long, 6 long, 7 full
    }
}
