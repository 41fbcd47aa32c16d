/*
 * Declares a manager that takes background tasks through Add, exposes the running ones read-only,
 * and raises events when a task is added or completes.
 */
using System;
using System.Collections.Generic;

namespace ZenriVel.DotNetShared.Threading
{
	public interface IBackgroundTaskManager
	{
		IReadOnlyCollection<BackgroundTask> RunningTasks { get; }
		void Add( BackgroundTask backgroundTask );
		event EventHandler<BackgroundTask>? TaskAdded;
		event EventHandler<BackgroundTask>? TaskCompleted;
	}
}
