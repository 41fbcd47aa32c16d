/*
 * Moves the part shared by all three channels into a white channel: W is the smallest component
 * and R, G, B keep only the excess, so 200,150,100 becomes W=100, R=100, G=50, B=0.
 */
namespace ZenriVel.DotNetShared.Colors;

public struct RGBWColor
{
    public RGBWColor(int red, int green, int blue)
    {
        W = (byte)Math.Min(Math.Min(red, green), blue);
        R = (byte)(red - W);
        G = (byte)(green - W);
        B = (byte)(blue - W);
    }
    public readonly byte R { get; }
    public readonly byte G { get; }
    public readonly byte B { get; }
    public readonly byte W { get; }

    /// <summary>
    /// The top byte, alpha in ARGB, is dropped.
    /// </summary>
    public static RGBWColor FromArgb(int argb)
    {
        var b = (byte)(argb & 0xFF);
        argb >>= 8;
        var g = (byte)(argb & 0xFF);
        argb >>= 8;
        var r = (byte)(argb & 0xFF);
        return new RGBWColor(r, g, b);
    }
}
