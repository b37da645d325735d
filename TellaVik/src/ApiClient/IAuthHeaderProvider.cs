/*
 * Supplies the authentication header, either as a name-and-values pair or written directly into an
 * HttpHeaders collection.
 */
using System.Net.Http.Headers;
using System.Collections.Generic;

namespace TellaVik.ApiClient
{
    public interface IAuthHeaderProvider
    {
        bool CanAuthenticate { get; }
        KeyValuePair<string, IEnumerable<string>> GetHeader();
        void AddAuthenticationHeader(HttpHeaders headers);
    }
}
