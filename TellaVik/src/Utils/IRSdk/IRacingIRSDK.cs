/*
 * Enums give names to raw integer codes, IRSdkVarHeader fixes the byte layout of one variable
 * description, and IRSdkDefines holds the constant names and sizes that the header depends on. The
 * header's string widths come from IRSdkDefines, so changing one of those constants changes the
 * marshalled size of every header.
 */
using System;
using System.Runtime.InteropServices;

namespace TellaVik.Utils.IRSdk
{
    /// <summary>
    /// Values run from Char = 0 to Double = 5, so ETCount is 6, the number of real types listed
    /// before it.
    /// </summary>
    public enum IRSdkVarTypes
    {
        Char = 0,
        Bool,
        Int,
        BitField,
        Float,
        Double,
        ETCount
    };

    /// <summary>
    /// Pack = 1 adds no implicit padding, so the explicit pad array keeps name four-byte aligned: 4
    /// + 4 + 4 + 1 + 3 = 16 bytes come before it.
    /// </summary>
    [Serializable]
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IRSdkVarHeader
    {
        public Int32 type;                                              // irsdk_VarType
        public Int32 offset;                                            // offset fron start of buffer row

        public Int32 count; 	                                        // number of entries 

        public char countAsTime;                                        // is this var a time based var

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public char[] pad;

        /// <summary>
        /// ByValTStr reads a fixed-width inline buffer, so its length must be a compile-time
        /// constant from IRSdkDefines.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IRSdkDefines.MaxString)]
        public string name;                                            // string, zero terminated

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IRSdkDefines.MaxDesc)]
        public string desc;                                            // string, zero terminated

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = IRSdkDefines.MaxString)]
        public string unit;                                            // string, zero terminated
    };

    /// <summary>
    /// Each member is a single bit, so one raw value can hold several flags; for example 0x0C is
    /// Green | Yellow. The uint base is needed because StartGo (0x80000000) is outside the int
    /// range.
    /// </summary>
    [Flags]
    public enum IRSdkSessionFlags : uint
    {
        Checkered = 0x00000001,
        White = 0x00000002,
        Green = 0x00000004,
        Yellow = 0x00000008,
        Red = 0x00000010,
        Blue = 0x00000020,
        Debris = 0x00000040,
        Crossed = 0x00000080,
        YellowWaving = 0x00000100,
        OneLapToGreen = 0x00000200,
        GreenHeld = 0x00000400,
        TenToGo = 0x00000800,
        FiveToGo = 0x00001000,
        RandomWaving = 0x00002000,
        Caution = 0x00004000,
        CautionWaving = 0x00008000,
        Black = 0x00010000,
        Disqualify = 0x00020000,
        Servicible = 0x00040000,
        Furled = 0x00080000,
        Repair = 0x00100000,
        StartHidden = 0x10000000,
        StartReady = 0x20000000,
        StartSet = 0x40000000,
        StartGo = 0x80000000,
    };

    public enum IRSdkSessionState
    {
        Invalid,
        GetInCar,
        Warmup,
        ParadeLaps,
        Racing,
        Checkered,
        CoolDown
    };

    public enum IRSdkWeatherTypes
    {
        Constant = 0,
        Dynamic
    };

    public enum IRSdkSkies
    {
        Clear = 0,
        PartlyCloudy,
        Cloudy,
        Overcast,
    };

    /// <summary>
    /// NotInWorld = -1 gives the rest implicit values: OffTrack = 0, InPitStall = 1, AproachingPits
    /// = 2, OnTrack = 3.
    /// </summary>
    public enum IRSdkTrkLoc
    {
        NotInWorld = -1,
        OffTrack,
        InPitStall,
        AproachingPits,
        OnTrack
    };

    public enum IRSdkDRSState
    {
        NotAvailable = 0,
        WaitForAvailable = 1,
        Available = 2,
        Open = 3,
    };

    public enum IRSdkStatusField
    {
        Connected = 1
    };

    /// <summary>
    /// These are consts and not readonly fields because MaxString and MaxDesc are used as MarshalAs
    /// attribute arguments.
    /// </summary>
    public static class IRSdkDefines
    {
        public const string DataValidEventName = "Local\\IRSDKDataValidEvent";
        public const string MemMapFilename = "Local\\IRSDKMemMapFileName";
        public const Int32 MaxBufs = 4;
        public const Int32 MaxString = 32;
        public const Int32 MaxDesc = 64;
        public const string SimModeFull = "full";// in future could also return 'pitsOut'
    };
}
