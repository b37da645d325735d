/*
 * Game platforms, stored in an unsigned 32-bit backing type.
 */
namespace TellaVik
{
    public enum DravevioGamePlatform : uint
    {
        PC = 0,
        Xbox = 1,
        Playstation = 2
    }
}
