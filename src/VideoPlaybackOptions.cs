namespace ZenriVel.DotNetShared;

public enum VideoPlaybackOptions
{
    /// <summary>
    /// Lowercase names; they may be saved as text, so renaming them changes stored data.
    /// </summary>
    audio, //audio only
    window, //play in video winow sequence sequencer
    full //fullscreen when possible
}
