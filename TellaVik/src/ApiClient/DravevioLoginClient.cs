/*
 * Sends an email and password as a JSON POST to the login endpoint and turns the reply into a
 * NewDravevioApiResponse whose Message holds the returned token. Null-argument, HTTP and JSON
 * parse failures are reported to crash and analytics tracking and returned as an error entry in
 * the response. Any other exception is tracked and then rethrown. The caller supplies the
 * HttpClient, and it is not disposed here.
 */
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TellaVik.ApiClient
{
    public class DravevioLoginClient : ILoginRequestService<NewDravevioApiResponse>
    {
        HttpClient HttpClient { get; }

        static string LoginEndpoint => "api/client-login";

        /// <summary>
        /// The base URL is whatever DravevioServerSetting.Apply returns for the default host,
        /// computed once when the client is created.
        /// </summary>
        string ApiBaseUrl { get; set; } = DravevioServerSetting.Apply("https://laptimes.example");

        public DravevioLoginClient(HttpClient httpClient)
        {
            HttpClient = httpClient;
        }

        public async Task<NewDravevioApiResponse> LoginRequestAsync(string email, string password)
        {
            string fullUrl = $"{ApiBaseUrl}/{LoginEndpoint}";

            var content = new
            {
                email,
                password
            };

            // The request starts before the try block, but exceptions carried by the returned task
            // surface at the await inside try, so the catch clauses still see them.
            var postTask = HttpClient.PostAsync(fullUrl, new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json")).ConfigureAwait(false);

            // Errors starts as an empty list, so the Add calls below need no null check.
            NewDravevioApiResponse apiResponse = new NewDravevioApiResponse();

            #region try
            try
            {
                var result = await postTask;
                apiResponse.StatusCode = result.StatusCode;

                if (result.StatusCode == HttpStatusCode.OK)
                {
                    string jsonResult = await result.Content.ReadAsStringAsync();
                    // A malformed body throws JsonReaderException, which the first catch turns
                    // into an error entry.
                    var dict = JsonConvert.DeserializeObject<Dictionary<string, string>>(jsonResult);
                    if (dict.ContainsKey("token"))
                    {
                        apiResponse.Message = dict["token"];
                    }
                    else
                    {
                        apiResponse.Errors.Add("No field named token in HttpResponseMessage");
                    }
                }
                else
                {
                    // A non-200 reply records the status name as the error (for example 401 gives
                    // "Unauthorized") and leaves Message null.
                    apiResponse.Errors.Add(Enum.GetName(typeof(HttpStatusCode), result.StatusCode));
                }

                return apiResponse;
            }
            #endregion

            #region catch
            catch (Exception ex) when (
                  ex is ArgumentNullException
                  || ex is HttpRequestException
                  || ex is JsonReaderException)
            {
                Crashes.TrackError(ex);

                Analytics.TrackEvent("Login request failed", new Dictionary<string, string> {
                    { "reason", ex.GetType().Name }
                });

                // The exception object itself is stored, which is why Errors is a list of object
                // rather than of strings.
                apiResponse.Errors.Add(ex);

                return apiResponse;

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                Analytics.TrackEvent("Unkonw unhandled Exception", new Dictionary<string, string>
                {
                    { "Exception", ex.ToString() }
                });
                // The rethrow keeps the original stack, so the caller sees any exception type not
                // listed in the first catch.
                throw;
            }
            #endregion
        }
    }
}
