/*
 * Wraps a snapshot of one lap's ACC telemetry frames and exposes lap number, capture time and lap
 * time through IDravevioLapTime, the last two derived from the last frame.
 */
using TellaVik.Packets.AssettoCorsaCompetizione;
using TellaVik.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    public class ACCLapPackage : IDravevioLapTime
    {
        public IDictionary<int, AssettoCorsaCompetizioneTelemetryFrame> Data { get; }
        public DriverStatus DriverStatus { get; set; }
        public int LapNumber { get; set; }

        DateTime IDravevioLapTime.Date => Date;
        private DateTime Date { get; }

        TimeSpan IDravevioLapTime.Time => TimeSpan.FromMilliseconds(Data.LastOrDefault().Value?.CurrentLapTime??0);

        public ACCLapPackage(IDictionary<int, AssettoCorsaCompetizioneTelemetryFrame> data)
        {
            // Copies the entries, so later changes to the caller's dictionary don't alter this
            // lap.
            this.Data = new Dictionary<int, AssettoCorsaCompetizioneTelemetryFrame>(data);
            Date = DateTime.Now;
            // An empty dictionary gives a null Value, so LapNumber becomes -1 and the lap time
            // zero.
            LapNumber = Data.LastOrDefault().Value?.LapNumber ?? -1;
        }
    }
}
