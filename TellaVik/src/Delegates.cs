/*
 * Declares callback signatures for data link status changes, raw packet bytes, the start and stop
 * of listening, session type with game year, track, weather, player name, driver status and lap
 * submission.
 */
using TellaVik.Packets;

namespace TellaVik
{
    public delegate void DidChangeDataLinkStatus(UDPConnectivityStatus dataLinkStatus);
    public delegate void DidReceivePacketDelegate(byte[] bytes);
    public delegate void DidReceivePlayerName(string name);
    public delegate void DidReceiveSessionTypeCallback(int sessionType, int gameYear);
    public delegate void DidReceiveTrackId(int trackId);
    public delegate void DidReceiveWeatherCallback(int weatherType);
    public delegate void DidStartListeningForDataDelegate();
    public delegate void DidStopListeningForDataDelegate();
    public delegate void DidSubmitLapTime();
    public delegate void DriverStatusDidChange(DriverStatus status);
}
