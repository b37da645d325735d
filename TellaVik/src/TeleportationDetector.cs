/*
 * Flags a teleport when two positions lie 30 or more units apart.
 */
using System;
using System.Numerics;

namespace TellaVik
{
    public class TeleportationDetector
    {
        public static bool DidTeleport(Vector3 newLocation, Vector3 oldLocation)
        {
            return Vector3.Distance(newLocation, oldLocation) >= 30;
        }

        public static bool DidTeleport(Vector3 newLocation, Vector3 oldLocation, float newDistance, float oldDistance)
        {
            // Both checks must hold: a 40-unit jump with the distance changing by only 10 returns
            // false.
            return Vector3.Distance(newLocation, oldLocation) >= 30 && Math.Abs(newDistance - oldDistance) >= 30;
        }
    }
}
