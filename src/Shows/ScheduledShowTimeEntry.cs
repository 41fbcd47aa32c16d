/*
 * Groups a scheduled show, a schedule entry and a reference start and end DateTime; the
 * constructor only stores the four values, which are init-only afterwards.
 */
using System;

namespace ZenriVel.DotNetShared.Shows
{
	public class ScheduledShowTimeEntry
	{
		public ScheduledShow ScheduledShow { get; init; }

		public ScheduleEntry ScheduleEntry { get; init; }

		public DateTime ReferenceStart { get; init; }

		public DateTime ReferenceEnd { get; init; }

		public ScheduledShowTimeEntry(ScheduledShow scheduledShow, ScheduleEntry scheduleEntry, DateTime referenceStart, DateTime referenceEnd)
		{
			ScheduledShow = scheduledShow;
			ScheduleEntry = scheduleEntry;
			ReferenceStart = referenceStart;
			ReferenceEnd = referenceEnd;
		}
	}
}
