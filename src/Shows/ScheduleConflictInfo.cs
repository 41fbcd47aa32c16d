using System;

namespace ZenriVel.DotNetShared.Shows;

/// <summary>
/// Contains information about a detected schedule conflict.
/// </summary>
/// <param name="Conflict">Schedule conflict details.</param>
/// <param name="Show">The first show involved in the conflict.</param>
/// <param name="ScheduleEntry">The first show's schedule entry.</param>
/// <param name="ConflictingShow">The second show involved in the conflict.</param>
/// <param name="ConflictingScheduleEntry">The second show's schedule entry.</param>
public record ScheduleConflictInfo(ScheduleConflict Conflict, ShowInfo Show, ScheduleEntry ScheduleEntry, ShowInfo ConflictingShow, ScheduleEntry ConflictingScheduleEntry);

/// <summary>
/// Exception thrown when a schedule conflict is detected.
/// </summary>
/// <param name="conflictInfo">Schedule conflict information.</param>
public sealed class ScheduleConflictException(ScheduleConflictInfo conflictInfo) : Exception
{
    /// <summary>
    /// Gets the schedule conflict information.
    /// </summary>
    public ScheduleConflictInfo ConflictInfo { get; } = conflictInfo;
}
