using System.Runtime.InteropServices;

namespace TellaVik.Packets
{
    /// <summary>
    /// One car's setup entry, 49 bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct CarSetupData2021
    {
        public byte m_frontWing;
        public byte m_rearWing;
        public byte m_onThrottle;               // differential on throttle, %
        public byte m_offThrottle;              // differential off throttle, %
        public float m_frontCamber;             // degrees
        public float m_rearCamber;              // degrees
        public float m_frontToe;                // degrees
        public float m_rearToe;                 // degrees
        public byte m_frontSuspension;
        public byte m_rearSuspension;
        public byte m_frontAntiRollBar;
        public byte m_rearAntiRollBar;
        public byte m_frontSuspensionHeight;    // ride height
        public byte m_rearSuspensionHeight;     // ride height
        public byte m_brakePressure;            // %
        public byte m_brakeBias;                // % to the front
        public float m_rearLeftTyrePressure;    // psi
        public float m_rearRightTyrePressure;   // psi
        public float m_frontLeftTyrePressure;   // psi
        public float m_frontRightTyrePressure;  // psi
        public byte m_ballast;
        public float m_fuelLoad;
    }
}
