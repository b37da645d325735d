using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
        /// <summary>
        /// The first two fields repeat the 2021 lap packet layout. The two time-trial indices come
        /// after the 22 entries, so a reader of the 2021 layout sees the same prefix.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct LapDataPacket2022
        {
            public PacketHeader2021 m_header;			// PacketHeader

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
            public LapData2021[] m_lapData;

            /// <summary>
            /// 255 marks "no car" and lies outside the 0–21 index range of the lap array.
            /// </summary>
            public byte m_timeTrialPBCarIdx;		    // Index of Personal Best car in time trial (255 if invalid)
            public byte m_timeTrialRivalCarIdx;		    // Index of Rival car in time trial (255 if invalid)
        }



    /// <summary>
    /// With Pack = 1 each zone is 5 bytes: a 4-byte float followed by a single byte.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MarshalZone2021
    {
            /// <summary>
            /// The value is a fraction of the lap, for example 0.25 for a quarter of the way round.
            /// </summary>
            public float m_zoneStart;   // Fraction (0..1) of way through the lap the marshal zone starts
            public byte m_zoneFlag;     // -1 = invalid/unknown, 0 = none, 1 = green, 2 = blue, 3 = yellow, 4 = red
        };
}
