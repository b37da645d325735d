/*
 * Declares the managed mirror of a fixed binary block so the marshaller can copy raw bytes into
 * these fields in declaration order. Every offset follows from the fields above it, so adding,
 * removing or reordering any member shifts all later fields, including the deprecated ones. With
 * Pack = 4 and a Unicode character set, each inline string takes two bytes per character and
 * numeric fields start on four-byte boundaries.
 */
using System.Runtime.InteropServices;

namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    /// <summary>
    /// The static page of the shared memory ("Local\acpmf_static"), written once per session.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct SPageFileStatic
    {
        /// <summary>
        /// ByValTStr counts characters, so these 15 take 30 bytes. The last slot holds the
        /// terminator, which leaves at most 14 readable characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string smVersion;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 15)]
        public string acVersion;
        public int numberOfSessions;
        public int numCars;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string carModel;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string track;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string playerName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string playerSurname;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string playerNick;
        /// <summary>
        /// The five 33-character strings start at offset 68 and end at 398, so this int is padded
        /// to start at 400.
        /// </summary>
        public int sectorCount;
        public float maxTorque;
        public float maxPower;
        public int maxRpm;
        public float maxFuel;
        /// <summary>
        /// ByValArray marshals exactly four floats inline, so after marshalling the managed array
        /// has length 4.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] suspensionMaxTravel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] tyreRadius;
        public float maxTurboBoost;
        /// <summary>
        /// These two fields hold four bytes each, which keeps every later field at its offset.
        /// </summary>
        public float deprecated_1;
        public float deprecated_2;
        public int penaltiesEnabled;
        public float aidFuelRate;
        public float aidTireRate;
        public float aidMechanicalDamage;
        public int aidAllowTyreBlankets;
        public float aidStability;
        public int aidAutoClutch;
        public int aidAutoBlip;
        public int hasDRS;
        public int hasERS;
        public int hasKERS;
        public float kersMaxJ;
        public int engineBrakeSettingsCount;
        public int ersPowerControllerCount;
        public float trackSPlineLength;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string trackConfiguration;
        public float ersMaxJ;
        public int isTimedRace;
        public int hasExtraLap;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string carSkin;
        public int reversedGridPositions;
        public int PitWindowStart;
        public int PitWindowEnd;
        public int isOnline;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string dryTyresName;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 33)]
        public string wetTyresName;
    }
}
