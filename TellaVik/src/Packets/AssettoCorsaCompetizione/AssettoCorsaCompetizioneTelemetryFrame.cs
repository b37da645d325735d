/*
 * Plain data holder for one ACC telemetry sample; every value is a public field set by other code,
 * with no logic of its own.
 */
using TellaVik.Packets.AssettoCorsaCompetizione;
using System;

namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    public class AssettoCorsaCompetizioneTelemetryFrame
    {
        public int PacketId;
        public int LapNumber;
        public int RecordedAt;

        public float Throttle;
        public float Brake;
        public int CurrentGear;
        public int RPM;
        public float SteeringAngle;
        public float Speed;
        public float ActiveTractionControl;
        public float ABS;
        public float BrakeBias;
        public float DistanceTravelled;

        public PenaltyShortcut Penalty;
        public float PenaltyTime;
        /// <summary>
        /// Array fields such as SlipRatio and AccG stay null until assigned.
        /// </summary>
        public float[] SlipRatio;
        public int TractionControlInAction;
        public int ABSInAction;
        public int AutoShifterOn;
        public float[] AccG;
        /// <summary>
        /// ACCLapPackage reads this as milliseconds, so a value of 83500 becomes a lap time of
        /// 1:23.500.
        /// </summary>
        public int CurrentLapTime;
        public int CurrentSector;
        public Coordinate CurrentLocation;
        public float Distance;
        public int IdealLineOn;
        public int TractionControlLevel;
        public int ABSLevel;
        public int IsValidLap;

        private DateTime Date { get; }
    }
}
