namespace ZenriVel.DotNetShared.Threading
{
	/// <summary>
	/// Helper class for debugging locks.
	/// </summary>
	public sealed class LockObject
	{
		public LockObject(string name)
		{
			Name = name;
		}
		public string Name { get; set;  }

		/// <summary>
		/// Returning Name lets a lock object show by name in the debugger and in log output.
		/// </summary>
		public override string ToString() => Name;
	}
}
