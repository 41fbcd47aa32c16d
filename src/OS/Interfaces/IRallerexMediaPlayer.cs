namespace ZenriVel.DotNetShared.OS.Interfaces;

/// <summary>
///     Basically a default System.Media.MediaPlayer.MediaPlayer
/// </summary>
public interface IRallerexMediaPlayer
{
    /// <summary>
    /// Raised to keep a listener in step with the media time.
    /// </summary>
    event EventHandler<MediaSyncEventArgs> SyncMediaPlayer;
    event EventHandler<MediaFailedEventArgs> MediaFailed;
    event EventHandler<MediaOpenedEventArgs> MediaOpened;
    event EventHandler<MediaEndedEventArgs> MediaEnded;

    /// <summary>
    ///     Used on Windows 
    /// </summary>
    bool IsWindowVisible { get; set; }

    TimeSpan PlayerTime { get; }
    /// <summary>
    /// Null until the media length is known.
    /// </summary>
    TimeSpan? Length { get; }
    string MediaFilepath { get; }
    bool HasMediaFile { get; }
    bool IsMediaOpened { get; }
    RallerexMediaState MediaState { get; }
    bool IsMediaPlayerPresent { get; }

    bool IsMuted { get; set; }

    /// <summary>
    ///     Volume from 0 to 255
    /// </summary>
    int Volume { get; set; }

    /// <summary>
    /// Applies only to video playback.
    /// </summary>
    void SetFullScreen(bool fullscreen);

    void OpenMediaFile(string mediaFilepath);

    /// <summary>
    ///     Play something
    /// </summary>
    /// <param name="args">Args</param>
    /// <returns>When play is complete</returns>
    Task<MediaPlayResult> PlayAsync(MediaPlayArgs args);

    /// <summary>
    ///     Play something
    /// </summary>
    /// <param name="args">Args</param>
    MediaPlayResult Play(MediaPlayArgs args);

    /// <summary>
    ///     Stops play
    /// </summary>
    Task StopAsync();


    /// <summary>
    ///     Pauses
    /// </summary>
    Task PauseAsync();

    /// <summary>
    ///     Resume after pause
    /// </summary>
    Task ResumeAsync();

    /// <summary>
    /// Releases the player when the program closes.
    /// </summary>
    void ProgramClose();
}
