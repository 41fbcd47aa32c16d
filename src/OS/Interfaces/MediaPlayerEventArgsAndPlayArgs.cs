/*
 * Event argument types that a media player passes with its sync, failure, opened and ended events,
 * plus the input and result types of a play request. Every event carries the base snapshot of
 * media state, open flag, position, length and file path. Only the failure event adds mute,
 * volume, window state and the exception. All snapshot values are init-only, so a handler cannot
 * change them after the object is created.
 */
using System.Numerics;
using System;

namespace ZenriVel.DotNetShared.OS.Interfaces;

public abstract class MediaPlayerEventArgs : EventArgs
{
    protected MediaPlayerEventArgs(string mediaFilepath)
    {
        MediaFilepath = mediaFilepath;
    }

    public RallerexMediaState MediaState { get; init; }
    public bool IsMediaOpened { get; init; }
    public TimeSpan PlayerTime { get; init; }
    public TimeSpan Length { get; init; }
    public string MediaFilepath { get; }
}

public sealed class MediaSyncEventArgs : MediaPlayerEventArgs
{
    public MediaSyncEventArgs(string mediaFilepath) : base(mediaFilepath)
    {
    }
}

public sealed class MediaFailedEventArgs : MediaPlayerEventArgs
{
    public MediaFailedEventArgs(string mediaFilepath, Exception errorException) : base(mediaFilepath)
    {
        ErrorException = errorException;
    }

    public bool IsMuted { get; init; }
    public double Volume { get; init; }
    public bool IsFullScreen { get; init; }
    public bool IsWindowVisible { get; init; }

    public Vector2? WindowLocation { get; init; }
    public Vector2? WindowSize { get; init; }

    public Exception ErrorException { get; init; }
}

public sealed class MediaOpenedEventArgs : MediaPlayerEventArgs
{
    public MediaOpenedEventArgs(string mediaFilepath) : base(mediaFilepath)
    {
    }
}

public sealed class MediaEndedEventArgs : MediaPlayerEventArgs
{
    public MediaEndedEventArgs(string mediaFilepath) : base(mediaFilepath)
    {
    }
}

public sealed class MediaPlayArgs
{
    /// <summary>
    /// Both values are nullable, so a request can leave the start position or the speed unset.
    /// </summary>
    public TimeSpan? StartTime { get; init; }
    public double? SpeedRatio { get; init; }

}

public sealed record MediaPlayResult(string ErrorMsg, Exception Exception);
