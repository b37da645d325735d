using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// Pack = 1 keeps every field at its packed byte offset. Moving, adding or resizing a field
    /// shifts every later field and every later car in the enclosing array.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarTelemetryData2021
    {
        /// <summary>
        /// The 10 scalar fields up to and including m_revLightsBitValue take 22 bytes: 2 + 4 + 4 +
        /// 4 + 1 + 1 + 2 + 1 + 1 + 2.
        /// </summary>
        public UInt16 m_speed;					// Speed of car in kilometres per hour
        public float m_throttle;     			// Amount of throttle applied (0.0 to 1.0)
        public float m_steer;     			    // Steering (-1.0 (full lock left) to 1.0 (full lock right))
        public float m_brake;					// Amount of brake applied (0.0 to 1.0)
        public byte m_clutch;					// Amount of clutch applied (0 to 100)
        /// <summary>
        /// This is signed so that reverse can be read as -1.
        /// </summary>
        public sbyte m_gear;					// Gear selected (1-8, N=0, R=-1)
        public UInt16 m_engineRPM;				// Engine RPM
        public byte m_drs;						// 0 = off, 1 = on
        public byte m_revLightsPercent;			// Rev lights indicator (percentage)
        public UInt16 m_revLightsBitValue;		// Rev lights (bit 0 = leftmost LED, bit 14 = rightmost LED)

        /// <summary>
        /// Wheel order here is FL, FR, RL, RR, which is not the RL, RR, FL, FR order of the motion
        /// packet arrays.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]  // fl, fr, rl, rr
        public UInt16[] m_brakesTemperature;    // Brakes temperature (celsius)

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]  // fl, fr, rl, rr
        public byte[] m_tyresSurfaceTemperature; // Tyres surface temperature (celsius)

        /// <summary>
        /// The order follows the surface temperature array above.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] m_tyresInnerTemperature;  // Tyres inner temperature (celsius)
        public UInt16 m_engineTemperature;		// Engine temperature (celsius)

        /// <summary>
        /// Each of the four pressures is a 4-byte float, so the array takes 16 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]  
        public float[] m_tyresPressure;	        // Tyres pressure (PSI)

        /// <summary>
        /// Each element is as wide as SurfaceType's underlying type, so changing that enum's base
        /// type changes this struct's size.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public SurfaceType[] m_surfaceType;		// Driving surface, see appendices
    }
}
