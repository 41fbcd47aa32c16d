/*
 * Immutable record with value equality, pairing a show file path and schedule type with a new time
 * range.
 */
namespace ZenriVel.DotNetShared.Shows
{
    public record ScheduleException(string ShowFilepath, ScheduleType ScheduleType, TimeRange NewTimeRange);
}
