/*
 * Validates a token asynchronously, returns a success flag plus a name, and exposes the errors
 * from a failed check.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVik.ApiClient
{
    public interface ITokenValidator
    {
        IEnumerable<string> Errors { get; }
        Task<(bool, string)> ValidateAsync(string token);
    }
}
