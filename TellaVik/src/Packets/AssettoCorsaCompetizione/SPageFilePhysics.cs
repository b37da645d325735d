/*
 * Mirrors the game's physics page so that one marshal call reads it: fields follow in declaration
 * order, and each ByValArray reserves exactly its SizeConst elements, so the array lengths are
 * part of the layout. Every scalar is a 4-byte int or float, so Pack = 4 adds no padding between
 * them; Coordinate's marshaled size decides the offsets of the contact arrays and of everything
 * after them. Reordering, adding or resizing a field moves every later field. A default instance
 * has null arrays until marshaling fills it.
 */
using System.Runtime.InteropServices;

namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    /// <summary>
    /// The physics page of the shared memory ("Local\acpmf_physics"). The game lays its pages out
    /// with 4-byte packing, so Pack = 4 here.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
    public struct SPageFilePhysics
    {
        public int PacketId;
        public float Throttle;                          // gas, 0 to 1
        public float Brake;
        public float Fuel;
        public int Gear;
        public int RPM;
        public float SteerAngle;
        public float SpeedKmh;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] Velocity;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] AccG;
        /// <summary>
        /// The marshaled array has exactly SizeConst elements, so an index of 4 or more throws
        /// IndexOutOfRangeException.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] WheelSlip;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] WheelLoad;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] WheelsPressure;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] WheelAngularSpeed;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreWear;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreDirtyLevel;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] TyreCoreTemperature;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] CamberRAD;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] SuspensionTravel;
        public float Drs;
        public float TractionControl;                   // tc
        public float Heading;
        public float Pitch;
        public float Roll;
        public float CgHeight;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 5)]
        public float[] CarDamage;
        public int NumberOfTyresOut;
        public int PitLimiterOn;
        public float ABS;
        public float kersCharge;
        public float kersInput;
        public int autoShifterOn;
        /// <summary>
        /// Two floats, 8 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public float[] rideHeight;
        public float turboBoost;
        public float ballast;
        public float airDensity;
        public float airTemp;
        public float roadTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] localAngularVel;
        public float finalFF;
        public float performanceMeter;
        public int engineBrake;
        public int ersRecoveryLevel;
        public int ersPowerLevel;
        public int ersHeatCharging;
        public int ersIsCharging;
        public float kersCurrentKJ;
        public int drsAvailable;
        public int drsEnabled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] brakeTemp;
        public float clutch;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] tyreTempI;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] tyreTempM;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] tyreTempO;
        public int isAIControlled;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Coordinate[] tyreContactPoint;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Coordinate[] tyreContactNormal;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public Coordinate[] tyreContactHeading;
        public float brakeBias;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
        public float[] localVelocity;
        public int P2PActivations;
        public int P2PStatus;
        public int currentMaxRpm;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] mz;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] fx;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] fy;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] slipRatio;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] slipAngle;
        public int tcinAction;
        public int absInAction;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] suspensionDamage;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] tyreTemp;
        public float waterTemp;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] brakePressure;
        public int frontBrakeCompound;
        public int rearBrakeCompound;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] padLife;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public float[] discLife;
        public int ignitionOn;
        public int starterEngineOn;
        public int isEngineRunning;
        public float kerbVibration;
        public float slipVibrations;
        public float gVibrations;
        public float absVibrations;
    }
}
