using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenriVel.DotNetShared.Shows;

public static class ScheduledShowExtensions {
    
    public static IEnumerable<ScheduledShowTimeEntry> ShowsOnDate(
      this IEnumerable<ScheduledShow> scheduledShows,
      DateTime reference)
    {
      DateOnly referenceDate = DateOnly.FromDateTime(reference);
      foreach (ScheduledShow show in scheduledShows)
      {
        if (!show.IsActive)
          continue;
        foreach (ScheduleEntry entry in show.ScheduleEntries)
        {
          if (!entry.DaysOfWeek.Contains(reference.DayOfWeek))
            continue;
          // An overnight entry's end date is pushed one day later by GetReferenceEndDate, so its
          // final night still counts; with no end date the reference day itself is used, which
          // never excludes.
          if (entry.StartDate.HasValue && entry.StartDate.Value > referenceDate || ScheduledShowExtensions.GetReferenceEndDate(entry, reference) < referenceDate)
            continue;
          DateTime referenceStart = ScheduledShowExtensions.GetReferenceStart(entry, reference);
          // referenceStart.Date is midnight of the start day, so any entry starting on this day or
          // the day before passes; only a computed start on a later day is skipped.
          if (referenceStart.Date > reference)
            continue;
          DateTime referenceEnd = ScheduledShowExtensions.GetReferenceEnd(entry, reference);
          if (referenceEnd < reference)
            continue;
          yield return new ScheduledShowTimeEntry(show, entry, referenceStart, referenceEnd);
        }
      }
    }

    public static IEnumerable<ScheduledShowTimeEntry> ToScheduledShowTimes(
      this ScheduledShow scheduledShow,
      DateTime reference)
    {
      // Every entry is emitted regardless of IsActive, weekday or date range.
      foreach (ScheduleEntry entry in scheduledShow.ScheduleEntries)
      {
        DateTime referenceStart = ScheduledShowExtensions.GetReferenceStart(entry, reference);
        DateTime referenceEnd = ScheduledShowExtensions.GetReferenceEnd(entry, reference);
        yield return new ScheduledShowTimeEntry(scheduledShow, entry, referenceStart, referenceEnd);
      }
    }

    public static IEnumerable<ScheduledShowTimeEntry> ShowsOnOrAfterDate(
      this IEnumerable<ScheduledShow> scheduledShows,
      DateTime reference)
    {
      foreach (ScheduledShow show in scheduledShows)
      {
        if (!show.IsActive)
          continue;
        foreach (ScheduleEntry entry in show.ScheduleEntries)
        {
          if (!entry.DaysOfWeek.Contains(reference.DayOfWeek))
            continue;
          DateTime referenceStart = ScheduledShowExtensions.GetReferenceStart(entry, reference);
          DateTime referenceEnd = ScheduledShowExtensions.GetReferenceEnd(entry, reference);
          // Unlike ShowsOnDate, active date ranges are not checked here; only weekday and the
          // computed end day filter entries.
          if (referenceEnd.Date < reference.Date)
            continue;
          yield return new ScheduledShowTimeEntry(show, entry, referenceStart, referenceEnd);
        }
      }
    }

    public static IEnumerable<ScheduledShowTimeEntry> AtTime(
      this IEnumerable<ScheduledShowTimeEntry> showEntries,
      DateTime reference)
    {
      foreach (ScheduledShowTimeEntry showEntry in showEntries)
      {
        // Half-open: a show counts at its start instant but not at its end.
        if (showEntry.ReferenceStart <= reference && reference < showEntry.ReferenceEnd)
          yield return showEntry;
      }
    }

    public static IEnumerable<ScheduledShowTimeEntry> StartAfterTime(
      this IEnumerable<ScheduledShowTimeEntry> showEntries,
      DateTime reference)
    {
      foreach (ScheduledShowTimeEntry showEntry in showEntries)
      {
        if (showEntry.ReferenceStart > reference)
          yield return showEntry;
      }
    }

    /// <summary>Get if either dates are set</summary>
    public static bool HasDates(this ScheduleEntry entry)
    {
      DateOnly? startDate = entry.StartDate;
      if (startDate.HasValue)
        return true;
      startDate = entry.EndDate;
      return startDate.HasValue;
    }

    public static ScheduleConflictInfo? GetConflict (
      this ScheduledShowTimeEntry scheduleEntry,
      ScheduledShowTimeEntry other)
    {
      ScheduleConflict scheduleConflict = scheduleEntry.GetSchuleConflict(other);
      if (scheduleConflict == ScheduleConflict.NONE)
        return null;
      return new ScheduleConflictInfo(scheduleConflict, scheduleEntry.ScheduledShow.Show, scheduleEntry.ScheduleEntry, other.ScheduledShow.Show, other.ScheduleEntry);
    }

    public static ScheduleConflict GetSchuleConflict(
      this ScheduledShowTimeEntry entry,
      ScheduledShowTimeEntry other)
    {
      // A start before noon must end later the same day. A start at or after noon is only reversed
      // when the end is also afternoon; a morning end is read as an overnight run. Example:
      // 22:00-02:00 passes, 15:00-14:00 is BACKWARDS.
      if (entry.ScheduleEntry.StartTime.Hour < 12)
      {
        if (entry.ScheduleEntry.StartTime >= entry.ScheduleEntry.EndTime)
          return ScheduleConflict.BACKWARDS;
      }
      else if (entry.ScheduleEntry.EndTime.Hour >= 12 && entry.ScheduleEntry.EndTime <= entry.ScheduleEntry.StartTime)
        return ScheduleConflict.BACKWARDS;
      DateOnly? startDate = entry.ScheduleEntry.StartDate;
      // Missing dates become open bounds, so a range is only backwards when both are set or one is
      // set beyond the open default.
      DateOnly valueOrDefault1 = startDate.GetValueOrDefault(DateOnly.MinValue);
      startDate = entry.ScheduleEntry.EndDate;
      DateOnly valueOrDefault2 = startDate.GetValueOrDefault(DateOnly.MaxValue);
      if (valueOrDefault1 > valueOrDefault2)
        return ScheduleConflict.BACKWARD_DATES;
      // Date ranges are compared only when both entries have dates; when neither has dates,
      // overlap needs a shared weekday. A dated entry against an undated one is never a conflict.
      if (entry.ScheduleEntry.HasDates() && other.ScheduleEntry.HasDates())
      {
        startDate = entry.ScheduleEntry.StartDate;
        // The ranges overlap when this entry's start or end falls inside the other's range, or the
        // other's start falls inside this one, which catches a range that fully contains the other.
        if (startDate.GetValueOrDefault(DateOnly.MinValue).Between(other.ScheduleEntry.StartDate, other.ScheduleEntry.EndDate))
          return ScheduledShowExtensions.GetDayConflict(entry.ScheduleEntry, other.ScheduleEntry);
        startDate = entry.ScheduleEntry.EndDate;
        if (startDate.GetValueOrDefault(DateOnly.MaxValue).Between(other.ScheduleEntry.StartDate, other.ScheduleEntry.EndDate))
          return ScheduledShowExtensions.GetDayConflict(entry.ScheduleEntry, other.ScheduleEntry);
        startDate = other.ScheduleEntry.StartDate;
        if (startDate.GetValueOrDefault(DateOnly.MinValue).Between(entry.ScheduleEntry.StartDate, entry.ScheduleEntry.EndDate))
          return ScheduledShowExtensions.GetDayConflict(entry.ScheduleEntry, other.ScheduleEntry);
      }
      else if (!entry.ScheduleEntry.HasDates() && !other.ScheduleEntry.HasDates() && entry.ScheduleEntry.DaysOfWeek.Where<DayOfWeek>((Func<DayOfWeek, bool>) (d => other.ScheduleEntry.DaysOfWeek.Contains(d))).Any<DayOfWeek>())
        return ScheduledShowExtensions.GetDayConflict(entry.ScheduleEntry, other.ScheduleEntry);
      return ScheduleConflict.NONE;
    }

    private static bool Between(this TimeOnly a, TimeOnly b, TimeOnly c)
    {
      // Strictly between: touching bounds such as one show ending at 20:00 and the next starting
      // at 20:00 do not count. A range whose start is later than its end runs past midnight.
      return b <= c ? b < a && a < c : b < a || a < c;
    }

    private static bool Between(
      this DateOnly a,
      DateOnly? b,
      DateOnly? c)
    {
      DateOnly? nullable = b;
      DateOnly dateOnly = nullable.GetValueOrDefault();
      if (!nullable.HasValue)
      {
        dateOnly = DateOnly.MinValue;
        b = new DateOnly?(dateOnly);
      }
      nullable = c;
      dateOnly = nullable.GetValueOrDefault();
      if (!nullable.HasValue)
      {
        dateOnly = DateOnly.MaxValue;
        c = new DateOnly?(dateOnly);
      }
      nullable = b;
      dateOnly = a;
      // Inclusive on both ends, unlike the time overload; null bounds were widened to
      // MinValue/MaxValue above.
      if ((nullable.HasValue ? (nullable.GetValueOrDefault() <= dateOnly ? 1 : 0) : 0) == 0)
        return false;
      dateOnly = a;
      nullable = c;
      return nullable.HasValue && dateOnly <= nullable.GetValueOrDefault();
    }

    private static DateTime GetReferenceStart(ScheduleEntry e, DateTime reference)
    {
      try
      {
        // Guards AddDays(-1) from underflowing; the catch below maps any other out-of-range result
        // to MinValue too.
        if (reference == DateTime.MinValue)
          return DateTime.MinValue;
        // Overnight entry (end earlier than start, e.g. 22:00-02:00). If the reference is at or
        // before the end time, it belongs to the run that began the previous evening: a reference
        // of 01:00 on the 10th gives a start of 22:00 on the 9th.
        if (e.EndTime < e.StartTime)
        {
          TimeSpan timeOfDay = reference.TimeOfDay;
          TimeOnly endTime = e.EndTime;
          TimeSpan timeSpan = endTime.ToTimeSpan();
          if (timeOfDay <= timeSpan)
          {
            DateTime date = reference.Date;
            date = date.AddDays(-1.0);
            endTime = e.StartTime;
            return date.Add(endTime.ToTimeSpan());
          }
        }
        DateTime date1 = reference.Date;
        TimeOnly startTime = e.StartTime;
        return date1.Add(startTime.ToTimeSpan());
      }
      catch (ArgumentOutOfRangeException)
      {
        return DateTime.MinValue;
      }
    }

    private static DateTime GetReferenceEnd(ScheduleEntry e, DateTime reference)
    {
      try
      {
        // Guards AddDays(1) from overflowing; an overflow is caught below and returns MaxValue.
        if (reference == DateTime.MaxValue)
          return DateTime.MaxValue;
        // Overnight entry: after the end time the run finishes tomorrow; 23:00 on the 9th for
        // 22:00-02:00 gives an end of 02:00 on the 10th. At or before the end time the end falls
        // today.
        if (e.EndTime < e.StartTime)
        {
          TimeSpan timeOfDay = reference.TimeOfDay;
          TimeOnly endTime = e.EndTime;
          TimeSpan timeSpan = endTime.ToTimeSpan();
          if (timeOfDay > timeSpan)
          {
            DateTime date = reference.Date;
            date = date.AddDays(1.0);
            endTime = e.EndTime;
            return date.Add(endTime.ToTimeSpan());
          }
        }
        DateTime date1 = reference.Date;
        TimeOnly endTime1 = e.EndTime;
        return date1.Add(endTime1.ToTimeSpan());
      }
      catch (ArgumentOutOfRangeException)
      {
        return DateTime.MaxValue;
      }
    }

    private static DateOnly GetReferenceEndDate(ScheduleEntry e, DateTime reference)
    {
      try
      {
        if (!e.EndDate.HasValue)
          return DateOnly.FromDateTime(reference);
        DateOnly dateOnly = e.EndDate.Value;
        if (dateOnly == DateOnly.MaxValue)
          return DateOnly.MaxValue;
        // An overnight run starting on the last date ends on the next day, so the last date is
        // extended by one.
        return e.EndTime < e.StartTime ? dateOnly.AddDays(1) : dateOnly;
      }
      catch (ArgumentOutOfRangeException)
      {
        return DateOnly.MaxValue;
      }
    }

    internal static ZenriVel.DotNetShared.Shows.ScheduleConflict GetDayConflict(
      ScheduleEntry entry1,
      ScheduleEntry entry2)
    {
      // Identical times are checked first because the strict Between tests below would miss exact
      // matches.
      if (entry1.StartTime == entry2.StartTime && entry1.EndTime == entry2.EndTime)
        return ScheduleConflict.START_TIME;
      if (entry1.StartTime.Between(entry2.StartTime, entry2.EndTime))
        return ScheduleConflict.START_TIME;
      if (entry1.EndTime.Between(entry2.StartTime, entry2.EndTime))
        return ScheduleConflict.END_TIME;
      if (entry2.EndTime.Between(entry1.StartTime, entry1.EndTime))
        return ScheduleConflict.END_TIME;
      return entry2.StartTime.Between(entry1.StartTime, entry1.EndTime) ? ScheduleConflict.START_TIME : ScheduleConflict.NONE;
    }
}
