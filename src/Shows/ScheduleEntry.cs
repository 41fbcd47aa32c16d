namespace ZenriVel.DotNetShared.Shows;

public class ScheduleEntry
{
    private const int VisibleYearsMax = 25;
    /// <summary>
    /// Captured once per process, so visibility flags use the year the process started, not the
    /// year at construction.
    /// </summary>
    private static readonly int CurrentYear = DateTime.Now.Year;

    public ScheduleEntry(Guid id, DateOnly? startDate, DateOnly? endDate, ScheduleTimeType startTimeType, TimeSpan startTimeOffset, TimeOnly startTime, 
        ScheduleTimeType endTimeType, TimeSpan endTimeOffset, TimeOnly endTime,
        HashSet<DayOfWeek> daysOfWeek)
    {
        Id = id;
        // Missing dates become open-ended bounds so the range checks in RunsAt need no null
        // handling.
        StartDate = startDate ?? DateOnly.MinValue;
        EndDate = endDate ?? DateOnly.MaxValue;
        StartTimeType = startTimeType;
        StartTimeOffset = startTimeOffset;
        StartTime = startTime;
        EndTimeType = endTimeType;
        EndTimeOffset = endTimeOffset;
        EndTime = endTime;
        DaysOfWeek = daysOfWeek;
        
        // Visible only within 24 years of the current year, so MinValue and MaxValue defaults are
        // hidden.
        StartDateVisible = Math.Abs(CurrentYear - StartDate.Year) < VisibleYearsMax;
        EndDateVisible = Math.Abs(CurrentYear - EndDate.Year) < VisibleYearsMax;
        // Inclusive-exclusive difference; a single-day entry has a DaySpan of 0.
        DaySpan = EndDate.DayNumber - StartDate.DayNumber;
    }
    
    public static ScheduleType ScheduleType => ScheduleType.Calendar;
    
    /// <summary>
    /// The ID of this schedule entry
    /// </summary>
    public Guid Id { get; }
    
    /// <summary>
    /// The starting date of this schedule entry. defaults to <see cref="DateOnly.MinValue"/> if the date is not specifically defined.
    /// </summary>
    public DateOnly StartDate { get; }
    
    /// <summary>
    /// Marks if <see cref="StartDate"/> is considered "visible" to the user. eg: not min value or not in the distant future
    /// </summary>
    public bool StartDateVisible { get; }
    
    /// <summary>
    /// The ending date of this schedule entry. defaults to <see cref="DateOnly.MaxValue"/> if the date is not specifically defined.
    /// </summary>
    public DateOnly EndDate { get; }
    
    /// <summary>
    /// Marks if <see cref="EndDate"/> is considered "visible" to the user. eg: not max value or not in the distant past
    /// </summary>
    public bool EndDateVisible { get; }
    
    /// <summary>
    /// How the <see cref="StartTime"/> value is interpreted, see <see cref="ScheduleTimeType"/> for more information
    /// </summary>
    public ScheduleTimeType StartTimeType { get; }
    
    /// <summary>
    /// If the <see cref="StartTimeType"/> is anything other then <see cref="ScheduleTimeType.TimeOfDay"/> this is the time offset 
    /// </summary>
    public TimeSpan StartTimeOffset { get; }
    
    /// <summary>
    /// The starting time, this is default to <see cref="TimeOnly.MinValue"/> if none is defined
    /// </summary>
    public TimeOnly StartTime { get; }
    
    /// <summary>
    /// How the <see cref="EndTime"/> value is interpreted, see <see cref="ScheduleTimeType"/> for more information
    /// </summary>
    public ScheduleTimeType EndTimeType { get; }
    
    /// <summary>
    /// If the <see cref="EndTimeType"/> is anything other then <see cref="ScheduleTimeType.TimeOfDay"/> this is the time offset 
    /// </summary>
    public TimeSpan EndTimeOffset { get; }
    
    /// <summary>
    /// The ending time, this is default to <see cref="TimeOnly.MaxValue"/> if none is defined
    /// </summary>
    public TimeOnly EndTime { get; }
    
    /// <summary>
    /// The difference in days between <see cref="StartDate"/> and <see cref="EndDate"/> 
    /// </summary>
    public int DaySpan { get; }

    /// <summary>
    /// Specifies the days of the week that this scheduleEntry applies to. When opened from a show the
    /// default is all days of the week
    /// </summary>
    public HashSet<DayOfWeek> DaysOfWeek { get; init; }
    
    /// <summary>
    /// Determines the <see cref="RunSpan"/> value for the given <see cref="DateOnly"/>. Returns null if the given date doesn't fall within the entry's valid dates
    /// </summary>
    /// <param name="refDate">The date to check</param>
    /// <param name="latitude">If it involves sunrise/sunset this is the current geo location latitude</param>
    /// <param name="longitude">If it involves sunrise/sunset this is the current geo location longitude</param>
    /// <returns>The <see cref="RunSpan"/> of this entry, or null if it doesn't run on the given day</returns>
    public RunSpan? RunsAt(DateOnly refDate, decimal? latitude, decimal? longitude)
    {
        // The date filter applies to the start day only; a run wrapping past midnight may end
        // after EndDate.
        if (!DaysOfWeek.Contains(refDate.DayOfWeek) || StartDate > refDate || EndDate < refDate)
            return null;

        // Placeholder start used when the start is clock based; replaced below for sun-relative
        // starts.
        var start = refDate.ToDateTime(StartTime, DateTimeKind.Local);
        var nextDate = refDate.AddDays(1);
        
        if (StartTimeType == ScheduleTimeType.TimeOfDay && EndTimeType == ScheduleTimeType.TimeOfDay)
        {
            // A clock end earlier than the start means the run ends the next day, e.g. 22:00 to
            // 02:00 ends at 02:00 tomorrow. Equal times give a zero-length span.
            var endDate = EndTime < StartTime ? nextDate : refDate;
            var clockEnd = endDate.ToDateTime(EndTime, DateTimeKind.Local);
            return new RunSpan(start, clockEnd);
        }

        // Sun-relative times cannot be resolved without both coordinates, so the entry does not
        // run.
        if (!latitude.HasValue || !longitude.HasValue)
            return null;

        SolarCalc.SunriseSunset(refDate, (double)latitude.Value, (double)longitude.Value, out var sunrise, out var sunset);
        
        start = 
            StartTimeType switch
            {
                ScheduleTimeType.RelativeToSunrise => sunrise.Add(StartTimeOffset).ToLocalTime(),
                ScheduleTimeType.RelativeToSunset => sunset.Add(StartTimeOffset).ToLocalTime(),
                _ => start,
            };

        var end =
            EndTimeType switch
            {
                ScheduleTimeType.RelativeToSunrise => sunrise.Add(EndTimeOffset).ToLocalTime(),
                ScheduleTimeType.RelativeToSunset => sunset.Add(EndTimeOffset).ToLocalTime(),
                _ => refDate.ToDateTime(EndTime, DateTimeKind.Local)
            };

        // When the end falls before the start, the end is recomputed on the next day using that
        // day's sun times.
        if (end < start)
        {
            //if the end time is before the start time it wraps into the following day, so we need to recalculate the values for that day as well
            SolarCalc.SunriseSunset(nextDate, (double)latitude.Value, (double)longitude.Value, out sunrise, out sunset);
            
            end =
                EndTimeType switch
                {
                    ScheduleTimeType.RelativeToSunrise => sunrise.Add(EndTimeOffset).ToLocalTime(),
                    ScheduleTimeType.RelativeToSunset => sunset.Add(EndTimeOffset).ToLocalTime(),
                    _ => nextDate.ToDateTime(EndTime, DateTimeKind.Local)
                };
        }

        // A span that is still empty or reversed after the wrap is treated as not running.
        return start >= end ? null : new RunSpan(start, end);
    }
    
    /// <summary>
    /// Returns the run that contains the reference or starts later that day; a run from the
    /// previous day is checked first so a show crossing midnight is still reported after midnight.
    /// </summary>
    public RunSpan? NotEnded(DateTime refDateTime, decimal? latitude, decimal? longitude)
    {
        var refDate = DateOnly.FromDateTime(refDateTime);
                
        var previousDay = RunsAt(refDate.AddDays(-1), latitude, longitude);
        if(previousDay != null && previousDay.Contains(refDateTime))
            return previousDay;
        
        var today = RunsAt(refDate, latitude, longitude);

        // A run later today is returned even though it has not started yet.
        return today != null && refDateTime < today.EndTime ? today : null;
    }

    /// <summary>
    /// Finds the first common date from today onward and compares both entries' run times on that
    /// date; the returned day range covers the whole shared date window.
    /// </summary>
    public ScheduleOverlap? GetOverlap(ScheduleEntry other, DateOnly today, ILatLon geoLocation)
    {
        var start = today;
        if (StartDate > start)
            start = StartDate;
        
        if (other.StartDate > start)
            start = other.StartDate;
        
        var end = EndDate < other.EndDate ? EndDate : other.EndDate;
        
        if (end < start)
            return null;
        
        var overlappingDaysOfWeek = DaysOfWeek.Intersect(other.DaysOfWeek).ToList();
        
        if(overlappingDaysOfWeek.Count == 0)
            return null;
        
        var dayCount = 0;
        var foundAnOverlap = false;
        var curDate = start;
        // At most seven days are scanned, enough to meet every weekday once.
        while (curDate <= end && !foundAnOverlap && dayCount < TimeConstants.DaysPerWeek)
            if (overlappingDaysOfWeek.Contains(curDate.DayOfWeek))
            {
                foundAnOverlap = true;
            }
            else
            {
                curDate = curDate.AddDays(1);
                dayCount++;
            }
        
        if(!foundAnOverlap)
            return null;
        
        var entrySpan = RunsAt(curDate, geoLocation.Latitude, geoLocation.Longitude);
        var otherSpan = other.RunsAt(curDate, geoLocation.Latitude, geoLocation.Longitude);

        if (entrySpan == null || otherSpan == null)
            return null;
        
        // A run crossing midnight is clipped to the end of its start day for the first comparison.
        var entryEndTicks = entrySpan.SpansMidnight ? TimeSpan.TicksPerDay : entrySpan.EndTime.TimeOfDay.Ticks;
        var otherEndTicks = otherSpan.SpansMidnight ? TimeSpan.TicksPerDay : otherSpan.EndTime.TimeOfDay.Ticks;

        var overlapStartTicks = Math.Max(entrySpan.StartTime.TimeOfDay.Ticks, otherSpan.StartTime.TimeOfDay.Ticks);
        var overlapEndTicks = Math.Min(entryEndTicks, otherEndTicks);

        // When one run crosses midnight and the other does not, their same-day times may miss each
        // other, so the comparison is retried using raw end times.
        if (overlapStartTicks >= overlapEndTicks)
        {
            if (entrySpan.SpansMidnight && !otherSpan.SpansMidnight)
            {
                overlapStartTicks = otherSpan.StartTime.TimeOfDay.Ticks;
                overlapEndTicks = Math.Min(entrySpan.EndTime.TimeOfDay.Ticks, otherSpan.EndTime.TimeOfDay.Ticks);
            }
            else if (!entrySpan.SpansMidnight && otherSpan.SpansMidnight)
            {
                overlapStartTicks = entrySpan.StartTime.TimeOfDay.Ticks;
                overlapEndTicks = Math.Min(entrySpan.EndTime.TimeOfDay.Ticks, otherSpan.EndTime.TimeOfDay.Ticks);
            }
        }

        // Times are ticks within the day; start and end are day numbers of the shared date window.
        return overlapStartTicks >= overlapEndTicks ? null : new ScheduleOverlap(overlapStartTicks, overlapEndTicks, start.DayNumber, end.DayNumber, overlappingDaysOfWeek);
    }
}

/// <summary>
/// Times are ticks within a day; days are DateOnly day numbers.
/// </summary>
public record ScheduleOverlap(long TimeStartTicks, long TimeEndTicks, int DayNumberStart, int DayNumberEnd, List<DayOfWeek> OverlappingDaysOfWeek);
