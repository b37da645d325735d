/*
 * Turns the token from an ITokenProvider into an X-DRAVEVIO-API-KEY request header, either written
 * into an HttpHeaders collection or returned as a key/value pair; the token is read again on every
 * call, so a changed key is used on the next request.
 */
using System;

using System.Collections.Generic;
using System.Net.Http.Headers;

namespace TellaVik.ApiClient
{
    public class ApiKeyHeaderProvider : IAuthHeaderProvider
    {
        private ITokenProvider ApiKeyProvider;

        public bool CanAuthenticate => !string.IsNullOrWhiteSpace(ApiKeyProvider.GetToken());

        public ApiKeyHeaderProvider(ITokenProvider apiKeyProvider)
        {
            ApiKeyProvider = apiKeyProvider;
        }

        public void AddAuthenticationHeader(HttpHeaders headers)
        {
            var apiKey = ApiKeyProvider.GetToken();

            if (string.IsNullOrWhiteSpace(apiKey))
                return;

            const string HEADER_X_API_KEY = "X-DRAVEVIO-API-KEY";

            if (CanAuthenticate)
            {
                // Removing first leaves exactly one value for the header when the same collection
                // is authenticated again.
                if (headers.Contains(HEADER_X_API_KEY))
                    headers.Remove(HEADER_X_API_KEY);

                headers.Add(HEADER_X_API_KEY, apiKey);
            }
        }

        public KeyValuePair<string, IEnumerable<string>> GetHeader()
        {
            var key = "X-DRAVEVIO-API-KEY";
            var apiKey = ApiKeyProvider.GetToken();

            // A blank token yields a default pair whose key and value are both null.
            if (string.IsNullOrWhiteSpace(apiKey))
                return new KeyValuePair<string, IEnumerable<string>>();

            return new KeyValuePair<string, IEnumerable<string>>(key, new[] { apiKey });
        }
    }
}
