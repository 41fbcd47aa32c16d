/*
 * Drives the local file schedule repository. It covers saving, updating and removing shows along
 * with their change events, and reading them back by opening a second repository on the same JSON
 * file. It also covers finding overlapping times between shows or within one show, turning an old
 * weekly time span into days of the week, and converting the host's old weekly and calendar
 * schedules on first run. The helpers build entries as times of day on every weekday with no
 * dates, so only the times decide overlaps.
 */
using Microsoft.Extensions.Logging.Abstractions;
using ZenriVel.DotNetShared.Shows;

namespace ZenriVel.DotNetShared.Tests;

/// <summary>
/// One class: a repository's first run reads the host's shared weekly and calendar schedule files,
/// which the migration test writes.
/// </summary>
public class ScheduleRepositoryTests
{
    /// <summary>
    /// A location with no coordinates, passed to conflict checks whose entries use plain times of
    /// day.
    /// </summary>
    private sealed record LatLon(decimal? Latitude, decimal? Longitude) : ILatLon;

    private static readonly HashSet<DayOfWeek> EveryDay = [.. Enum.GetValues<DayOfWeek>()];

    private static string Seq(string name) => Path.Combine(TestHost.Paths.GetDirectory(PathIds.Sequences), name);

    /// <summary>
    /// Each call opens a new repository on the file, so a second repository shows what the first
    /// one persisted.
    /// </summary>
    private static LocalFileScheduleRepository NewRepository(string file) => new(new Log(NullLogger.Instance), file);

    /// <summary>
    /// Start and end are fixed times of day with zero offsets, no start or end date, on all seven
    /// days.
    /// </summary>
    private static ScheduleEntry Entry(string start, string end)
        => new(Guid.NewGuid(), null, null, ScheduleTimeType.TimeOfDay, TimeSpan.Zero, TimeOnly.Parse(start), ScheduleTimeType.TimeOfDay, TimeSpan.Zero, TimeOnly.Parse(end), EveryDay);

    private static ScheduledShow Show(Guid id, string name, bool active, params ScheduleEntry[] entries)
        => new(new ShowInfo(id, name, Seq(name + ".lorshow")), active, new DateTime(2024, 6, 1), entries);

    private static ScheduledShow Show(Guid id, string name, bool active, string start, string end)
        => Show(id, name, active, Entry(start, end));

    [Fact]
    public void AddUpdateAndRemoveRaiseEventsAndPersist()
    {
        var file = Path.Combine(TestHost.NewFolder(), "schedule.json");
        var repository = NewRepository(file);
        var raised = new List<string>();
        // Each handler takes exactly one changed show per event, so Single fails if an event
        // carries several.
        repository.ShowsAdded += (_, e) => raised.Add("added " + e.ChangedShows.Single().Show.Name);
        repository.ShowsUpdated += (_, e) => raised.Add("updated " + e.ChangedShows.Single().Show.Name);
        repository.ShowsRemoved += (_, e) => raised.Add("removed " + e.ChangedShows.Single().Show.Name);
        var (a, b) = (Guid.NewGuid(), Guid.NewGuid());

        repository.AddOrUpdateShow(Show(a, "A", true, "18:00", "22:00"));
        repository.AddOrUpdateShow(Show(b, "B", true, "08:00", "09:00"));
        // Saving under A's id again raises an update, not an add, and replaces the name, times and
        // active flag.
        repository.AddOrUpdateShow(Show(a, "A2", false, "19:00", "23:00"));
        // The unknown id is ignored, so only B is removed and reported.
        repository.RemoveShows([b, Guid.NewGuid()]);

        Assert.Equal(["added A", "added B", "updated A2", "removed B"], raised);
        var stored = Assert.Single(NewRepository(file).GetScheduledShows());
        Assert.Equal((a, "A2", Seq("A2.lorshow"), false), (stored.Show.Id, stored.Show.Name, stored.Show.Filepath, stored.IsActive));
        Assert.Equal(TimeOnly.Parse("23:00"), stored.ScheduleEntries.Single().EndTime);
        // The inactive show A2 still appears on demand, with no start time set.
        var onDemand = Assert.Single(NewRepository(file).GetOnDemandShows());
        Assert.Equal((a, Seq("A2.lorshow"), (TimeSpan?)null), (onDemand.Show.Id, onDemand.Show.Filepath, onDemand.OnDemandOptions.StartTime));
    }

    [Fact]
    public void ConflictsOnlyWithActiveShows()
    {
        var repository = NewRepository(Path.Combine(TestHost.NewFolder(), "schedule.json"));
        var noLocation = new LatLon(null, null);
        var stored = Guid.NewGuid();
        var candidate = Show(Guid.NewGuid(), "New", true, "21:00", "23:00");
        repository.AddOrUpdateShow(Show(stored, "Old", true, "18:00", "22:00"));

        var conflict = repository.CheckForScheduleConflicts(candidate, noLocation);
        Assert.Equal(stored, conflict!.ConflictingShow.Id);
        // 18:00 to 22:00 and 21:00 to 23:00 overlap from 21:00 to 22:00.
        Assert.Equal((TimeSpan.FromHours(21), TimeSpan.FromHours(22)), (conflict.StartTime, conflict.EndTime));

        // Once the stored show is inactive, the same candidate no longer conflicts.
        repository.AddOrUpdateShow(Show(stored, "Old", false, "18:00", "22:00"));
        Assert.Null(repository.CheckForScheduleConflicts(candidate, noLocation));
    }

    /// <summary>
    /// Friday 23:00 to Saturday 01:30 counts only Friday, while Saturday 18:00 to Monday 20:30
    /// covers all three days.
    /// </summary>
    [Theory]
    [InlineData(DayOfWeek.Friday, 23, DayOfWeek.Saturday, 1, new[] { DayOfWeek.Friday })]
    [InlineData(DayOfWeek.Saturday, 18, DayOfWeek.Monday, 20, new[] { DayOfWeek.Saturday, DayOfWeek.Sunday, DayOfWeek.Monday })]
    public void OldWeeklyShowRunsFromItsStartDayToItsEndDay(DayOfWeek startDay, int startHour, DayOfWeek endDay, int endHour, DayOfWeek[] days)
        => Assert.Equivalent(days, new WeeklyScheduleEntry(new WeekTime(startDay, startHour, 0, 0), new WeekTime(endDay, endHour, 30, 0)).DaysOfWeek, strict: true);

    [Fact]
    public void ConflictCheckComparesEveryPairOfTheNewShowsEntries()
    {
        var repository = NewRepository(Path.Combine(TestHost.NewFolder(), "schedule.json"));
        // Only the second and third entries overlap, and no other show is stored, so the conflict
        // is found inside this one show.
        var show = Show(Guid.NewGuid(), "New", true, Entry("06:00", "07:00"), Entry("18:00", "22:00"), Entry("21:00", "23:00"));

        var conflict = repository.CheckForScheduleConflicts(show, new LatLon(null, null));

        Assert.Equal((TimeSpan.FromHours(21), TimeSpan.FromHours(22)), (conflict!.StartTime, conflict.EndTime));
    }

    [Fact]
    public void FirstRunMigratesTheOldWeeklyAndCalendarSchedules()
    {
        var weekly = new Schedule();
        foreach (var day in new[] { DayOfWeek.Monday, DayOfWeek.Wednesday })
            weekly.AddShowEvent(ShowEvent.CreateShowEvent(Seq("Weekly.lorshow"), new WeekTime(day, 18, 0, 0), new WeekTime(day, 22, 0, 0)));
        weekly.AddShowEvent(ShowEvent.CreateShowEvent(Seq("Late.lorshow"), new WeekTime(DayOfWeek.Saturday, 23, 30, 0), new WeekTime(DayOfWeek.Sunday, 0, 30, 0)));
        var calendar = new YearSchedule();
        foreach (var day in new byte[] { 1, 2, 3, 6 })
            calendar.GetOrAddSchedule(new Date(2024, 12, day)).AddShowEvent(ShowEvent.CreateShowEvent(Seq("Xmas.lorshow"), new WeekTime(DayOfWeek.Sunday, 19, 0, 0), new WeekTime(DayOfWeek.Sunday, 21, 0, 0)));
        // The old files go where the host keeps them, so the new repository finds them on its
        // first run. The finally block deletes them so later repositories do not convert them
        // again.
        File.WriteAllText(TestHost.Paths.WeeklyScheduleFilepath, weekly.ToText());
        calendar.Save(TestHost.Paths.CalenderScheduleFilepath);
        try
        {
            // Sorting by name fixes the order Late, Weekly, Xmas for the indexed checks below.
            var shows = NewRepository(Path.Combine(TestHost.NewFolder(), "schedule.json")).GetScheduledShows().OrderBy(s => s.Show.Name).ToList();

            Assert.Equal(["Late", "Weekly", "Xmas"], shows.Select(s => s.Show.Name));
            Assert.All(shows, s => Assert.True(s.IsActive));
            // The Saturday 23:30 to Sunday 00:30 event keeps only Saturday.
            Assert.Equal([DayOfWeek.Saturday], Assert.Single(shows[0].ScheduleEntries).DaysOfWeek);
            Assert.Equal(Seq("Weekly.lorshow"), shows[1].Show.Filepath);
            var weeklyEntry = Assert.Single(shows[1].ScheduleEntries);
            // The Monday and Wednesday events of one show merge into a single entry with both days
            // and no start date, which reads as DateOnly.MinValue.
            Assert.Equal((TimeOnly.Parse("18:00"), TimeOnly.Parse("22:00"), DateOnly.MinValue), (weeklyEntry.StartTime, weeklyEntry.EndTime, weeklyEntry.StartDate));
            Assert.Equal([DayOfWeek.Monday, DayOfWeek.Wednesday], weeklyEntry.DaysOfWeek.Order());
            // Calendar days 1, 2 and 3 join into one date range, while day 6 stands alone.
            Assert.Equal([(new DateOnly(2024, 12, 1), new DateOnly(2024, 12, 3)), (new DateOnly(2024, 12, 6), new DateOnly(2024, 12, 6))],
                shows[2].ScheduleEntries.Select(e => (e.StartDate, e.EndDate)).Order());
            // Each range runs on every day of the week from 19:00.
            Assert.All(shows[2].ScheduleEntries, e => Assert.Equal((TimeOnly.Parse("19:00"), 7), (e.StartTime, e.DaysOfWeek.Count)));
        }
        finally
        {
            File.Delete(TestHost.Paths.WeeklyScheduleFilepath);
            File.Delete(TestHost.Paths.CalenderScheduleFilepath);
        }
    }
}
