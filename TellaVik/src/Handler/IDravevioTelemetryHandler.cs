using TellaVik.Packets;
using System.Collections.Generic;
using System.ComponentModel;

namespace TellaVik.Handler
{
    /// <summary>
    /// Non-generic view of a telemetry handler, giving status and live session details for display.
    /// </summary>
    public interface IDravevioTelemetryHandler : INotifyPropertyChanged, INotifyPropertyChanging
    {
        #region Properties
        /// <summary>
        /// Name of specific telemetry handler
        /// </summary>
        string ServiceName { get; }

        /// <summary>
        /// Current handler status
        /// </summary>
        HandlerStatus HandlerStatus { get; }

        /// <summary>
        /// Current session type
        /// </summary>
        string SessionType { get; }

        /// <summary>
        /// Name of current player
        /// </summary>
        string PlayerName { get; }

        /// <summary>
        /// Track name
        /// </summary>
        string TrackName { get; }

        /// <summary>
        /// Active Car
        /// </summary>
        string Car { get; }

        /// <summary>
        /// Current lap number of game handle
        /// </summary>
        int CurrentLap { get; }

        /// <summary>
        /// Total laps of current session and track
        /// </summary>
        int TotalLaps { get; }

        /// <summary>
        /// Current driver status of game handle
        /// </summary>
        DriverStatus DriverStatus { get; }

        /// <summary>
        /// Air temperature in celcius of game handle
        /// </summary>
        double AirTempC { get; }

        /// <summary>
        /// Track temperature in celcius of game handle
        /// </summary>
        double TrackTempC { get; }

        /// <summary>
        /// Wind direction on current track based on the game's handling
        /// </summary>
        string WindDirection { get; }

        /// <summary>
        /// Current Weather
        /// </summary>
        string Weather { get; }
        #endregion

        /// <summary>
        /// Returns whether the handler started.
        /// </summary>
        bool StartHandler();
        /// <summary>
        /// force is presumably meant to stop the handler even when a normal stop would not apply.
        /// </summary>
        bool StopHandler(bool force = false);
        void SetInputType(string inputType);
        void SetPlatform(string platform);

        /// <summary>
        /// Errors are objects, so exceptions and messages can both be held.
        /// </summary>
        IEnumerable<object> Errors { get; }
    }
}
