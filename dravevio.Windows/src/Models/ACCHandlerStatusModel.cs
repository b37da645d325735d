using System;
using dravevio.Windows.Services;
using TellaVik;
using TellaVik.Packets.AssettoCorsaCompetizione;
using CommunityToolkit.Mvvm.ComponentModel;

namespace dravevio.Windows.Models
{
    /// <summary>
    /// Mirrors the run and receive state of the ACC telemetry handler as bindable properties. The
    /// setters are private, so the values change only through the handler's status changes and its
    /// start and stop events.
    /// </summary>
    public class ACCHandlerStatusModel : ObservableObject, IACCHandlerStatusService
    {
        private AssettoCorsaCompetizioneTelemetryHandler TelemetryHandler { get; }

        public string ServiceName => "Assetto Corsa Competizione";
        
        private bool _handlerRunning;

        public bool HandlerRunning
        {
            get => _handlerRunning;
            private set => SetProperty(ref _handlerRunning, value);
        }

        private bool _receivingData;

        public bool ReceivingData
        {
            get => _receivingData;
            private set => SetProperty(ref _receivingData, value);
        }

        public event EventHandler LapUploaded;
        
        public ACCHandlerStatusModel(AssettoCorsaCompetizioneTelemetryHandler telemetryHandler)
        {
            TelemetryHandler = telemetryHandler;
            TelemetryHandler.OnDidStartReceivingData += StartReceivingData;
            TelemetryHandler.OnDidStopReceivingData += StopReceivingData;
            TelemetryHandler.PropertyChanged += (sender, e) => UpdateHandlerRunning();
            // Seeds the state from the handler, so a model created while the handler runs or the
            // game is already live starts as running or receiving instead of waiting for the next
            // change.
            UpdateHandlerRunning();
            ReceivingData = TelemetryHandler.CurrentStatus == AC_STATUS.AC_LIVE;
        }

        /// <summary>
        /// Receiving data counts as running, as it does in HandlerStatusViewModel.
        /// </summary>
        private void UpdateHandlerRunning()
        {
            HandlerRunning = TelemetryHandler.HandlerStatus == HandlerStatus.Running
                             || TelemetryHandler.HandlerStatus == HandlerStatus.ReceivingData;
        }

        private void StartReceivingData()
        {
            ReceivingData = true;
        }
        
        private void StopReceivingData()
        {
            ReceivingData = false;
        }
    }
}
