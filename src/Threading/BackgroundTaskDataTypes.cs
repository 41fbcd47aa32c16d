using System;
using System.Threading;
using System.Threading.Tasks;

namespace ZenriVel.DotNetShared.Threading
{
	/// <summary>Information about a background process, including a progress indicator</summary>
	/// <param name="PercentComplete">Decimal indicating percentage complete - 0.0 to 1.0</param>
	/// <param name="Description">
	///		Description of the progress being made.  Should be reasonable length for showing on the
	///		status bar in the UI.
	/// </param>
	public sealed record BackgroundTaskProgress(double PercentComplete, string Description)
	{
	}

	/// <summary>Information about a backround process running in the background</summary>
	/// <param name="Title">Title shown in the tooltip when hovered over in the status bar</param>
	/// <param name="Description">Description shown when hovered over in the status bar</param>
	/// <param name="WorkTask">Task that's doing the work</param>
	/// <param name="TaskProgress">Progress messages from the task shown in the status bar and the window title bar</param>
	/// <param name="CancellationTokenSource">Source for cancelling the work being done by WorkTask</param>
	public sealed record BackgroundTask(
		string Title,
		string Description,
		Task WorkTask,
		Progress<BackgroundTaskProgress> TaskProgress,
		CancellationTokenSource CancellationTokenSource)
	{
	}
}
