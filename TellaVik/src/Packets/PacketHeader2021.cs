using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// With Pack = 1 the header is 24 bytes: 2 + 1 + 1 + 1 + 1 + 8 + 4 + 4 + 1 + 1.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct PacketHeader2021
    {
        /// <summary>
        /// m_packetFormat is read before anything else to decide which packet layout applies.
        /// </summary>
        public UInt16 m_packetFormat;            // 2021
        public byte m_gameMajorVersion;          // Game major version - "X.00"
        public byte m_gameMinorVersion;          // Game minor version - "1.XX"
        public byte m_packetVersion;             // Version of this packet type, all start from 1
        /// <summary>
        /// m_packetId selects which packet struct the rest of the datagram is marshalled into.
        /// </summary>
        public byte m_packetId;                  // Identifier for the packet type, see below
        /// <summary>
        /// The 8-byte session id is not aligned to an 8-byte boundary here; Pack = 1 keeps it at
        /// offset 6.
        /// </summary>
        public UInt64 m_sessionUUID;		     // Unique identifier for the session
        public float m_sessionTime;		         // Session timestamp
        public uint m_frameIdentifier;		     // Identifier for the frame the data was retrieved on
        /// <summary>
        /// This is an index into the 22-entry per-car arrays of the packet bodies.
        /// </summary>
        public byte m_playerCarIndex;		     // Index of player's car in the array
        public byte m_secondaryPlayerCarIndex;   // Index of secondary player's car in the array (splitscreen)
                                                 // 255 if no second player
    }
}
