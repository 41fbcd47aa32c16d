/*
 * Keeps the show schedule in a JSON settings file and hands out ScheduledShow and OnDemandShow
 * objects newly built from the stored records. Calls that read or change the stored show list
 * after construction take settingsLock. Change events are raised after the lock is released and
 * carry the shows that were added, updated or removed. Paths are stored relative to the sequences
 * folder and resolved back to full paths when records become public objects. The seven day-of-week
 * flags of a stored entry map to and from a set of DayOfWeek values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenriVel.DotNetShared.Shows;

public sealed class LocalFileScheduleRepository : IScheduleRepository
{
	private const string LogSource = "Scheduler";

	private readonly Log log;

	private readonly JsonSettingsManager<Internal.ShowScheduleSettings> settingsFile;

	/// <summary>
	/// Guards settingsFile.Settings.Shows; readers finish their ToList inside the lock, so callers
	/// get their own list rather than enumerating the stored one.
	/// </summary>
	private readonly object settingsLock = new object();

	public event EventHandler<ScheduledShowChangeEventArgs> ShowsAdded;

	public event EventHandler<ScheduledShowChangeEventArgs> ShowsUpdated;

	public event EventHandler<ScheduledShowChangeEventArgs> ShowsRemoved;

	public LocalFileScheduleRepository(Log log, string scheduleFilepath)
	{
		this.log = log;
		// A null or empty path falls back to the manager's parameterless constructor and whatever
		// Filepath that gives.
		settingsFile = ((!string.IsNullOrEmpty(scheduleFilepath)) ? new JsonSettingsManager<Internal.ShowScheduleSettings>(scheduleFilepath) : new JsonSettingsManager<Internal.ShowScheduleSettings>());
		// When no schedule file exists on disk, the migrator is handed the settings manager before
		// entries are read below.
		if (!File.Exists(settingsFile.Filepath))
		{
			new WeekAndCalendarScheduleMigrator(log).Migrate(settingsFile);
		}
		HashSet<Guid> entryIds = new HashSet<Guid>();
		foreach (Internal.Show show in settingsFile.Settings.Shows)
		{
			foreach (Internal.ScheduleEntry scheduleEntry in show.ScheduleEntries)
			{
				// Entry ids must be unique across all shows. HashSet.Add returns false for an id
				// already seen, so the later entry gets a new Guid; for example, two entries
				// sharing one id keep it on the first and renumber the second.
				if (!entryIds.Add(scheduleEntry.Id))
				{
					scheduleEntry.Id = Guid.NewGuid();
				}
			}
		}
		this.log.LogInfo(LogSource, "Schedule loaded");
	}

	public IList<ScheduledShow> GetScheduledShows()
	{
		lock (settingsLock)
		{
			return settingsFile.Settings.Shows.Select(CreateScheduledShow).ToList();
		}
	}

	public IList<OnDemandShow> GetOnDemandShows()
	{
		lock (settingsLock)
		{
			return settingsFile.Settings.Shows.Select(CreateOnDemandShow).ToList();
		}
	}

	/// <summary>
	/// Returns the first overlap found, or null when the show is inactive or nothing overlaps;
	/// overlaps are judged from today's local date and the given location.
	/// </summary>
	public ScheduleConflict? CheckForScheduleConflicts(ScheduledShow newShow, ILatLon geoLocation)
	{
		if (!newShow.IsActive)
		{
			return null;
		}
		DateOnly currentDate = DateOnly.FromDateTime(DateTime.Now);
		// Within the new show, every pair of entries is compared.
		for (int j = 0; j < newShow.ScheduleEntries.Count; j++)
		{
			// Starting i at j + 1 checks each unordered pair once; for example, three entries give
			// the pairs (0,1), (0,2) and (1,2).
			for (int i = j + 1; i < newShow.ScheduleEntries.Count; i++)
			{
				ScheduleOverlap intraShowOverlap = newShow.ScheduleEntries[j].GetOverlap(newShow.ScheduleEntries[i], currentDate, geoLocation);
				if (intraShowOverlap != null)
				{
					return new ScheduleConflict(newShow.Show, newShow.ScheduleEntries[j], newShow.Show, newShow.ScheduleEntries[i], intraShowOverlap);
				}
			}
		}
		// Other active shows come from a locked snapshot. Excluding the same Id keeps the stored
		// copy of a show being edited from conflicting with itself.
		List<ScheduledShow> otherShows = (from s in GetScheduledShows()
			where s.Show.Id != newShow.Show.Id && s.IsActive
			select s).ToList();
		foreach (ScheduleEntry newEntry in newShow.ScheduleEntries)
		{
			foreach (ScheduledShow otherShow in otherShows)
			{
				foreach (ScheduleEntry otherEntry in otherShow.ScheduleEntries)
				{
					ScheduleOverlap overlap = newEntry.GetOverlap(otherEntry, currentDate, geoLocation);
					if (overlap != null)
					{
						return new ScheduleConflict(newShow.Show, newEntry, otherShow.Show, otherEntry, overlap);
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Matches on Show.Id. An existing record is overwritten field by field, otherwise a new record
	/// is appended; exactly one of the two lists gets the show, so the file is saved on every call.
	/// </summary>
	public void AddOrUpdateShow(ScheduledShow show)
	{
		List<ScheduledShow> addedShows = new List<ScheduledShow>();
		List<ScheduledShow> updatedShows = new List<ScheduledShow>();
		lock (settingsLock)
		{
			Internal.Show storedShow = settingsFile.Settings.Shows.FirstOrDefault(s => s.Id == show.Show.Id);
			if (storedShow != null)
			{
				storedShow.Name = show.Show.Name;
				// Stored relative to the sequences folder; CreateScheduledShow resolves it back
				// with ResolveFilePath.
				storedShow.Filepath = Global.RALLEREXPath.MakeRelative(show.Show.Filepath, PathIds.Sequences);
				storedShow.IsActive = show.IsActive;
				storedShow.LastModified = show.LastModified;
				storedShow.ScheduleEntries = show.ScheduleEntries.Select(CreateScheduledEntry).ToList();
				updatedShows.Add(show);
			}
			else
			{
				settingsFile.Settings.Shows.Add(new Internal.Show
				{
					Id = show.Show.Id,
					IsActive = show.IsActive,
					LastModified = show.LastModified,
					Name = show.Show.Name,
					Filepath = Global.RALLEREXPath.MakeRelative(show.Show.Filepath, PathIds.Sequences),
					ScheduleEntries = show.ScheduleEntries.Select(CreateScheduledEntry).ToList()
				});
				addedShows.Add(show);
			}
			if (updatedShows.Any() || addedShows.Any())
			{
				SaveSettings();
			}
		}
		// Events fire outside the lock, so handlers do not run while settingsLock is held.
		if (updatedShows.Any())
		{
			this.ShowsUpdated?.Invoke(this, new ScheduledShowChangeEventArgs(updatedShows));
		}
		if (addedShows.Any())
		{
			this.ShowsAdded?.Invoke(this, new ScheduledShowChangeEventArgs(addedShows));
		}
	}

	/// <summary>
	/// Ids with no stored show are skipped, so a repeated id removes its show only once. The file
	/// is saved and ShowsRemoved raised only when something was removed.
	/// </summary>
	public void RemoveShows(IEnumerable<Guid> showIds)
	{
		List<ScheduledShow> removedShows = new List<ScheduledShow>();
		lock (settingsLock)
		{
			foreach (Guid showId in showIds)
			{
				Internal.Show storedShow = settingsFile.Settings.Shows.FirstOrDefault(s => s.Id == showId);
				if (storedShow != null)
				{
					settingsFile.Settings.Shows.Remove(storedShow);
					// The event carries a ScheduledShow rebuilt from the removed record, since
					// that record has left the list.
					removedShows.Add(CreateScheduledShow(storedShow));
				}
			}
			if (removedShows.Any())
			{
				SaveSettings();
			}
		}
		if (removedShows.Any())
		{
			this.ShowsRemoved?.Invoke(this, new ScheduledShowChangeEventArgs(removedShows));
		}
	}

	/// <summary>
	/// Save failures are logged and swallowed, so the in-memory change stays and callers go on to
	/// raise their events.
	/// </summary>
	private void SaveSettings()
	{
		try
		{
			settingsFile.Save();
		}
		catch (Exception ex)
		{
			log.LogError(LogSource, "Show schedule settings could not be saved.", ex);
		}
	}

	private static ScheduledShow CreateScheduledShow(Internal.Show showData)
	{
		return new ScheduledShow(new ShowInfo(showData.Id, showData.Name, Global.RALLEREXPath.ResolveFilePath(showData.Filepath, PathIds.Sequences)), showData.IsActive, showData.LastModified, showData.ScheduleEntries.Select(CreateScheduledEntry).ToList());
	}

	private static OnDemandShow CreateOnDemandShow(Internal.Show showData)
	{
		return new OnDemandShow(new ShowInfo(showData.Id, showData.Name, Global.RALLEREXPath.ResolveFilePath(showData.Filepath, PathIds.Sequences)), new OnDemandShowOptions(showData.LastOnDemandOptions.StartTime, showData.LastOnDemandOptions.EndTime));
	}

	/// <summary>
	/// Dates become local-midnight DateTime values, and the seven day flags are each true when the
	/// set contains that day; the reverse conversion and GetDaysOfWeek undo both.
	/// </summary>
	private static Internal.ScheduleEntry CreateScheduledEntry(ScheduleEntry entry)
	{
		return new Internal.ScheduleEntry
		{
			Id = entry.Id,
			StartDate = entry.StartDate.ToDateTime(TimeOnly.MinValue, DateTimeKind.Local),
			EndDate = entry.EndDate.ToDateTime(TimeOnly.MinValue, DateTimeKind.Local),
			StartTimeType = entry.StartTimeType,
			StartTimeOffset = entry.StartTimeOffset,
			StartTime = entry.StartTime.ToTimeSpan(),
			EndTimeType = entry.EndTimeType,
			EndTimeOffset = entry.EndTimeOffset,
			EndTime = entry.EndTime.ToTimeSpan(),
			Sunday = entry.DaysOfWeek.Contains(DayOfWeek.Sunday),
			Monday = entry.DaysOfWeek.Contains(DayOfWeek.Monday),
			Tuesday = entry.DaysOfWeek.Contains(DayOfWeek.Tuesday),
			Wednesday = entry.DaysOfWeek.Contains(DayOfWeek.Wednesday),
			Thursday = entry.DaysOfWeek.Contains(DayOfWeek.Thursday),
			Friday = entry.DaysOfWeek.Contains(DayOfWeek.Friday),
			Saturday = entry.DaysOfWeek.Contains(DayOfWeek.Saturday)
		};
	}

	private static ScheduleEntry CreateScheduledEntry(Internal.ScheduleEntry entry)
	{
		DateOnly? startDate;
		// Missing dates stay null instead of being converted.
		if (!entry.StartDate.HasValue)
		{
			startDate = null;
		}
		else
		{
			startDate = DateOnly.FromDateTime(entry.StartDate.Value);
		}
		DateOnly? endDate;
		if (!entry.EndDate.HasValue)
		{
			endDate = null;
		}
		else
		{
			endDate = DateOnly.FromDateTime(entry.EndDate.Value);
		}
		// TimeOnly.FromTimeSpan rejects values of 24 hours or more, so a stored end time of
		// 1.00:00:00 becomes TimeOnly.MaxValue (23:59:59.9999999); shorter values convert as they
		// are. The start time is converted without this guard.
		return new ScheduleEntry(entry.Id, startDate, endDate, entry.StartTimeType, entry.StartTimeOffset, TimeOnly.FromTimeSpan(entry.StartTime), entry.EndTimeType, entry.EndTimeOffset, (entry.EndTime.TotalDays < 1.0) ? TimeOnly.FromTimeSpan(entry.EndTime) : TimeOnly.MaxValue, GetDaysOfWeek(entry));
	}

	/// <summary>
	/// Builds a new set from the seven stored flags; with no flag set, the set is empty.
	/// </summary>
	private static HashSet<DayOfWeek> GetDaysOfWeek(Internal.ScheduleEntry entry)
	{
		HashSet<DayOfWeek> daysOfWeek = new HashSet<DayOfWeek>();
		if (entry.Sunday)
		{
			daysOfWeek.Add(DayOfWeek.Sunday);
		}
		if (entry.Monday)
		{
			daysOfWeek.Add(DayOfWeek.Monday);
		}
		if (entry.Tuesday)
		{
			daysOfWeek.Add(DayOfWeek.Tuesday);
		}
		if (entry.Wednesday)
		{
			daysOfWeek.Add(DayOfWeek.Wednesday);
		}
		if (entry.Thursday)
		{
			daysOfWeek.Add(DayOfWeek.Thursday);
		}
		if (entry.Friday)
		{
			daysOfWeek.Add(DayOfWeek.Friday);
		}
		if (entry.Saturday)
		{
			daysOfWeek.Add(DayOfWeek.Saturday);
		}
		return daysOfWeek;
	}
}
