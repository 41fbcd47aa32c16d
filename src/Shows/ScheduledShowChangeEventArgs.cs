/*
 * Carries the shows that changed to handlers of a change event, exposing the sequence given to the
 * constructor without copying it.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.DotNetShared.Shows
{
	/// <summary>
	/// Container for users of ScheduledShows
	/// </summary>
	public sealed class ScheduledShowChangeEventArgs : EventArgs
    {
		public ScheduledShowChangeEventArgs(IEnumerable<ScheduledShow> changedShows)
			=> this.ChangedShows = changedShows;

		public IEnumerable<ScheduledShow> ChangedShows { get; }
	}
}
