/*
 * Exposes the application settings to the settings view, reading and writing each value straight
 * through the ISettingsService model instead of holding copies. The constructor fills the fixed
 * platform and input device choices, wires the Save command to the service and loads the stored
 * settings, so values are available as soon as the view model exists. Load rereads them later, and
 * CopyTo moves the editable values into another instance. Only the API key state and CanEdit are
 * kept locally.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using dravevio.Windows.Services;
using TellaVik.ApiClient;
using CommunityToolkit.Mvvm.Input;

namespace dravevio.Windows.ViewModels
{
    public class SettingsViewModel : ForwardPropertyChangesViewModelBase<ISettingsService>
    {
        private ApiKeyState _apiKeyValid;
        /// <summary>
        /// Describes the progress of checking the API key, and the constructor starts it at Empty.
        /// </summary>
        public enum ApiKeyState
        {
            Empty,
            Validating,
            Valid,
            Invalid,
            ValidationFailed
        }
        
        private bool _canEdit;

        private ITokenValidator ApiKeyValidator { get; }
        
        public ICommand Save { get; }

        public string ApiKey
        {
            get => Model.ApiKey;
            set => Model.ApiKey = value;
        }
        
        public ApiKeyState ApiKeyValid
        {
            get => _apiKeyValid;
            set => SetProperty(ref _apiKeyValid, value);
        }

        public string Platform
        {
            get => Model.Platform;
            set => Model.Platform = value;
        }

        public string InputDevice
        {
            get => Model.InputDevice;
            set => Model.InputDevice = value;
        }

        public bool StartOnBoot
        {
            get => Model.StartOnBoot;
            set => Model.StartOnBoot = value;
        }

        public bool MinimizeToTray
        {
            get => Model.MinimizeToTray;
            set => Model.MinimizeToTray = value;
        }

        public bool StartMinimized
        {
            get => Model.StartMinimized;
            set => Model.StartMinimized = value;
        }

        public bool PlaySounds
        {
            get => Model.PlaySounds;
            set => Model.PlaySounds = value;
        }

        public bool PlayTelemetrySound
        {
            get => Model.PlayTelemetrySound;
            set => Model.PlayTelemetrySound = value;
        }

        public bool PlayUploadSound
        {
            get => Model.PlayUploadSound;
            set => Model.PlayUploadSound = value;
        }

        public float GlobalSoundVolume
        {
            get => Model.GlobalSoundVolume;
            set => Model.GlobalSoundVolume = value;
        }

        /// <summary>
        /// Gives GlobalSoundVolume as a whole-number percent: 0.25 reads as 25 and writing 25
        /// stores 0.25, and reads round to the nearest integer.
        /// </summary>
        public int GlobalSoundVolumePct
        {
            get => (int) Math.Round(GlobalSoundVolume * 100, 0);
            set => GlobalSoundVolume = (float)(value / 100.0);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            switch (e?.PropertyName)
            {
                // The percent value is computed from GlobalSoundVolume, so each change to the
                // volume is also announced as a change to GlobalSoundVolumePct, which keeps both
                // bindings in step.
                case nameof(GlobalSoundVolume):
                    OnPropertyChanged(nameof(GlobalSoundVolumePct));
                    break;
            }
            
            base.OnPropertyChanged(e);
        }

        public BindingList<KeyValuePair<string,string>> AvailablePlatforms { get; }

        public BindingList<KeyValuePair<string,string>> AvailableInputDevices { get; }

        public bool CanEdit
        {
            get => _canEdit;
            set => SetProperty(ref _canEdit, value);
        }


        public SettingsViewModel(ITokenValidator apiKeyValidator ,ISettingsService settings) : base(settings)
        {
            ApiKeyValidator = apiKeyValidator;
            ApiKeyValid = ApiKeyState.Empty;

            // Each pair holds a lower-case key and a display label, kept in this order.
            AvailablePlatforms = new BindingList<KeyValuePair<string, string>>
            {
                new KeyValuePair<string,string>("pc", "PC"),
                new KeyValuePair<string,string>("xbox", "Xbox"),
                new KeyValuePair<string,string>("playstation", "Playstation")
            };
            
            AvailableInputDevices = new BindingList<KeyValuePair<string, string>>()
            {
                new KeyValuePair<string,string>("controller", "Controller"),
                new KeyValuePair<string,string>("wheel", "Wheel"),
            };
            
            // Invoking the command persists the settings through the service's SaveSettings.
            Save = new RelayCommand(() => { Model?.SaveSettings(); });
            
            // Loading runs last, after the choice lists and the command exist.
            Model.LoadSettings();
        }

        public void CopyTo(SettingsViewModel target)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }
            
            // Each setting is copied through the target's properties, so the values land in the
            // target's model. ApiKeyValid and CanEdit are not copied.
            target.ApiKey = ApiKey;
            target.InputDevice = InputDevice;
            target.MinimizeToTray = MinimizeToTray;
            target.Platform = Platform;
            target.StartMinimized = StartMinimized;
            target.StartOnBoot = StartOnBoot;
            target.GlobalSoundVolume = GlobalSoundVolume;
            target.PlayTelemetrySound = PlayTelemetrySound;
            target.PlayUploadSound = PlayUploadSound;
            target.PlaySounds = PlaySounds;
        }

        public void Load() {
            // Rereads the stored settings into the model that every setting property reads from.
            Model?.LoadSettings();
        }
    }
}
