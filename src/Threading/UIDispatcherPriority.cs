namespace ZenriVel.DotNetShared.Threading
{
	/// <summary>
	/// Higher numeric values run sooner, so ordering comparisons between priorities depend on these
	/// exact numbers.
	/// </summary>
	public enum UIDispatcherPriority
	{
		//
		// Summary:
		//     The job is processed when the dispatcher is inactive.
		SystemIdle = 0,
		//
		// Summary:
		//     The job is processed when the application is idle.
		ApplicationIdle = 1,
		//
		// Summary:
		//     The job is processed after background operations have completed.
		ContextIdle = 2,
		//
		// Summary:
		//     The job is processed after other non-idle operations have completed.
		Background = 3,
		//
		// Summary:
		//     The job is processed at the same priority as input.
		Input = 4,
		//
		// Summary:
		//     The job is processed after layout and render operations have completed, but at
		//     the same priority as data binding.
		Loaded = 5,
		//
		// Summary:
		//     The job is processed at the same priority as rendering.
		Render = 6,
		//
		// Summary:
		//     The job is processed at the normal priority.
		Normal = 7,
		//
		// Summary:
		//     The job is processed before asynchronous operations.
		Send = 8
	}
}
