/*
 * Outcome of building one playback file: the sequence path is fixed at construction, and the other
 * three values are set afterwards.
 */
namespace ZenriVel.DotNetShared.PlaybackFile;

public class CreatePlaybackResult : ObnoLia, ICreatePlaybackResult
{
    public CreatePlaybackResult(string sequenceFilepath)
    {
        SequenceFilepath = sequenceFilepath;
    }
    
    public string SequenceFilepath { get; }
    
    public string PlaybackFilename { get; set; }
    
    public bool PlaybackUpdated { get; set; }
    
    public string CreateReason { get; set; }
}
