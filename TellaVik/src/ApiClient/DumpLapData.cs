using TellaVik.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace TellaVik.ApiClient
{
    /// <summary>
    /// Save the lap data to disk asynchronously
    /// to troubleshoot problems
    /// </summary>
    /// <typeparam name="TSession"></typeparam>
    /// <typeparam name="TLap"></typeparam>
    public class DumpLapData<TSession, TLap> : IApiEndpoint<TSession, TLap>
        where TSession : IDravevioSession
        where TLap : IDravevioLapTime
    {
        /// <summary>
        /// Base folder is located in AppData/Local/dravevio.io/LapData/[SimName]/MMDDYY/HH_mm_#[LapNumber]_[lap-time]
        /// </summary>
        private static string BaseFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "dravevio.io", "LapData");
        
        /// <summary>
        /// The lap is written to disk and success is always reported; no network call is made.
        /// </summary>
        public async Task<IDravevioApiResponse> SubmitLapAsync(TSession session, TLap lap)
        {
            var payload = new Dictionary<string, object>();
            payload.Add("session", session);
            payload.Add("lap", lap);
            // Session and lap go under the keys "session" and "lap" in one JSON object.
            var content = JsonConvert.SerializeObject(payload);

            // One folder per sim and day; CreateDirectory does nothing if it already exists.
            var folderPath = Path.Combine(BaseFolder, session.SimName, $"{lap.Date:MMddyy}");
            Directory.CreateDirectory(folderPath);

            // Adding the lap time to DateTime.MinValue allows it to be formatted as minutes,
            // seconds and milliseconds; HH is the 24-hour clock, so morning and evening laps with
            // the same number and time get different names.
            var fileName = $"{lap.Date:HH_mm}_#{lap.LapNumber}_{DateTime.MinValue.Add(lap.Time):mm_ss_fff}";
            var path = Path.Combine(folderPath, fileName);

            // StreamWriter overwrites any existing file at that path.
            using var writer = new StreamWriter(path);
            await writer.WriteAsync(content);

            IDravevioApiResponse result = new DravevioApiResponse();
            result.StatusCode = HttpStatusCode.OK;
            return result;
        }
    }
}
