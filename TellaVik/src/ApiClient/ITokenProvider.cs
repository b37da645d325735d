/*
 * Supplies the current API token and signals changes to it through TokenChanged.
 */
using System;

namespace TellaVik.ApiClient
{
    public interface ITokenProvider
    {
        event EventHandler TokenChanged;
        string GetToken();
    }
}
