/*
 * One sector of a lap: its number from 1, the lap fraction where it starts and its time; the start
 * offset is not serialized.
 */
using TellaVik.Utils;
using System;
using Newtonsoft.Json;

namespace TellaVik.Packets.iRacing
{
    public class IRacingSectorTime
    {
        public int SectorNumber { get; set; }

        public double StartPct { get; internal set; }

        [JsonIgnore]
        public TimeSpan SectorStartOffset { get; internal set; }

        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan Time { get; internal set; }
    }
}
