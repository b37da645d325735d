using System;
using System.Threading.Tasks;
using System.Timers;
using dravevio.Windows.Services;
using dravevio.Windows.ViewModels;
using TellaVik;
using TellaVik.ApiClient;

namespace dravevio.Windows.Models
{
    /// <summary>
    /// Asks the lap-time server whether a newer client than this one exists, now and, once the
    /// watcher runs, again at every interval.
    /// </summary>
    public class UpdateCheckerModel : IUpdateCheckerService
    {
        private IUpdateClient UpdateClient { get; }
        private Timer Watcher { get; set; }

        public bool UpdatesAvailable { get; private set; }
        public Uri UpdateDownloadUrl { get; private set; }
        public string LatestVersion { get; private set; }

        public event EventHandler OnUpdateCheckCompleted;

        public UpdateCheckerModel(IUpdateClient updateClient)
        {
            UpdateClient = updateClient;
        }

        public async Task<bool> CheckForUpdates()
        {
            var response = await UpdateClient.CheckForUpdateAsync(ClientViewModel.CurrentClientVersion, "windows").ConfigureAwait(false);
            // An update is only offered with a link the dialog can open.
            Uri.TryCreate(response.UpdateDownloadUrl, UriKind.Absolute, out var downloadUrl);
            UpdateDownloadUrl = downloadUrl;
            UpdatesAvailable = response.IsUpdateAvailable && downloadUrl != null;
            LatestVersion = response.LatestVersion;
            DravevioLogger.Info($"Update check: {response}");

            OnUpdateCheckCompleted?.Invoke(this, EventArgs.Empty);
            return UpdatesAvailable;
        }

        public void StartWatcher(TimeSpan interval)
        {
            Watcher?.Dispose();
            Watcher = new Timer(interval.TotalMilliseconds) { AutoReset = true };
            Watcher.Elapsed += async (sender, e) => await CheckForUpdates().ConfigureAwait(false);
            Watcher.Start();
        }
    }
}
