/*
 * Pairs a start and end SkiaSharp color with an active flag in a mutable value type, so each copy
 * changes independently.
 */
using System;
using SkiaSharp;

namespace ZenriVel.DotNetShared
{
    [CLSCompliant(false)]
    public struct ColorPairChecked
    {
        public SKColor StartColor { get; set; }
        public SKColor EndColor { get; set; }
        public bool IsActive { get; set; }

        public ColorPairChecked(SKColor newStartColor, SKColor newEndColor, bool isChecked)
        {
            this.StartColor = newStartColor;
            this.EndColor = newEndColor;
            this.IsActive = isChecked;
        }
    }
}
