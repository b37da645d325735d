/*
 * Holds one lap's results, settings, recorded packets and penalties, and exposes its date, time
 * and lap number through IDravevioLapTime.
 */
using System;
using System.Collections.Generic;
using TellaVik;
using Newtonsoft.Json;

namespace TellaVik.Utils
{
    public class DravevioLapTime : IDravevioLapTime
    {
        public bool validLap;

        public int trackId;

        public int lapNumber;

        /// <summary>
        /// This must have the same format as <see cref="IDravevioLapTime.Time"/>
        /// </summary>
        public double totalTime;

        public double sector1;
        public double sector2;
        public double sector3;

        public double distanceDriven;

        public object carSetup;

        public int tractionControl;

        public int antiLockBrakes;

        public List<DravevioDataPacket> data;

        /// <summary>
        /// Starts empty rather than null because Clone passes it straight to the List constructor.
        /// </summary>
        public List<KeyValuePair<int, int>> penalties = new List<KeyValuePair<int, int>>();

        private DateTime Date { get; }

        DateTime IDravevioLapTime.Date => this.Date;

        /// <summary>
        /// Reads totalTime as seconds, so 83.5 becomes 1 minute 23.5 seconds.
        /// </summary>
        TimeSpan IDravevioLapTime.Time => TimeSpan.FromSeconds(totalTime);

        int IDravevioLapTime.LapNumber => lapNumber;



        public DravevioLapTime()
        {
            // Date takes the local time at construction, so a clone gets its own new Date rather
            // than this one.
            Date = DateTime.Now;
        }

        public DravevioLapTime Clone()
        {
            // Both lists are copied, so changing either one on the clone leaves this lap alone;
            // null data becomes an empty list, and carSetup stays shared.
            return new DravevioLapTime
            {
                data = new List<DravevioDataPacket>(this.data ?? new List<DravevioDataPacket>()),
                validLap = validLap,
                trackId = trackId,
                lapNumber = lapNumber,
                totalTime = totalTime,
                sector1 = sector1,
                sector2 = sector2,
                sector3 = sector3,
                distanceDriven = distanceDriven,
                carSetup = carSetup,
                tractionControl = tractionControl,
                antiLockBrakes = antiLockBrakes,
                penalties = new List<KeyValuePair<int, int>>(penalties),
            };
        }

        public int LapNumber => lapNumber;
    }
}
