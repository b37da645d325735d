// Stand-in for Microsoft.AppCenter.Distribute: it never reports a release, so ReleaseAvailable
// is never called; updates come from the lap-time server's version check.
using System;

namespace Microsoft.AppCenter.Distribute
{
    public enum UpdateAction
    {
        Update,
        Postpone
    }

    public class ReleaseDetails
    {
    }

    public static class Distribute
    {
        public static Func<ReleaseDetails, bool> ReleaseAvailable { get; set; }

        public static void NotifyUpdateAction(UpdateAction updateAction)
        {
        }
    }
}
