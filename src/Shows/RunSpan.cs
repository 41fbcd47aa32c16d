/*
 * Holds one run's start and end, refusing an end before the start; Contains includes the start but
 * excludes the end.
 */
namespace ZenriVel.DotNetShared.Shows;

public class RunSpan
{
    public RunSpan(DateTime startTime, DateTime endTime)
    {
        if(startTime > endTime)
            throw new ArgumentException("start time must be less than the end time");
        
        StartTime = startTime;
        EndTime = endTime;
        // Only day of year is compared, e.g. 23:00 Mar 3 to 01:00 Mar 4 gives true.
        SpansMidnight = startTime.DayOfYear != endTime.DayOfYear;
    }

    public DateTime StartTime { get; }
    
    public DateTime EndTime { get; }
    
    public bool SpansMidnight { get; }

    public bool Contains(DateTime dateTime) => dateTime >= StartTime && dateTime < EndTime;

    public override string ToString() => $"{StartTime} - {EndTime}";
}
