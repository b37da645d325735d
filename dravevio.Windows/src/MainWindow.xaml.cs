/*
 * Main client window: it logs the user in, starts and stops the telemetry handlers, and reflects
 * their state in buttons, tray tooltip and sounds. Construction wires property-change handlers and
 * the tray menu and resolves services. After the first render, OnStartup checks login, runs an
 * update check, starts the periodic watcher, registers three game handlers with the lap uploader,
 * and starts the handlers if login succeeded. The Start and Stop buttons' IsEnabled flags double
 * as the running state that StartServer and StopServer check. Closing with minimize-to-tray
 * enabled hides the window instead, unless the Shutdown flag was set by a quit action.
 */
using dravevio.Windows.ViewModels;
using TellaVik;
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using TellaVik.Packets.AssettoCorsaCompetizione;
using TellaVik.ApiClient;
using System.Threading.Tasks;
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using dravevio.Windows.Models;
using dravevio.Windows.Services;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using dravevio.Windows.Properties;
using dravevio.Windows.Views;
using System.Net;
using System.Windows.Controls;
using System.Media;
using TellaVik.Utils;
using System.IO;
using dravevio.TrayIcon;

namespace dravevio.Windows {
    /// <summary>
    /// Logique d'interaction pour MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Backing field for IsCheckingForUpdates, written only after the UI has been switched.
        /// </summary>
        private bool _IsUpdating = false;
        private UpdateClientDialogWindow UpdateClientDialog { get; set; }
        private DravevioApiClient ApiClient { get; set; }
        
        public ClientViewModel ClientStatus { get; }
        public SettingsViewModel Settings => ClientStatus?.Settings;

        private IUpdateCheckerService UpdateCheckerService { get; }
        private TrayIconWrapper TrayIcon { get; }

        private bool Shutdown { get; set; } = false;
        private bool IsMinimizingToTray { get; set; } = false;
        /// <summary>
        /// Setting true disables the window and swaps the app content for the update-search
        /// overlay; setting false reverses both.
        /// </summary>
        private bool IsCheckingForUpdates { 
            get => _IsUpdating; 
            set
            {
                if (value)
                {
                    this.IsEnabled = false;
                    this.UpdateSearchOverlayStart.Visibility = Visibility.Visible;
                    this.AppContentLayer.Visibility = Visibility.Hidden;
                }
                else
                {
                    this.IsEnabled = true;
                    this.UpdateSearchOverlayStart.Visibility = Visibility.Hidden;
                    this.AppContentLayer.Visibility = Visibility.Visible;
                }
                this._IsUpdating = value;
            }
        }

        private LapUploader LapUploader { get; }
        /// <summary>
        /// Created up front; OpenHUDButton_Click creates another only if this has been set to null.
        /// </summary>
        private TelemetryHUD TelemetryHUDWindow { get; set; } = new TelemetryHUD();
        /// <summary>
        /// Loads its sound from an embedded resource; PlayConfirmationSound handles the errors
        /// playback can raise.
        /// </summary>
        private SoundPlayer SignalAcquiredSoundPlayer { get; set; } = new SoundPlayer(Properties.Resources._446114__justinvoke__confirm_jingle);
    
        /// <summary>
        /// The view model is resolved from the service container and becomes the DataContext, so
        /// XAML bindings and this code share one ClientStatus instance.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            this.ClientStatus = App.Current.Services.GetService<ClientViewModel>();
            this.DataContext = this.ClientStatus;

            // register to PropertyChanged events for all required model/viewmodels
            this.Settings.PropertyChanged += Settings_PropertyChanged;
            // Settings stay editable until StartServer turns editing off while handlers run.
            this.Settings.CanEdit = true;

            this.ClientStatus.PropertyChanged += ClientStatus_PropertyChanged;
            this.ClientStatus.HandlerStatus.PropertyChanged += HandlerStatus_PropertyChanged;

            // Create TrayIcon
            TrayIcon = new TrayIconWrapper(
                "dravevio.io",
                "",
                "Resources/favicon_32x32.ico",
                null,
                Restore
                );

            TrayIcon.Show();
            // Restores the window before opening settings so the settings dialog appears over a
            // visible window.
            TrayIcon.AddContextMenuEntry("Settings", (s, e) => { Restore(); OpenSettings_Click(s, new RoutedEventArgs()); } );
            TrayIcon.AddContextMenuEntry("Restore", (s, e) => Restore());
            // Shutdown is set first so DravevioWindow_Closing does not cancel this close and hide
            // to tray.
            TrayIcon.AddContextMenuEntry("Close", (s, e) => { Shutdown = true; this.Close(); });

            DravevioLogger.Debug("Input setting: " + Settings.InputDevice);
            DravevioLogger.Debug("Platform setting: " + Settings.Platform);

            // Disable Serverbutton if there is no API key
            if (string.IsNullOrEmpty(Settings.ApiKey))
            {
                // With no API key at all, Start begins disabled; OnStartup disables it again until
                // login succeeds.
                StartServerButton.IsEnabled = false;
            }

            // get services we require via dependency injection
            UpdateCheckerService = new UpdateCheckerModel(
                App.Current.Services.GetRequiredService<IUpdateClient>()
                );

            ApiClient = App.Current.Services.GetRequiredService<DravevioApiClient>();
            LapUploader = App.Current.Services.GetRequiredService<LapUploader>();
            // Each uploaded lap goes through LapTimeSubmitted, which plays a sound only if both
            // sound settings allow it.
            LapUploader.OnLapUploaded += (sender, e) => this.LapTimeSubmitted();
        }

        /// <summary>
        /// Startup runs after the first render so every named control exists; ConfigureAwait(true)
        /// keeps the rest on the UI thread, because OnStartup touches controls.
        /// </summary>
        protected override async void OnContentRendered(EventArgs e)
        {
            await OnStartup().ConfigureAwait(true);
            base.OnContentRendered(e);
        }

        private void ClientStatus_LapUploaded(object sender, EventArgs e)
        {
            this.LapTimeSubmitted();
        }

        /// <summary>
        /// Refreshes the tray tooltip on every ClientStatus change, whatever the property name.
        /// </summary>
        private void ClientStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Update Tray status
            if (e?.PropertyName == "IsLoggedIn")
            {
                UpdateTrayIcon();
            }
            else
            {
                UpdateTrayIcon();
            }
        }

        /// <summary>
        /// Only HandlersRunning and RecordingTelemetry matter here; other properties and senders of
        /// other types are ignored.
        /// </summary>
        private void HandlerStatus_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if( sender is HandlerStatusViewModel viewModel)
            {
                switch(e?.PropertyName)
                {
                    case nameof(HandlerStatusViewModel.HandlersRunning):
                        UpdateTrayIcon();
                        break;
                    case nameof(HandlerStatusViewModel.RecordingTelemetry):
                        // The sound plays when recording begins, not when it ends, and needs both
                        // the global and the telemetry sound setting.
                        if (viewModel.RecordingTelemetry && Settings.PlaySounds && Settings.PlayTelemetrySound)
                        {
                            this.PlayConfirmationSound();
                        }
                        UpdateTrayIcon();

                        // A pending update is shown only once recording has stopped;
                        // UpdateCheckCompleted skips the dialog while recording, so this is where
                        // a deferred dialog can appear. Dispatcher.Invoke runs it on the UI thread
                        // because this event may arrive from another thread.
                        if( ! viewModel.RecordingTelemetry )
                        {
                            if( UpdateCheckerService?.UpdatesAvailable ?? false )
                            {
                                Dispatcher.Invoke(ShowUpdateDialog);
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Picks the tooltip by priority: not logged in, then receiving data, then handlers running
        /// and waiting, otherwise stopped. Example: logged in, handlers running, no telemetry gives
        /// "Waiting for Game Data".
        /// </summary>
        private void UpdateTrayIcon()
        {
            if( !ClientStatus.IsLoggedIn )
            {
                TrayIcon.ToolTip = "Not logged in";
            }
            else
            {
                if( ClientStatus.HandlerStatus.RecordingTelemetry )
                {
                    TrayIcon.ToolTip = "Receiving Game Data";
                }
                else
                {
                    if (ClientStatus.HandlerStatus.HandlersRunning)
                    {
                        TrayIcon.ToolTip = "Waiting for Game Data";
                    }
                    else
                    {
                        TrayIcon.ToolTip = "Service Stopped";
                    }
                }
            }
        }

        /// <summary>
        /// Start stays disabled here and only UserLogin turns it back on; StartServer at the end
        /// checks that flag, so a failed login leaves the handlers stopped. A null result from
        /// UserLogin counts as not logged in.
        /// </summary>
        public async Task OnStartup()
        {
            DravevioLogger.Info("Client Version: " + ClientViewModel.CurrentClientVersion);

            UpdateTrayIcon();

            // Disable Serverbutton until we logged in
            StartServerButton.IsEnabled = false;
            if (Properties.Settings.Default.FirstStart)
            {
                // First start skips start-minimized, so the window stays visible the first time.
                OnFirstStart();
            }
            else
            {
                if (Settings.StartMinimized)
                {
                    MinimizeToTray(silent: true);
                }
            }

            // Check if we are already authenticated and validate token
            var loggedIn = (await UserLogin().ConfigureAwait(true)).GetValueOrDefault();

            // Register handler for update checker so we can update the UI once we know more
            UpdateCheckerService.OnUpdateCheckCompleted += UpdateCheckerService_OnUpdateCheckCompleted;

            // Check for updates - and show dialog if there is an update
            if (await UpdateCheckerService.CheckForUpdates().ConfigureAwait(true))
            {
                // Restore also opens the update dialog when UpdatesAvailable is set, so a found
                // update surfaces even if the window started minimized.
                Restore();
            }

            // Perform a check each X hours and run in background - but only if
            // the user has not disabled it
            UpdateCheckerService.StartWatcher(TimeSpan.FromHours(5));

            // Handlers are registered before StartServer is called below, so starting happens
            // after all three registrations.
            LapUploader.RegisterHandler<ACCSession, ACCLapPackage>(
                App.Current.Services.GetRequiredService<AssettoCorsaCompetizioneTelemetryHandler>(),
                App.Current.Services.GetRequiredService<IApiEndpoint<ACCSession, ACCLapPackage>>()
            );

            LapUploader.RegisterHandler<DravevioSession, DravevioLapTime>(
                App.Current.Services.GetRequiredService<DravevioTelemetryHandler>(),
                App.Current.Services.GetRequiredService<IApiEndpoint<DravevioSession, DravevioLapTime>>()
            );

            LapUploader.RegisterHandler<TellaVik.Packets.iRacing.IRacingSession, TellaVik.Packets.iRacing.IRacingLapPackage>(
                App.Current.Services.GetRequiredService<IRacingTelemetryHandler>(),
                App.Current.Services.GetRequiredService<IApiEndpoint<TellaVik.Packets.iRacing.IRacingSession, TellaVik.Packets.iRacing.IRacingLapPackage>>()
            );

            if (loggedIn)
            {
                StartServer();
            }
        }

        #region Callbacks
        /// <summary>
        /// Completion may be raised off the UI thread, so the work is marshalled through the
        /// Dispatcher.
        /// </summary>
        private void UpdateCheckerService_OnUpdateCheckCompleted(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(UpdateCheckCompleted);
        }

        private void UpdateCheckCompleted()
        {
            if( ClientStatus.HandlerStatus.HandlersRunning && ClientStatus.HandlerStatus.RecordingTelemetry )
            {
                // Do not check for updates while actively running
                return;
            }

            if( UpdateCheckerService.UpdatesAvailable )
            {
                // When minimized, the user gets a balloon tip instead of a dialog; clicking it
                // calls Restore, which then shows the dialog.
                if(WindowState == System.Windows.WindowState.Minimized)
                {
                    TrayIcon.BalloonTip = "New version avaiable. Open client to update!";
                    TrayIcon.ShowBalloonTip(5, this.Restore);
                }
                else
                {
                    this.Dispatcher.Invoke(ShowUpdateDialog);
                }
            }
        }

        /// <summary>
        /// Reuses one dialog instance across calls and refreshes its URL and version each time. The
        /// main window is disabled while the dialog is shown; nothing in this method enables it
        /// again.
        /// </summary>
        private void ShowUpdateDialog()
        {
            if (UpdateClientDialog == null)
            {
                UpdateClientDialog = new UpdateClientDialogWindow()
                {
                    Owner = this
                };

                UpdateClientDialog.ShowActivated = true;
            }
            UpdateClientDialog.UpdateDownloadUrl = UpdateCheckerService.UpdateDownloadUrl.ToString();
            UpdateClientDialog.LatestVersionNumber = UpdateCheckerService.LatestVersion;
            this.IsEnabled = false;
            UpdateClientDialog.Show();
        }
        #endregion

        
        #region UserLogin
        /// <summary>
        /// Validates the stored token first; if that fails, shows the login dialog and validates
        /// the newly stored token. Returns true on success. It returns false if the dialog is
        /// cancelled, if validation fails after the dialog, or if InvalidOperationException is
        /// thrown while the dialog runs.
        /// </summary>
        private async Task<bool?> UserLogin()
        {
            var tokenStore = App.Current.Services.GetRequiredService<AuthenticationTokenStore>();
            var validator = App.Current.Services.GetRequiredService<ITokenValidator>();

            (bool isValid, string name) result = await validator.ValidateAsync(tokenStore.GetToken()).ConfigureAwait(true);

            if( result.isValid )
            {
                DravevioLogger.Info($"Logged in as user: {result.name}");
                AppCenter.SetUserId(result.name);
                ClientStatus.LoginStatus = result.name;
                ClientStatus.IsLoggedIn = true;
                // While the handlers run, Start stays disabled, so StartServer does not start them
                // a second time.
                StartServerButton.IsEnabled = !StopServerButton.IsEnabled;
                return true;
            }

            try
            {
                // The main window is restored first so the login dialog does not open while the
                // client sits hidden in the tray.
                Restore();
                var window = new LoginWindow(App.Current.Services.GetRequiredService<UserLoginViewModel>())
                {
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };

                if ( window.ShowDialog() == true)
                {
                    // The dialog only reports success; the token it stored is validated again
                    // before the user counts as logged in.
                    result = await validator.ValidateAsync(tokenStore.GetToken()).ConfigureAwait(true);
                    if( !result.isValid)
                    {
                        DravevioLogger.Error("Token validation failed!");
                        ClientStatus.LoginStatus = "Invalid Token - please log in again";
                        return false;
                    }

                    DravevioLogger.Info($"Logged in as user: {result.name}");
                    AppCenter.SetUserId(result.name);
                    ClientStatus.LoginStatus = result.name;
                    ClientStatus.IsLoggedIn = true;
                    StartServerButton.IsEnabled = !StopServerButton.IsEnabled;
                    return true;
                }
                return false;
            }
            catch (System.InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// StopServer runs first because it returns early unless Stop is enabled, and it re-enables
        /// Start. Start is then disabled at the end, so the order matters: reversing it would leave
        /// Start enabled with no token.
        /// </summary>
        private void UserLogout()
        {
            StopServer();
            App.Current.Services.GetRequiredService<AuthenticationTokenStore>().SetToken(String.Empty);
            ClientStatus.IsLoggedIn = false;
            ClientStatus.LoginStatus = "No User";
            StartServerButton.IsEnabled = false;
        }

        #endregion

        /// <summary>
        /// Clears the flag and persists it at once, so later launches take the start-minimized
        /// path.
        /// </summary>
        private static void OnFirstStart()
        {
            Properties.Settings.Default.FirstStart = false;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Each change is handled on the UI thread through Dispatcher.Invoke, because the handlers
        /// touch controls and the event may come from elsewhere.
        /// </summary>
        private void Settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(this.Settings.ApiKey):
                    {
                        this.Dispatcher.Invoke(ApiKey_Changed);
                        break;
                    }

                case nameof(SettingsViewModel.Platform):
                    {
                        this.Dispatcher.Invoke(GamePlatform_Changed);
                        break;
                    }

                case nameof(SettingsViewModel.InputDevice):
                    {
                        this.Dispatcher.Invoke(InputDevice_Changed);
                        break;
                    }

                case nameof(SettingsViewModel.ApiKeyValid):
                    {
                        this.Dispatcher.Invoke(() =>
                        {
                            // While handlers run, Start must stay disabled, so a key becoming
                            // valid does not re-enable it then.
                            if (!ClientStatus.HandlerStatus.HandlersRunning)
                            {
                                this.StartServerButton.IsEnabled = Settings.ApiKeyValid == SettingsViewModel.ApiKeyState.Valid;
                            }
                        });

                        UpdateTrayIcon();
                        break;
                    }

                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Plays a sound on every click, even when StartServer then returns early because Start is
        /// disabled.
        /// </summary>
        private void StartServerButton_Click(object sender, RoutedEventArgs e)
        {
            System.Media.SystemSounds.Asterisk.Play();
            StartServer();
        }

        /// <summary>
        /// The disabled Start button means not logged in or already running, so the early return
        /// prevents double-starting handlers. Each handler is started, then given the lower-cased
        /// input device and platform. Settings are locked while running.
        /// </summary>
        private void StartServer()
        {
            if (!StartServerButton.IsEnabled)
            {
                return;
            }

            this.Settings.CanEdit = false;

            ClientStatus.HandlerStatus.RegisteredHandlers.ToList().ForEach(x => {
                x.StartHandler();
                x.SetInputType(Settings.InputDevice.ToLower(System.Globalization.CultureInfo.CurrentCulture));
                x.SetPlatform(Settings.Platform.ToLower(System.Globalization.CultureInfo.CurrentCulture));
            });

            StartServerButton.IsEnabled = false;
            StopServerButton.IsEnabled = true;

            Analytics.TrackEvent("Start Client");
        }

        /// <summary>
        /// Routes through StopServer so the click obeys the same enabled-button guard.
        /// </summary>
        private void StopServerButton_Click(object sender, RoutedEventArgs e) => this.StopServer();

        /// <summary>
        /// Returns early if Stop is disabled, meaning nothing is running, so calls from logout or
        /// window close are harmless. Handlers are stopped with StopHandler(false), and editing is
        /// re-enabled.
        /// </summary>
        private void StopServer()
        {
            if (!StopServerButton.IsEnabled)
            {
                return;
            }
            
            this.Settings.CanEdit = true;

            ClientStatus.HandlerStatus.RegisteredHandlers.ToList().ForEach(x => x.StopHandler(false));

            StartServerButton.IsEnabled = true;
            StopServerButton.IsEnabled = false;
            System.Media.SystemSounds.Hand.Play();

            Analytics.TrackEvent("Stop Client");
        }

        /// <summary>
        /// Pushes the new device to every handler, running or not, in the same lower-cased form
        /// StartServer uses, then logs, tracks, and saves settings.
        /// </summary>
        private void InputDevice_Changed()
        {
            ClientStatus.HandlerStatus.RegisteredHandlers.ToList().ForEach(x => x.SetInputType(
                Settings.InputDevice.ToLower(System.Globalization.CultureInfo.CurrentCulture)));

            DravevioLogger.Info(String.Format("Changed inputType to {0}", Settings.InputDevice));
            Analytics.TrackEvent("Changed input", new System.Collections.Generic.Dictionary<string, string> { { "device", Settings.InputDevice } });
            Settings.Save.Execute(null);
        }

        /// <summary>
        /// Mirrors InputDevice_Changed for the platform setting, including lower-casing with the
        /// current culture and saving.
        /// </summary>
        private void GamePlatform_Changed()
        {
            ClientStatus.HandlerStatus.RegisteredHandlers.ToList().ForEach(x => x.SetPlatform(
                Settings.Platform.ToLower(System.Globalization.CultureInfo.CurrentCulture)));

            DravevioLogger.Info(String.Format("Changed platform to {0}", Settings.Platform));
            Analytics.TrackEvent("Changed platform", new System.Collections.Generic.Dictionary<string, string> { { "platform", Settings.Platform } });
            Settings.Save.Execute(null);
        }

        private void LapTimeSubmitted()
        {
            if (Settings.PlaySounds && Settings.PlayUploadSound)
            {
                PlayConfirmationSound();
            }
        }

        /// <summary>
        /// The key is sent to the key manager before GetInfo so that request already carries the
        /// new key. A Forbidden response clears the key again; statuses other than Forbidden and OK
        /// leave the label unchanged.
        /// </summary>
        private void ApiKey_Changed()
        {
            // Sync API key from settings to header to be sent with each request
            DravevioApiKeyManager.UpdateApiKey(Settings.ApiKey);

            DravevioLogger.Info("API Key changed");

            ApiClient.GetInfo((response) =>
            {
                if (response._StatusCode == HttpStatusCode.Forbidden)
                {
                    // Update Header: mark API key invalid
                    DravevioReachabilityLabel.Content = "Invalid API key";
                    DravevioApiKeyManager.UpdateApiKey(string.Empty);
                }
                else if (response._StatusCode == HttpStatusCode.OK)
                {
                    DravevioReachabilityLabel.Content = response.Username;
                    AppCenter.SetUserId(response.Username);
                }
            });
        }

        private void OpenHUDButton_Click(object sender, RoutedEventArgs e)
        {
            Analytics.TrackEvent("Open HUD");

            if (TelemetryHUDWindow == null)
            {
                TelemetryHUDWindow = new TelemetryHUD();
            }
            TelemetryHUDWindow?.Show();
        }

        /// <summary>
        /// Runs only when a close was not cancelled. It stops handlers, removes the tray icon so
        /// none is left behind, and ends the application.
        /// </summary>
        private void DravevioWindow_Closed(object sender, EventArgs e)
        {
            StopServer();
            TrayIcon.Hide();
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Setting Shutdown makes DravevioWindow_Closing let the close proceed instead of hiding to
        /// tray.
        /// </summary>
        private void QuitApp_Click(object sender, RoutedEventArgs e)
        {
            Shutdown = true;
            Close();
        }

        /// <summary>
        /// Completion reaches UpdateCheckCompleted through the event registered in OnStartup; the
        /// result here is not used directly.
        /// </summary>
        private async void CheckForUpdates_Click(object sender, RoutedEventArgs e)
        {
            await UpdateCheckerService.CheckForUpdates().ConfigureAwait(true);
        }

        /// <summary>
        /// A missing or unplayable sound file is reported and logged but swallowed, so a sound
        /// problem never interrupts handler or upload events. Any other exception is reported and
        /// rethrown.
        /// </summary>
        private void PlayConfirmationSound()
        {
            try
            {
                SignalAcquiredSoundPlayer.Play();
            }
            catch (Exception e) when (e is FileNotFoundException || e is InvalidOperationException)
            {
                Crashes.TrackError(e);
                DravevioLogger.Error(e.Message);
            }
            catch( Exception e)
            {
                Crashes.TrackError(e);
                DravevioLogger.Error(e.Message);
                throw;
            }
        }

        private void OpenWebsiteMenuItem_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = "https://www.dravevio.example",
                UseShellExecute = true
            });
            // Marks the event handled so the menu click does not bubble further.
            e.Handled = true;
        }

        /// <summary>
        /// Changes reach this.Settings only when the dialog returns true; CopyTo then writes them
        /// into the shared view model.
        /// </summary>
        private void OpenSettings_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new SettingsWindow();
            if( dialog.ShowDialog() == true )
            {
                // The settings must instanciate a clone of the existing settings viewmodel
                (dialog.DataContext as SettingsViewModel)?.CopyTo(this.Settings);
            }
        }

        /// <summary>
        /// Setting WindowState to Minimized raises StateChanged, which calls back into this method.
        /// The IsMinimizingToTray flag turns that nested call into a no-op. The finally block
        /// always clears the flag, even if a step throws.
        /// </summary>
        private void MinimizeToTray(bool silent = false) {
            if (IsMinimizingToTray)
                return;

            try
            {
                IsMinimizingToTray = true;
                Visibility = System.Windows.Visibility.Collapsed;
                WindowState = System.Windows.WindowState.Minimized;
                ShowInTaskbar = false;

                if ( !silent ) {
                    TrayIcon.BalloonTip = "Dravevio telemetry client running in background.";
                    TrayIcon.ShowBalloonTip(5);
                }
            }
            finally
            {
                IsMinimizingToTray = false;
            }
        }

        /// <summary>
        /// Reverses MinimizeToTray and brings the window forward. Any pending update is offered
        /// whenever the window comes back.
        /// </summary>
        private void Restore()
        {                        
            Show();
            WindowState = System.Windows.WindowState.Normal;
            ShowInTaskbar = true;
            Activate();
            Focus();

            if (UpdateCheckerService.UpdatesAvailable)
            {
                ShowUpdateDialog();
            }
        }

        /// <summary>
        /// Activating a hidden or minimized window, for example from the tray, restores it fully. A
        /// window already in normal state and shown in the taskbar skips Restore.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            if (WindowState != System.Windows.WindowState.Normal || ShowInTaskbar == false)
            {
                Restore();
            }
            base.OnActivated(e);
        }

        private void DravevioWindow_Minimize(object sender, EventArgs e)
        {
            if (Properties.Settings.Default.MinimizeToTray)
            {
                MinimizeToTray(silent: true);
            }
        }

        /// <summary>
        /// Only minimizing triggers tray handling; maximize and normal changes pass through.
        /// </summary>
        private void DravevioWindow_StateChanged(object sender, EventArgs e)
        {
            if ( WindowState == WindowState.Minimized )
            {
                DravevioWindow_Minimize(sender, new EventArgs());
            }
        }

        /// <summary>
        /// Settings are saved on every close attempt, including one cancelled to hide in the tray.
        /// </summary>
        private void DravevioWindow_Closing(object sender, CancelEventArgs e)
        {
            if (Properties.Settings.Default.MinimizeToTray && !Shutdown)
            {
                MinimizeToTray(silent: false);
                e.Cancel = true;
            }
            Settings.Save.Execute(null);
        }

        /// <summary>
        /// Starts handlers only on a true result; StartServer still checks that Start was enabled
        /// by the login.
        /// </summary>
        private async void LoginMenuItem_Click(object sender, RoutedEventArgs e)
        {
            if (await UserLogin().ConfigureAwait(true) == true)
            {
                StartServer();
            }
        }

        private void LogoutMenuItem_Click(object sender, RoutedEventArgs e)
        {
            UserLogout();
        }
    }
}
