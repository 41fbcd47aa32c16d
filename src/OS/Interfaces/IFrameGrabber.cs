/*
 * Opens a media source named by Filename, with a timeout and cancellation, then returns frames as
 * SkiaSharp bitmaps at millisecond positions; it is disposable.
 */
using SkiaSharp;

namespace ZenriVel.DotNetShared.OS.Interfaces;

[CLSCompliant(false)]
public interface IFrameGrabber : IDisposable
{
    string Filename { get; }
    int Width { get; }
    int Height { get; }
    long Duration { get; }
    void Open(TimeSpan timeout, CancellationToken token);
    void Close();

    [CLSCompliant(false)]
    SKBitmap GetFrameAt(long millisecond);
}
