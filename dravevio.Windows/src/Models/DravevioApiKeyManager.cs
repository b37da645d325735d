using Microsoft.Extensions.DependencyInjection;

namespace dravevio.Windows.Models
{
    /// <summary>
    /// An API key from the settings goes out in the same X-DRAVEVIO-API-KEY header as the login
    /// token, so it is kept in the token store that the API client's header provider reads.
    /// </summary>
    public static class DravevioApiKeyManager
    {
        public static void UpdateApiKey(string apiKey)
        {
            App.Current.Services.GetRequiredService<AuthenticationTokenStore>().SetToken(apiKey ?? string.Empty);
        }
    }
}
