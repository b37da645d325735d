/*
 * Names the integer pit or track state codes, with Unknown as 2.
 */
namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    public enum ACCDriverStatus
    {
        InPits = 0,
        OnTrack = 1,
        Unknown = 2,
    };
}
