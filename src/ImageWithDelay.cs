/*
 * Pairs a decoded bitmap with the time, from the animation's start, at which it stops showing.
 */
using SkiaSharp;
using System;

namespace ZenriVel.DotNetShared
{
    public class ImageWithDelay
    {
        public ImageWithDelay(SKBitmap bitmap, TimeSpan finishTime)
        {
            Bitmap = bitmap;
            FinishTime = finishTime;
        }

        public SKBitmap Bitmap { get; init; }

        public TimeSpan FinishTime { get; internal set; }
    }
}
