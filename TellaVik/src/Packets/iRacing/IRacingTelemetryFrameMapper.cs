/*
 * Copies one sample of iRacing shared-memory telemetry into a new IRacingTelemetryFrame. The
 * constructor looks up the header of each needed variable once, by name, and stores it at a fixed
 * index; MapToNewFrame then reads every value through those cached headers, so each index used in
 * the constructor must match the index read for the same field. The headers come from the access
 * passed to the constructor, while each read uses the access passed to the mapping call.
 * MapToNewFrameOld fills a frame by passing variable names on every call instead and covers a
 * smaller set of fields.
 */
using TellaVik.Utils.IRSdk;
using System;

namespace TellaVik.Packets.iRacing
{
    /// <summary>
    /// Finds data maps to <see cref="IRacingTelemetryFrame"/>
    /// </summary>
    public class IRacingTelemetryFrameMapper
    {
        /// <summary>
        /// Slot n holds the header for the n-th name looked up in the constructor; the length of 34
        /// covers indices 0 to 33, so adding a variable needs a larger array and the next free
        /// index in both the constructor and MapToNewFrame.
        /// </summary>
        private IRSdkVarHeader[] CachedVarHeaders { get; }

        /// <summary>
        /// Inits mapping from <see cref="IRSdkTelemetryAccess"/> into <see cref="IRacingTelemetryFrame"/> and caches
        /// locations of variables in memory for faster map times
        /// </summary>
        /// <param name="telemetryAccess"></param>
        public IRacingTelemetryFrameMapper(IRSdkTelemetryAccess telemetryAccess)
        {
            // Each lookup below fills its slot in place through out; a name missing from the
            // dictionary leaves that slot at its default value instead of throwing.
            var varHeaderDictionary = telemetryAccess.VariableHeaders;
            CachedVarHeaders = new IRSdkVarHeader[34];
            varHeaderDictionary.TryGetValue("SessionTime", out CachedVarHeaders[0]);
            varHeaderDictionary.TryGetValue("SessionTick", out CachedVarHeaders[1]);
            varHeaderDictionary.TryGetValue("SessionState", out CachedVarHeaders[2]);
            varHeaderDictionary.TryGetValue("LapCurrentLapTime", out CachedVarHeaders[3]);
            varHeaderDictionary.TryGetValue("LapDist", out CachedVarHeaders[4]);
            varHeaderDictionary.TryGetValue("LapDistPct", out CachedVarHeaders[5]);
            varHeaderDictionary.TryGetValue("Lap", out CachedVarHeaders[6]);
            varHeaderDictionary.TryGetValue("PlayerTrackSurface", out CachedVarHeaders[7]);
            varHeaderDictionary.TryGetValue("Throttle", out CachedVarHeaders[8]);
            varHeaderDictionary.TryGetValue("Brake", out CachedVarHeaders[9]);
            varHeaderDictionary.TryGetValue("Clutch", out CachedVarHeaders[10]);
            varHeaderDictionary.TryGetValue("Gear", out CachedVarHeaders[11]);
            varHeaderDictionary.TryGetValue("RPM", out CachedVarHeaders[12]);
            varHeaderDictionary.TryGetValue("SteeringWheelAngle", out CachedVarHeaders[13]);
            varHeaderDictionary.TryGetValue("SteeringWheelAngleMax", out CachedVarHeaders[14]);
            varHeaderDictionary.TryGetValue("BrakeABSactive", out CachedVarHeaders[15]);
            varHeaderDictionary.TryGetValue("Speed", out CachedVarHeaders[16]);
            varHeaderDictionary.TryGetValue("VelocityX", out CachedVarHeaders[17]);
            varHeaderDictionary.TryGetValue("VelocityY", out CachedVarHeaders[18]);
            varHeaderDictionary.TryGetValue("VelocityZ", out CachedVarHeaders[19]);
            varHeaderDictionary.TryGetValue("LongAccel", out CachedVarHeaders[20]);
            varHeaderDictionary.TryGetValue("LatAccel", out CachedVarHeaders[21]);
            varHeaderDictionary.TryGetValue("VertAccel", out CachedVarHeaders[22]);
            varHeaderDictionary.TryGetValue("Roll", out CachedVarHeaders[23]);
            varHeaderDictionary.TryGetValue("Pitch", out CachedVarHeaders[24]);
            varHeaderDictionary.TryGetValue("YawNorth", out CachedVarHeaders[25]);
            varHeaderDictionary.TryGetValue("RollRate", out CachedVarHeaders[26]);
            varHeaderDictionary.TryGetValue("PitchRate", out CachedVarHeaders[27]);
            varHeaderDictionary.TryGetValue("YawRate", out CachedVarHeaders[28]);
            varHeaderDictionary.TryGetValue("LapLastLapTime", out CachedVarHeaders[29]);
            // The DRS, ERS battery and fuel entries are read only by MapToNewFrame, not by
            // MapToNewFrameOld.
            varHeaderDictionary.TryGetValue("DRS_Status", out CachedVarHeaders[30]);
            varHeaderDictionary.TryGetValue("EnergyERSBatteryPct", out CachedVarHeaders[31]);
            varHeaderDictionary.TryGetValue("FuelLevel", out CachedVarHeaders[32]);
            varHeaderDictionary.TryGetValue("FuelLevelPct", out CachedVarHeaders[33]);
        }

        /// <summary>
        /// Maps telemetry data from shared memory to <see cref="IRacingTelemetryFrame"/>
        /// </summary>
        /// <param name="telemetryAccess"></param>
        /// <returns></returns>
        public IRacingTelemetryFrame MapToNewFrame(IRSdkTelemetryAccess telemetryAccess)
        {
            // A new frame is built on every call, so frames returned earlier are not changed by
            // later reads; SessionTime is read as double seconds, so 125.5 becomes 2 minutes 5.5
            // seconds.
            var result = new IRacingTelemetryFrame();

            //set variables
            result.SessionTime = TimeSpan.FromSeconds(telemetryAccess.GetCurrentValue<double>(CachedVarHeaders[0]));
            // Each read names its value type explicitly: the tick as long, the state as int, which
            // is then cast to IRSdkSessionState.
            result.SessionTick = telemetryAccess.GetCurrentValue<long>(CachedVarHeaders[1]);
            // The enum cast keeps any integer, including ones with no named IRSdkSessionState
            // member.
            result.SessionState = (IRSdkSessionState)telemetryAccess.GetCurrentValue<int>(CachedVarHeaders[2]);

            // Lap time arrives as float seconds; 92.25 becomes a TimeSpan of 1:32.250.
            result.CurrentLapTime = TimeSpan.FromSeconds(telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[3]));
            result.LapDist = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[4]);
            result.LapDistPct = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[5]);
            result.LapNumber = telemetryAccess.GetCurrentValue<int>(CachedVarHeaders[6]);
            // Track surface is cast from int to IRSdkTrkLoc the same way, without a range check.
            result.TrackSurface = (IRSdkTrkLoc)telemetryAccess.GetCurrentValue<int>(CachedVarHeaders[7]);

            result.Throttle = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[8]);
            result.Brake = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[9]);
            result.Clutch = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[10]);
            result.Gear = telemetryAccess.GetCurrentValue<int>(CachedVarHeaders[11]);
            result.RPM = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[12]);

            result.SteeringWheelAngle = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[13]);
            result.SteeringWheelAngleMax = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[14]);
            // ABS activity is read directly as bool.
            result.ABSActive = telemetryAccess.GetCurrentValue<bool>(CachedVarHeaders[15]);
            result.Speed = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[16]);

            // Velocity components come from three separate variables in X, Y, Z order, so index 0
            // holds VelocityX.
            result.VelocityXYZ = new[]
            {
                telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[17]),
                telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[18]),
                telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[19]),
            };

            // AccelXYZ holds longitudinal, lateral and vertical acceleration at indices 0, 1 and
            // 2.
            result.AccelXYZ = new[]
            {
                telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[20]),
                telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[21]),
                telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[22]),
            };

            result.Roll = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[23]);
            result.Pitch = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[24]);
            // Yaw is filled from the cached YawNorth header.
            result.Yaw = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[25]);
            result.RollRate = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[26]);
            result.PitchRate = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[27]);
            result.YawRate = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[28]);

            // Last lap time is converted from float seconds like the current lap time.
            result.LastLapTime = TimeSpan.FromSeconds(telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[29]));
            // Casting an int to the nullable enum always yields a value here, never null.
            result.DRS = (IRSdkDRSState?)telemetryAccess.GetCurrentValue<int>(CachedVarHeaders[30]);

            result.ERSBatteryPct = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[31]);

            // Fuel is kept both as an absolute level and as a percentage, from two separate
            // variables.
            result.FuelLevelL = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[32]);
            result.FuelLevelPct = telemetryAccess.GetCurrentValue<float>(CachedVarHeaders[33]);

            return result;
        }

        /// <summary>
        /// Fills the same frame type by variable name, resolving each name inside GetCurrentValue
        /// on every call; it sets no LastLapTime, DRS, ERS or fuel values, so those fields stay as
        /// a new frame has them.
        /// </summary>
        public IRacingTelemetryFrame MapToNewFrameOld(IRSdkTelemetryAccess telemetryAccess)
        {
            var result = new IRacingTelemetryFrame();

            //set variables
            result.SessionTime = TimeSpan.FromSeconds(telemetryAccess.GetCurrentValue<double>("SessionTime"));
            result.SessionTick = telemetryAccess.GetCurrentValue<long>("SessionTick");
            result.SessionState = (IRSdkSessionState)telemetryAccess.GetCurrentValue<int>("SessionState");

            result.CurrentLapTime = TimeSpan.FromSeconds(telemetryAccess.GetCurrentValue<float>("LapCurrentLapTime"));
            result.LapDist = telemetryAccess.GetCurrentValue<float>("LapDist");
            result.LapDistPct = telemetryAccess.GetCurrentValue<float>("LapDistPct");
            result.LapNumber = telemetryAccess.GetCurrentValue<int>("Lap");
            result.TrackSurface = (IRSdkTrkLoc)telemetryAccess.GetCurrentValue<int>("PlayerTrackSurface");

            result.Throttle = telemetryAccess.GetCurrentValue<float>("Throttle");
            result.Brake = telemetryAccess.GetCurrentValue<float>("Brake");
            result.Clutch = telemetryAccess.GetCurrentValue<float>("Clutch");
            result.Gear = telemetryAccess.GetCurrentValue<int>("Gear");
            result.RPM = telemetryAccess.GetCurrentValue<float>("RPM");

            result.SteeringWheelAngle = telemetryAccess.GetCurrentValue<float>("SteeringWheelAngle");
            result.SteeringWheelAngleMax = telemetryAccess.GetCurrentValue<float>("SteeringWheelAngleMax");
            result.ABSActive = telemetryAccess.GetCurrentValue<bool>("BrakeABSactive");
            result.Speed = telemetryAccess.GetCurrentValue<float>("Speed");

            result.VelocityXYZ = new[]
            {
                telemetryAccess.GetCurrentValue<float>("VelocityX"),
                telemetryAccess.GetCurrentValue<float>("VelocityY"),
                telemetryAccess.GetCurrentValue<float>("VelocityZ"),
            };

            result.AccelXYZ = new[]
            {
                telemetryAccess.GetCurrentValue<float>("LongAccel"),
                telemetryAccess.GetCurrentValue<float>("LatAccel"),
                telemetryAccess.GetCurrentValue<float>("VertAccel"),
            };

            result.Roll = telemetryAccess.GetCurrentValue<float>("Roll");
            result.Pitch = telemetryAccess.GetCurrentValue<float>("Pitch");
            // Reads the variable named Yaw, where the cached path uses YawNorth.
            result.Yaw = telemetryAccess.GetCurrentValue<float>("Yaw");
            result.RollRate = telemetryAccess.GetCurrentValue<float>("RollRate");
            result.PitchRate = telemetryAccess.GetCurrentValue<float>("PitchRate");
            result.YawRate = telemetryAccess.GetCurrentValue<float>("YawRate");

            return result;
        }
    }
}
