using System;

namespace TellaVik.ApiClient
{
    /// <summary>
    /// The DRAVEVIO_SERVER environment variable (for example http://127.0.0.1:5080) points the
    /// clients at another lap-time server: it replaces the scheme and host of their URLs. Unset,
    /// the URLs stay as they are.
    /// </summary>
    internal static class DravevioServerSetting
    {
        public static string Apply(string url)
        {
            var server = Environment.GetEnvironmentVariable("DRAVEVIO_SERVER");
            if (string.IsNullOrWhiteSpace(server))
            {
                return url;
            }

            return server.TrimEnd('/') + new Uri(url).AbsolutePath.TrimEnd('/');
        }
    }
}
