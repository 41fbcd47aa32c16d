/*
 * Defines the event argument types a media player raises. An abstract base holds the media file
 * path, set only by the constructor, plus an init-only snapshot of player state, opened flag,
 * position and length, which the raiser fills with an object initializer. The sync, opened and
 * ended types add nothing to the base. The failure type adds audio state, window state and the
 * exception that caused it.
 */
using System;
using System.Numerics;

namespace ZenriVel.DotNetShared
{
    public abstract class MediaPlayerEventArgs : EventArgs
    {
        private readonly RallerexMediaState _mediaState;
        private readonly bool _isMediaOpened;
        private readonly TimeSpan _playerTime;
        private readonly TimeSpan _length;
        private readonly string _mediaFilepath;

        /// <summary>
        /// Protected, so only the derived event types can be built; the path is stored as given,
        /// with no null check, and nothing can change it later.
        /// </summary>
        protected MediaPlayerEventArgs(string mediaFilepath)
        {
            _mediaFilepath = mediaFilepath;
        }

        /// <summary>
        /// Init accessors let an object initializer set these after the constructor; any left unset
        /// keep their defaults, such as TimeSpan.Zero and false.
        /// </summary>
        public RallerexMediaState MediaState
        {
            get => _mediaState;
            init => _mediaState = value;
        }

        public bool IsMediaOpened
        {
            get => _isMediaOpened;
            init => _isMediaOpened = value;
        }

        public TimeSpan PlayerTime
        {
            get => _playerTime;
            init => _playerTime = value;
        }

        public TimeSpan Length
        {
            get => _length;
            init => _length = value;
        }

        public string MediaFilepath => _mediaFilepath;
    }

    public sealed class MediaSyncEventArgs : MediaPlayerEventArgs
    {
        public MediaSyncEventArgs(string mediaFilepath) : base(mediaFilepath)
        {
        }
    }

    public sealed class MediaFailedEventArgs : MediaPlayerEventArgs
    {
        private readonly bool _isMuted;
        private readonly double _volume;
        private readonly bool _isFullScreen;
        private readonly bool _isWindowVisible;
        /// <summary>
        /// Nullable, so a failure without window data leaves location and size null rather than a
        /// zero vector.
        /// </summary>
        private readonly Vector2? _windowLocation;
        private readonly Vector2? _windowSize;
        private readonly Exception? _errorException;

        public MediaFailedEventArgs(string mediaFilepath, Exception errorException) : base(mediaFilepath)
        {
            // A constructor may call an init accessor, and an object initializer can still replace
            // this value afterwards.
            this.ErrorException = errorException;
        }

        public bool IsMuted
        {
            get => _isMuted;
            init => _isMuted = value;
        }

        public double Volume
        {
            get => _volume;
            init => _volume = value;
        }

        public bool IsFullScreen
        {
            get => _isFullScreen;
            init => _isFullScreen = value;
        }

        public bool IsWindowVisible
        {
            get => _isWindowVisible;
            init => _isWindowVisible = value;
        }

        public Vector2? WindowLocation
        {
            get => _windowLocation;
            init => _windowLocation = value;
        }

        public Vector2? WindowSize
        {
            get => _windowSize;
            init => _windowSize = value;
        }

        public Exception? ErrorException
        {
            get => _errorException;
            init => _errorException = value;
        }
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
}
