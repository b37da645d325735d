using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// This packet details car damage parameters for all the cars in the race.
    /// 
    /// The array is indexed by vehicle index.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CarDamagePacket2021
    {
        /// <summary>
        /// Pack = 1 means no padding between fields, matching the packet bytes field for field.
        /// </summary>
        public PacketHeader2021 m_header; // Header

        /// <summary>
        /// Always 22 entries when marshalled, whatever the actual car count.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarDamageData2021[] m_carDamageData; // m_numCars of m_carDamageData
    }

    /// <summary>
    /// Same layout as the 2021 packet but holding 2022 damage entries; it reuses the 2021 header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public unsafe struct CarDamagePacket2022
    {
        public PacketHeader2021 m_header; // Header

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarDamageData2022[] m_carDamageData; // m_numCars of m_carDamageData
    }
}
