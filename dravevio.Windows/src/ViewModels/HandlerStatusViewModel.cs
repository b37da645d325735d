/*
 * Combines the status of several telemetry handlers into three bindable values: whether any
 * handler runs, whether any is receiving data, and which handler is active. Each HandlerStatus
 * change from any handler re-evaluates all three against the full list, and other property changes
 * are ignored. The values start as false and null and change only after some handler's first
 * status notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TellaVik;
using TellaVik.Handler;
using CommunityToolkit.Mvvm.ComponentModel;

namespace dravevio.Windows.ViewModels
{
    public class HandlerStatusViewModel : ObservableObject
    {
        private List<IDravevioTelemetryHandler> Handlers { get; }

        private bool _handlersRunning;

        public bool HandlersRunning
        {
            get => _handlersRunning;
            set => SetProperty(ref _handlersRunning, value);
        }

        private bool _recordingTelemetry;

        public bool RecordingTelemetry
        {
            get => _recordingTelemetry;
            set => SetProperty(ref _recordingTelemetry, value);
        }

        /// <summary>
        /// Returns a new array on each read, so callers cannot change the internal list.
        /// </summary>
        public IEnumerable<IDravevioTelemetryHandler> RegisteredHandlers => Handlers.ToArray();
        private IDravevioTelemetryHandler _activeHandler;

        public IDravevioTelemetryHandler ActiveHandler
        {
            get => _activeHandler;
            set => SetProperty(ref _activeHandler, value);
        }

        public HandlerStatusViewModel(IEnumerable<IDravevioTelemetryHandler> handlers)
        {
            _ = handlers ?? throw new ArgumentNullException(nameof(handlers));
            Handlers = handlers.ToList();

            // Only the handlers passed here are watched, and the list stays fixed after
            // construction.
            foreach (var handler in handlers)
            {
                handler.PropertyChanged += Handler_PropertyChanged;
            }
        }

        private void Handler_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != nameof(IDravevioTelemetryHandler.HandlerStatus))
            {
                return;
            }

            if (!(sender is IDravevioTelemetryHandler handler))
            {
                return;
            }

            // Running and recording are updated before the active handler because
            // UpdateHandlersRunning clears ActiveHandler when no handler runs.
            UpdateHandlersRunning(handler);
            UpdateRecordingTelemetry(handler);

            if (handler.HandlerStatus == HandlerStatus.ReceivingData)
            {
                ActiveHandler = handler;
                return;
            }

            // When the changed handler is not receiving, the first receiving handler in list order
            // becomes active. If none is receiving, ActiveHandler keeps its last value as long as
            // some handler still runs. For example, with A and B both receiving, B dropping to
            // Running makes A active. With only B receiving, the same change leaves B active.
            if (Handlers.Any(x => x.HandlerStatus == HandlerStatus.ReceivingData))
            {
                ActiveHandler = Handlers.First(x => x.HandlerStatus == HandlerStatus.ReceivingData);
            }
        }

        private void UpdateHandlersRunning(IDravevioTelemetryHandler handler)
        {
            if (CheckHandlerRunning(handler))
            {
                HandlersRunning = true;
                return;
            }

            if (Handlers.Any(x => CheckHandlerRunning(x)))
            {
                HandlersRunning = true;
                return;
            }
            
            HandlersRunning = false;
            ActiveHandler = null;
        }

        /// <summary>
        /// Running and ReceivingData both count as running, and a null handler does not.
        /// </summary>
        private bool CheckHandlerRunning(IDravevioTelemetryHandler handler)
        {
            return (handler != null && handler.HandlerStatus == HandlerStatus.Running)
                   || (handler != null && handler.HandlerStatus == HandlerStatus.ReceivingData);
        }

        private void UpdateRecordingTelemetry(IDravevioTelemetryHandler handler)
        {
            if (handler != null && handler.HandlerStatus == HandlerStatus.ReceivingData)
            {
                RecordingTelemetry = true;
                return;
            }

            if (Handlers.Any(x => x != null && x.HandlerStatus == HandlerStatus.ReceivingData))
            {
                RecordingTelemetry = true;
                return;
            }
            
            RecordingTelemetry = false;
        }
    }
}
