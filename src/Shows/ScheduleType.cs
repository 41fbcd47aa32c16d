namespace ZenriVel.DotNetShared.Shows;

/// <summary>
///     Type of show scheduling
/// </summary>
public enum ScheduleType
{
    /// <summary>
    /// Calendar shows run at set times; OnDemand shows start when requested.
    /// </summary>
    Calendar,
    OnDemand
}
