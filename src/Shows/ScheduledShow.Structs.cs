/*
 * Turns weekly show schedules into concrete start and end DateTimes around a reference moment,
 * filters them, and classifies clashes between two entries. ShowsOnDate, ShowsOnOrAfterDate and
 * ToScheduledShowTimes expand each ScheduleEntry through GetReferenceStart and GetReferenceEnd,
 * and yield ScheduledShowTimeEntry values that AtTime and StartAfterTime then narrow lazily.
 * GetConflict wraps GetSchuleConflict. That method first rejects reversed times or dates, then
 * checks date-range or weekday overlap, and passes the time comparison to GetDayConflict.
 * GetReferenceStart and GetReferenceEnd treat an EndTime earlier than StartTime as a show that
 * runs past midnight.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenriVel.DotNetShared.Shows;

public static class ScheduledShowExtensions {
    
    /// <summary>
    /// Lazily yields the entries of active shows that fall on the reference's weekday, lie inside
    /// their date range, and have not ended by the reference moment.
    /// </summary>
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
          // GetReferenceEndDate returns the reference date itself when no EndDate is set, so
          // open-ended entries are never excluded here. An overnight entry still counts on the day
          // after its EndDate.
          if (entry.StartDate.HasValue && entry.StartDate.Value > referenceDate || GetReferenceEndDate(entry, reference) < referenceDate)
            continue;
          DateTime referenceStart = GetReferenceStart(entry, reference);
          // Compares the start's midnight with the reference, so an entry that starts later on the
          // same day still passes.
          if (referenceStart.Date > reference)
            continue;
          DateTime referenceEnd = GetReferenceEnd(entry, reference);
          if (referenceEnd < reference)
            continue;
          yield return new ScheduledShowTimeEntry(show, entry, referenceStart, referenceEnd);
        }
      }
    }

    /// <summary>
    /// Applies no active, weekday or date filtering, so every entry of the show yields one time
    /// window.
    /// </summary>
    public static IEnumerable<ScheduledShowTimeEntry> ToScheduledShowTimes(
      this ScheduledShow scheduledShow,
      DateTime reference)
    {
      foreach (ScheduleEntry entry in scheduledShow.ScheduleEntries)
      {
        DateTime referenceStart = GetReferenceStart(entry, reference);
        DateTime referenceEnd = GetReferenceEnd(entry, reference);
        yield return new ScheduledShowTimeEntry(scheduledShow, entry, referenceStart, referenceEnd);
      }
    }

    /// <summary>
    /// Unlike ShowsOnDate, this ignores StartDate and EndDate and keeps any entry whose computed
    /// end falls on the reference date or later.
    /// </summary>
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
          DateTime referenceStart = GetReferenceStart(entry, reference);
          DateTime referenceEnd = GetReferenceEnd(entry, reference);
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
        // Half-open window: a show ending at 20:00 is not current at exactly 20:00.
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
      DateOnly? date = entry.StartDate;
      if (date.HasValue)
        return true;
      date = entry.EndDate;
      return date.HasValue;
    }

    /// <summary>
    /// Returns null when there is no clash. Otherwise it pairs both shows and entries with the
    /// conflict kind.
    /// </summary>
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
      // For example, 09:00–08:00 and 15:00–14:00 are BACKWARDS. 22:00–02:00 passes as an overnight
      // show, because its start is in the afternoon and its end in the morning.
      if (entry.ScheduleEntry.StartTime.Hour < 12)
      {
        if (entry.ScheduleEntry.StartTime >= entry.ScheduleEntry.EndTime)
          return ScheduleConflict.BACKWARDS;
      }
      else if (entry.ScheduleEntry.EndTime.Hour >= 12 && entry.ScheduleEntry.EndTime <= entry.ScheduleEntry.StartTime)
        return ScheduleConflict.BACKWARDS;
      DateOnly? date = entry.ScheduleEntry.StartDate;
      // Missing dates widen to MinValue and MaxValue, so an open-ended range never counts as
      // reversed.
      DateOnly firstDate = date.GetValueOrDefault(DateOnly.MinValue);
      date = entry.ScheduleEntry.EndDate;
      DateOnly lastDate = date.GetValueOrDefault(DateOnly.MaxValue);
      if (firstDate > lastDate)
        return ScheduleConflict.BACKWARD_DATES;
      // When only one of the two entries has dates, neither branch runs and the result is NONE.
      if (entry.ScheduleEntry.HasDates() && other.ScheduleEntry.HasDates())
      {
        date = entry.ScheduleEntry.StartDate;
        // The ranges overlap when this entry's start or end falls inside the other's range, or the
        // other's start falls inside this one, which catches a range that fully contains the other.
        if (date.GetValueOrDefault(DateOnly.MinValue).Between(other.ScheduleEntry.StartDate, other.ScheduleEntry.EndDate))
          return GetDayConflict(entry.ScheduleEntry, other.ScheduleEntry);
        date = entry.ScheduleEntry.EndDate;
        if (date.GetValueOrDefault(DateOnly.MaxValue).Between(other.ScheduleEntry.StartDate, other.ScheduleEntry.EndDate))
          return GetDayConflict(entry.ScheduleEntry, other.ScheduleEntry);
        date = other.ScheduleEntry.StartDate;
        if (date.GetValueOrDefault(DateOnly.MinValue).Between(entry.ScheduleEntry.StartDate, entry.ScheduleEntry.EndDate))
          return GetDayConflict(entry.ScheduleEntry, other.ScheduleEntry);
      }
      else if (!entry.ScheduleEntry.HasDates() && !other.ScheduleEntry.HasDates() && entry.ScheduleEntry.DaysOfWeek.Where(d => other.ScheduleEntry.DaysOfWeek.Contains(d)).Any())
        return GetDayConflict(entry.ScheduleEntry, other.ScheduleEntry);
      return ScheduleConflict.NONE;
    }

    private static bool Between(this TimeOnly value, TimeOnly start, TimeOnly end)
    {
      // Strictly between: touching bounds such as one show ending at 20:00 and the next starting
      // at 20:00 do not count. A range whose start is later than its end runs past midnight.
      return start <= end ? start < value && value < end : start < value || value < end;
    }

    /// <summary>
    /// Null bounds become open ends. Unlike the TimeOnly overload, both bounds are inclusive, so a
    /// value equal to the other entry's EndDate counts as overlapping.
    /// </summary>
    private static bool Between(
      this DateOnly value,
      DateOnly? start,
      DateOnly? end)
    {
      DateOnly? nullable = start;
      DateOnly dateOnly = nullable.GetValueOrDefault();
      if (!nullable.HasValue)
      {
        dateOnly = DateOnly.MinValue;
        start = new DateOnly?(dateOnly);
      }
      nullable = end;
      dateOnly = nullable.GetValueOrDefault();
      if (!nullable.HasValue)
      {
        dateOnly = DateOnly.MaxValue;
        end = new DateOnly?(dateOnly);
      }
      nullable = start;
      dateOnly = value;
      if ((nullable.HasValue ? (nullable.GetValueOrDefault() <= dateOnly ? 1 : 0) : 0) == 0)
        return false;
      dateOnly = value;
      nullable = end;
      return nullable.HasValue && dateOnly <= nullable.GetValueOrDefault();
    }

    /// <summary>
    /// For an overnight entry such as 22:00–02:00, a reference of 01:00 belongs to the show that
    /// began at 22:00 the previous day. A reference of 23:00 gives 22:00 on the same day.
    /// </summary>
    private static DateTime GetReferenceStart(ScheduleEntry e, DateTime reference)
    {
      try
      {
        // Returns MinValue early, because stepping back a day from it would throw. The catch also
        // maps any other underflow to MinValue.
        if (reference == DateTime.MinValue)
          return DateTime.MinValue;
        if (e.EndTime < e.StartTime)
        {
          if (reference.TimeOfDay <= e.EndTime.ToTimeSpan())
          {
            return reference.Date.AddDays(-1.0).Add(e.StartTime.ToTimeSpan());
          }
        }
        return reference.Date.Add(e.StartTime.ToTimeSpan());
      }
      catch (ArgumentOutOfRangeException)
      {
        return DateTime.MinValue;
      }
    }

    /// <summary>
    /// Mirrors GetReferenceStart. For 22:00–02:00, a reference of 23:00 ends at 02:00 the next day,
    /// while 01:00 ends at 02:00 on the same day.
    /// </summary>
    private static DateTime GetReferenceEnd(ScheduleEntry e, DateTime reference)
    {
      try
      {
        if (reference == DateTime.MaxValue)
          return DateTime.MaxValue;
        if (e.EndTime < e.StartTime)
        {
          if (reference.TimeOfDay > e.EndTime.ToTimeSpan())
          {
            return reference.Date.AddDays(1.0).Add(e.EndTime.ToTimeSpan());
          }
        }
        return reference.Date.Add(e.EndTime.ToTimeSpan());
      }
      catch (ArgumentOutOfRangeException)
      {
        return DateTime.MaxValue;
      }
    }

    /// <summary>
    /// Without an EndDate this returns the reference date, so callers comparing it against that
    /// date always pass. An overnight entry gets one extra day. Overflow from AddDays yields
    /// MaxValue.
    /// </summary>
    private static DateOnly GetReferenceEndDate(ScheduleEntry e, DateTime reference)
    {
      try
      {
        if (!e.EndDate.HasValue)
          return DateOnly.FromDateTime(reference);
        DateOnly endDate = e.EndDate.Value;
        if (endDate == DateOnly.MaxValue)
          return DateOnly.MaxValue;
        return e.EndTime < e.StartTime ? endDate.AddDays(1) : endDate;
      }
      catch (ArgumentOutOfRangeException)
      {
        return DateOnly.MaxValue;
      }
    }

    /// <summary>
    /// The checks run in order, so a start overlap is reported before an end overlap. For
    /// 19:00–21:00 against 20:00–22:00, 19:00 is not strictly inside 20:00–22:00, but 21:00 is,
    /// which gives END_TIME. Swapping the arguments gives START_TIME.
    /// </summary>
    internal static ScheduleConflict GetDayConflict(
      ScheduleEntry entry1,
      ScheduleEntry entry2)
    {
      // Identical times need their own check, because the strict TimeOnly Between would not match
      // equal bounds.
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
