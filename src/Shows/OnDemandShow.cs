namespace ZenriVel.DotNetShared.Shows;

/// <summary>
/// Represents a show that runs on demand, eg: not in a schedule
/// </summary>
public record OnDemandShow(ShowInfo Show, OnDemandShowOptions OnDemandOptions);

/// <summary>
/// Defines the possible options for an on demand show
/// </summary>
/// <param name="StartTime">The start time of the show</param>
/// <param name="EndTime">The end time of the show</param>
public record OnDemandShowOptions(TimeSpan? StartTime, TimeSpan? EndTime);
