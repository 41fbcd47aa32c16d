namespace ZenriVel.DotNetShared.OS.Interfaces;

/// <summary>
///     High resolution timer
/// </summary>
public interface IHighResTimer
{
    /// <summary>
    /// Raised each Interval while the timer is enabled.
    /// </summary>
    event EventHandler Elapsed;

    bool Enabled { get; }

    /// <summary>
    /// Time between Elapsed events, in milliseconds.
    /// </summary>
    int Interval { get; set; }

    void Start();

    void Stop();
}
