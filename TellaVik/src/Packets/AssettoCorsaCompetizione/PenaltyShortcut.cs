/*
 * Type of SPageFileGraphic.penalty, marshaled as a 4-byte int; inserting or reordering a member
 * would shift every later value away from the number it is read from.
 */
namespace TellaVik.Packets.AssettoCorsaCompetizione
{
    /// <summary>
    /// Penalty currently given to the player, numbered from 0 in this order.
    /// </summary>
    public enum PenaltyShortcut
    {
        None,
        DriveThrough_Cutting,
        StopAndGo_10_Cutting,
        StopAndGo_20_Cutting,
        StopAndGo_30_Cutting,
        Disqualified_Cutting,
        RemoveBestLaptime_Cutting,

        /// <summary>
        /// DriveThrough_PitSpeeding is 7, after None and the six cutting penalties.
        /// </summary>
        DriveThrough_PitSpeeding,
        StopAndGo_10_PitSpeeding,
        StopAndGo_20_PitSpeeding,
        StopAndGo_30_PitSpeeding,
        Disqualified_PitSpeeding,
        RemoveBestLaptime_PitSpeeding,

        /// <summary>
        /// Disqualified_IgnoredMandatoryPit is 13 and PostRaceTime 14.
        /// </summary>
        Disqualified_IgnoredMandatoryPit,

        PostRaceTime,
        Disqualified_Trolling,
        Disqualified_PitEntry,
        Disqualified_PitExit,
        Disqualified_WrongWay,

        /// <summary>
        /// DriveThrough_IgnoredDriverStint is 19, and the last member is 21.
        /// </summary>
        DriveThrough_IgnoredDriverStint,
        Disqualified_IgnoredDriverStint,

        Disqualified_ExceededDriverStintLimit
    };
}
