/*
 * Pulls single frames from a media file as SkiaSharp bitmaps by time position and exposes the
 * file's size and duration. Open takes a cancellation token, and because the grabber is
 * IDisposable it should be disposed after use.
 */
using SkiaSharp;
using System;
using System.Threading;

namespace ZenriVel.DotNetShared
{
    public interface IFrameGrabber : IDisposable
    {
        public string Filename { get; }
        public int Width { get; }
        public int Height { get; }
        public long Duration { get; }
        public void Open(CancellationToken token);
        public void Close();
        /// <summary>
        /// The position is given in milliseconds.
        /// </summary>
        public SKBitmap GetFrameAt(long millisecond);
    }
}
