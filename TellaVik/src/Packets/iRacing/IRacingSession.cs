/*
 * Holds the descriptive data of one iRacing session (event, series, track, weather and the
 * player's car) as an implementation of IDravevioSession. Every property except SimName has an
 * internal setter, so code outside this assembly can read the values but not assign them. The only
 * custom JSON handling is the converter on TimeOfDay.
 */
using TellaVik.Utils;
using Newtonsoft.Json;
using System;

namespace TellaVik.Packets.iRacing
{
    [Serializable]
    public class IRacingSession : IDravevioSession
    {
        /// <summary>
        /// Fixed per implementation; tells the sims apart in output that holds an IDravevioSession.
        /// </summary>
        public string SimName => "iRacing Motorsports Simulations";

        public string Version { get; internal set; }
        public string InputType { get; internal set; }
        public string Platform { get; internal set; }
        public string SessionName { get; internal set; }
        public string EventType { get; internal set; }
        public string SessionId { get; internal set; }
        public string SubSessionId { get; internal set; }
        public bool IsHosted { get; internal set; }
        public bool IsOfficial { get; internal set; }
        public string SeasonId { get; internal set; }
        public string SeriesId { get; internal set; }
        public string LeagueId { get; internal set; }
        public string SimMode { get; internal set; }

        /// <summary>
        /// TimeOfDay goes through JsonTimeSpanConverter instead of Json.NET's default TimeSpan text
        /// form.
        /// </summary>
        [JsonConverter(typeof(JsonTimeSpanConverter))]
        public TimeSpan TimeOfDay { get; internal set; }

        public bool IsFixedSetup { get; internal set; }

        /// <summary>
        /// NSectors and SectorsStartPct are set independently, and nothing in this class checks
        /// that the array length matches the count.
        /// </summary>
        public int NSectors { get; internal set; }
        public float[] SectorsStartPct { get; internal set; }

        /// <summary>
        /// No property here has an initializer, so EventSessions and SectorsStartPct stay null
        /// until assigned, and readers must allow for that.
        /// </summary>
        public IRacingEventSession[] EventSessions { get; internal set; }
        public string TrackName { get; internal set; }
        public string TrackConfigName { get; internal set; }
        public string RoadCategory { get; internal set; }
        public float TrackLength { get; internal set; }
        public int TrackId { get; internal set; }
        public float AirTempC { get; internal set; }
        public float TrackTempC { get; internal set; }
        public float Humidity { get; internal set; }
        public string WindDirection { get; internal set; }
        public string Weather { get; internal set; }

        public string PlayerName { get; internal set; }
        public string TeamName { get; internal set; }
        public string PlayerCarId { get; internal set; }
        public string PlayerCarClassId { get; internal set; }
        public string PlayerCarName { get; internal set; }
        public string PlayerCarNameShort { get; internal set; }
        public string PlayerCarClassNameShort { get; internal set; }
    }
}
