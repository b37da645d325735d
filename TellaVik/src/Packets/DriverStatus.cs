/*
 * Names driver lap states, from InGarage = 0 to Unknown = 5.
 */
namespace TellaVik.Packets
{
    public enum DriverStatus
    {
        InGarage = 0,
        FlyingLap = 1,
        InLap = 2,
        OutLap = 3,
        OnTrack = 4,
        Unknown = 5,
    };
}
