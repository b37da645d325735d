/*
 * Checks whether the current credentials work by calling the info endpoint through a new
 * DravevioApiClient built on the injected header provider. The credentials come from that provider
 * rather than from the token parameter. A 200 reply yields (true, username) and a 403 yields
 * (false, ""), and neither touches Errors. Any other status stores the response's errors and
 * yields (false, "").
 */
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace TellaVik.ApiClient
{
    public class DravevioTokenValidator : ITokenValidator
    {
        private IAuthHeaderProvider AuthHeaderProvider { get; }

        public IEnumerable<string> Errors { get; private set; }

        public DravevioTokenValidator(IAuthHeaderProvider authHeaderProvider)
        {
            AuthHeaderProvider = authHeaderProvider;
        }

        public async Task<(bool, string)> ValidateAsync(string token)
        {
            using (DravevioApiClient apiClient = new DravevioApiClient(AuthHeaderProvider))
            {
                DravevioHelloApiResponse apiResponse = await apiClient.GetInfoAsync();
                switch (apiResponse._StatusCode)
                {
                    case HttpStatusCode.OK:
                        return (true, apiResponse.Username);
                    case HttpStatusCode.Forbidden:
                        return (false, "");
                }

                Errors = apiResponse.Errors;
                return (false, "");
            }
        }
    }
}
