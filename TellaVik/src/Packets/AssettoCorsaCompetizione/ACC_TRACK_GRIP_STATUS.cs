/*
 * Track grip states 0 to 6, held in SPageFileGraphic.trackGripStatus as a 4-byte int.
 */
namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    public enum ACC_TRACK_GRIP_STATUS
    {
        ACC_GREEN = 0,
        ACC_FAST = 1,
        ACC_OPTIMUM = 2,
        ACC_GREASY = 3,
        ACC_DAMP = 4,
        ACC_WET = 5,
        ACC_FLOODED = 6
    };
}
