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
        public float[] m_tyresWear;             // Tyre wear (percentage)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresDamage;            // Tyre damage (percentage)
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_brakesDamage;           // Brakes damage (percentage)
        public byte m_frontLeftWingDamage;      // Front left wing damage (percentage)
        public byte m_frontRightWingDamage;     // Front right wing damage (percentage)
        public byte m_rearWingDamage;           // Rear wing damage (percentage)
        public byte m_floorDamage;              // Floor damage (percentage)
        public byte m_diffuserDamage;           // Diffuser damage (percentage)
        public byte m_sidepodDamage;            // Sidepod damage (percentage)
        public byte m_drsFault;                 // Indicator for DRS fault, 0 = OK, 1 = fault
        public byte m_gearBoxDamage;            // Gear box damage (percentage)
        public byte m_engineDamage;             // Engine damage (percentage)
        public byte m_engineMGUHWear;           // Engine wear MGU-H (percentage)
        public byte m_engineESWear;             // Engine wear ES (percentage)
        public byte m_engineCEWear;             // Engine wear CE (percentage)
        public byte m_engineICEWear;            // Engine wear ICE (percentage)
        public byte m_engineMGUKWear;           // Engine wear MGU-K (percentage)
        public byte m_engineTCWear;             // Engine wear TC (percentage)
    }
}
