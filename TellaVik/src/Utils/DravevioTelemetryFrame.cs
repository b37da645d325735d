using System;
using TellaVik.Packets;

namespace TellaVik.Utils
{
    /// <summary>
    /// This is a simulator-neutral frame: each source fills these fields from its own packet types.
    /// </summary>
    public struct DravevioTelemetryFrame
    {
        public uint frameIdentifier;            // Identifier for the frame the data was retrieved on
        /// <summary>
        /// This array is copied by reference. Copying the struct shares the array with the copy.
        /// </summary>
        public float[] wheelSpeed;              // Speed of each wheel
        public float[] wheelSlip;               // Slip ratio for each wheel
        public float frontWheelsAngle;          // Front wheels angle in radians
        public float worldPositionX;
        public float worldPositionY;
        public float worldPositionZ;
        public float gForceLateral;
        public float gForceLongitudinal;
        public float gForceVertical;
        public float yaw;
        public float pitch;
        public float roll;
        /// <summary>
        /// Integral fields are widened or re-signed from the source bytes. For example, gear is int
        /// so that reverse (-1) fits.
        /// </summary>
        public UInt16 speed;
        public float throttle;
        public float steer;
        public float brake;
        public uint clutch;
        public int gear;
        public UInt16 rpm;
        public uint drs;
        /// <summary>
        /// This array is also shared by reference when the struct is copied.
        /// </summary>
        public SurfaceType[] surfaceType;
        public ButtonFlag buttonStatus;
        public byte drsAllowed;
        public int sector;
        public bool validLap;
        public float distance;
        public float elapsedTime;
        public int recordedOnLap;
    }
}
