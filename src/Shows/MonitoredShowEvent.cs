/*
 * Describes one monitored show occurrence: a show file, its schedule type, the time range it runs
 * in and the IDs of the schedule entries behind it. The two convenience constructors read the path
 * and the reference start and end from a ScheduledShowTimeEntry, then hand off to the main
 * constructor. That constructor validates the path and derives Name.
 */
using System.Diagnostics;

namespace ZenriVel.DotNetShared.Shows;

[DebuggerDisplay("{" + nameof(Name) + "}-{" + nameof(ScheduleType) + "}")]
public sealed class MonitoredShowEvent : IEquatable<MonitoredShowEvent>
{
    /// <summary>
    /// Wraps the single entry's ID in a one-element array; the type comes from the static
    /// ScheduleEntry.ScheduleType, which is Calendar.
    /// </summary>
    public MonitoredShowEvent(ScheduledShowTimeEntry showTimeEntry)
        : this(showTimeEntry.ScheduledShow.Show.Filepath, ScheduleEntry.ScheduleType, new TimeRange(showTimeEntry.ReferenceStart, showTimeEntry.ReferenceEnd), [showTimeEntry.ScheduleEntry.Id])
    {
    }

    public MonitoredShowEvent(ScheduledShowTimeEntry showTimeEntry, Guid[] scheduleEntryIds)
        : this(showTimeEntry.ScheduledShow.Show.Filepath, ScheduleEntry.ScheduleType, new TimeRange(showTimeEntry.ReferenceStart, showTimeEntry.ReferenceEnd), scheduleEntryIds)
    {
    }
    
    public MonitoredShowEvent(string filepath, ScheduleType scheduleType, TimeRange timeRange, Guid[] scheduleEntryIds)
    {
        // Null, empty or whitespace-only paths throw before any property is set.
        if (string.IsNullOrWhiteSpace(filepath))
            throw new ArgumentException("A file path must be specified", nameof(filepath));

        Filepath = filepath;
        ScheduleType = scheduleType;
        Range = timeRange;
        // Drops directory and extension, e.g. a path ending in Intro.seq gives Intro.
        Name = Path.GetFileNameWithoutExtension(Filepath);
        ScheduleEntryIds = scheduleEntryIds;
    }

    public string Filepath { get; }
    
    public string Name { get; }

    public ScheduleType ScheduleType { get; }
    
    public TimeRange Range { get; set; }
    
    public Guid[] ScheduleEntryIds { get; }

    public bool Equals(MonitoredShowEvent? other)
    {
        if (other == null)
            return false;

        // Paths match regardless of case; Name and ScheduleEntryIds take no part.
        return 
            string.Equals(Filepath, other.Filepath, StringComparison.OrdinalIgnoreCase) &&
            Range.Equals(other.Range) &&
            ScheduleType == other.ScheduleType;
    }

    public override string ToString() => $"{Name} - {ScheduleType} - {Range.TimingCaption}";
}
