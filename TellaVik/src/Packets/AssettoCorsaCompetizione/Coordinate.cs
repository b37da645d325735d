/*
 * A plain X, Y, Z position held as three float fields, with no methods or checks.
 */
namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    public struct Coordinate
    {
        public float X;
        public float Y;
        public float Z;
    }
}
