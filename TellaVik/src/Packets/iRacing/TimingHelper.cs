using System;

namespace TellaVik.Packets.iRacing
{
    /// <summary>
    /// Various methods for timing calculations to build <see cref="IRacingTelemetryFrame"/>
    /// using generic data from IRSdkTelemetryAccess
    /// </summary>
    public static class TimingHelper
    {
        /// <summary>
        /// Approximate SessionTime to Lap Time [0.0-1.0]. Useful when transitioning between laps when
        /// recorded LapDistPct is inconsistent (~0%, ~51%, ~50%, ~98%) due to polling time
        /// </summary>
        /// <param name="currentFrame">telemetry</param>
        /// <param name="lastFrame">previous frame to interpolate from</param>
        /// <param name="timingLapPct">checkered flag on track</param>
        /// <returns>new SessionTime estimated based on timingLapPct</returns>
        public static TimeSpan ApproximateTime(IRacingTelemetryFrame currentFrame,
            IRacingTelemetryFrame lastFrame, double timingLapPct)
        {
            // Both frames are required because the crossing time is interpolated between them.
            if (currentFrame == null)
                throw new ArgumentNullException(nameof(currentFrame));

            if (lastFrame == null)
                throw new ArgumentNullException(nameof(lastFrame));

            // Equal positions would make the interpolation divide by zero, so the current time is
            // returned directly.
            if (lastFrame.LapDistPct == currentFrame.LapDistPct)
                return currentFrame.SessionTime;

            float x0 = lastFrame.LapDistPct;
            float x1 = currentFrame.LapDistPct;
            double y0 = lastFrame.SessionTime.TotalSeconds;
            double y1 = currentFrame.SessionTime.TotalSeconds;

            //Add to or reduce frame lap dist pct to match timing lap dist pct for comparison inside the algo
            if (x0 > x1 && x0 > 0 && x0 < 1)
                x0 -= 1;
            else if (x1 > 1f && x1 > x0 + 1)
                x1 -= 1;

            //add to or reduce timing lap dist pct to match either x0 or x1 for comparison inside the algo
            if (timingLapPct < x0)
                timingLapPct += 1;
            else if (timingLapPct > x1)
                timingLapPct -= 1;

            // After unwrapping, a backward move (such as reversing) still leaves x0 above x1 and
            // is rejected.
            if (x0 > x1)
                throw new InvalidOperationException($"Invalid values {nameof(x0)} and {nameof(x1)} -> x0 [{x0}] was bigger than x1 [{x1}]");

            // The target must lie between the two frames; extrapolation is refused.
            if (timingLapPct < x0 || timingLapPct > x1)
                throw new InvalidOperationException($"Invalid value {timingLapPct} -> value [{timingLapPct}] was not between x0 [{x0}] or x1 [{x1}]");

            // With x0 -0.02 at 100 s, x1 0.02 at 100.1 s and a target of 0, the result is 100.05
            // s.
            double result = LinearInterpolation(x0, y0, x1, y1, timingLapPct);

            // Falls back to the midpoint time if the division produced a non-finite value.
            if (double.IsNaN(result) || double.IsInfinity(result))
                return TimeSpan.FromSeconds((y0 + y1) / 2d);

            return TimeSpan.FromSeconds(result);
        }

        /// <summary>
        /// Plain straight-line interpolation; the caller guarantees x0 differs from x1.
        /// </summary>
        private static double LinearInterpolation(double x0, double y0, double x1, double y1, double x_p)
        {
            //y0 + ((y1 - y0) / (x1 - x0)) * (x_p - x0)
            double div = x1 - x0;
            double term1 = (y1 - y0) / div;
            double term2 = x_p - x0;

            return term1 * term2 + y0;
        }
    }
}
