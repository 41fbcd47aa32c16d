using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenriVel.DotNetShared.Shows;

/// <summary>
/// The week is kept as a linked list of events that covers it without gaps. WAIT events fill the
/// free time between FILESHOW events. It starts as one WAIT spanning 604800 seconds (7 × 24 ×
/// 3600).
/// </summary>
public class Schedule
{
	private readonly LinkedList<ShowEvent> eventList = new LinkedList<ShowEvent>();

	public bool Modified { get; set; }

	public LinkedListNode<ShowEvent> FirstNode => eventList.First;

	public LinkedListNode<ShowEvent> LastNode => eventList.Last;

	/// <summary>
	/// Only real shows are listed; WAIT fillers are left out.
	/// </summary>
	public IEnumerable<ShowEvent> ShowEventsByTime => eventList.Where((ShowEvent e) => e.EventType == EType.FILESHOW).OrderBy((ShowEvent e) => e.StartTime);

	public Schedule()
	{
		ResetEventList();
	}

	/// <summary>
	/// A missing or empty path gives an empty schedule rather than an error.
	/// </summary>
	public static Schedule Load(string filename)
	{
		if (string.IsNullOrEmpty(filename) || !File.Exists(filename))
		{
			return new Schedule();
		}
		string text = File.ReadAllText(filename);
		return FromText(text);
	}

	/// <summary>
	/// Blank items are skipped. An overlapping show makes AddShowEvent throw, so the whole load
	/// fails.
	/// </summary>
	public static Schedule FromText(string text)
	{
		Schedule schedule = new Schedule();
		foreach (string item in Serialize.ListFromText(text))
		{
			if (!string.IsNullOrEmpty(item))
			{
				ShowEvent show = new ShowEvent(item);
				schedule.AddShowEvent(show);
			}
		}
		return schedule;
	}

	public void AddShowEvent(ShowEvent show)
	{
		// Finds the event whose range contains the new show's start time.
		LinkedListNode<ShowEvent> linkedListNode = eventList.First;
		for (WeekTime startTime = show.StartTime; linkedListNode != null && !startTime.InRange(linkedListNode.Value.StartTime, linkedListNode.Value.EndTime); linkedListNode = linkedListNode.Next)
		{
		}
		// Only reached if no event contains the start. This can only happen if the list no longer
		// covers the whole week.
		if (linkedListNode == null || FirstNode == null || LastNode == null)
		{
			throw new InvalidOperationException("Invalid schedule - no events");
		}
		if (linkedListNode.Value.EventType != EType.WAIT)
		{
			throw new InvalidOperationException("Cannot add event -- event conflict");
		}
		Modified = true;
		// The show's end falls outside the WAIT it starts in, so it must wrap past the end of the
		// week. This is allowed only if it starts in the last WAIT and ends in the first WAIT. The
		// first WAIT is then trimmed to begin at the show's end, and is removed if that leaves it
		// empty.
		if (!show.EndTime.BetweenEquals(linkedListNode.Value.StartTime, linkedListNode.Value.EndTime))
		{
			if (!show.StartTime.BetweenEquals(LastNode.Value.StartTime, LastNode.Value.EndTime) || !show.EndTime.BetweenEquals(FirstNode.Value.StartTime, FirstNode.Value.EndTime) || FirstNode.Value.EventType != EType.WAIT || LastNode.Value.EventType != EType.WAIT)
			{
				throw new InvalidOperationException("Cannot add event -- event conflict");
			}
			FirstNode.Value.StartTime = new WeekTime(show.EndTime.TimeVal);
			LastNode.Value.EndTime = new WeekTime(show.EndTime.TimeVal);
			if (FirstNode.Value.StartTime.Equals(FirstNode.Value.EndTime))
			{
				eventList.Remove(FirstNode);
			}
		}
		// A single WAIT is left, and it may wrap around the week. If its start falls inside the
		// show, it is cut down to cover the time from the show's end to the show's start.
		if (FirstNode.Next == null)
		{
			if (FirstNode.Value.EventType != EType.WAIT)
			{
				throw new InvalidOperationException("Cannot add event -- event conflict");
			}
			if (FirstNode.Value.StartTime.BetweenEquals(show.StartTime, show.EndTime))
			{
				FirstNode.Value.StartTime = show.EndTime;
				FirstNode.Value.EndTime = show.StartTime;
				eventList.AddAfter(linkedListNode, show);
				return;
			}
			ShowEvent showEvent = new ShowEvent();
			showEvent.EventType = EType.WAIT;
			showEvent.StartTime = show.EndTime;
			showEvent.EndTime = linkedListNode.Value.EndTime;
			linkedListNode.Value.EndTime = show.StartTime;
			LinkedListNode<ShowEvent> node = eventList.AddAfter(linkedListNode, show);
			eventList.AddAfter(node, showEvent);
		}
		else if (linkedListNode.Value.StartTime.Equals(show.StartTime) && linkedListNode.Value.EndTime.Equals(show.EndTime))
		{
			eventList.AddAfter(linkedListNode, show);
			eventList.Remove(linkedListNode);
		}
		else if (linkedListNode.Value.StartTime.Equals(show.StartTime) && !linkedListNode.Value.EndTime.Equals(show.EndTime))
		{
			linkedListNode.Value.StartTime = show.EndTime;
			eventList.AddBefore(linkedListNode, show);
		}
		else if (!linkedListNode.Value.StartTime.Equals(show.StartTime) && linkedListNode.Value.EndTime.Equals(show.EndTime))
		{
			linkedListNode.Value.EndTime = show.StartTime;
			eventList.AddAfter(linkedListNode, show);
		}
		else
		{
			ShowEvent showEvent2 = new ShowEvent();
			showEvent2.EventType = EType.WAIT;
			showEvent2.StartTime = show.EndTime;
			showEvent2.EndTime = linkedListNode.Value.EndTime;
			linkedListNode.Value.EndTime = show.StartTime;
			LinkedListNode<ShowEvent> node2 = eventList.AddAfter(linkedListNode, show);
			eventList.AddAfter(node2, showEvent2);
		}
	}

	/// <summary>
	/// WAIT events are not saved. They are rebuilt by AddShowEvent when the schedule is loaded.
	/// </summary>
	public string ToText()
	{
		IEnumerable<ShowEvent> enumerable = eventList;
		List<string> list = new List<string>();
		foreach (ShowEvent item in enumerable)
		{
			if (item.EventType == EType.FILESHOW)
			{
				list.Add(item.ToText());
			}
		}
		return Serialize.ListToText(list);
	}

	private void ResetEventList()
	{
		eventList.Clear();
		ShowEvent showEvent = ShowEvent.CreateWaitEvent(new WeekTime(0), 604800);
		eventList.AddLast(showEvent);
	}
}
