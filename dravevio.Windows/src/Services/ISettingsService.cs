/*
 * Declares the user settings as read-write properties with a load and a save step, and tells bound
 * views of changes through INotifyPropertyChanged.
 */
using System.ComponentModel;

namespace dravevio.Windows.Services
{
    /// <summary>
    /// The client's user settings, raising PropertyChanged for each one that changes.
    /// </summary>
    public interface ISettingsService : INotifyPropertyChanged
    {
        /// <summary>
        /// DravevioApiKeyManager.UpdateApiKey puts an API key into the login token store and stores
        /// null as an empty string.
        /// </summary>
        string ApiKey { get; set; }
        string Platform { get; set; }
        string InputDevice { get; set; }
        bool StartOnBoot { get; set; }
        bool MinimizeToTray { get; set; }
        bool StartMinimized { get; set; }
        bool PlaySounds { get; set; }
        bool PlayTelemetrySound { get; set; }
        bool PlayUploadSound { get; set; }
        float GlobalSoundVolume { get; set; }

        void LoadSettings();
        void SaveSettings();
    }
}
