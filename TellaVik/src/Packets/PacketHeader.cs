using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// The 2019 header: 23 bytes, the fields of SparseHeader followed by the player's car index,
    /// without the secondary player index that PacketHeader2021 adds.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketHeader
    {
        public UInt16 m_packetFormat;            // 2019
        public byte m_gameMajorVersion;          // Game major version - "X.00"
        public byte m_gameMinorVersion;          // Game minor version - "1.XX"
        public byte m_packetVersion;             // Version of this packet type, all start from 1
        public byte m_packetId;                  // Identifier for the packet type, see below
        public UInt64 m_sessionUUID;		     // Unique identifier for the session
        public float m_sessionTime;		         // Session timestamp
        public uint m_frameIdentifier;		     // Identifier for the frame the data was retrieved on
        public byte m_playerCarIndex;		     // Index of player's car in the array
    }
}
