/*
 * Contract for a media player that opens a file, plays, pauses, resumes and stops it, and reports
 * through events for sync, failure, opening and end. Play comes in both a blocking and a Task
 * form, each taking MediaPlayArgs and returning a MediaPlayResult, while stop, pause and resume
 * are async only.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenriVel.DotNetShared;

public interface IRallerexMediaPlayer
{
    event EventHandler<MediaSyncEventArgs>? SyncMediaPlayer;
    event EventHandler<MediaFailedEventArgs>? MediaFailed;
    event EventHandler<MediaOpenedEventArgs>? MediaOpened;
    event EventHandler<MediaEndedEventArgs>? MediaEnded;

    bool IsWindowVisible { get; set; }

    TimeSpan PlayerTime { get; }
    /// <summary>
    /// Length is nullable, so it may be unknown, while PlayerTime always has a value.
    /// </summary>
    TimeSpan? Length { get; }

    string? MediaFilepath { get; }
    bool HasMediaFile { get; }
    bool IsMediaOpened { get; }
    bool IsMuted { get; set; }
    int Volume { get; set; }

    RallerexMediaState MediaState { get; }

    bool IsMediaPlayerPresent { get; }

    void SetFullScreen(bool fullscreen);
    void OpenMediaFile(string mediaFilepath);
    void CheckMediaFile();
    Task<MediaPlayResult> PlayAsync(MediaPlayArgs args);
    MediaPlayResult Play(MediaPlayArgs args);
    Task StopAsync();

    Task PauseAsync();
    Task ResumeAsync();

}

/// <summary>
/// Stop is member 0, so a default RallerexMediaState means stopped.
/// </summary>
public enum RallerexMediaState
{
    Stop, Play, Pause
}
