/*
 * Session states numbered implicitly, from AC_OFF = 0 through AC_PAUSE = 3.
 */
namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    public enum AC_STATUS
    {
        AC_OFF,
        AC_REPLAY,
        AC_LIVE,
        AC_PAUSE
    };
}
