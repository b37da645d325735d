/*
 * Lets a telemetry handler be registered together with the endpoint its completed laps are
 * submitted to, and lists the registered handlers.
 */
using System.Collections.Generic;

using TellaVik.Handler;
using TellaVik.Utils;

namespace TellaVik.ApiClient
{
    public interface ILapUploader
    {
        IEnumerable<IDravevioTelemetryHandler> Handlers { get; }
        void RegisterHandler<TSession, TLap>(IDravevioTelemetryHandler<TSession, TLap> handler, IApiEndpoint<TSession, TLap> apiEndpoint) where TSession : IDravevioSession where TLap : IDravevioLapTime;
    }
}
