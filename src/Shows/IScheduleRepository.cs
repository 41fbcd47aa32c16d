namespace ZenriVel.DotNetShared.Shows;

/// <summary>
///     Represents an abstract repository for scheduled events
/// </summary>
public interface IScheduleRepository
{
    /// <summary>
    ///     Get all scheduled shows
    /// </summary>
    /// <returns>All shows</returns>
    IList<ScheduledShow> GetScheduledShows();

    /// <summary>
    ///     Get all on demand / start at time shows
    /// </summary>
    /// <returns>All shows</returns>
    IList<OnDemandShow> GetOnDemandShows();

    /// <summary>
    ///     Add o update this schedule
    /// </summary>
    /// <param name="show">The schedule to add or update</param>
    void AddOrUpdateShow(ScheduledShow show);

    /// <summary>
    ///     Remove schedules
    /// </summary>
    /// <param name="showIds">The schedules to remove</param>
    void RemoveShows(IEnumerable<Guid> showIds);

    /// <summary>
    ///     If event is raised 
    /// </summary>
    event EventHandler<ScheduledShowChangeEventArgs> ShowsAdded;

    /// <summary>
    ///     If event is raised 
    /// </summary>
    event EventHandler<ScheduledShowChangeEventArgs> ShowsUpdated;

    /// <summary>
    ///     If event is raised 
    /// </summary>
    event EventHandler<ScheduledShowChangeEventArgs> ShowsRemoved;

    /// <summary>
    /// Checks a new show against existing ones; the location is needed for times relative to
    /// sunrise and sunset.
    /// </summary>
    ScheduleConflict CheckForScheduleConflicts(ScheduledShow newShow, ILatLon geoLocation);
}
