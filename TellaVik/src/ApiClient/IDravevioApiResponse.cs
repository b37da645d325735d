/*
 * Common contract that lets callers read and set any response's HTTP status code.
 */
using System.Net;

namespace TellaVik.ApiClient
{
    public interface IDravevioApiResponse
    {
        HttpStatusCode StatusCode { get; set; }
    }
}
