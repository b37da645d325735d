public class EventCodes {
    // Session - Eg. Start, End
    public const string SessionStarted = "SSTA";
    public const string SessionEnded = "SEND";
    
    // Flashback - Eg. Use, Disable
    public const string FlashbackUsed = "FLBK";
}
