/*
 * Holds the user settings as observable properties so bound views update, and copies them to and
 * from the generated application settings. Each setter goes through SetProperty, which raises
 * PropertyChanged only when the value actually changes. The fields start as null, false or 0, so
 * LoadSettings must run before the properties reflect stored values. SaveSettings writes all ten
 * values back to the shared Default instance and persists them. The store's UpdateSettings,
 * FirstStart and Token are neither loaded nor saved here. The one class serves both settings
 * service interfaces.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using dravevio.Windows.Services;

namespace dravevio.Windows.Models
{
    /// <summary>
    /// The user settings, loaded from and saved to Properties.Settings.Default.
    /// </summary>
    public class SettingsModel : ObservableObject, ISettingsService, ISettingsServiceSingleton
    {
        /// <summary>
        /// Stored under the settings name DravevioApiKey, not ApiKey.
        /// </summary>
        private string _apiKey;
        public string ApiKey
        {
            get => _apiKey;
            set => SetProperty(ref _apiKey, value);
        }

        private string _platform;
        public string Platform
        {
            get => _platform;
            set => SetProperty(ref _platform, value);
        }

        private string _inputDevice;
        public string InputDevice
        {
            get => _inputDevice;
            set => SetProperty(ref _inputDevice, value);
        }

        private bool _startOnBoot;
        public bool StartOnBoot
        {
            get => _startOnBoot;
            set => SetProperty(ref _startOnBoot, value);
        }

        private bool _minimizeToTray;
        public bool MinimizeToTray
        {
            get => _minimizeToTray;
            set => SetProperty(ref _minimizeToTray, value);
        }

        private bool _startMinimized;
        public bool StartMinimized
        {
            get => _startMinimized;
            set => SetProperty(ref _startMinimized, value);
        }

        private bool _playSounds;
        public bool PlaySounds
        {
            get => _playSounds;
            set => SetProperty(ref _playSounds, value);
        }

        private bool _playTelemetrySound;
        public bool PlayTelemetrySound
        {
            get => _playTelemetrySound;
            set => SetProperty(ref _playTelemetrySound, value);
        }

        private bool _playUploadSound;
        public bool PlayUploadSound
        {
            get => _playUploadSound;
            set => SetProperty(ref _playUploadSound, value);
        }

        /// <summary>
        /// The store's default for this volume is 1.
        /// </summary>
        private float _globalSoundVolume;
        public float GlobalSoundVolume
        {
            get => _globalSoundVolume;
            set => SetProperty(ref _globalSoundVolume, value);
        }

        public void LoadSettings()
        {
            // Gives the saved user values, or the designer defaults when none were saved: platform
            // "pc", input "controller", tray and all sounds on, start on boot and start minimized
            // off.
            var settings = Properties.Settings.Default;
            // Each assignment raises PropertyChanged for bound views when the loaded value differs
            // from the current one.
            ApiKey = settings.DravevioApiKey;
            Platform = settings.Platform;
            InputDevice = settings.InputDevice;
            StartOnBoot = settings.StartOnBoot;
            MinimizeToTray = settings.MinimizeToTray;
            StartMinimized = settings.StartMinimized;
            PlaySounds = settings.PlaySounds;
            PlayTelemetrySound = settings.PlayTelemetrySound;
            PlayUploadSound = settings.PlayUploadSound;
            GlobalSoundVolume = settings.GlobalSoundVolume;
        }

        public void SaveSettings()
        {
            // This is the same synchronized Default instance LoadSettings reads, so the
            // assignments below are visible at once to any other reader.
            var settings = Properties.Settings.Default;
            settings.DravevioApiKey = ApiKey;
            settings.Platform = Platform;
            settings.InputDevice = InputDevice;
            settings.StartOnBoot = StartOnBoot;
            settings.MinimizeToTray = MinimizeToTray;
            settings.StartMinimized = StartMinimized;
            settings.PlaySounds = PlaySounds;
            settings.PlayTelemetrySound = PlayTelemetrySound;
            settings.PlayUploadSound = PlayUploadSound;
            settings.GlobalSoundVolume = GlobalSoundVolume;
            // Save persists the user-scoped values; without it, the changes last only until the
            // process ends.
            settings.Save();
        }
    }
}
