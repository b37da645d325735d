/*
 * Lays out a header followed by exactly 22 car status records, packed without padding, for reading
 * raw bytes.
 */
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarStatusDataPacket2021
    {
        public PacketHeader2021 m_header;                   // Header

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarStatusData2021[] m_carStatusData;
    }
}
