/*
 * Submits one completed lap of a session and returns a response whose status code decides whether
 * LapUploader retries.
 */
using TellaVik.Utils;
using System.Threading.Tasks;

namespace TellaVik.ApiClient
{
    public interface IApiEndpoint<TSession, TLap>
        where TSession : IDravevioSession
        where TLap : IDravevioLapTime
    {
        Task<IDravevioApiResponse> SubmitLapAsync(TSession session, TLap lap);
    }
}
