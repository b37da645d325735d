/*
 * Extends a telemetry handler with typed access to its session and last lap, and with an event
 * carrying a completed lap, which LapUploader subscribes to.
 */
using System;
using TellaVik.Utils;

namespace TellaVik.Handler
{
    public interface IDravevioTelemetryHandler<TSession, TPackage> : IDravevioTelemetryHandler where TSession : IDravevioSession where TPackage : IDravevioLapTime
    {
        event EventHandler<LapCompletedEventArgs<TSession, TPackage>> OnLapCompleted;

        TSession GetSession();
        TPackage GetLastLap();
    }
}
