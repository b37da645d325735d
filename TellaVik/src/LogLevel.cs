/// <summary>
/// Severity levels for internal logging; Debug sits above Info in numeric order.
/// </summary>
internal enum LogLevel
{
    Info = 0,
    Debug = 1,
    Warn = 2,
    Error = 3
}
