using System;
using System.Runtime.InteropServices;

namespace TellaVik.Utils.IRSdk
{
    /// <summary>
    /// One telemetry buffer slot: the tick it holds and where its row starts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IRSdkVarBuf
    {
        public Int32 tickCount;                                         // tick of the row in this slot
        public Int32 bufOffset;                                         // where the row starts, from the start of the header

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Int32[] pad;                                             // fills the slot to 16 bytes
    };

    /// <summary>
    /// The 112-byte header at the start of the shared memory and of a telemetry file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IRSdkHeader
    {
        public Int32 ver;                                               // header version
        public IRSdkStatusField status;                                 // connection status flags
        public Int32 tickRate;                                          // rows written per second

        // the session YAML: a counter that goes up with each new text, its length and position
        public Int32 sessionInfoUpdate;
        public Int32 sessionInfoLen;
        public Int32 sessionInfoOffset;

        // the variables: how many headers, and where they start
        public Int32 numVars;
        public Int32 varHeaderOffset;

        public Int32 numBuf;                                            // slots of varBuf in use, at most IRSdkDefines.MaxBufs
        public Int32 bufLen;                                            // bytes in one row

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Int32[] pad1;                                            // fills the header to a multiple of 16 bytes

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IRSdkDefines.MaxBufs)]
        public IRSdkVarBuf[] varBuf;
    };

    /// <summary>
    /// Follows the header in a telemetry file; SessionRecordCount is the number of rows recorded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IRSdkDiskSubHeader
    {
        public Int64 SessionStartDate;                                  // seconds since 1970
        public double SessionStartTime;
        public double SessionEndTime;
        public Int32 SessionLapCount;
        public Int32 SessionRecordCount;
    };
}
