/*
 * Lays out a packet as a header followed directly by a four-character event code; Pack = 1 leaves
 * no gap between them.
 */
using TellaVik.Packets;
using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct EventDataPacket
    {
        public PacketHeader m_header;                // Header

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public char[] m_eventStringCode;   // Event String Code, see below
    }
}
