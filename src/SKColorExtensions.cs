using SkiaSharp;

namespace ZenriVel.DotNetShared;

public static class SKColorExtensions
{
    /// <summary>
    /// The colour as "AARRGGBB" hex, the form SKColor.TryParse reads back.
    /// </summary>
    public static string ToHexARGB(this SKColor color) => ((uint)color).ToString("X8");
}
