/*
 * Asks the server whether a newer version exists for the given installed version and platform.
 */
using System.Threading.Tasks;

namespace TellaVik.ApiClient
{
    public interface IUpdateClient
    {
        Task<DravevioCheckForUpdatesApiResponse> CheckForUpdateAsync(string installedVersionCode, string platform);
    }
}
