/*
 * Holds a week of show events as a linked list, starting as a single WAIT event from WeekTime(0)
 * spanning TimeConstants.SecondsOneWeek. AddShowEvent puts an event into the WAIT event that
 * contains its start, trimming or splitting that wait. A show whose end falls outside that wait is
 * allowed only when it starts in the last event and ends in the first. ToText writes only FILESHOW
 * events, and FromText rebuilds the waits by adding each show to a fresh schedule.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ZenriVel.DotNetShared.Shows;

public class Schedule
{
	private readonly LinkedList<ShowEvent> eventList = new LinkedList<ShowEvent>();

	public bool Modified { get; set; }

	public LinkedListNode<ShowEvent> FirstNode => eventList.First;

	public LinkedListNode<ShowEvent> LastNode => eventList.Last;

	/// <summary>
	/// Only FILESHOW events, ordered by start time; the WAIT gaps are left out.
	/// </summary>
	public IEnumerable<ShowEvent> ShowEventsByTime => eventList.Where(e => e.EventType == EType.FILESHOW).OrderBy(e => e.StartTime);

	public Schedule()
	{
		ResetEventList();
	}

	/// <summary>
	/// A null, empty or missing file gives an empty schedule rather than an error.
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
	/// Empty items are skipped. Each show goes through AddShowEvent, so a conflict in the text
	/// throws InvalidOperationException.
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
		// The empty for loop walks from the first node until InRange accepts the show's start,
		// leaving containingNode on that event or null.
		LinkedListNode<ShowEvent> containingNode = eventList.First;
		for (WeekTime startTime = show.StartTime; containingNode != null && !startTime.InRange(containingNode.Value.StartTime, containingNode.Value.EndTime); containingNode = containingNode.Next)
		{
		}
		if (containingNode == null || FirstNode == null || LastNode == null)
		{
			throw new InvalidOperationException("Invalid schedule - no events");
		}
		if (containingNode.Value.EventType != EType.WAIT)
		{
			throw new InvalidOperationException("Cannot add event -- event conflict");
		}
		// Set once the start slot is found to be a WAIT; later conflict checks can still throw
		// after this.
		Modified = true;
		// When the end misses the containing wait, the first and last events must both be waits
		// holding the show's end and start. The first wait then starts at the show's end and is
		// removed if that leaves it empty.
		if (!show.EndTime.BetweenEquals(containingNode.Value.StartTime, containingNode.Value.EndTime))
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
		// A single remaining node is a wait covering the list. If its start lies within the show,
		// it is turned around to run from the show's end to its start; otherwise it is split into
		// wait, show and a new trailing wait.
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
				eventList.AddAfter(containingNode, show);
				return;
			}
			ShowEvent trailingWait = new ShowEvent();
			trailingWait.EventType = EType.WAIT;
			trailingWait.StartTime = show.EndTime;
			trailingWait.EndTime = containingNode.Value.EndTime;
			containingNode.Value.EndTime = show.StartTime;
			LinkedListNode<ShowEvent> showNode = eventList.AddAfter(containingNode, show);
			eventList.AddAfter(showNode, trailingWait);
		}
		else if (containingNode.Value.StartTime.Equals(show.StartTime) && containingNode.Value.EndTime.Equals(show.EndTime))
		{
			// Exact fit: the show takes the wait's place.
			eventList.AddAfter(containingNode, show);
			eventList.Remove(containingNode);
		}
		else if (containingNode.Value.StartTime.Equals(show.StartTime) && !containingNode.Value.EndTime.Equals(show.EndTime))
		{
			// Shared start: the wait now begins where the show ends, and the show goes in front of
			// it.
			containingNode.Value.StartTime = show.EndTime;
			eventList.AddBefore(containingNode, show);
		}
		else if (!containingNode.Value.StartTime.Equals(show.StartTime) && containingNode.Value.EndTime.Equals(show.EndTime))
		{
			// Shared end: the wait is cut to end at the show's start, and the show follows it.
			containingNode.Value.EndTime = show.StartTime;
			eventList.AddAfter(containingNode, show);
		}
		else
		{
			// The show lies inside the wait: a wait from 0 to 1000 and a show from 100 to 200
			// become a wait from 0 to 100, the show, and a new wait from 200 to 1000.
			ShowEvent trailingWait = new ShowEvent();
			trailingWait.EventType = EType.WAIT;
			trailingWait.StartTime = show.EndTime;
			trailingWait.EndTime = containingNode.Value.EndTime;
			containingNode.Value.EndTime = show.StartTime;
			LinkedListNode<ShowEvent> showNode = eventList.AddAfter(containingNode, show);
			eventList.AddAfter(showNode, trailingWait);
		}
	}

	public string ToText()
	{
		List<string> showTexts = new List<string>();
		foreach (ShowEvent showEvent in eventList)
		{
			if (showEvent.EventType == EType.FILESHOW)
			{
				showTexts.Add(showEvent.ToText());
			}
		}
		return Serialize.ListToText(showTexts);
	}

	private void ResetEventList()
	{
		eventList.Clear();
		ShowEvent showEvent = ShowEvent.CreateWaitEvent(new WeekTime(0), TimeConstants.SecondsOneWeek);
		eventList.AddLast(showEvent);
	}
}
