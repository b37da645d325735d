using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// The wheel arrays and the scalar fields after the 22 car entries describe the player's car
    /// only.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct MotionPacket2021
    {
        public PacketHeader2021 m_header;					// Header

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 22)]
        public CarMotionData2021[] m_carMotionData;

        /// <summary>
        /// Wheel order is RL, RR, FL, FR, which differs from the FL, FR, RL, RR order in the
        /// telemetry arrays. Map the indices before combining data from both packets.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]	        // Note: All wheel arrays have the following order:
        public float[] m_suspensionPosition;		      // RL, RR, FL, FR

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_suspensionVelocity;		      // RL, RR, FL, FR

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_suspensionAcceleration; 	      // RL, RR, FL, FR

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_wheelSpeed;				      // Speed of each wheel

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] m_wheelSlip;				          // Slip ratio for each wheel
        /// <summary>
        /// The local-space and angular fields follow each other as consecutive 4-byte floats with
        /// no padding between them.
        /// </summary>
        public float m_localVelocityX;		            // Velocity in local space – metres/s
        public float m_localVelocityY;		            // Velocity in local space
        public float m_localVelocityZ;		            // Velocity in local space
        public float m_angularVelocityX;              // Angular velocity x-component – radians/s
        public float m_angularVelocityY;              // Angular velocity y-component
        public float m_angularVelocityZ;              // Angular velocity z-component
        public float m_angularAccelerationX;         // Angular acceleration x-component
        public float m_angularAccelerationY;         // Angular acceleration y-component
        public float m_angularAccelerationZ;         // Angular acceleration z-component
        public float m_frontWheelsAngle;	          // Current front wheels angle in radians
    }
}
