using System;
using System.Threading.Tasks;

namespace dravevio.Windows.Services
{
    /// <summary>
    /// Asks the lap-time server for a newer client and keeps its answer.
    /// </summary>
    public interface IUpdateCheckerService
    {
        bool UpdatesAvailable { get; }
        Uri UpdateDownloadUrl { get; }
        string LatestVersion { get; }

        event EventHandler OnUpdateCheckCompleted;

        /// <summary>
        /// Returns whether an update is available.
        /// </summary>
        Task<bool> CheckForUpdates();

        /// <summary>
        /// Checks again at every interval.
        /// </summary>
        void StartWatcher(TimeSpan interval);
    }
}
