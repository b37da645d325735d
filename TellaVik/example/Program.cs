/*
 * Runs the upload path from a console: it reads an email and password, logs in, keeps the returned
 * token in memory, checks it with the server, then attaches the F1 telemetry handler to a
 * LapUploader and listens until Enter is pressed. Each failure exits with code 1, and a normal
 * stop exits with 0.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using TellaVik;
using TellaVik.ApiClient;
using TellaVik.Utils;

namespace TellaVik.Example
{
    /// <summary>
    /// Logs in, then uploads the laps the F1 game sends on UDP port 20777, wired as the desktop
    /// client wires them; DRAVEVIO_SERVER points it at a lap-time server.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Holds the token only in this process; SetToken raises TokenChanged on every call, even
        /// when the value is the same.
        /// </summary>
        private sealed class MemoryTokenProvider : ITokenProvider
        {
            private string token;

            public event EventHandler TokenChanged;

            public string GetToken() => token;

            public void SetToken(string value)
            {
                token = value;
                TokenChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public static async Task<int> Main()
        {
            Console.Write("Email: ");
            var email = Console.ReadLine();
            Console.Write("Password: ");
            var password = Console.ReadLine();

            // Only an OK status counts as success; the token then arrives in login.Message.
            var login = await new DravevioLoginClient(new HttpClient()).LoginRequestAsync(email, password);
            if (login.StatusCode != HttpStatusCode.OK)
            {
                Console.WriteLine($"Login refused: {string.Join(", ", login.Errors)}");
                return 1;
            }

            var tokens = new MemoryTokenProvider();
            tokens.SetToken(login.Message);
            // The header provider reads the token through tokens, so SetToken has to run before
            // the validator uses these headers.
            var headers = new TokenHeaderProvider(tokens);
            var (isValid, userName) = await new DravevioTokenValidator(headers).ValidateAsync(tokens.GetToken());
            if (!isValid)
            {
                Console.WriteLine("Token refused by the server");
                return 1;
            }
            Console.WriteLine($"Logged in as {userName}");

            using var apiClient = new DravevioApiClient(headers);
            var uploader = new LapUploader();
            var handler = new DravevioTelemetryHandler(20777);
            // Registered before StartHandler, so the uploader is attached before any datagram is
            // read.
            uploader.RegisterHandler<DravevioSession, DravevioLapTime>(handler, apiClient);
            // A lap of 92.345 seconds prints as 1:32.345; the backslashes keep ':' and '.' literal
            // in the format.
            uploader.OnLapUploaded += (sender, lap) => Console.WriteLine($"Lap {lap.LapNumber} uploaded: {lap.Time:m\\:ss\\.fff}");

            if (!handler.StartHandler())
            {
                Console.WriteLine("UDP port 20777 is in use");
                return 1;
            }
            Console.WriteLine("Listening for F1 telemetry on UDP port 20777 - press Enter to stop");
            Console.ReadLine();
            handler.StopHandler();
            return 0;
        }
    }
}
