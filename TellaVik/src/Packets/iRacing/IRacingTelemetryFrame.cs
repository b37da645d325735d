/*
 * Holds one sample of iRacing car telemetry, filled from SDK variables named by the
 * MapFromSdkVariable and MapFromSdkVariableArray attributes and serialized with Json.NET.
 * Properties without a mapping attribute (TimeOfDay, CurrentLapTime, PositionXY, Yaw) get their
 * values either through another property or from code outside this class. JsonIgnore keeps several
 * mapped values, such as lap counters, best lap times and weather enums, out of the JSON while
 * still letting them be mapped. The getter-only properties SteeringWheelPct and TotalBrakeBias are
 * computed on each read, so they always reflect the current stored values.
 */
using TellaVik.Utils;
using TellaVik.Utils.IRSdk;
using Newtonsoft.Json;
using System;

namespace TellaVik.Packets.iRacing
{
    public class IRacingTelemetryFrame
    {
        [MapFromSdkVariable]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan SessionTime { get; set; }

        [MapFromSdkVariable]
        public long SessionTick { get; set; }

        [MapFromSdkVariable]
        public IRSdkSessionState SessionState { get; set; }

        [MapFromSdkVariable]
        public IRSdkSessionFlags SessionFlags { get; set; }

        /// <summary>
        /// Has no mapping attribute and no converter, so it is set, if at all, outside this class,
        /// and it is serialized in Json.NET's default TimeSpan form, unlike the other time values
        /// here.
        /// </summary>
        public TimeSpan TimeOfDay { get; set; }

        /// <summary>
        /// Not mapped from the SDK. The SDK's current lap time goes to CurrentLapTimeReported
        /// instead, so this value holds whatever other code writes and can differ from it.
        /// </summary>
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan CurrentLapTime { get; set; }

        [MapFromSdkVariable("LapCurrentLapTime")]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan CurrentLapTimeReported { get; set; }

        [MapFromSdkVariable("LapLastLapTime")]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan LastLapTime { get; set; }

        [MapFromSdkVariable]
        public float LapDist { get; set; }

        [MapFromSdkVariable]
        public float LapDistPct { get; set; }

        [MapFromSdkVariable("PlayerTrackSurface")]
        public IRSdkTrkLoc TrackSurface { get; set; }

        [MapFromSdkVariable("PlayerCarMyIncidentCount")]
        public int IncCount { get; set; }

        /// <summary>
        /// Mapped from LapBestLapTime but left out of the serialized output by JsonIgnore. The same
        /// holds for BestAverageLapTime below.
        /// </summary>
        [MapFromSdkVariable("LapBestLapTime")]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        [JsonIgnore]
        public TimeSpan BestLapTime { get; set; }

        [MapFromSdkVariable("LapBestNLapTime")]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        [JsonIgnore]
        public TimeSpan BestAverageLapTime { get; set; }

        [MapFromSdkVariable]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan LapDeltaToBestLap { get; set; }

        [MapFromSdkVariable]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan LapDeltaToOptimalLap { get; set; }

        [MapFromSdkVariable]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan LapDeltaToSessionBestLap { get; set; }

        [MapFromSdkVariable]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan LapDeltaToSessionLastlLap { get; set; }

        [MapFromSdkVariable]
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan LapDeltaToSessionOptimalLap { get; set; }

        /// <summary>
        /// This counter, along with LapLasNLapSeq, Skies, WeatherType and the session, lap and tire
        /// values further down, is mapped for use within the program but kept out of the JSON.
        /// </summary>
        [MapFromSdkVariable]
        [JsonIgnore]
        public int SessionLapsRemain { get; set; }

        [MapFromSdkVariable]
        [JsonIgnore]
        public int LapLasNLapSeq { get; set; }

        [MapFromSdkVariable]
        [JsonIgnore]
        public IRSdkSkies Skies { get; set; }

        [MapFromSdkVariable]
        [JsonIgnore]
        public IRSdkWeatherTypes WeatherType { get; set; }

        [MapFromSdkVariable]
        public float Throttle { get; set; }

        [MapFromSdkVariable]
        public float Brake { get; set; }

        [MapFromSdkVariable]
        public float Clutch { get; set; }

        [MapFromSdkVariable]
        public int Gear { get; set; }

        [MapFromSdkVariable]
        public float RPM { get; set; }

        [MapFromSdkVariable]
        public float SteeringWheelAngle { get; set; }

        [MapFromSdkVariable]
        public float SteeringWheelAngleMax { get; set; }

        /// <summary>
        /// Divides by half the maximum, so an angle equal to SteeringWheelAngleMax / 2 gives 1.
        /// With a max of 6 and an angle of 1.5, the result is 1.5 / 3 = 0.5, and a negative angle
        /// gives a negative result. When SteeringWheelAngleMax is 0, the float division yields
        /// infinity or NaN instead of throwing.
        /// </summary>
        public float SteeringWheelPct => SteeringWheelAngle / (SteeringWheelAngleMax / 2);

        [MapFromSdkVariable("BrakeABSactive")]
        public bool ABSActive { get; set; }

        [MapFromSdkVariable]
        public float Speed { get; set; }

        /// <summary>
        /// One property draws on three SDK variables, listed in X, Y, Z order.
        /// </summary>
        [MapFromSdkVariableArray("VelocityX", "VelocityY", "VelocityZ")]
        public float[] VelocityXYZ { get; set; }

        /// <summary>
        /// The attribute lists the sources as longitudinal, lateral, vertical, so the XYZ in the
        /// name follows that sequence rather than the names of the SDK variables.
        /// </summary>
        [MapFromSdkVariableArray("LongAccel", "LatAccel", "VertAccel")]
        public float[] AccelXYZ { get; set; }

        [MapFromSdkVariable]
        public float Roll { get; set; }

        [MapFromSdkVariable]
        public float Pitch { get; set; }

        /// <summary>
        /// Stores nothing itself. Setting YawNorth writes Yaw as π/2 minus the value, and reading
        /// it applies the same formula back, so the two are inverses up to float rounding. For
        /// example, setting YawNorth to 0 stores Yaw ≈ 1.5708, and reading YawNorth then gives 0.
        /// Because YawNorth carries both the mapping attribute and JsonIgnore, the SDK value
        /// reaches the output only as Yaw.
        /// </summary>
        [JsonIgnore]
        [MapFromSdkVariable("YawNorth")]
        public float YawNorth { get => (float)(-Yaw + Math.PI / 2); set => Yaw = (float)(-value + Math.PI / 2); }
        public float Yaw { get; set; }

        [MapFromSdkVariable]
        public float RollRate { get; set; }

        [MapFromSdkVariable]
        public float PitchRate { get; set; }

        [MapFromSdkVariable]
        public float YawRate { get; set; }

        /// <summary>
        /// Has no mapping attribute, so it is filled only by code outside this class. Lon and Lat
        /// below are nullable and stay null when the frame holds no position.
        /// </summary>
        public double[] PositionXY { get; set; }

        [MapFromSdkVariable]
        public double? Lon { get; set; }

        [MapFromSdkVariable]
        public double? Lat { get; set; }

        [MapFromSdkVariable("DRS_Status")]
        public IRSdkDRSState? DRS { get; set; }

        [MapFromSdkVariable("EnergyERSBatteryPct")]
        public float? ERSBatteryPct { get; set; }

        [MapFromSdkVariable("FuelLevel")]
        public float FuelLevelL { get; set; }

        [MapFromSdkVariable]
        public float FuelLevelPct { get; set; }

        /// <summary>
        /// Nullable, like most car-specific values from here on, so a frame with no value for a
        /// control holds null rather than 0.
        /// </summary>
        [MapFromSdkVariable("dcBrakeBias")]
        public float? BrakeBias { get; set; }

        [MapFromSdkVariable("dcBrakeBiasFine")]
        public float? BrakeBiasFine { get; set; }

        /// <summary>
        /// Uses lifted addition, so the result is null when BrakeBias is null, while a null
        /// BrakeBiasFine counts as 0. For example, 54.0 and 0.5 give 54.5, and 54.0 with null gives
        /// 54.0.
        /// </summary>
        public float? TotalBrakeBias => BrakeBias + (BrakeBiasFine ?? 0);

        [MapFromSdkVariable("dcMGUKDeployMode")]
        public int? MGUKDeployMode { get; set; }

        /// <summary>
        /// The property names are the keys the server receives; the SDK names are in the attributes.
        /// </summary>
        [MapFromSdkVariable("RRshockDefl")]
        public float? RShockDefl { get; set; }

        [MapFromSdkVariable("LRshockDefl")]
        public float? LRhockDefl { get; set; }

        [MapFromSdkVariable("RFshockDefl")]
        public float? RFhockDefl { get; set; }

        [MapFromSdkVariable("LFshockDefl")]
        public float? LFhockDefl { get; set; }

        /// <summary>
        /// These names differ from the SDK names in the attribute. Renaming one of these properties
        /// changes the key in the output even though the SDK source stays the same.
        /// </summary>
        [MapFromSdkVariable("ROLLFshockDefl")]
        public float? FRollDefl { get; set; }

        [MapFromSdkVariable("CFshockDefl")]
        public float? FHeaveDefl { get; set; }

        [MapFromSdkVariable("ROLLRshockDefl")]
        public float? RRollDefl { get; set; }

        [MapFromSdkVariable("CRshockDefl")]
        public float? RHeaveDefl { get; set; }

        /// <summary>
        /// The dc prefix of the SDK name is dropped from each property name, so output keys such as
        /// ABSSetting or WingRear carry no trace of it.
        /// </summary>
        [MapFromSdkVariable("dcABS")]
        public float? ABSSetting { get; set; }

        [MapFromSdkVariable("dcABSToggle")]
        public bool? ABSToggle { get; set; }

        [MapFromSdkVariable("dcTractionControl")]
        public float? TCSetting { get; set; }

        [MapFromSdkVariable("SessionNum")]
        [JsonIgnore]
        public int SessionNumber { get; set; }

        [MapFromSdkVariable("Lap")]
        [JsonIgnore]
        public int LapNumber { get; set; }

        [MapFromSdkVariable("RaceLaps")]
        [JsonIgnore]
        public int RaceLapNumber { get; set; }

        [MapFromSdkVariable("PlayerTireCompound")]
        [JsonIgnore]
        public int TireCompound { get; set; }
        [MapFromSdkVariable("dcAntiRollFront")]
        public float? AntiRollFront { get; set; }

        [MapFromSdkVariable("dcAntiRollRear")]
        public float? AntiRollRear { get; set; }

        [MapFromSdkVariable("dcBoostLevel")]
        public float? BoostLevel { get; set; }

        [MapFromSdkVariable("dcDiffEntry")]
        public float? DiffEntry { get; set; }

        [MapFromSdkVariable("dcDiffExit")]
        public float? DiffExit { get; set; }

        [MapFromSdkVariable("dcDiffMiddle")]
        public float? DiffMiddle { get; set; }

        [MapFromSdkVariable("dcEngineBraking")]
        public float? EngineBraking { get; set; }

        [MapFromSdkVariable("dcEnginePower")]
        public float? EnginePower { get; set; }

        [MapFromSdkVariable("dcFuelMixture")]
        public float? FuelMixture { get; set; }

        [MapFromSdkVariable("dcRevLimiter")]
        public float? RevLimiter { get; set; }

        [MapFromSdkVariable("dcThrottleShape")]
        public float? ThrottleShape { get; set; }

        [MapFromSdkVariable("dcTractionControl2")]
        public float? TractionControl2 { get; set; }

        [MapFromSdkVariable("dcWeightJackerLeft")]
        public float? WeightJackerLeft { get; set; }

        [MapFromSdkVariable("dcWeightJackerRight")]
        public float? WeightJackerRight { get; set; }

        [MapFromSdkVariable("dcWingFront")]
        public float? WingFront { get; set; }

        [MapFromSdkVariable("dcWingRear")]
        public float? WingRear { get; set; }

        /// <summary>
        /// Shock velocities, brake line pressures, cold pressures, wheel speeds, temperatures and
        /// wear follow, grouped by the LF, LR, RF and RR prefixes. These properties use the
        /// attribute without an argument and keep the same spelling as their name.
        /// </summary>
        [MapFromSdkVariable]
        public float? CFshockVel { get; set; }

        [MapFromSdkVariable]
        public float? CRshockVel { get; set; }

        [MapFromSdkVariable]
        public float? LFbrakeLinePress { get; set; }

        [MapFromSdkVariable]
        public float? LFcoldPressure { get; set; }

        [MapFromSdkVariable]
        public float? LFshockVel { get; set; }

        [MapFromSdkVariable]
        public float? LFspeed { get; set; }

        [MapFromSdkVariable]
        public float? LFtempCL { get; set; }

        [MapFromSdkVariable]
        public float? LFtempCM { get; set; }

        [MapFromSdkVariable]
        public float? LFtempCR { get; set; }

        [MapFromSdkVariable]
        public float? LFwearL { get; set; }

        [MapFromSdkVariable]
        public float? LFwearM { get; set; }

        [MapFromSdkVariable]
        public float? LFwearR { get; set; }

        [MapFromSdkVariable]
        public float? LRbrakeLinePress { get; set; }

        [MapFromSdkVariable]
        public float? LRcoldPressure { get; set; }

        [MapFromSdkVariable]
        public float? LRshockVel { get; set; }

        [MapFromSdkVariable]
        public float? LRspeed { get; set; }

        [MapFromSdkVariable]
        public float? LRtempCL { get; set; }

        [MapFromSdkVariable]
        public float? LRtempCM { get; set; }
        [MapFromSdkVariable]
        public float? LRtempCR { get; set; }
        [MapFromSdkVariable]
        public float? LRwearL { get; set; }
        [MapFromSdkVariable]
        public float? LRwearM { get; set; }
        [MapFromSdkVariable]
        public float? LRwearR { get; set; }
        [MapFromSdkVariable]
        public float? RFbrakeLinePress { get; set; }
        [MapFromSdkVariable]
        public float? RFcoldPressure { get; set; }
        [MapFromSdkVariable]
        public float? RFshockVel { get; set; }

        [MapFromSdkVariable]
        public float? RFspeed { get; set; }

        [MapFromSdkVariable]
        public float? RFtempCL { get; set; }

        [MapFromSdkVariable]
        public float? RFtempCM { get; set; }

        [MapFromSdkVariable]
        public float? RFtempCR { get; set; }

        [MapFromSdkVariable]
        public float? RFwearL { get; set; }

        [MapFromSdkVariable]
        public float? RFwearM { get; set; }

        [MapFromSdkVariable]
        public float? RFwearR { get; set; }

        [MapFromSdkVariable]
        public float? RRbrakeLinePress { get; set; }

        [MapFromSdkVariable]
        public float? RRcoldPressure { get; set; }

        [MapFromSdkVariable]
        public float? RRshockVel { get; set; }

        [MapFromSdkVariable]
        public float? RRspeed { get; set; }

        [MapFromSdkVariable]
        public float? RRtempCL { get; set; }

        [MapFromSdkVariable]
        public float? RRtempCM { get; set; }

        [MapFromSdkVariable]
        public float? RRtempCR { get; set; }

        [MapFromSdkVariable]
        public float? RRwearL { get; set; }

        [MapFromSdkVariable]
        public float? RRwearM { get; set; }

        [MapFromSdkVariable]
        public float? RRwearR { get; set; }

        /// <summary>
        /// The dp prefix of each SDK name is dropped from the property name, so output keys lack it
        /// while the attribute still names the full SDK variable.
        /// </summary>
        [MapFromSdkVariable("dpFNOMKnobSetting")]
        public float? FNOMKnobSetting { get; set; }

        [MapFromSdkVariable("dpFUFangleIndex")]
        public float? FUFangleIndex { get; set; }

        [MapFromSdkVariable("dpFWingAngle")]
        public float? FWingAngle { get; set; }

        [MapFromSdkVariable("dpFWingIndex")]
        public float? FWingIndex { get; set; }

        [MapFromSdkVariable("dpLrWedgeAdj")]
        public float? LrWedgeAdj { get; set; }

        [MapFromSdkVariable("dpPSSetting")]
        public float? PSSetting { get; set; }

        [MapFromSdkVariable("dpQtape")]
        public float? Qtape { get; set; }

        [MapFromSdkVariable("dpRBarSetting")]
        public float? RBarSetting { get; set; }

        [MapFromSdkVariable("dpRFTruckarmP1Dz")]
        public float? RFTruckarmP1Dz { get; set; }

        [MapFromSdkVariable("dpRRDamperPerchOffsetm")]
        public float? RRDamperPerchOffsetm { get; set; }

        [MapFromSdkVariable("dpRrPerchOffsetm")]
        public float? RrPerchOffsetm { get; set; }

        [MapFromSdkVariable("dpRrWedgeAdj")]
        public float? RrWedgeAdj { get; set; }

        [MapFromSdkVariable("dpRWingAngle")]
        public float? RWingAngle { get; set; }

        [MapFromSdkVariable("dpRWingIndex")]
        public float? RWingIndex { get; set; }

        [MapFromSdkVariable("dpRWingSetting")]
        public float? RWingSetting { get; set; }

        [MapFromSdkVariable("dpTruckarmP1Dz")]
        public float? TruckarmP1Dz { get; set; }

        [MapFromSdkVariable("dpWedgeAdj")]
        public float? WedgeAdj { get; set; }
    }
}
