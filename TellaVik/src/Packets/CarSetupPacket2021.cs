using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// This packet provides some of the details of the car setup.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CarSetupPacket2021
    {
        public PacketHeader2021 m_header; // Header

        /// <summary>
        /// Fixed at 22 setups, indexed by vehicle index, and marshalled with no padding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarSetupData2021[] m_carSetups;
    }
}
