namespace TellaVik.Packets
{
    /// <summary>
    /// Driving surface under each wheel; one byte per wheel in the telemetry packet.
    /// </summary>
    public enum SurfaceType : byte
    {
        Tarmac = 0,
        RumbleStrip = 1,
        Concrete = 2,
        Rock = 3,
        Gravel = 4,
        Mud = 5,
        Sand = 6,
        Grass = 7,
        Water = 8,
        Cobblestone = 9,
        Metal = 10,
        Ridged = 11
    }
}
