/*
 * Lifecycle states of a telemetry handler, with -1 marking an error.
 */
namespace TellaVik
{
    public enum HandlerStatus
    {
        Error = -1,
        BeforeInit = 0,
        Initialized = 1,
        Running = 2,
        ReceivingData = 3,
        Stopped = 4
    }
}
