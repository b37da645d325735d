/*
 * Rain levels 0 to 5, the type of SPageFileGraphic's three rain intensity fields.
 */
namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    public enum ACC_RAIN_INTENSITY
    {
        ACC_NO_RAIN = 0,
        ACC_DRIZZLE = 1,
        ACC_LIGHT_RAIN = 2,
        ACC_MEDIUM_RAIN = 3,
        ACC_HEAVY_RAIN = 4,
        ACC_THUNDERSTORM = 5
    };
}
