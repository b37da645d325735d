/*
 * Gathers the settings and handler status view models for the main window and adds the login
 * state, raising change notifications so bound controls update.
 */
using System.Reflection;
using CommunityToolkit.Mvvm.ComponentModel;

namespace dravevio.Windows.ViewModels
{
    /// <summary>
    /// What the main window shows: the settings, the handlers' status and the login.
    /// </summary>
    public class ClientViewModel : ObservableObject
    {
        public static string CurrentClientVersion { get; } = Assembly.GetExecutingAssembly().GetName().Version.ToString();

        public SettingsViewModel Settings { get; }

        public HandlerStatusViewModel HandlerStatus { get; }

        private bool _isLoggedIn;
        public bool IsLoggedIn
        {
            get => _isLoggedIn;
            set => SetProperty(ref _isLoggedIn, value);
        }

        /// <summary>
        /// Shows "No User" until a login sets it.
        /// </summary>
        private string _loginStatus = "No User";
        public string LoginStatus
        {
            get => _loginStatus;
            set => SetProperty(ref _loginStatus, value);
        }

        /// <summary>
        /// Both child view models are supplied by the caller and kept for the life of this object.
        /// </summary>
        public ClientViewModel(SettingsViewModel settings, HandlerStatusViewModel handlerStatus)
        {
            Settings = settings;
            HandlerStatus = handlerStatus;
        }
    }
}
