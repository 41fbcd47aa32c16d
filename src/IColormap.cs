/*
 * Maps a byte value to an RGB color and exposes a marker color.
 */
using SkiaSharp;

namespace ZenriVel.DotNetShared;

public interface IColormap
{
    SKColor MarkerColor { get; }

    RGBStruct GetRGB(byte value);
}
