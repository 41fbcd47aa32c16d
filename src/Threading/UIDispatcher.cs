using System;
using System.Text;
using System.Threading.Tasks;

namespace ZenriVel.DotNetShared.Threading
{
	/// <summary>
	/// Provides access to the UI message loop and the infrastructure for executing
	/// actions that may interact with UI elements periodically triggered by it.
	/// </summary>
	public static class UIDispatcher
	{
		/// <summary>
		/// Gets the <see cref="IUIDispatcher"/> instance associated with this app.
		/// </summary>
		public static IUIDispatcher Dispatcher { get; private set; }

		/// <summary>
		/// Queues the specified <see cref="Action"/> to be executed during the UI message loop.
		/// </summary>
		/// <param name="action"><see cref="Action"/> to be executed.</param>
		/// <param name="priority">Optional priority at which to execute the action.</param>
		/// <exception cref="InvalidOperationException">
		/// Throws exception if the 'Dispatcher' instance hasn't been initialized.
		/// </exception>
		public static void QueueAction(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
			=> VerifiedDispatcher.QueueAction(action, priority);

		/// <summary>
		/// Immediately executes the specified action if on the UI message loop, otherwise blocks and executes.
		/// </summary>
		/// <param name="action"><see cref="Action"/> to be executed.</param>
		/// <param name="priority">Optional priority at which to execute the action.</param>
		/// <exception cref="InvalidOperationException">
		/// Throws exception if the 'Dispatcher' instance hasn't been initialized.
		/// </exception>
		public static void SendAction(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
			=> VerifiedDispatcher.SendAction(action, priority);

		/// <summary>
		/// Same as <see cref="QueueAction"/>, but returns an awaitable <see cref="Task"/> that
		/// completes once the action has completed.
		/// </summary>
		/// <param name="action"><see cref="Action"/> to be executed.</param>
		/// <param name="priority">Optional priority at which to execute the action.</param>
		/// <returns><see cref="Task"/> object allowing continuation on action completion.</returns>
		/// <exception cref="InvalidOperationException">
		/// Throws exception if the 'Dispatcher' instance hasn't been initialized.
		/// </exception>
		public static Task QueueActionAsync(Action action, UIDispatcherPriority priority = UIDispatcherPriority.Normal)
			=> VerifiedDispatcher.QueueActionAsync(action, priority);

		/// <summary>
		/// Initializes the <see cref="UIDispatcher"/> object with the specified <see cref="IUIDispatcher"/>
		/// instance - this is the platform-specific implementation that will be used.
		/// </summary>
		/// <param name="uiDispatcher"><see cref="IUIDispatcher"/> object to use to handle dispatching.</param>
		/// <remarks>
		/// Call this in the App constructor of GUI-based apps.  Do not call it in constructors of console-based
		/// apps, as (in that case) no <see cref="IUIDispatcher"/> object will be available.
		/// </remarks>
		public static void Initialize(IUIDispatcher uiDispatcher)
		{
			// Guard against more than one call per app execution.
			if (Dispatcher is not null)
				return;

			// Save the given dispatcher globally in this class.
			Dispatcher = uiDispatcher;
		}

		/// <summary>
		///  Clears out the <see cref="IUIDispatcher"/> reference for unit tests that call
		///  <see cref="Initialize"/>; it makes sure only one call per app would happen.
		/// </summary>
		public static void Reset() => Dispatcher = null;

		/// <summary>
		/// Verifies that we've initialized the object and have an instance to use,
		/// and provides a better exception than a null ref exception if we haven't,
		/// and we get called anyway.
		/// </summary>
		/// <exception cref="InvalidOperationException">
		/// Throws exception if the 'Dispatcher' instance hasn't been initialized.
		/// </exception>
		private static IUIDispatcher VerifiedDispatcher => VerifyDispatcher();

		/// <summary>
		/// Every public call goes through this check. Using QueueAction, SendAction or
		/// QueueActionAsync before Initialize throws InvalidOperationException with guidance,
		/// instead of a NullReferenceException. Console apps that never call Initialize must not
		/// use these methods.
		/// </summary>
		private static IUIDispatcher VerifyDispatcher()
		{
			// The property is read once into a local so that a Reset between the check and the
			// return cannot hand back null.
			var dispatcher = Dispatcher;
			if (dispatcher is null)
			{
				// The message has two lines: what is wrong, then what to call to fix it.
				var exceptionMessageBuilder = new StringBuilder("The Dispatcher is not initialized.");
				exceptionMessageBuilder.AppendLine();
				exceptionMessageBuilder.Append("Call UIDispatcher.Initialize() in the static App constructor.");
				throw new InvalidOperationException(exceptionMessageBuilder.ToString());
			}
			// This is the instance given to the first Initialize since start or since the last
			// Reset, because later Initialize calls are ignored.
			return dispatcher;
		}
	}
}
