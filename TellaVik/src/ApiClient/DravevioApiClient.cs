/*
 * Sends lap data and session metadata from three sources to a remote racing telemetry API, and
 * queries that API for server info and available updates. Every call except the update check goes
 * through one shared HttpClient. Before each request, the IAuthHeaderProvider writes its header
 * into that client's DefaultRequestHeaders, so the auth header is shared, mutable state across
 * concurrent calls. Responses pass through ParseJsonResponse, which deserializes the JSON body and
 * copies the HTTP status code onto the result. Most failures are logged and reported to AppCenter
 * and end as a fallback response object instead of an exception, though the handling differs per
 * method.
 */
using TellaVik.Packets.AssettoCorsaCompetizione;
using TellaVik.Packets.iRacing;
using TellaVik.Utils;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Mime;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace TellaVik.ApiClient
{
    /// <summary>
    /// The three SubmitLapAsync overloads are explicit interface implementations. A caller must
    /// hold the client through the matching IApiEndpoint interface to reach each one.
    /// </summary>
    public class DravevioApiClient : IUpdateClient, IDisposable, IApiEndpoint<DravevioSession, DravevioLapTime>, IApiEndpoint<ACCSession, ACCLapPackage>, IApiEndpoint<IRacingSession, IRacingLapPackage>

    {
        public delegate void OnLapTimeSubmittedCallback<T>(T response) where T : IDravevioApiResponse;

        /// <summary>
        /// GetInfo uses this callback type, and calls it only when a response was parsed.
        /// </summary>
        public delegate void OnRequestCompletedCallback<T>(T response) where T : IDravevioApiResponse;
        public delegate void OnRequestFailed(HttpRequestException error);

        /// <summary>
        /// This client is shared by all requests except CheckForUpdateAsync and lives until
        /// Dispose. Its default headers are set once in the constructor, and the auth header is
        /// added again before each request.
        /// </summary>
        private readonly HttpClient client = new HttpClient();


        /// <summary>
        /// The authentication implementation
        /// </summary>
        private IAuthHeaderProvider AuthHeaderProvider { get; }

        /// <summary>
        /// The result comes straight from the provider. Request methods do not check it themselves,
        /// so callers should check it before submitting.
        /// </summary>
        public bool CanMakeRequests()
        {
            return AuthHeaderProvider.CanAuthenticate;
        }


        /// <summary>
        /// The base URL is computed once per instance by passing the default address through
        /// DravevioServerSetting.Apply. Every request path except the update check is appended to
        /// it.
        /// </summary>
        private string ApiBaseUrl { get; set; } = DravevioServerSetting.Apply("https://racing-telemetry.example/api/v1.0");

        public DravevioApiClient(IAuthHeaderProvider authHeaderProvider)
        {
            AuthHeaderProvider = authHeaderProvider;
            client.DefaultRequestHeaders.Add("Accept", "application/json");
            client.DefaultRequestHeaders.Add("X-DRAVEVIO-CLIENT-VERSION",
                string.Format("{0}", Assembly.GetEntryAssembly().GetName().Version));
            // The timeout is ten minutes. When it expires, HttpClient cancels the request, which
            // surfaces as TaskCanceledException in the catch blocks below.
            client.Timeout = new TimeSpan(0, 10, 0);
            DravevioLogger.Debug($"Api Base: {ApiBaseUrl}");
        }


        async Task<IDravevioApiResponse> IApiEndpoint<DravevioSession, DravevioLapTime>.SubmitLapAsync(DravevioSession session, DravevioLapTime lap)
        {
            Analytics.TrackEvent("Submit lap time");
            // The header is added to the shared client's defaults, not to this single request, so
            // it stays on for later requests.
            AuthHeaderProvider.AddAuthenticationHeader(client.DefaultRequestHeaders);
            var postContent = new Dictionary<string, object>()
            {
                {"lap", lap},
                {"session", session},
            };
            try
            {
                using (var postBody =
                    new StringContent(JsonConvert.SerializeObject(postContent), Encoding.UTF8, "application/json"))
                {
                    // PostAsync does not throw on 4xx or 5xx status codes. Those responses are
                    // still parsed, and the caller must read StatusCode on the result.
                    var response = await client.PostAsync(new Uri($"{ApiBaseUrl}/submit"), postBody);
                    postBody.Dispose();
                    postContent = null;
                    // HttpClient buffers the whole response body by default, so the body can be
                    // read here for logging and then read again inside ParseJsonResponse.
                    var rawBody = await response.Content.ReadAsStringAsync();
                    DravevioLogger.Debug($"Raw respondse: {rawBody}");
                    // ParseJsonResponse throws JsonReaderException for malformed JSON and
                    // JsonSerializationException for a body that yields null. Both are handled by
                    // the catch clauses below.
                    var r = await ParseJsonResponse<DravevioApiResponse>(response);
                    DravevioLogger.Debug(r.ToString());
                    Analytics.TrackEvent("Lap Time Submitted");
                    return r;
                }
            }
            catch (HttpRequestException e)
            {
                // Network failures are reported and logged but not rethrown. Control falls through
                // to the ServiceUnavailable fallback at the end of the method.
                Crashes.TrackError(e);
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "HttpRequestException"}
                    });
                DravevioLogger.Error($"Failed to submit lap time: {e.Message} - {e.InnerException?.Message}");
            }
            catch (JsonReaderException e)
            {
                Crashes.TrackError(e);
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "JsonReaderException"}
                    });
                DravevioLogger.Error($"Failed to parse server response to JSON: {e.Message}");
            }
            catch (TaskCanceledException e)
            {
                // This clause is where a request ends when the ten-minute timeout expires. It is
                // not logged locally, only reported.
                Crashes.TrackError(e);
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "TaskCancelledException"}
                    });
            }
            catch (Exception e) when (e is JsonSerializationException || e is JsonReaderException)
            {
                // A JsonSerializationException from ParseJsonResponse, such as an empty body, is
                // handled here, and its type name is used as the reason.
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", e.GetType().Name}
                    });
                Crashes.TrackError(e);
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "Unknown error"}
                    });
                Crashes.TrackError(e);
                throw;
            }

            // Every swallowed failure ends here. The caller sees a NewDravevioApiResponse with
            // status 503 instead of an exception.
            return new NewDravevioApiResponse() { StatusCode = HttpStatusCode.ServiceUnavailable };
        }

        async Task<IDravevioApiResponse> IApiEndpoint<ACCSession, ACCLapPackage>.SubmitLapAsync(ACCSession session, ACCLapPackage lap)
        {

            Analytics.TrackEvent("Submit lap time", new Dictionary<string, string>()
            {
                {"game", "acc"}
            });
            // The same shared-header step as the other submit methods. The ACC request therefore
            // carries whatever auth header the provider writes now.
            AuthHeaderProvider.AddAuthenticationHeader(client.DefaultRequestHeaders);

            try
            {
                var postContent = new Dictionary<string, object>();
                // Only the package's Data is sent, under the key "telemetry", not the whole lap
                // package.
                postContent.Add("telemetry", lap.Data);
                postContent.Add("session", session);
                using (var postBody =
                    new StringContent(JsonConvert.SerializeObject(postContent), Encoding.UTF8, "application/json"))
                {
                    var response =
                        await client.PostAsync(new Uri($"{ApiBaseUrl}/assetto-corsa-competizione/submit"), postBody);
                    postBody.Dispose();
                    var rawBody = await response.Content.ReadAsStringAsync();
                    DravevioLogger.Debug($"Raw respondse: {rawBody}");
                    var r = await ParseJsonResponse<DravevioApiResponse>(response);
                    DravevioLogger.Debug(r.ToString());
                    Analytics.TrackEvent("Lap Time Submitted");
                    return r;
                }
            }
            catch (HttpRequestException e)
            {
                Crashes.TrackError(e);
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "HttpRequestException"}
                    });
                DravevioLogger.Error($"Failed to submit lap time: {e.Message} - {e.InnerException?.Message}");
            }
            catch (JsonReaderException e)
            {
                Crashes.TrackError(e);
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "JsonReaderException"}
                    });
                DravevioLogger.Error($"Failed to parse server response to JSON: {e.Message}");
            }
            catch (TaskCanceledException e)
            {
                Crashes.TrackError(e);
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "TaskCancelledException"}
                    });
            }
            catch (Exception e) when (e is JsonSerializationException || e is JsonReaderException)
            {
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", e.GetType().Name}
                    });
                Crashes.TrackError(e);
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "Unknown error"}
                    });
                Crashes.TrackError(e);
            }

            return new NewDravevioApiResponse() { StatusCode = HttpStatusCode.ServiceUnavailable };
        }
        /// <summary>
        /// This is async void, so the caller cannot await it or observe its completion. The
        /// callback runs only on success; on network or JSON failure it is never called, and the
        /// caller gets no signal.
        /// </summary>
        public async void GetInfo(OnRequestCompletedCallback<DravevioHelloApiResponse> callback)
        {
            AuthHeaderProvider.AddAuthenticationHeader(client.DefaultRequestHeaders);
            try
            {
                var response = await client.GetAsync(new Uri($"{ApiBaseUrl}/hello"));
                DravevioLogger.Debug(response.ToString());
                // A non-success status still reaches the callback, as long as the body parses. The
                // status code is set on the parsed object.
                var t = await ParseJsonResponse<DravevioHelloApiResponse>(response);
                callback(t);
            }
            // A timeout ends as a TaskCanceledException, which is a network failure too.
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                Crashes.TrackError(e);
                DravevioLogger.Error($"Failed to get info from dravevio server: {e.Message}");
            }
            catch (Exception e) when (e is JsonSerializationException || e is JsonReaderException)
            {
                Crashes.TrackError(e);
            }
        }

        /// <summary>
        /// This is the awaitable form of GetInfo. Instead of dropping failures, it turns network
        /// and JSON errors into a response with one error message and status 500. Other exception
        /// types propagate to the caller.
        /// </summary>
        public async Task<DravevioHelloApiResponse> GetInfoAsync()
        {
            AuthHeaderProvider.AddAuthenticationHeader(client.DefaultRequestHeaders);
            DravevioHelloApiResponse t;
            try
            {
                var response = await client.GetAsync(new Uri($"{ApiBaseUrl}/hello"));
                DravevioLogger.Debug(response.ToString());
                t = await ParseJsonResponse<DravevioHelloApiResponse>(response);
            }
            catch (Exception e) when (e is HttpRequestException || e is TaskCanceledException)
            {
                Crashes.TrackError(e);
                DravevioLogger.Error($"Failed to get info from dravevio server: {e.Message}");
                t = new DravevioHelloApiResponse()
                    { Errors = new List<string>() { $"Failed to get info from dravevio server: {e.Message}" } };
                // The status is set through _StatusCode rather than StatusCode, because no HTTP
                // response exists to copy it from.
                t._StatusCode = HttpStatusCode.InternalServerError;
            }
            catch (Exception e) when (e is JsonSerializationException || e is JsonReaderException)
            {
                Crashes.TrackError(e);
                t = new DravevioHelloApiResponse()
                    { Errors = new List<string>() { $"Failed to get info from dravevio server: {e.Message}" } };
                t._StatusCode = HttpStatusCode.InternalServerError;
            }

            return t;
        }


        /// <summary>
        /// Sends the installed version and platform to the version-check endpoint. It always
        /// returns a response object: on failure, IsUpdateAvailable is false and Errors holds the
        /// exception text.
        /// </summary>
        public async Task<DravevioCheckForUpdatesApiResponse> CheckForUpdateAsync(string installedVersionCode,
            string platform)
        {
            // This header goes onto the shared client, but the request below uses its own
            // updateClient. That client carries only the Accept header.
            AuthHeaderProvider.AddAuthenticationHeader(client.DefaultRequestHeaders);
            List<Exception> exceptions = new List<Exception>();
            try
            {
                // The client is short-lived, with a one-minute timeout instead of the shared
                // client's ten minutes. Its base URL also lacks the version path used by
                // ApiBaseUrl.
                using (var updateClient = new HttpClient())
                {
                    updateClient.DefaultRequestHeaders.Add("Accept", "application/json");
                    updateClient.Timeout = new TimeSpan(0, 1, 0);
                    var url = DravevioServerSetting.Apply("https://racing-telemetry.example/api");
                    using (var response = await updateClient.PostAsync(
                        new Uri($"{url}/version-check"), new StringContent(
                            JsonConvert.SerializeObject(new Dictionary<string, string>()
                            {
                                { "installed_version", installedVersionCode ?? "" },
                                { "platform", platform }
                            }),
                            Encoding.UTF8,
                            "application/json")
                    ))
                    {
                        // Both the response and updateClient are disposed when this returns. That
                        // is safe because ParseJsonResponse has already read the body into a
                        // string.
                        return await ParseJsonResponse<DravevioCheckForUpdatesApiResponse>(response);
                    }
                }
            }
            catch (HttpRequestException e)
            {
                Crashes.TrackError(e);
                Analytics.TrackEvent("Update check failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "HttpRequestException"}
                    });
                // The list only ever holds this one exception. Errors is built from ToString, so
                // it contains the full exception text with its stack trace, not just the message.
                exceptions.Add(e);

                return new DravevioCheckForUpdatesApiResponse()
                {
                    IsUpdateAvailable = false,
                    Errors = exceptions.Select(x => x.ToString()).ToList()
                };
            }
            catch (Exception e)
            {
                DravevioLogger.Error(e.Message);
                Crashes.TrackError(e);
                Analytics.TrackEvent("Update check failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "Unknown error"}
                    });
                exceptions.Add(e);
                return new DravevioCheckForUpdatesApiResponse()
                {
                    IsUpdateAvailable = false,
                    Errors = exceptions.Select(x => x.ToString()).ToList()
                };
            }
        }

        /// <summary>
        /// Parses the json response from dravevio and attempt to deserialize into a object based on T
        /// Handles the StatusCode response mapping
        /// </summary>
        /// <param name="response">The HTTP response message</param>
        /// <typeparam name="T">The deserialized object of DravevioApiResponse, DravevioHelloApiResponse, etc</typeparam>
        /// <returns>The deserialized object T</returns>
        /// <exception cref="ArgumentNullException">Thrown if response param is null</exception>
        public static async Task<T> ParseJsonResponse<T>(HttpResponseMessage response)
            where T : IDravevioApiResponse
        {
            // Rejecting a null response here keeps a NullReferenceException from reaching callers,
            // whose catch clauses treat only HTTP, timeout and JSON exceptions specially.
            if (response == null)
            {
                throw new ArgumentNullException("Response should not be null");
            }

            try
            {
                /*
                 * Occasionally, there will be a invalid json as a result of
                 * us getting a JSON response but still failed to complete the request
                 */
                var rawJsonContent = await response.Content.ReadAsStringAsync();
                DravevioLogger.Debug("Raw response: " + rawJsonContent);
                // With malformed JSON, such as an HTML error page, this throws
                // JsonReaderException. That exception is logged below and thrown again to the
                // caller.
                var t = JsonConvert.DeserializeObject<T>(rawJsonContent);
                // An empty body gives null for a class T (a struct T already throws), so both end
                // as the same JSON failure.
                if (t == null)
                {
                    throw new JsonSerializationException($"No JSON content found for {typeof(T).Name}");
                }
                // The HTTP status overrides any status the JSON may have set. A 401 response with
                // a valid JSON body yields an object whose StatusCode is 401.
                t.StatusCode = response.StatusCode;
                rawJsonContent = null;
                return t;
            }
            catch (Exception e) when (e is JsonSerializationException || e is JsonReaderException)
            {
                // The exception is only logged here, then rethrown. Each caller decides whether to
                // swallow it, report it or turn it into an error response.
                DravevioLogger.Error($"Failed to deserialize response with error {e.Message}");
                throw e;
            }
        }


        /// <summary>
        /// This disposes the shared client. After this, every request method fails with
        /// ObjectDisposedException, which goes to each method's generic handling.
        /// </summary>
        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// The iRacing overload posts both the session and the whole lap package. Its error
        /// handling matches the ACC overload: every exception is swallowed and ends in the 503
        /// fallback.
        /// </summary>
        async Task<IDravevioApiResponse> IApiEndpoint<IRacingSession, IRacingLapPackage>.SubmitLapAsync(IRacingSession session, IRacingLapPackage lap)
        {
            Analytics.TrackEvent("Submit lap time", new Dictionary<string, string>()
            {
                {"game", "IRacing"}
            });
            AuthHeaderProvider.AddAuthenticationHeader(client.DefaultRequestHeaders);
            try
            {
                
                var postContent = new Dictionary<string, object>();
                postContent.Add("session", session);
                postContent.Add("lap", lap);
                Formatting formatting = Formatting.None;
                JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings();
                // Properties whose value is null are left out of the JSON entirely instead of
                // being sent as null. The iRacing payload differs in this from the other two
                // submit paths, which use default settings.
                jsonSerializerSettings.NullValueHandling = NullValueHandling.Ignore;
                using (var postBody =
                    new StringContent(JsonConvert.SerializeObject(postContent, formatting, jsonSerializerSettings), Encoding.UTF8, "application/json"))
                {
                    var response =
                        await client.PostAsync(new Uri($"{ApiBaseUrl}/iracing/submit"), postBody);
                    postBody.Dispose();
                    // This read succeeds because the body was buffered by PostAsync.
                    // ParseJsonResponse then reads the same content again.
                    var rawBody = await response.Content.ReadAsStringAsync();
                    DravevioLogger.Debug($"Raw respondse: {rawBody}");
                    var r = await ParseJsonResponse<DravevioApiResponse>(response);
                    DravevioLogger.Debug(r.ToString());
                    Analytics.TrackEvent("Lap Time Submitted");
                    return r;
                }
            }
            catch (HttpRequestException e)
            {
                Crashes.TrackError(e);
                DravevioLogger.Error($"Failed to submit lap time: {e.Message} - {e.InnerException?.Message}");
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "HttpRequestException"}
                    });
            }
            catch (JsonReaderException e)
            {
                Crashes.TrackError(e);
                DravevioLogger.Error($"Failed to parse server response to JSON: {e.Message}");
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "JsonReaderException"}
                    });
            }
            catch (TaskCanceledException e)
            {
                Crashes.TrackError(e);
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "TaskCancelledException"}
                    });
            }
            catch (Exception e) when (e is JsonSerializationException || e is JsonReaderException)
            {
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", e.GetType().Name}
                    });
                Crashes.TrackError(e);
            }
            catch (Exception e)
            {
                Analytics.TrackEvent("Lap time submission failed",
                    new Dictionary<string, string>
                    {
                        {"reason", "Unknown error"}
                    });
                Crashes.TrackError(e);
            }
            // Any failure that was handled above reaches this line. Callers tell it apart from
            // success by the 503 status, since no server response exists.
            return new NewDravevioApiResponse() { StatusCode = HttpStatusCode.ServiceUnavailable };
        }
    }
}
