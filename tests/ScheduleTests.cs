/*
 * Exercises the show-scheduling types: weekly Schedule chains of ShowEvents and their text form,
 * YearSchedule files keyed by Date, WeekTime arithmetic that wraps at the week's end, TimeRange
 * bounds, Date parsing, and ScheduleEntry runs set by clock time or by sunset. The helpers build
 * entries and local DateTimes inside one month, so expected instants read as a day and an hour.
 * Clock makes every-day entries with zero offsets unless days or a date window are passed. The
 * tests share only the read-only EveryDay set, and the year test writes into its own folder from
 * TestHost.
 */
using ZenriVel.DotNetShared.Shows;

namespace ZenriVel.DotNetShared.Tests;

public class ScheduleTests
{
    /// <summary>
    /// A minimal ILatLon for GetOverlap. The overlap test passes one with both coordinates null and
    /// compares only clock-time entries.
    /// </summary>
    private sealed record LatLon(decimal? Latitude, decimal? Longitude) : ILatLon;

    /// <summary>
    /// Holds all seven DayOfWeek values. Clock falls back to it, so an entry built without days
    /// matches any weekday.
    /// </summary>
    private static readonly HashSet<DayOfWeek> EveryDay = [.. Enum.GetValues<DayOfWeek>()];

    /// <summary>
    /// Both ends are TimeOfDay with zero offset. An end earlier than the start, as in 22:00 to
    /// 02:00, gives a run that crosses midnight, as the overnight tests show.
    /// </summary>
    private static ScheduleEntry Clock(string start, string end, HashSet<DayOfWeek>? days = null, DateOnly? from = null, DateOnly? to = null)
        => new(Guid.NewGuid(), from, to, ScheduleTimeType.TimeOfDay, TimeSpan.Zero, TimeOnly.Parse(start), ScheduleTimeType.TimeOfDay, TimeSpan.Zero, TimeOnly.Parse(end), days ?? EveryDay);

    /// <summary>
    /// Uses Local kind, so the instants compare directly with the StartTime and EndTime that
    /// RunsAt, NotEnded and Range return.
    /// </summary>
    private static DateTime At(int day, int hour, int minute = 0) => new(2024, 6, day, hour, minute, 0, DateTimeKind.Local);

    [Fact]
    public void WeeklyAndYearlySchedulesRoundTrip()
    {
        var schedule = new Schedule();
        schedule.AddShowEvent(ShowEvent.CreateShowEvent("a.lorshow", new WeekTime(DayOfWeek.Monday, 18, 0, 0), new WeekTime(DayOfWeek.Monday, 22, 0, 0)));
        // This slot wraps from Saturday night into Sunday. The parentheses in its filename must
        // survive the ToText/FromText round trip checked below.
        schedule.AddShowEvent(ShowEvent.CreateShowEvent("late (b).lorshow", new WeekTime(DayOfWeek.Saturday, 23, 0, 0), new WeekTime(DayOfWeek.Sunday, 1, 0, 0)));

        var events = new List<ShowEvent>();
        for (var node = schedule.FirstNode; node != null; node = node.Next) events.Add(node.Value);
        // The two shows split the rest of the week into two WAIT nodes, so the chain alternates
        // wait, show, wait, show.
        Assert.Equal([EType.WAIT, EType.FILESHOW, EType.WAIT, EType.FILESHOW], events.Select(e => e.EventType));
        // Minus gives each node's length in seconds. Because the lengths add up to exactly
        // SecondsOneWeek, the chain covers the week with no gap and no overlap.
        Assert.Equal(TimeConstants.SecondsOneWeek, events.Sum(e => e.EndTime.Minus(e.StartTime)));
        // Monday 21:00 to 23:00 overlaps the 18:00 to 22:00 show, so AddShowEvent throws.
        Assert.Throws<InvalidOperationException>(() => schedule.AddShowEvent(ShowEvent.CreateShowEvent("c.lorshow", new WeekTime(DayOfWeek.Monday, 21, 0, 0), new WeekTime(DayOfWeek.Monday, 23, 0, 0))));

        var copy = Schedule.FromText(schedule.ToText());
        // Writing the parsed copy gives the same text, so the format is stable. ShowEventsByTime
        // lists only the two shows, not the waits.
        Assert.Equal(schedule.ToText(), copy.ToText());
        Assert.Equal(["a.lorshow", "late (b).lorshow"], copy.ShowEventsByTime.Select(e => e.Filename));

        var year = new YearSchedule();
        year.AddSchedule(new Date(2024, 12, 24), copy);
        // GetOrAddSchedule creates the schedule for a date that has none yet.
        year.GetOrAddSchedule(new Date(2025, 1, 1)).AddShowEvent(ShowEvent.CreateShowEvent("ny.lorshow", new WeekTime(DayOfWeek.Wednesday, 0, 0, 0), new WeekTime(DayOfWeek.Wednesday, 1, 0, 0)));
        var file = Path.Combine(TestHost.NewFolder(), "calendar");
        year.Save(file);
        var loaded = YearSchedule.Load(file);
        Assert.Equal(year.ToText(), loaded.ToText());
        // The ISO text constructor of Date finds the entry that was added with the numeric one.
        Assert.Equal("ny.lorshow", loaded.GetSchedule(new Date("2025-01-01"))!.ShowEventsByTime.Single().Filename);
        // A date that already holds a schedule rejects AddSchedule, even after a load from file.
        Assert.Throws<InvalidOperationException>(() => loaded.AddSchedule(new Date(2024, 12, 24), new Schedule()));
    }

    [Fact]
    public void WeekTimeWrapsAroundTheWeek()
    {
        var sat = new WeekTime(DayOfWeek.Saturday, 23, 0, 0);
        var sun = new WeekTime(DayOfWeek.Sunday, 1, 0, 0);

        // WeekTime(0) falls inside the Saturday 23:00 to Sunday 01:00 slot, which wraps through
        // the week's start.
        Assert.True(new WeekTime(0).Between(sat, sun));
        Assert.False(new WeekTime(DayOfWeek.Monday, 0, 0, 0).Between(sat, sun));
        // Minus counts forward from its argument. Saturday 23:00 to Sunday 01:00 is 7200 seconds,
        // and the reverse goes the long way round, one week less 7200.
        Assert.Equal(7200, sun.Minus(sat));
        Assert.Equal(TimeConstants.SecondsOneWeek - 7200, sat.Minus(sun));
        // Negative seconds wrap, so -1 lands on the week's last second, Saturday 23:59:59.
        Assert.Equal(new WeekTime(DayOfWeek.Saturday, 23, 59, 59).TimeVal, new WeekTime(-1).TimeVal);

        // A slot already over this week resolves to next week; a wrapping slot in progress started last week.
        var range = ShowEvent.CreateShowEvent("a", new WeekTime(DayOfWeek.Monday, 18, 0, 0), new WeekTime(DayOfWeek.Monday, 22, 0, 0)).Range(At(4, 10));
        // Day 4 at 10:00 is a Tuesday, so the Monday slot is over. The next Monday 18:00 falls on
        // day 10.
        Assert.Equal(At(10, 18), range.StartTime);
        // Day 2 at 00:30 is a Sunday, inside the wrapping slot. Range therefore starts it on day 1
        // at 23:00 and ends it on day 2 at 01:00.
        var wrap = ShowEvent.CreateShowEvent("b", sat, sun).Range(At(2, 0, 30));
        Assert.Equal((At(1, 23), At(2, 1)), (wrap.StartTime, wrap.EndTime));
    }

    [Fact]
    public void TimeRangeIncludesOverlapsAndSerializes()
    {
        var evening = new TimeRange(At(3, 18), At(3, 22));
        // The two flags set whether the start and the end are included. 18:00 counts, and 22:00
        // doesn't while the end is exclusive.
        Assert.True(evening.Includes(At(3, 18), true, false));
        Assert.False(evening.Includes(At(3, 22), true, false));
        Assert.True(evening.Overlaps(new TimeRange(At(3, 21), At(3, 23)), true, false, true, false));
        // The ranges touch at 22:00. They overlap only once evening's end is made inclusive, as
        // the next assertion shows.
        Assert.False(evening.Overlaps(new TimeRange(At(3, 22), At(3, 23)), true, false, true, false));
        Assert.True(evening.Overlaps(new TimeRange(At(3, 22), At(3, 23)), true, true, true, false));
        // A null start is unbounded below, so a range ending at 19:00 reaches into 18:00 to 22:00.
        Assert.True(evening.Overlaps(new TimeRange(null, At(3, 19)), true, false, true, false));
        var lateOn = new TimeRange(At(3, 22), null); // its start is exclusive below: it touches evening's inclusive end only
        Assert.Equal((false, false), (evening.Overlaps(lateOn, true, true, false, true), lateOn.Overlaps(evening, false, true, true, true)));

        var open = new TimeRange(null, At(3, 22));
        // Serialization keeps a missing start missing. The copy has no start and still equals the
        // original.
        var copy = TimeRange.Deserialize(open.Serialize());
        Assert.False(copy.HasStart);
        Assert.True(copy.Equals(open));
        Assert.True(TimeRange.CopyFrom(evening).Equals(evening));
    }

    [Fact]
    public void DateParsesAndOrders()
    {
        var date = new Date("2024-12-05");
        Assert.Equal((2024, 12, 5), ((int)date.Year, (int)date.Month, (int)date.Day));
        // ToText zero-pads each part, so year 24 is written as 0024.
        Assert.Equal("0024-03-07", new Date(24, 3, 7).ToText());
        Assert.True(new Date(2023, 12, 31) < date);
        // Building from a DateTime drops the time of day.
        Assert.Equal(date, new Date(new DateTime(2024, 12, 5, 13, 0, 0)));
        // A day.month.year string throws FormatException, and month 13 throws
        // ArgumentOutOfRangeException.
        Assert.Throws<FormatException>(() => new Date("05.12.2024"));
        Assert.Throws<ArgumentOutOfRangeException>(() => new Date(2024, 13, 1));
    }

    [Fact]
    public void ClockEntryRunsOvernightOnItsDaysAndDates()
    {
        // 2024-06-03 is a Monday.
        var entry = Clock("22:00", "02:00", [DayOfWeek.Monday], new DateOnly(2024, 6, 3), new DateOnly(2024, 6, 30));

        // The end is earlier than the start, so the Monday run ends at 02:00 on Tuesday.
        var run = entry.RunsAt(new DateOnly(2024, 6, 3), null, null)!;
        Assert.Equal((At(3, 22), At(4, 2)), (run.StartTime, run.EndTime));
        // Tuesday isn't one of its days. Day 1 of the next month is a Monday but lies past the
        // entry's last date, so it also gives null.
        Assert.Null(entry.RunsAt(new DateOnly(2024, 6, 4), null, null));
        Assert.Null(entry.RunsAt(new DateOnly(2024, 7, 1), null, null));
        // At 01:00 on Tuesday the run begun Monday night is still going, so NotEnded returns it.
        Assert.Equal(At(3, 22), entry.NotEnded(At(4, 1), null, null)!.StartTime);
        // At 09:00 on day 10 that evening's run hasn't started, so NotEnded returns it.
        Assert.Equal(At(10, 22), entry.NotEnded(At(10, 9), null, null)!.StartTime);
        // At 03:00 on day 4 the overnight run has ended. Null comes back, and the run six days
        // later is not returned from here.
        Assert.Null(entry.NotEnded(At(4, 3), null, null));
    }

    [Fact]
    public void SunsetEntryStartsAtThatDaysSunsetPlusOffset()
    {
        // The start is sunset plus 30 minutes, and the end is a fixed 23:59.
        var entry = new ScheduleEntry(Guid.NewGuid(), null, null, ScheduleTimeType.RelativeToSunset, TimeSpan.FromMinutes(30), TimeOnly.MinValue,
            ScheduleTimeType.TimeOfDay, TimeSpan.Zero, TimeOnly.Parse("23:59"), EveryDay);

        // Greenwich, 21 June 2024: sunset 20:21 UTC. New York, 21 December 2024: sunset 21:32 UTC.
        var greenwich = entry.RunsAt(new DateOnly(2024, 6, 21), 51.4769m, 0m)!.StartTime.ToUniversalTime();
        var newYork = entry.RunsAt(new DateOnly(2024, 12, 21), 40.7128m, -74.006m)!.StartTime.ToUniversalTime();

        // Worked numbers: 20:21 plus 30 minutes is 20:51, and 21:32 plus 30 is 22:02. Each is
        // checked within three minutes either side.
        Assert.InRange(greenwich, new DateTime(2024, 6, 21, 20, 48, 0), new DateTime(2024, 6, 21, 20, 54, 0));
        Assert.InRange(newYork, new DateTime(2024, 12, 21, 21, 58, 0), new DateTime(2024, 12, 21, 22, 4, 0));
        // With null coordinates, RunsAt returns null for this sunset-relative entry.
        Assert.Null(entry.RunsAt(new DateOnly(2024, 6, 21), null, null));
    }

    [Fact]
    public void GetOverlapFindsTheSharedTimeOfDay()
    {
        var noLocation = new LatLon(null, null);
        var today = new DateOnly(2024, 6, 3);
        var evening = Clock("18:00", "22:00");

        // Every day at 18:00 to 22:00 against Wednesday at 21:00 to 23:00 shares 21:00 to 22:00.
        // The result keeps only the days both entries have.
        var overlap = evening.GetOverlap(Clock("21:00", "23:00", [DayOfWeek.Wednesday]), today, noLocation)!;
        Assert.Equal((TimeSpan.FromHours(21).Ticks, TimeSpan.FromHours(22).Ticks), (overlap.TimeStartTicks, overlap.TimeEndTicks));
        Assert.Equal([DayOfWeek.Wednesday], overlap.OverlappingDaysOfWeek);

        // Both runs cross midnight. 22:00 to 02:00 and 23:00 to 03:00 share the time from 23:00
        // on.
        var overnight = Clock("22:00", "02:00").GetOverlap(Clock("23:00", "03:00"), today, noLocation)!;
        Assert.Equal(TimeSpan.FromHours(23).Ticks, overnight.TimeStartTicks);
        // A slot wholly after midnight still falls inside the 22:00 to 02:00 run.
        Assert.NotNull(Clock("22:00", "02:00").GetOverlap(Clock("01:00", "01:30"), today, noLocation));

        // Ranges that only meet at 22:00 don't count as overlapping. Neither do the same hours on
        // different single days.
        Assert.Null(evening.GetOverlap(Clock("22:00", "23:00"), today, noLocation));
        Assert.Null(Clock("18:00", "22:00", [DayOfWeek.Monday]).GetOverlap(Clock("18:00", "22:00", [DayOfWeek.Tuesday]), today, noLocation));
        // An entry whose last date is the day before today gives no overlap today.
        Assert.Null(evening.GetOverlap(Clock("19:00", "20:00", to: today.AddDays(-1)), today, noLocation));
    }

    [Fact]
    public void ScheduledShowListsRunsNotEndedAsMonitoredEvents()
    {
        var show = new ShowInfo(Guid.NewGuid(), "Xmas", "/shows/Xmas.lorshow");
        var ended = Clock("08:00", "09:00");
        var evening = Clock("18:00", "22:00");
        var scheduled = new ScheduledShow(show, true, DateTime.Now, [ended, evening]);

        // At 12:00 on day 3 the 08:00 to 09:00 entry has ended, so only the evening run is listed.
        var times = scheduled.ToScheduledShowTimes(At(3, 12), null, null).ToList();

        var time = Assert.Single(times);
        Assert.Same(evening, time.ScheduleEntry);
        Assert.Equal((At(3, 18), At(3, 22)), (time.ReferenceStart, time.ReferenceEnd));
        var monitored = new MonitoredShowEvent(time);
        Assert.Equal("Xmas", monitored.Name);
        // The name comes from ShowInfo. Equality ignores case in the file path but needs the same
        // range and the same ScheduleType, as the next two assertions show.
        Assert.True(monitored.Equals(new MonitoredShowEvent("/SHOWS/xmas.lorshow", ScheduleType.Calendar, new TimeRange(At(3, 18), At(3, 22)), [])));
        Assert.False(monitored.Equals(new MonitoredShowEvent(time.ScheduledShow.Show.Filepath, ScheduleType.Calendar, new TimeRange(At(3, 18), At(3, 23)), [])));
        Assert.False(monitored.Equals(new MonitoredShowEvent(show.Filepath, ScheduleType.OnDemand, monitored.Range, [])));
    }
}
