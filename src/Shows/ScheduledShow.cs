/*
 * Groups a show with its schedule entries and yields a time entry for each schedule entry whose
 * run is in progress or still ahead at the reference moment.
 */
namespace ZenriVel.DotNetShared.Shows;

public class ScheduledShow(ShowInfo show, bool isActive, DateTime lastModified, IEnumerable<ScheduleEntry> scheduleEntries)
{
    public ShowInfo Show { get; } = show;

    public bool IsActive { get; } = isActive;
    
    public DateTime LastModified { get; } = lastModified;

    public IReadOnlyList<ScheduleEntry> ScheduleEntries { get; } = new List<ScheduleEntry>(scheduleEntries);
    
    public IEnumerable<ScheduledShowTimeEntry> ToScheduledShowTimes(DateTime reference, decimal? latitude, decimal? longitude)
    {
        foreach (var entry in ScheduleEntries)
        {
            // Includes a run begun the previous day that is still going.
            var runSpan = entry.NotEnded(reference, latitude, longitude);
            if (runSpan != null)
                yield return new ScheduledShowTimeEntry(this, entry, runSpan.StartTime, runSpan.EndTime);
        }
    }
}
