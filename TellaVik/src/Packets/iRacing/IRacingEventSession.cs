/*
 * One event session's number, name, type, lap count and time, with the time serialized through the
 * project's TimeSpan converter.
 */
using TellaVik.Utils;
using System;

using Newtonsoft.Json;

namespace TellaVik.Packets.iRacing
{
    public class IRacingEventSession
    {
        public int Number { get; set; }
        public string Name { get; set; }
        public string Type { get; set; }
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan Time { get; set; }
        public int Laps { get; set; }
    }
}
