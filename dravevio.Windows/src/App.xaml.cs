/*
 * Starts the WPF application. It builds the dependency-injection container first, moves user
 * settings forward after an update, then loads the XAML and starts App Center crash, analytics and
 * update reporting. Other code reaches the container through App.Current.Services. The container
 * maps telemetry handlers, settings, token handling and per-game API endpoints onto shared
 * singletons where state must be shared. On exit the logger is shut down and the container is
 * disposed.
 */
using System;
using System.Net.Http;
using System.Windows;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Distribute;
using Microsoft.Extensions.DependencyInjection;
using TellaVik;
using TellaVik.Utils;
using dravevio.Windows.Models;
using TellaVik.ApiClient;
using dravevio.Windows.Services;
using dravevio.Windows.ViewModels;
using TellaVik.Packets.AssettoCorsaCompetizione;
using TellaVik.Packets.iRacing;

namespace dravevio.Windows
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly ServiceProvider _services;

        /// <summary>
        /// Hides Application.Current with a typed version; the cast fails if the running
        /// application is not this App.
        /// </summary>
        public new static App Current
        {
            get { return (App) Application.Current; }
        }
        
        public IServiceProvider Services
        {
            get { return _services; }
        }

        public App()
        {
            // The container is built before settings migration and XAML loading, so Services is
            // usable from then on.
            _services = ConfigureServices();
            
            // Migrate settings after an update
            if (dravevio.Windows.Properties.Settings.Default.UpdateSettings) {
                // Upgrade copies the settings values saved by the previous version. Clearing the
                // flag and saving it stops this from running again on later starts.
                dravevio.Windows.Properties.Settings.Default.Upgrade();
                dravevio.Windows.Properties.Settings.Default.UpdateSettings = false;
                dravevio.Windows.Properties.Settings.Default.GetPreviousVersion("DravevioApiKey");
                dravevio.Windows.Properties.Settings.Default.Save();
            }
            
            InitializeComponent();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            
            AppCenter.LogLevel = LogLevel.Error;
            
            // Returning false sends crash reports without asking the user first.
            Crashes.ShouldAwaitUserConfirmation = () =>
            {
                return false;
            };
            // The callback is set before AppCenter.Start so that it is in place when Distribute
            // looks for a release.
            Distribute.ReleaseAvailable = OnReleaseAvailable;
            AppCenter.Start("YOUR_APPCENTER_APP_SECRET", typeof(Analytics), typeof(Crashes), typeof(Distribute));
            Analytics.SetEnabledAsync(true);
        }
        
        private void App_Exit(object? sender, ExitEventArgs e)
        {
            // The logger is shut down before the container, so disposing services cannot wait on a
            // logger that has already stopped.
            DravevioLogger.Shutdown();
            // Disposing the provider also disposes the disposable services it created.
            _services.Dispose();
        }
        
        private bool OnReleaseAvailable(ReleaseDetails releaseDetails)
        {
            Distribute.NotifyUpdateAction(UpdateAction.Update);
            return false;
        }
        
        /// <summary>
        /// Configures the services for the application.
        /// </summary>
        private static ServiceProvider ConfigureServices()
        {
            var services = new ServiceCollection();

            // ----- VIEW MODELS -----
            
            services.AddTransient<SettingsViewModel>();
            // Transient view models give a new instance on each resolve, so views share no
            // view-model state.
            services.AddTransient<HandlerStatusViewModel>();
            services.AddTransient<ClientViewModel>();
            services.AddTransient<UserLoginViewModel>();
            
            // ----- HTTP CLIENT -----
            services.AddTransient<HttpClient>();

            // ----- DRAVEVIO CLIENT -----
            services.AddTransient<ILoginRequestService<NewDravevioApiResponse>, DravevioLoginClient>();
            services.AddSingleton<AuthenticationTokenStore>();
            
            // The concrete singleton is registered first so that the IAuthHeaderProvider factory
            // returns the same instance and does not create a second one.
            services.AddSingleton<TokenHeaderProvider>();
            services.AddSingleton<IAuthHeaderProvider, TokenHeaderProvider>(
                x => x.GetRequiredService<TokenHeaderProvider>()
            );
            services.AddSingleton<DravevioApiClient>();
            // Every interface forwarded to DravevioApiClient in this method shares one client
            // instance, which a type mapping would not give.
            services.AddSingleton<IUpdateClient>(x => x.GetRequiredService<DravevioApiClient>());

            // ----- SETTINGS SERVICES -----
            services.AddTransient<SettingsModel>();
            // ISettingsServiceSingleton gets one SettingsModel for the whole app. SettingsModel
            // and ISettingsService give a new model on every resolve.
            services.AddSingleton<ISettingsServiceSingleton, SettingsModel>();
            services.AddTransient<ISettingsService, SettingsModel>();
            
            // ----- VALIDATION -----
            services.AddSingleton<ITokenValidator, DravevioTokenValidator>();
            // Forwarding to the AuthenticationTokenStore singleton means token readers see the
            // same tokens that are stored through it.
            services.AddSingleton<ITokenProvider, AuthenticationTokenStore>(
                x => x.GetRequiredService<AuthenticationTokenStore>()
            );


            // ----- API ENDPOINTS -----
            services.AddSingleton<IApiEndpoint<DravevioSession, DravevioLapTime>>(
                x => x.GetRequiredService<DravevioApiClient>()
            );
            services.AddSingleton<IApiEndpoint<ACCSession, ACCLapPackage>>(
                x => x.GetRequiredService<DravevioApiClient>()
            );
            services.AddSingleton<IApiEndpoint<IRacingSession, IRacingLapPackage>>(
                x => x.GetRequiredService<DravevioApiClient>()
            );

            services.AddSingleton<LapUploader>();

            // ---- GAME TELEMETRY -----
            services.AddSingleton(x => new DravevioTelemetryHandler(20777));
            // Each game handler is registered under the same interface, so resolving all
            // IDravevioTelemetryHandler services returns all three. A single resolve returns the
            // last one registered, the iRacing handler.
            services.AddSingleton<TellaVik.Handler.IDravevioTelemetryHandler>(
                x => x.GetRequiredService<DravevioTelemetryHandler>()
            );
            services.AddSingleton<AssettoCorsaCompetizioneTelemetryHandler>();
            services.AddSingleton<TellaVik.Handler.IDravevioTelemetryHandler>(
                x => x.GetRequiredService<AssettoCorsaCompetizioneTelemetryHandler>()
            );
            services.AddSingleton<IRacingTelemetryHandler>();
            services.AddSingleton<TellaVik.Handler.IDravevioTelemetryHandler>(
                x => x.GetRequiredService<IRacingTelemetryHandler>()
            );
            // Singletons are created lazily, the first time they are resolved, and they live until
            // the provider is disposed.
            return services.BuildServiceProvider();
        }
    }
}
