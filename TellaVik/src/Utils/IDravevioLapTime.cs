/*
 * Describes a recorded lap by its date, duration and lap number.
 */
using System;

namespace TellaVik.Utils

{
    public interface IDravevioLapTime
    {
        public DateTime Date { get; }
        public TimeSpan Time { get; }
        public int LapNumber { get; }

    }
}
