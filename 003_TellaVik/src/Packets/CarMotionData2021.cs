using System;
using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// One car's motion entry, 60 bytes. The direction components are normalised shorts.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarMotionData2021
    {
        public float m_worldPositionX;          // World space X position
        public float m_worldPositionY;          // World space Y position
        public float m_worldPositionZ;          // World space Z position
        public float m_worldVelocityX;          // Velocity in world space X
        public float m_worldVelocityY;          // Velocity in world space Y
        public float m_worldVelocityZ;          // Velocity in world space Z
        public Int16 m_worldForwardDirX;        // World space forward X direction (normalised)
        public Int16 m_worldForwardDirY;        // World space forward Y direction (normalised)
        public Int16 m_worldForwardDirZ;        // World space forward Z direction (normalised)
        public Int16 m_worldRightDirX;          // World space right X direction (normalised)
        public Int16 m_worldRightDirY;          // World space right Y direction (normalised)
        public Int16 m_worldRightDirZ;          // World space right Z direction (normalised)
        public float m_gForceLateral;           // Lateral G-Force component
        public float m_gForceLongitudinal;      // Longitudinal G-Force component
        public float m_gForceVertical;          // Vertical G-Force component
        public float m_yaw;                     // Yaw angle in radians
        public float m_pitch;                   // Pitch angle in radians
        public float m_roll;                    // Roll angle in radians
    }
}
