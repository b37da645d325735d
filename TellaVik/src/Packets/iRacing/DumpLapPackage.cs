/*
 * Writes one lap together with its session to a single-line JSON file on local disk and reports an
 * OK response without any network call. Each call picks a folder for the current day under the
 * working directory captured at construction, names the file from the current time and lap number,
 * serializes both objects under one root and replaces any file with the same name.
 */
using TellaVik.ApiClient;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace TellaVik.Packets.iRacing
{
    public class DumpLapPackage : IApiEndpoint<IRacingSession, IRacingLapPackage>
    {
        private string FilePath { get; set; }

        public DumpLapPackage()
        {
            // Captured once, so a later change of the process working directory does not move
            // where dumps are written.
            FilePath = Directory.GetCurrentDirectory();
        }

        public async Task<IDravevioApiResponse> SubmitLapAsync(IRacingSession session, IRacingLapPackage lap)
        {
            // HH is the 24-hour clock, so laps at 01:00 and 13:00 with the same number get
            // different file names.
            string fileName = string.Format("{0:HH_mm_ss}_lap_{1}", DateTime.Now, lap.LapNumber);
            string sessionDirectory = Path.Combine(FilePath, string.Format("Laps_{0:yyyy_MM_dd}", DateTime.Today));
            Directory.CreateDirectory(sessionDirectory);
            string filePath = Path.Combine(sessionDirectory, fileName);

            // Wrapping both objects under the keys session and lap keeps them together in one
            // file.
            Dictionary<string, Object> dumpObject = new Dictionary<string, object>()
            {
                { "session", session },
                { "lap", lap }
            };

            // Null properties are left out, so an unset value such as a null BestLapTime does not
            // appear in the JSON.
            string content = JsonConvert.SerializeObject(dumpObject, Formatting.None,
                new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                }
            );

            // Create truncates an existing file, so no old tail is left after the new JSON.
            using (FileStream stream = File.Open(filePath, FileMode.Create))
            {
                using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
                {
                    await writer.WriteAsync(content);
                }
            }

            DravevioLogger.Debug($"File dump written to {filePath}");

            return new NewDravevioApiResponse()
            {
                StatusCode = HttpStatusCode.OK
            };
        }
    }
}
