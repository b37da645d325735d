/*
 * Converts the three platform enum members to a display label or a lowercase string value, and a
 * number back to its member. GetValues sets the order PC, Xbox, Playstation.
 */
namespace TellaVik
{
    using System;

    public class DravevioGamePlatforms
    {
        public static DravevioGamePlatform[] GetValues()
        {
            // A new array is built on each call, so a caller that changes its copy leaves later
            // results as they were.
            return new DravevioGamePlatform[]
            {
                DravevioGamePlatform.PC,
                DravevioGamePlatform.Xbox,
                DravevioGamePlatform.Playstation
            };
        }

        public static string GetLabel(DravevioGamePlatform platform)
        {
            switch (platform)
            {
                case DravevioGamePlatform.PC: return "PC";
                case DravevioGamePlatform.Playstation: return "Playstation";
                case DravevioGamePlatform.Xbox: return "Xbox";
            }
            // Any value outside the three cases, such as an integer cast to the enum with no
            // matching member, throws here.
            throw new ArgumentException($"The platform {platform} is invalid");
        }

        public static string GetValue(DravevioGamePlatform platform)
        {
            switch (platform)
            {
                case DravevioGamePlatform.PC: return "pc";
                case DravevioGamePlatform.Playstation: return "playstation";
                case DravevioGamePlatform.Xbox: return "xbox";
            }
            throw new ArgumentException($"The platform {platform} is invalid");
        }

        /// <summary>
        /// Coerce uint types to DravevioGamePlatform types
        /// </summary>
        /// <param name="value">The uint representing a DravevioGamePlatform</param>
        /// <returns>The right DravevioGamePlatform enum</returns>
        public static DravevioGamePlatform? Coerce(dynamic value)
        {
            // A value whose runtime type has no explicit conversion to uint, such as a string,
            // throws at this cast.
            value = (uint)value;
            if (value == (int) DravevioGamePlatform.PC) {
                return DravevioGamePlatform.PC;
            }
            if (value == (int)DravevioGamePlatform.Xbox)
            {
                return DravevioGamePlatform.Xbox;
            }
            if (value == (int)DravevioGamePlatform.Playstation)
            {
                return DravevioGamePlatform.Playstation;
            }

            // A number matching no member returns null rather than throwing, unlike GetLabel and
            // GetValue.
            return null;
        }
    }
}
