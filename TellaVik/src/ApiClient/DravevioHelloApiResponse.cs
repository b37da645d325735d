/*
 * Carries the reply to the info call: the user name, announcements and error strings, plus the
 * status code. ToString joins the announcements with commas and uses an empty list when they are
 * null.
 */
using System.Collections.Generic;
using System.Net;

namespace TellaVik.ApiClient
{
    public struct DravevioHelloApiResponse : IDravevioApiResponse
    {
        public string Username;
        public List<string> Errors;
        public HttpStatusCode _StatusCode;
        public List<string> Announcements;

        HttpStatusCode IDravevioApiResponse.StatusCode
        {
            get => _StatusCode;
            set => _StatusCode = value;
        }

        public override string ToString()
        {
            return string.Format("Status: {0} Username: {1} - Announcements: {2} - Errors: {3}", _StatusCode, Username, string.Join(",", Announcements ?? new List<string>()), Errors);
        }
    }
}
