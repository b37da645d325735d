/*
 * Holds the result of a generic API call: a message, an untyped error payload, and a status code
 * that can only be read or set through IDravevioApiResponse. HasErrors treats any non-null payload
 * as an error, and IsUserError flags 422 and 401 responses.
 */
using System.Net;

namespace TellaVik.ApiClient
{
    /// <summary>
    /// Response for the generic API calls; the status code is reachable only through
    /// IDravevioApiResponse.
    /// </summary>
    public struct DravevioApiResponse : IDravevioApiResponse
    {
        public string Message;
        public dynamic Errors;
        private HttpStatusCode _StatusCode;

        HttpStatusCode IDravevioApiResponse.StatusCode
        {
            get => _StatusCode;
            set => _StatusCode = value;
        }

        public bool HasErrors() => Errors != null;

        public bool IsUserError()
        {
            return _StatusCode == HttpStatusCode.UnprocessableEntity || _StatusCode == HttpStatusCode.Unauthorized;
        }

        public override string ToString()
        {
            return string.Format("Status: {0} Message: {1} - Errors: {2}", _StatusCode, Message, Errors);
        }
    }
}
