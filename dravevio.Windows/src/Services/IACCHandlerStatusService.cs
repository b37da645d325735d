using System;
using System.ComponentModel;

namespace dravevio.Windows.Services
{
    /// <summary>
    /// Whether the Assetto Corsa Competizione handler runs and receives data.
    /// </summary>
    public interface IACCHandlerStatusService : INotifyPropertyChanged
    {
        string ServiceName { get; }
        bool HandlerRunning { get; }
        bool ReceivingData { get; }

        event EventHandler LapUploaded;
    }
}
