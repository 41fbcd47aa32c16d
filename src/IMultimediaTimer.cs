/*
 * Timer contract with a settable Interval, Start and Stop calls, an Enabled state and an Elapsed
 * event.
 */
namespace ZenriVel.DotNetShared;

public interface IMultimediaTimer
{
    event EventHandler? Elapsed;

    bool Enabled { get; }
    int Interval { get; set; }

    void Start();

    void Stop();
}
