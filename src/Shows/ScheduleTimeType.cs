namespace ZenriVel.DotNetShared.Shows;

/// <summary>
///     When a scheduled time starts
/// </summary>
public enum ScheduleTimeType
{
    /// <summary>
    /// The sun-relative types need a location; see ILatLon.
    /// </summary>
    TimeOfDay,
    RelativeToSunrise,
    RelativeToSunset
}
