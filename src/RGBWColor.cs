namespace ZenriVel.DotNetShared;

public struct RGBWColor
{
    public RGBWColor( int red, int green, int blue )
    {
        // White takes the part shared by all three channels, and it is subtracted from each:
        // (200,150,100) becomes W=100, R=100, G=50, B=0. Inputs should be between 0 and 255,
        // because the byte casts wrap values outside that range.
        W = (byte)Math.Min( Math.Min( red, green ), blue );
        R = (byte)( red - W );
        G = (byte)( green - W );
        B = (byte)( blue - W );
    }

    public byte R { get; }

    public byte G { get; }

    public byte B { get; }

    public byte W { get; }

    /// <summary>
    /// Create a <c>RGBWColor</c> instance from the <c>byte</c>s represented in an ARGB <c>Int32</c> packed as (MSB first):
    /// <list type="bullet">
    /// <item>A = byte 3 (ignored)</item>
    /// <item>R = byte 2</item>
    /// <item>G = byte 1</item>
    /// <item>B = byte 0</item>
    /// </list>
    /// The white component is derived from the common part of R, G and B.
    /// </summary>
    /// <param name="argb">The packed <c>Int32</c>.</param>
    public static RGBWColor FromArgb( int argb )
    {
        // The lowest byte is blue, the next is green and the third is red; alpha is never read.
        byte blue = (byte)( argb & 0xFF );
        argb >>= 8;
        byte green = (byte)( argb & 0xFF );
        argb >>= 8;
        return new RGBWColor( (byte)( argb & 0xFF ), green, blue );
    }
}
