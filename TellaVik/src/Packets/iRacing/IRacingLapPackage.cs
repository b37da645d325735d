/*
 * Snapshots one lap of telemetry frames into a serializable lap record. The constructor keeps the
 * frames and derives lap time, lap numbers, tire compound, session, best times, laps remaining and
 * weather from them, mostly from the final frame. Validity, sector times and the teleport flag are
 * not derived here; the caller sets them through the internal setters, as the builder's object
 * initializer does.
 */
using TellaVik.Utils;
using TellaVik.Utils.IRSdk;
using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace TellaVik.Packets.iRacing
{
    [Serializable]
    public class IRacingLapPackage : IDravevioLapTime
    {
        public int SessionNumber { get; set; }

        public DateTime Date { get; internal set; }

        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan Time { get; internal set; }

        public int LapNumber { get; internal set; }

        public int RaceLapNumber { get; internal set; }

        public bool ValidLap { get; internal set; }

        public int NumberSectors { get; internal set; }

        public IEnumerable<IRacingSectorTime> SectorTimes { get; internal set; }

        public IEnumerable<IRacingTelemetryFrame> Data { get; }

        public int TireCompound { get; internal set; }

        public bool DidTeleport { get; internal set; }

        public TimeSpan? BestLapTime { get; internal set; }

        public TimeSpan? BestAverageLapTime { get; internal set; }

        public int SessionLapsRemain { get; internal set; }

        public int LapLasNLapSeq { get; internal set; }

        public IRSdkSkies Skies { get; internal set; }

        public IRSdkWeatherTypes WeatherType { get; internal set; }

        public IRacingLapPackage(IEnumerable<IRacingTelemetryFrame> data)
        {
            Data = data;
            Date = DateTime.Now;
            // The final frame's LastLapTime becomes this lap's time; with null data or no frames
            // it falls back to zero.
            Time = Data?.LastOrDefault()?.LastLapTime ?? TimeSpan.Zero;

            // Lap numbers come from the frame 60 from the end, or from the first frame when there
            // are fewer than 60, rather than from the final frame; -1 marks null data or no
            // frames.
            var lastFrame = Data?.TakeLast(60).FirstOrDefault();
            LapNumber = lastFrame?.LapNumber ?? -1;
            RaceLapNumber = lastFrame?.RaceLapNumber ?? -1;
            NumberSectors = 0;
            SectorTimes = new List<IRacingSectorTime>();
            TireCompound = Data?.LastOrDefault()?.TireCompound ?? -1;
            SessionNumber = Data?.LastOrDefault()?.SessionNumber ?? -1;
            BestLapTime = Data?.LastOrDefault()?.BestLapTime;
            BestAverageLapTime = Data?.LastOrDefault()?.BestAverageLapTime;
            SessionLapsRemain = Data?.LastOrDefault()?.SessionLapsRemain ?? -1;
            LapLasNLapSeq = Data?.LastOrDefault()?.LapLasNLapSeq ?? 0;
            Skies = Data?.LastOrDefault()?.Skies ?? default;
            WeatherType = Data?.LastOrDefault()?.WeatherType ?? default;
        }
    }
}
