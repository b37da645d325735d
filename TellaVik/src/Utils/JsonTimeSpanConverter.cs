/*
 * Converts TimeSpan values to and from JSON as a number of seconds.
 */
using Newtonsoft.Json;
using System;
using System.Globalization;

namespace TellaVik.Utils
{
    public class JsonTimeSpanConverter : JsonConverter<TimeSpan>
    {
        public override TimeSpan ReadJson(JsonReader reader, Type objectType, TimeSpan existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Reads the token as invariant-culture text, so both numbers and numeric strings
            // parse: "1.5" gives 1.5 seconds, and anything unparsable gives zero.
            if (double.TryParse(Convert.ToString(reader.Value, CultureInfo.InvariantCulture), NumberStyles.Float, CultureInfo.InvariantCulture, out double valueInSeconds))
            {
                return TimeSpan.FromSeconds(valueInSeconds);
            }
            else
            {
                return TimeSpan.Zero;
            }
        }

        public override void WriteJson(JsonWriter writer, TimeSpan value, JsonSerializer serializer)
        {
            writer.WriteValue(value.TotalSeconds);
        }
    }
}
