/*
 * Logs in with a user name and password and returns a response of a type the caller chooses.
 */
using System.Threading.Tasks;

namespace TellaVik.ApiClient
{
    public interface ILoginRequestService<TResponse>
    {

        Task<TResponse> LoginRequestAsync(string userName, string password);

    }

}
