/*
 * Whether the data link is up; this is the value passed to DidChangeDataLinkStatus.
 */
namespace TellaVik
{
    public enum UDPConnectivityStatus
    {
        Offline = 0,
        Online = 1
    }
}
