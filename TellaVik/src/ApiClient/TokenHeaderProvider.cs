/*
 * Builds the API key header from the token that the ITokenProvider returns each time one is
 * needed, so a changed token is picked up without rebuilding this provider.
 * AddAuthenticationHeader replaces any existing value and adds nothing when the token is null,
 * empty or whitespace. Header format errors are logged instead of thrown. GetHeader returns the
 * header name with an empty value when there is no usable token.
 */
using System;
using System.Net.Http.Headers;
using System.Collections.Generic;

namespace TellaVik.ApiClient
{
    public class TokenHeaderProvider : IAuthHeaderProvider
    {
        const string HeaderName = "X-DRAVEVIO-API-KEY";
        private ITokenProvider TokenProvider { get; }
        public bool CanAuthenticate => !string.IsNullOrWhiteSpace(Token);
        /// <summary>
        /// A null TokenProvider gives a null token, which makes CanAuthenticate false.
        /// </summary>
        private string Token => TokenProvider?.GetToken();

        public TokenHeaderProvider(ITokenProvider tokenProvider)
        {
            TokenProvider = tokenProvider;
        }

        public void AddAuthenticationHeader(HttpHeaders headers)
        {
            if (headers == null)
            {
                throw new ArgumentNullException("headers");
            }

            try
            {
                if (CanAuthenticate)
                {
                    // Removing the header first keeps it to a single value, because Add would
                    // otherwise append a second value to the existing header.
                    if (headers.Contains(HeaderName)) headers.Remove(HeaderName);
                    headers.Add(HeaderName, Token);
                }
            }
            catch (Exception ex) when (
                ex is System.ArgumentException
                || ex is System.InvalidOperationException
                || ex is System.FormatException)
            {
                DravevioLogger.Error("Adding authentication header failed - reason: " + ex.Message);
            }
        }

        public KeyValuePair<string, IEnumerable<string>> GetHeader()
        {
            return new KeyValuePair<string, IEnumerable<string>>(
                    HeaderName,
                    new[] { CanAuthenticate ? Token : "" }
                );
        }
    }
}
