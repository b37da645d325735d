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
        public float m_worldPositionX;          // world position, m
        public float m_worldPositionY;
        public float m_worldPositionZ;
        public float m_worldVelocityX;          // world velocity, m/s
        public float m_worldVelocityY;
        public float m_worldVelocityZ;
        public Int16 m_worldForwardDirX;        // forward unit vector, scaled to a short
        public Int16 m_worldForwardDirY;
        public Int16 m_worldForwardDirZ;
        public Int16 m_worldRightDirX;          // right unit vector, scaled to a short
        public Int16 m_worldRightDirY;
        public Int16 m_worldRightDirZ;
        public float m_gForceLateral;           // g
        public float m_gForceLongitudinal;      // g
        public float m_gForceVertical;          // g
        public float m_yaw;                     // radians
        public float m_pitch;                   // radians
        public float m_roll;                    // radians
    }
}
