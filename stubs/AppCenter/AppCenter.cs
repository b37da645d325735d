// Stand-in for the Microsoft.AppCenter SDK, which is not served here: only the members the
// client calls. It sends nothing anywhere.
using System;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        None
    }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        public static void Start(string appSecret, params Type[] services)
        {
        }

        public static void SetUserId(string userId)
        {
        }
    }
}
