/*
 * Records which two shows and schedule entries overlap and where, turning the raw overlap data
 * into TimeSpan times, DateOnly dates and a day list. Both sides can be the same show when two of
 * its own entries overlap.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.DotNetShared.Shows;

public sealed class ScheduleConflict
{
	public ShowInfo Show { get; }

	public ScheduleEntry ScheduleEntry { get; }

	public ShowInfo ConflictingShow { get; }

	public ScheduleEntry ConflictingScheduleEntry { get; }

	public TimeSpan StartTime { get; }

	public TimeSpan EndTime { get; }

	public DateOnly StartDate { get; }

	public DateOnly EndDate { get; }

	public List<DayOfWeek> DaysOfWeek { get; }

	public ScheduleConflict(ShowInfo show, ScheduleEntry scheduleEntry, ShowInfo conflictingShow, ScheduleEntry conflictingScheduleEntry, ScheduleOverlap overlap)
	{
		Show = show;
		ScheduleEntry = scheduleEntry;
		ConflictingShow = conflictingShow;
		ConflictingScheduleEntry = conflictingScheduleEntry;
		// A tick is 100 nanoseconds, so 36,000,000,000 ticks give one hour.
		StartTime = TimeSpan.FromTicks(overlap.TimeStartTicks);
		EndTime = TimeSpan.FromTicks(overlap.TimeEndTicks);
		StartDate = DateOnly.FromDayNumber(overlap.DayNumberStart);
		EndDate = DateOnly.FromDayNumber(overlap.DayNumberEnd);
		// Keeps the overlap's own list, not a copy.
		DaysOfWeek = overlap.OverlappingDaysOfWeek;
	}
}
