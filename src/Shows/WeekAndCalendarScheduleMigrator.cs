/*
 * Reads the legacy weekly and calendar schedule files and rebuilds the JSON show list from them.
 * Migrate loads both files, using an empty schedule for any file that is missing or fails to load.
 * LoadShows then gathers each file's events by show filename, the MapReduce methods merge events
 * with equal times into fewer entries, and one Show per filename replaces the saved list.
 * WeeklyScheduleEntry and CalendarScheduleEntry are the in-between forms: they turn WeekTime
 * values into time-of-day spans and carry either a set of weekdays or an inclusive date range.
 * Errors are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ZenriVel.DotNetShared.OS;
using ZenriVel.DotNetShared.OS.Interfaces;
using ZenriVel.DotNetShared.Shows.Internal;

namespace ZenriVel.DotNetShared.Shows
{
    /// <summary>
    /// Handles migrating legacy "weekly" and "calendar" schedules
    /// </summary>
    internal class WeekAndCalendarScheduleMigrator
    {
        private const string LogSource = "Scheduler";
        private const string WeeklyScheduleName = "weekly schedule";
        private const string CalendarScheduleName = "calendar schedule";
        private readonly Log log;

        public WeekAndCalendarScheduleMigrator(Log log)
        {
            this.log = log;
        }


        /// <summary>
        /// Replaces rather than merges: existing shows are cleared, refilled from the legacy files
        /// and saved. Any exception, including one from Save, is only logged, so the caller sees no
        /// failure.
        /// </summary>
        public void Migrate(JsonSettingsManager <ShowScheduleSettings> settingsFile)
        {
            try
            {
                // Both loaders fall back to an empty schedule, so if one file cannot be read,
                // shows from the other still migrate.
                var weeklySchedule = LoadWeeklySchedule(Global.RALLEREXPath.WeeklyScheduleFilepath);
                var yearlySchedule = LoadYearlySchedule(Global.RALLEREXPath.CalenderScheduleFilepath);

                var shows = LoadShows(weeklySchedule, yearlySchedule);

                // Each run builds every Show with fresh Guids, so clearing first keeps a repeat
                // run from duplicating shows.
                settingsFile.Settings.Shows.Clear();
                settingsFile.Settings.Shows.AddRange(shows);
                settingsFile.Save();

                log.LogInfo(LogSource, "Weekly and calendar schedules migrated");

            }
            catch (Exception ex)
            {
                log.LogError(LogSource, "Weekly and calendar schedules failed to migrate", ex);
            }
        }

        /// <summary>
        /// A null or empty path and a throwing Schedule.Load both log an error and return an empty
        /// Schedule; the first case has no exception to attach.
        /// </summary>
        private Schedule LoadWeeklySchedule(string? filepath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filepath))
                {
                    return Schedule.Load(filepath);
                }

                log.LogError(LogSource, "The weekly schedule file path was not found", null);

                return new Schedule();
            }
            catch (Exception ex)
            {
                log.LogError(LogSource, $"Failed to load weekly schedule file at {filepath}", ex);

                return new Schedule();
            }
        }

        /// <summary>
        /// YearSchedule.Load already returns an empty schedule, without logging, for a file that
        /// does not exist. So only an empty path or a parse error, such as a record without exactly
        /// two fields, gets logged here.
        /// </summary>
        private YearSchedule LoadYearlySchedule(string? filepath)
        {
            try
            {
                if (!string.IsNullOrEmpty(filepath))
                {
                    return YearSchedule.Load(filepath);
                }

                log.LogError(LogSource, "The calendar schedule file path was not found", null);

                return new YearSchedule();
            }
            catch (Exception ex)
            {
                log.LogError(LogSource, $"Failed to load calendar schedule file at {filepath}", ex);

                return new YearSchedule();
            }

        }



        /// <summary>
        /// Builds one Show per distinct filename from either schedule; Union compares filenames as
        /// exact, case-sensitive strings, so two spellings differing only in case become two shows.
        /// </summary>
        private static List<Internal.Show> LoadShows(Schedule weeklySchedule, YearSchedule yearlySchedule)
        {
            var showWeeklyEntriesLookup = GetAllWeeklyShows(weeklySchedule);
            var showCalendarEntriesLookup = GetAllYearlyShows(yearlySchedule);

            var showList = new List<Internal.Show>();

            var showFilenames = showWeeklyEntriesLookup.Keys.Union(showCalendarEntriesLookup.Keys);

            foreach (var filename in showFilenames)
            {
                var scheduleEntries = new List<Internal.ScheduleEntry>();

                // Weekly entries go ahead of calendar ones, and list order is what Show treats as
                // entry priority.
                if (showWeeklyEntriesLookup.TryGetValue(filename, out var weeklyEntries))
                {
                    scheduleEntries.AddRange(MapReduceWeeklyEntries(weeklyEntries));
                }

                if (showCalendarEntriesLookup.TryGetValue(filename, out var calendarEntries))
                {
                    scheduleEntries.AddRange(MapReduceCalendarEntries(calendarEntries));
                }

                // Name keeps only the file name without folder or extension, so a file named
                // Intro.seq is called Intro. Filepath is stored relative to the Sequences
                // location, and LastModified is the migration time, not the file's.
                var show = new Internal.Show
                {
                    Id = Guid.NewGuid(),
                    IsActive = true,
                    Name = Path.GetFileNameWithoutExtension(filename),
                    Filepath = Global.RALLEREXPath.MakeRelative(filename, PathIds.Sequences),
                    LastModified = DateTime.Now,

                    ScheduleEntries = scheduleEntries,
                    LastOnDemandOptions = new OnDemandOptions
                    {
                        StartupType = OnDemandStartupType.PlayNext,
                    }
                };

                showList.Add(show);
            }


            return showList;
        }

        /// <summary>
        /// Every event on every dated day becomes a single-day CalendarScheduleEntry for that date,
        /// keyed by filename; days without a schedule and events with an empty filename are
        /// skipped.
        /// </summary>
        private static Dictionary<string, List<CalendarScheduleEntry>> GetAllYearlyShows(YearSchedule yearlySchedule)
        {
            var showByFilename = new Dictionary<string, List<CalendarScheduleEntry>>();

            foreach (var entryDate in yearlySchedule.Keys)
            {
                var entryDaySchedule = yearlySchedule.GetSchedule(entryDate);
                if (entryDaySchedule == null) continue;

                foreach (var entry in entryDaySchedule.ShowEventsByTime)
                {
                    if (string.IsNullOrEmpty(entry.Filename)) continue;

                    // Lists keep the dictionary's date iteration order, which is not guaranteed to
                    // be chronological, so MapReduceCalendarEntries sorts by date itself.
                    if (!showByFilename.ContainsKey(entry.Filename))
                    {
                        showByFilename[entry.Filename] = new List<CalendarScheduleEntry>();
                    }

                    showByFilename[entry.Filename].Add(new CalendarScheduleEntry(entryDate, entry.StartTime, entry.EndTime));
                }
            }

            return showByFilename;
        }

        /// <summary>
        /// The WeeklyScheduleEntry constructor works out which weekdays each event covers from its
        /// start and end WeekTime.
        /// </summary>
        private static Dictionary<string, List<WeeklyScheduleEntry>> GetAllWeeklyShows(Schedule weeklySchedule)
        {
            var showByFilename = new Dictionary<string, List<WeeklyScheduleEntry>>();
            foreach (var entry in weeklySchedule.ShowEventsByTime)
            {
                if (string.IsNullOrEmpty(entry.Filename)) continue;

                if (!showByFilename.ContainsKey(entry.Filename))
                {
                    showByFilename[entry.Filename] = new List<WeeklyScheduleEntry>();
                }

                showByFilename[entry.Filename].Add(new WeeklyScheduleEntry(entry.StartTime, entry.EndTime));
            }

            return showByFilename;
        }

        /// <summary>
        /// Groups the weekly schedule entries by their matching start and end times, then groups the days of the week together
        /// </summary>
        private static IEnumerable<Internal.ScheduleEntry> MapReduceWeeklyEntries(List<WeeklyScheduleEntry> showWeeklyEntries)
        {
            // Example: Monday 9:00–10:00 and Wednesday 9:00–10:00 collapse into one 9:00–10:00
            // entry for Monday and Wednesday, while Tuesday 9:00–11:00 stays apart because its end
            // time differs.
            var showMergedWeeklyEntries = new List<WeeklyScheduleEntry>();

            foreach (var startTimeGrouping in showWeeklyEntries.GroupBy(x => x.StartTime))
            {
                foreach (var endTimeGrouping in startTimeGrouping.GroupBy(x => x.EndTime))
                {
                    // Distinct drops days shared by the merged events; the DaysOfWeek setter reads
                    // this lazy sequence straight into flags when the entry is built.
                    var daysOfWeek = endTimeGrouping.SelectMany(x => x.DaysOfWeek).Distinct();

                    showMergedWeeklyEntries.Add(new WeeklyScheduleEntry(startTimeGrouping.Key, endTimeGrouping.Key, daysOfWeek));
                }
            }

            // Null dates make the entry apply on every date; the type and offset fields keep their
            // defaults. Select is lazy and creates Guids as it is enumerated, which AddRange in
            // LoadShows does once.
            return showMergedWeeklyEntries.Select(w => new Internal.ScheduleEntry
            {
                Id = Guid.NewGuid(),

                EndDate = null,
                StartDate = null,
                StartTime = w.StartTime,
                EndTime = w.EndTime,

                Sunday = w.IncludeSunday,
                Monday = w.IncludeMonday,
                Tuesday = w.IncludeTuesday,
                Wednesday = w.IncludeWednesday,
                Thursday = w.IncludeThursday,
                Friday = w.IncludeFriday,
                Saturday = w.IncludeSaturday,
            });
        }

        /// <summary>
        /// Groups the calendar schedule entries by their matching start times, matching end times, and contiguous start dates
        /// </summary>
        private static IEnumerable<Internal.ScheduleEntry> MapReduceCalendarEntries(List<CalendarScheduleEntry> showCalendarEntries)
        {
            var showMergedCalendarEntries = new List<CalendarScheduleEntry>();

            foreach (var startTimeGrouping in showCalendarEntries.GroupBy(x => x.StartTime))
            {
                foreach (var endTimeGrouping in startTimeGrouping.GroupBy(x => x.EndTime))
                {
                    // Sorting by StartDate within one start/end time pair lets runs of consecutive
                    // days be found in a single pass.
                    using var enumerator = endTimeGrouping.OrderBy(x => x.StartDate).GetEnumerator();
                    if (!enumerator.MoveNext()) continue;

                    var previousEntry = enumerator.Current;
                    var contiguousEntries = new List<CalendarScheduleEntry> { enumerator.Current };

                    while (enumerator.MoveNext())
                    {
                        var currentEntry = enumerator.Current;
                        var dateDifference = currentEntry.StartDate - previousEntry.StartDate;

                        // Dates sit at midnight, so Days is the whole-day gap: 1 (next day) or 0
                        // (same date repeated) extends the run, and anything more closes it.
                        // Example: 1, 2, 3 and 5 March at 18:00–22:00 give 1–3 March and 5–5
                        // March.
                        if (dateDifference.Days > 1)
                        {
                            // The closed run spans from its first entry's StartDate to its last
                            // entry's EndDate.
                            showMergedCalendarEntries.Add(new CalendarScheduleEntry(contiguousEntries.First(), contiguousEntries.Last()));
                            contiguousEntries.Clear();
                        }

                        contiguousEntries.Add(currentEntry);
                        previousEntry = currentEntry;
                    }

                    // Flushes the final run, which the loop leaves open.
                    if (contiguousEntries.Any())
                    {
                        showMergedCalendarEntries.Add(new CalendarScheduleEntry(contiguousEntries.First(), contiguousEntries.Last()));
                    }
                }
            }

            return showMergedCalendarEntries.Select(c => new Internal.ScheduleEntry
            {
                Id = Guid.NewGuid(),

                EndDate = c.EndDate,
                StartDate = c.StartDate,
                StartTime = c.StartTime,
                EndTime = c.EndTime,

                //we just want to carry the dates, so all days are included
                Sunday = true,
                Monday = true,
                Tuesday = true,
                Wednesday = true,
                Thursday = true,
                Friday = true,
                Saturday = true,
            });
        }

    }


    /// <summary>
    /// Time-of-day window, defaulting to the whole day from 0:00 to 24:00; both subclasses here
    /// overwrite it in every constructor.
    /// </summary>
    public abstract class ScheduleEntryBase
    {
        /// <summary>
        /// Gets the time of day when the show should start.
        /// </summary>
        public TimeSpan StartTime { get; set; } = new(0, 0, 0);

        /// <summary>
        /// Gets the time of day when the show should end.
        /// </summary>
        public TimeSpan EndTime { get; set; } = new(24, 0, 0);
    }

    public sealed class WeeklyScheduleEntry : ScheduleEntryBase, IEquatable<WeeklyScheduleEntry>
    {
        public WeeklyScheduleEntry(WeekTime startTime, WeekTime endTime)
        {
            // Only the time of day survives from each WeekTime; the days become weekday flags
            // below.
            StartTime = new TimeSpan(startTime.Hour, startTime.Minute, startTime.Second);
            EndTime = new TimeSpan(endTime.Hour, endTime.Minute, endTime.Second);
            
            // Days between start and end are filled in, so Monday to Wednesday becomes Monday,
            // Tuesday and Wednesday, and Saturday to Monday runs on past Saturday into Sunday. An end
            // time of day before the start time already runs on into the next day, so the end day
            // is not added then; on the start day itself, such a show goes round the whole week.
            int startIdx = (int)startTime.Day;
            int endIdx = (int)endTime.Day;
            // Example: Friday 22:00 to Saturday 02:00 gives startIdx 5, endIdx 6 and an end time
            // before the start, so count = (6 − 5 + 6) % 7 + 1 = 1. Only Friday is set, and the
            // overnight run lies in the times.
            int count = (endIdx - startIdx + (EndTime < StartTime ? 6 : 7)) % 7 + 1;
            // DayOfWeek counts Sunday as 0, so idx % 7 wraps Saturday (6) round to Sunday.
            DaysOfWeek = Enumerable.Range(startIdx, count).Select(idx => (DayOfWeek)(idx % 7));
        }

        public WeeklyScheduleEntry(TimeSpan start, TimeSpan end, IEnumerable<DayOfWeek> daysOfWeek)
        {
            StartTime = start;
            EndTime = end;
            
            DaysOfWeek = daysOfWeek;
        }

        /// <summary>
        /// Should sunday be scheduled or not
        /// </summary>
        public bool IncludeSunday { get; set; } = true;

        /// <summary>
        /// Should monday be scheduled or not
        /// </summary>
        public bool IncludeMonday { get; set; } = true;

        /// <summary>
        /// Should tuesday be scheduled or not
        /// </summary>
        public bool IncludeTuesday { get; set; } = true;

        /// <summary>
        /// Should wednesday be scheduled or not
        /// </summary>
        public bool IncludeWednesday { get; set; } = true;

        /// <summary>
        /// Should thursday be scheduled or not
        /// </summary>
        public bool IncludeThursday { get; set; } = true;

        /// <summary>
        /// Should friday be scheduled or not
        /// </summary>
        public bool IncludeFriday { get; set; } = true;

        /// <summary>
        /// Should saturday be scheduled or not
        /// </summary>
        public bool IncludeSaturday { get; set; } = true;


        /// <summary>
        /// The getter yields days in Sunday-to-Saturday order, whatever order they were set in. The
        /// setter turns any sequence into the seven flags, ignoring duplicates, and an empty
        /// sequence clears them all.
        /// </summary>
        public IEnumerable<DayOfWeek> DaysOfWeek
        {
            get
            {
                if (IncludeSunday)
                    yield return DayOfWeek.Sunday;
                if (IncludeMonday)
                    yield return DayOfWeek.Monday;
                if (IncludeTuesday)
                    yield return DayOfWeek.Tuesday;
                if (IncludeWednesday)
                    yield return DayOfWeek.Wednesday;
                if (IncludeThursday)
                    yield return DayOfWeek.Thursday;
                if (IncludeFriday)
                    yield return DayOfWeek.Friday;
                if (IncludeSaturday)
                    yield return DayOfWeek.Saturday;
            }
            set
            {
                IncludeSunday = value.Contains(DayOfWeek.Sunday);
                IncludeMonday = value.Contains(DayOfWeek.Monday);
                IncludeTuesday = value.Contains(DayOfWeek.Tuesday);
                IncludeWednesday = value.Contains(DayOfWeek.Wednesday);
                IncludeThursday = value.Contains(DayOfWeek.Thursday);
                IncludeFriday = value.Contains(DayOfWeek.Friday);
                IncludeSaturday = value.Contains(DayOfWeek.Saturday);
            }
        }

        /// <summary>
        /// Since DaysOfWeek comes out in fixed order, SequenceEqual compares day sets: entries set
        /// from Wednesday, Monday and from Monday, Wednesday are equal.
        /// </summary>
        public bool Equals(WeeklyScheduleEntry? other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return
                Equals(StartTime, other.StartTime) &&
                Equals(EndTime, other.EndTime) &&

                DaysOfWeek.SequenceEqual(other.DaysOfWeek)
                ;
        }
    }

    public sealed class CalendarScheduleEntry : ScheduleEntryBase, IEquatable<CalendarScheduleEntry>
    {
        public CalendarScheduleEntry(Date referenceDate, WeekTime startTime, WeekTime endTime)
        {
            // Only the date's year, month and day are used, at midnight, and the range starts and
            // ends on that date; the WeekTime day of week is not used.
            StartDate = new DateTime(referenceDate.Year, referenceDate.Month, referenceDate.Day);
            EndDate = StartDate;

            StartTime = new TimeSpan(startTime.Hour, startTime.Minute, startTime.Second);
            EndTime = new TimeSpan(endTime.Hour, endTime.Minute, endTime.Second);
        }
        /// <summary>
        /// Joins a run from its first to its last entry. Within MapReduceCalendarEntries both share
        /// their times, so taking EndTime from end loses nothing.
        /// </summary>
        public CalendarScheduleEntry(CalendarScheduleEntry start, CalendarScheduleEntry end)
        {
            StartDate = start.StartDate;
            StartTime = start.StartTime;

            EndDate = end.EndDate;
            EndTime = end.EndTime;
        }

        /// <summary>
        /// Gets the start date (inclusive) this calendar entry should be applied.
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Gets the end date (inclusively) this calendar entry should be applied.
        /// </summary>
        public DateTime EndDate { get; set; }


        /// <summary>
        /// DateTime equality compares ticks and ignores Kind.
        /// </summary>
        public bool Equals(CalendarScheduleEntry? other)
        {
            if (other == null) return false;
            if (ReferenceEquals(this, other)) return true;

            return
                Equals(StartTime, other.StartTime) &&
                Equals(EndTime, other.EndTime) &&

                Equals(StartDate, other.StartDate) &&
                Equals(EndDate, other.EndDate)
                ;
        }
    }

}
