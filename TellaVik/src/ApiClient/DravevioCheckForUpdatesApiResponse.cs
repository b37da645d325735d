/*
 * Carries the reply to an update check: availability, download URLs, latest version and error
 * strings. The status code sits in a public field that is also exposed through
 * IDravevioApiResponse. ToString leaves out IsLatest and DownloadUrl.
 */
using System.Collections.Generic;
using System.Net;

namespace TellaVik.ApiClient
{
    public struct DravevioCheckForUpdatesApiResponse : IDravevioApiResponse
    {
        public bool IsUpdateAvailable;
        public string UpdateDownloadUrl;
        public string LatestVersion;
        public List<string> Errors;
        public HttpStatusCode _StatusCode;
        public bool IsLatest;
        public string DownloadUrl;

        HttpStatusCode IDravevioApiResponse.StatusCode
        {
            get => _StatusCode;
            set => _StatusCode = value;
        }

        public override string ToString()
        {
            return string.Format("Status: {0} Update Available: {1} - Download URL: {2} - Latest Version: {3} - Errors: {4}", _StatusCode, IsUpdateAvailable, UpdateDownloadUrl, LatestVersion, Errors);
        }
    }
}
