using System;
using System.Threading.Tasks;

namespace ZenriVel.DotNetShared.Threading
{
	/// <summary>
	/// Abstracts the user-interface thread so shared code can marshal work without depending on a
	/// specific UI framework.
	/// </summary>
	public interface IUIDispatcher
	{
		/// <summary>
		/// Verifies that the current thread is the dispatcher thread (UI thread).
		/// </summary>
		/// <returns>
		/// True if the current thread is the dispatcher thread; otherwise, false.
		/// </returns>
		bool CheckAccess();

		/// <summary>
		/// Queues an action to be executed asynchronously on the UI thread.
		/// In headless scenarios, this should execute on a background thread.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="priority">The priority of the action.</param>
		void QueueAction(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal);

		/// <summary>
		/// Executes an action synchronously on the UI thread and waits for completion.
		/// Should only be used when the operation MUST complete before returning from the method.
		/// In headless scenarios, this may execute the action immediately or inline.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="priority">The priority of the action.</param>
		void SendAction(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal);

		/// <summary>
		/// Queues an action to be executed asynchronously on the UI thread.
		/// Returns a Task that completes when the action finishes executing.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="priority">The priority of the action.</param>
		/// <returns>A task that represents the operation.</returns>
		Task QueueActionAsync(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal);

		/// <summary>
		/// Queues an action to be executed asynchronously on the UI thread.
		/// Returns a Task that completes when the action finishes executing.
		/// </summary>
		/// <param name="action">The action to execute.</param>
		/// <param name="priority">The priority of the action.</param>
		/// <returns>A task that represents the operation.</returns>
		Task QueueActionAsync(Func<Task> action, UIDispatcherPriority priority = UIDispatcherPriority.Normal);
	}
}
