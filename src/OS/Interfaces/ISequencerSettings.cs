/*
 * Reads and replaces the recent sequence list and signals changes through an event; it also
 * declares Dispose.
 */
namespace ZenriVel.DotNetShared.OS.Interfaces;

public interface ISequencerSettings
{
    IEnumerable<string?> GetRecentSequences();
    void SetRecentSequences(ICollection<string?> recentSequences);
    event EventHandler<RecentSequencesChangedEventArgs> RecentSequencesChanged;
    void Dispose();
}
