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

    /// <summary>
    /// One car's damage entry in F1 2021, 39 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarDamageData2021
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_tyresWear;             // %, per wheel
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresDamage;            // %, per wheel
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_brakesDamage;           // %, per wheel
        public byte m_frontLeftWingDamage;      // %
        public byte m_frontRightWingDamage;     // %
        public byte m_rearWingDamage;           // %
        public byte m_floorDamage;              // %
        public byte m_diffuserDamage;           // %
        public byte m_sidepodDamage;            // %
        public byte m_drsFault;                 // 1 on a fault
        public byte m_gearBoxDamage;            // %
        public byte m_engineDamage;             // %
        public byte m_engineMGUHWear;           // %
        public byte m_engineESWear;             // %
        public byte m_engineCEWear;             // %
        public byte m_engineICEWear;            // %
        public byte m_engineMGUKWear;           // %
        public byte m_engineTCWear;             // %
    }
}
