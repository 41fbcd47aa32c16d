using System;
using System.Collections.Generic;
using System.Linq;

namespace ZenriVel.DotNetShared.Threading
{
	/// <summary>
	///  Manages the lifecycle of background tasks, raising different
	///  events during their addition and completion.
	/// </summary>
	public sealed class BackgroundTaskManager : IBackgroundTaskManager
	{
		/// <summary>
		/// Raised when a new background task is added to the manager.
		/// </summary>
		public event EventHandler<BackgroundTask> TaskAdded;

		/// <summary>
		/// Raised when a background task has finished executing.
		/// </summary>
		public event EventHandler<BackgroundTask> TaskCompleted;

		/// <summary>
		/// RunningTasks is a copy of this list, taken under the lock at each add and remove, so it
		/// can be enumerated while a task completes on another thread.
		/// </summary>
		private readonly List<BackgroundTask> runningTasks = new();
		/// <summary>
		/// This lock is taken for each add and each removal. Removal runs in a continuation once
		/// the work task ends, whether it completed, faulted or was cancelled. If the task has
		/// already finished, TaskCompleted can be raised before TaskAdded.
		/// </summary>
		private readonly object padLock = new();

		/// <summary>
		/// Initializes the class, including exposing a read-only copy
		/// of the list of background tasks for the UI to use.
		/// </summary>
		public BackgroundTaskManager() => RunningTasks = runningTasks.ToArray();

		/// <summary>
		/// Gets a list of background tasks which are currently executing.
		/// </summary>
		public IReadOnlyCollection<BackgroundTask> RunningTasks { get; private set; }

		/// <summary>
		/// Adds a background task to the manager, sets it to remove
		/// the task when it completes, and raises the 'TaskAdded' event.
		/// </summary>
		/// <param name="backgroundTask">Background task</param>
		public void Add(BackgroundTask backgroundTask)
		{
			// Thread-safe addition to the list of background tasks
			lock (this.padLock)
			{
				this.runningTasks.Add(backgroundTask);
				this.RunningTasks = this.runningTasks.ToArray();
			}

			// Once the task completes.
			backgroundTask.WorkTask.ContinueWith(_ =>
			{
				// Thread-safe removal from the list of background tasks.
				lock (this.padLock)
				{
					this.runningTasks.Remove(backgroundTask);
					this.RunningTasks = this.runningTasks.ToArray();
				}

				// Invoke any 'TaskCompleted' event subscribers.
				this.TaskCompleted?.Invoke(this, backgroundTask);
			});

			// Invoke any 'TaskAdded' event subscribers.
			this.TaskAdded?.Invoke(this, backgroundTask);
		}
	}
}
