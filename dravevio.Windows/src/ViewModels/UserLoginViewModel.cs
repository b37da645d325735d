/*
 * Drives the login form by validating the entered email and password, sending them to the login
 * service and, on success, storing the returned token in AuthenticationTokenStore. CanSubmit is
 * recomputed on each read, and changes to Username or SecurePassword raise its change notification
 * so bound controls read it again. Submit reports each outcome both as a LoginResult and through
 * ErrorMessage, and IsLoading is true only while the request is in flight.
 */
using dravevio.Windows.Extensions;
using dravevio.Windows.Models;
using TellaVik;
using TellaVik.ApiClient;
using Microsoft.AppCenter.Crashes;
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.ComponentModel;
using System.Net;
using System.Security;
using System.Threading.Tasks;

namespace dravevio.Windows.ViewModels
{
    public class UserLoginViewModel : ObservableObject
    {
        private ILoginRequestService<NewDravevioApiResponse> LoginRequestService { get; }
        private AuthenticationTokenStore TokenStore { get; }

        private string _username;
        public string Username
        {
            get => _username;
            set => SetProperty(ref _username, value);
        }

        /// <summary>
        /// Each read runs CheckCanSubmit, which also updates PasswordBoxEmpty as a side effect.
        /// </summary>
        public bool CanSubmit => CheckCanSubmit();

        private SecureString _securePassword;
        public SecureString SecurePassword
        {
            get => _securePassword;
            set => SetProperty(ref _securePassword, value);
        }

        private bool _passwordBoxEmpty;
        public bool PasswordBoxEmpty
        {
            get => _passwordBoxEmpty;
            set => SetProperty(ref _passwordBoxEmpty, value);
        }

        private bool _isLoading;
        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        private string _errorMessage;
        public string ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        public UserLoginViewModel(ILoginRequestService<NewDravevioApiResponse> loginRequestService, AuthenticationTokenStore tokenStore)
        {
            LoginRequestService = loginRequestService;
            TokenStore = tokenStore;
            // Called for its side effect of setting PasswordBoxEmpty, which starts true because no
            // password is set yet.
            CheckCanSubmit();
        }

        /// <summary>
        /// Both checks must pass. PasswordBoxEmpty is set first so that it is updated even when the
        /// username check fails.
        /// </summary>
        public bool CheckCanSubmit()
        {
            // Check if the password box is empty
            PasswordBoxEmpty = SecurePassword == null || SecurePassword.Length == 0;

            if (!CheckUserNameValid(Username))
            {
                return false;
            }
            if (!CheckPasswordValid(SecurePassword))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if username looks like a valid email address.
        /// </summary>
        /// <param name="username">Username to check.</param>
        /// <returns>True if Valid else false.</returns>
        private static bool CheckUserNameValid(string username)
        {
            if (string.IsNullOrEmpty(username))
            {
                return false;
            }

            var split = username.Split('@');
            if (split.Length < 2)
            {
                return false;
            }

            var email = split[0];
            var domain = split[1];

            if (email.Length < 1 ||
                domain.Length < 3 ||
                !domain.Contains('.'))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks if supplied SecureString is not null and not empty.
        /// </summary>
        /// <param name="secureString">String to test</param>
        /// <returns>True if string is not null and not empty.</returns>
        private static bool CheckPasswordValid(SecureString secureString)
        {
            return secureString != null && secureString.Length >= 1;
        }

        public async Task<LoginResult> Submit()
        {
            // Check that everything is valid.
            if (!CanSubmit)
            {
                // Returns before any request is sent, so IsLoading is never set on this path.
                ErrorMessage = "Please Enter a valid email and password";
                return LoginResult.InvalidCredentials;
            }

            try
            {
                // IsLoading is set and the old error cleared before the request. The password goes
                // to the service as a plain string, and ConfigureAwait(true) resumes on the
                // captured context, so the property changes after the await run there.
                IsLoading = true;
                ErrorMessage = "";
                
                // Send request to API.
                var result = await LoginRequestService.LoginRequestAsync(Username, SecurePassword.GetStringValue()).ConfigureAwait(true);

                // Check if successful
                switch (result.StatusCode)
                {
                    case HttpStatusCode.OK:
                        // Save Token
                        var token = result.Message;
                        // A successful response carries the token in Message. A null token makes
                        // SetToken throw ArgumentNullException, which is reported below as an
                        // unknown error.
                        try
                        {
                            TokenStore.SetToken(token);
                            return LoginResult.Success;
                        }
                        catch (Exception e) when (e is ArgumentException || e is ArgumentNullException || e is TokenEncryptionException)
                        {
                            // A failed save is logged and sent to App Center crash reporting, and
                            // the user is asked to restart instead of the login being reported as
                            // successful.
                            DravevioLogger.Error($"Saving token to store failed. Reason: {e.Message}");
                            Crashes.TrackError(e);
                            ErrorMessage = "Unknown Error! Please restart Client.";
                            return LoginResult.UnknownError;
                        }
                    case HttpStatusCode.Unauthorized:
                        ErrorMessage = "These credentials do not match our records.";
                        return LoginResult.InvalidCredentials;
                    // Any other status code, including server errors, yields UnknownError.
                    default:
                        ErrorMessage = "Unknown Error! Please restart Client.";
                        return LoginResult.UnknownError;
                }
            }
            finally
            {
                // Runs on every exit from the try, including an exception from the login request,
                // which is not caught here and reaches the caller.
                IsLoading = false;
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            switch (e?.PropertyName)
            {
                // CanSubmit has no field of its own, so its notification is raised whenever one of
                // its inputs changes.
                case nameof(Username):
                case nameof(SecurePassword):
                    OnPropertyChanged(nameof(CanSubmit));
                    break;
            }
            
            base.OnPropertyChanged(e);
        }

        public enum LoginResult
        {
            /// <summary>
            /// Login Successful.
            /// </summary>
            Success = 0,

            /// <summary>
            /// Credentials invalid
            /// </summary>
            InvalidCredentials = 1,

            /// <summary>
            /// Token couldn't be validated
            /// </summary>
            TokenValidationFailed = 2,

            /// <summary>
            /// Completely unexpected error.
            /// </summary>
            UnknownError = 3
        }
    }
}
