using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ZenriVel.DotNetShared.Threading
{
	/// <summary>
	///  Provides a task scheduler that ensures a maximum concurrency level is
	///  maintained constantly.
	/// </summary>
	public sealed class LimitedConcurrencyTaskScheduler : TaskScheduler, IDisposable
	{
		/// <summary>
		/// This lock serializes AddThreads so that maxConcurrencyLevel and the thread list change
		/// together.
		/// </summary>
		private readonly object padLock = new();
		private readonly List<Thread> threads = new();
		/// <summary>
		/// All worker threads share this one queue, and each queued task is taken by exactly one
		/// worker.
		/// </summary>
		private readonly BlockingCollection<Task> tasks = new();
		private int maxConcurrencyLevel;
		private bool disposed;

		/// <summary>
		/// Initializes the <see cref="LimitedConcurrencyTaskScheduler"/>
		/// </summary>
		/// <param name="initialConcurrencyLevel">The conncurrency level to use initially</param>
		/// <exception cref="ArgumentOutOfRangeException">
		///		Throws exception if passed an invalid concurrency level.
		/// </exception>
		public LimitedConcurrencyTaskScheduler(int initialConcurrencyLevel)
		{
			// Zero or a negative level is rejected here, whereas AddThreads ignores such counts
			// without an error.
			if (initialConcurrencyLevel < 1)
				throw new ArgumentOutOfRangeException(nameof(initialConcurrencyLevel));

			// The level starts at zero, so after this call MaximumConcurrencyLevel equals the
			// number of worker threads.
			this.AddThreads(initialConcurrencyLevel);
		}

		/// <summary>
		/// Gets the current 'maximum concurrency level'.
		/// </summary>
		public override int MaximumConcurrencyLevel => this.maxConcurrencyLevel;

		/// <summary>
		/// Adds new threads to the pool of available threads to schedule tasks
		/// on, and increases the 'maximum concurrency level' by the same amount.
		/// </summary>
		/// <param name="additionalThreadCount">Number of threads to add</param>
		public void AddThreads(int additionalThreadCount)
		{
			// If we're adding any threads.
			if (additionalThreadCount > 0)
			{
				// Thread-safe addition of threads.
				lock (this.padLock)
				{
					// The level only grows. For example, starting with 4 and calling AddThreads(2)
					// gives 6 threads and a level of 6.
					this.maxConcurrencyLevel += additionalThreadCount;
					// CreateNewThreads is lazy, so AddRange is what creates and starts the
					// threads, and it does so while the lock is held.
					this.threads.AddRange(this.CreateNewThreads(additionalThreadCount));
				}
			}
		}

		/// <summary>
		///  Disposes of the object, including completing the adding of tasks to
		///  the queue, joining all the threads in the thread pool, and then
		///  disposing of the tasks remaining in the queue.
		/// </summary>
		public void Dispose()
		{
			// If we're not already disposed.
			if (!this.disposed)
			{
				// Mark this object as disposed.
				this.disposed = true;

				// Complete the adding of tasks to the blocking collection.
				this.tasks.CompleteAdding();

				// Join each thread, allowing it to complete its work.
				foreach (var thread in this.threads)
					thread.Join();

				// Finally, dispose of the blocking collection.
				this.tasks.Dispose();
			}
		}

		/// <summary>
		///  Adds the specified task to the underlying blocking collection.
		/// </summary>
		/// <param name="task">Task to, queue</param>
		protected override void QueueTask(Task task) => this.tasks.Add(task);

		/// <summary>
		///  Gets the tasks currently held in the underlying blocking collection.
		/// </summary>
		/// <returns>Enumerable list of scheduled tasks</returns>
		protected override IEnumerable<Task> GetScheduledTasks() => this.tasks.ToArray();

		/// <summary>
		///  Attempts to execute the specified task on the calling thread, when that is one of
		///  this scheduler's threads, so a caller waiting on a task never adds one more running task.
		/// </summary>
		/// <param name="task">Task to execute</param>
		/// <param name="taskWasPreviouslyQueued">
		///  Whether the task has already been queued or not.
		/// </param>
		/// <returns>Whether the task was executed</returns>
		protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
			=> this.threads.Contains(Thread.CurrentThread) && this.TryExecuteTask(task);

		/// <summary>
		/// Creates x number of new <see cref="Thread"/> instances, 
		/// </summary>
		/// <param name="numberOfThreads">Number of threads required</param>
		/// <returns>The new threads</returns>
		private IEnumerable<Thread> CreateNewThreads(int numberOfThreads)
			=> Enumerable.Range(0, numberOfThreads).Select(i => this.CreateNewThread());

		/// <summary>
		///  Creates a new <see cref="Thread"/> instance, setting normal priority,
		///  sets to run in the background, and then starts it off.
		/// </summary>
		/// <returns>New thread instance</returns>
		private Thread CreateNewThread()
		{
			// Each worker blocks until a task arrives. It leaves the loop only after
			// CompleteAdding is called and the queue is drained, so Dispose's Join waits for every
			// queued task to run.
			var t = new Thread(() =>
			{
				// Wait for a new task to come along then execute it.
				foreach (var task in this.tasks.GetConsumingEnumerable())
					this.TryExecuteTask(task);
			})
			{
				// Background threads do not keep the process alive if Dispose is never called.
				IsBackground = true,
				Priority = ThreadPriority.Normal,
			};

			// Start it off.
			t.Start();
			return t;
		}
	}
}
