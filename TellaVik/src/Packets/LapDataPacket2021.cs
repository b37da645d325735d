/*
 * Lays out a header followed by a fixed array of 22 lap records, packed without padding.
 */
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct LapDataPacket2021
    {
        public PacketHeader2021 m_header;			// PacketHeader

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public LapData2021[] m_lapData;
    }
}
