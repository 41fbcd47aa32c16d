using System;
using System.Threading.Tasks;

namespace ZenriVel.DotNetShared.Threading
{
	/// <summary>
	///  A do-little <see cref="IUIDispatcher"/> that simply executes code directly;
	///  useful for headless testing where no actual user interface is in play.
	/// </summary>
	public sealed class NullDispatcher : IUIDispatcher
	{
		/// <inheritdoc/>
		public void QueueAction(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
			=> action();

		/// <inheritdoc/>
		public void SendAction(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
			=> action();

		/// <inheritdoc/>
		public Task QueueActionAsync(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
			=> Task.Run(action);

		/// <inheritdoc/>
		public Task QueueActionAsync(Func<Task> action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
			=> Task.Run(action);

		/// <inheritdoc/>
		public bool CheckAccess() => true;
	}
}
