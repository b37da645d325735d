using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// This holds only the first eight header fields, 22 bytes, which are enough to read
    /// m_packetFormat and m_packetId before choosing a full layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SparseHeader
    {
        /// <summary>
        /// The offsets here must stay identical to the start of PacketHeader2021 so that the same
        /// bytes can be read as either struct.
        /// </summary>
        public UInt16 m_packetFormat;            // 2019
        public byte m_gameMajorVersion;          // Game major version - "X.00"
        public byte m_gameMinorVersion;          // Game minor version - "1.XX"
        public byte m_packetVersion;             // Version of this packet type, all start from 1
        public byte m_packetId;                  // Identifier for the packet type, see below
        public UInt64 m_sessionUUID;		     // Unique identifier for the session
        public float m_sessionTime;		         // Session timestamp
        public uint m_frameIdentifier;		     // Identifier for the frame the data was retrieved on
    }
}
