using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// One car's damage entry in F1 22, 42 bytes: the 2021 entry with an ERS fault after the DRS
    /// fault and the engine blown and seized flags at the end.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarDamageData2022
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
        public byte m_ersFault;                 // 1 on a fault
        public byte m_gearBoxDamage;            // %
        public byte m_engineDamage;             // %
        public byte m_engineMGUHWear;           // %
        public byte m_engineESWear;             // %
        public byte m_engineCEWear;             // %
        public byte m_engineICEWear;            // %
        public byte m_engineMGUKWear;           // %
        public byte m_engineTCWear;             // %
        public byte m_engineBlown;              // 1 when blown
        public byte m_engineSeized;             // 1 when seized
    }
}
