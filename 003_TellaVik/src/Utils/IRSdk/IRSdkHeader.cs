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
        public Int32 tickCount;                                         // used to detect changes in data
        public Int32 bufOffset;                                         // offset from header

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Int32[] pad;                                             // (16 byte align)
    };

    /// <summary>
    /// The 112-byte header at the start of the shared memory and of a telemetry file.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IRSdkHeader
    {
        public Int32 ver;                                               // this api header version
        public IRSdkStatusField status;                                 // bitfield using irsdk_StatusField
        public Int32 tickRate;                                          // ticks per second (60 or 360 etc)

        // session information, updated periodicaly
        public Int32 sessionInfoUpdate;                                 // Incremented when session info changes
        public Int32 sessionInfoLen;                                    // Length in bytes of session info string
        public Int32 sessionInfoOffset;                                 // Session info, encoded in YAML format

        // State data, output at tickRate
        public Int32 numVars;                                           // length of array pointed to by varHeaderOffset
        public Int32 varHeaderOffset;                                   // offset to irsdk_varHeader[numVars] array

        public Int32 numBuf;                                            // <= IRSdkDefines.MaxBufs
        public Int32 bufLen;                                            // length in bytes for one line

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public Int32[] pad1;                                            // (16 byte align)

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = IRSdkDefines.MaxBufs)]
        public IRSdkVarBuf[] varBuf;                                    // buffers of data being written to
    };

    /// <summary>
    /// Follows the header in a telemetry file; SessionRecordCount is the number of rows recorded.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct IRSdkDiskSubHeader
    {
        public Int64 SessionStartDate;                                  // time_t of the session start
        public double SessionStartTime;
        public double SessionEndTime;
        public Int32 SessionLapCount;
        public Int32 SessionRecordCount;
    };
}
