/*
 * Immutable color with 8 bits per channel, built from bytes, normalized floats or a gray level,
 * and packed into 32- or 24-bit integers or hex text.
 */
namespace ZenriVel.DotNetShared.Colors;

public readonly struct RALLEREXColor
{
    private readonly byte _a;
    private readonly byte _b;
    private readonly byte _g;
    private readonly byte _r;

    public RALLEREXColor(byte r, byte g, byte b, byte a = 255)
    {
        _r = r;
        _g = g;
        _b = b;
        _a = a;
    }

    /// <summary>
    /// Each float is scaled by 255 and rounded with ties to even, so 0 maps to 0, 1 to 255 and 0.5
    /// to 128.
    /// </summary>
    public RALLEREXColor(float rf, float gf, float bf, float af = 1f)
    {
        _r = (byte)MathF.Round(rf * 255f);
        _g = (byte)MathF.Round(gf * 255f);
        _b = (byte)MathF.Round(bf * 255f);
        _a = (byte)MathF.Round(af * 255f);
    }

    public RALLEREXColor(byte v, byte a = 255)
    {
        _r = v;
        _g = v;
        _b = v;
        _a = a;
    }

    public RALLEREXColor(float vf, float af = 1f)
    {
        _r = (byte)MathF.Round(vf * 255f);
        _g = (byte)MathF.Round(vf * 255f);
        _b = (byte)MathF.Round(vf * 255f);
        _a = (byte)MathF.Round(af * 255f);
    }

    public RALLEREXColor(RALLEREXColor color)
    {
        _r = color.R;
        _g = color.G;
        _b = color.B;
        _a = color.A;
    }

    public byte A => _a;
    public byte R => _r;
    public byte G => _g;
    public byte B => _b;

    public bool IsBlack => R == 0 && G == 0 && B == 0;

    /// <summary>
    /// Packs as 0xAARRGGBB, for example A=255, R=0x12, G=0x34, B=0x56 gives 0xFF123456; with A at
    /// 128 or above the sign bit is set and the int is negative.
    /// </summary>
    public int ToArgb32()
    {
        return (((((A << 8) | R) << 8) | G) << 8) | B;
    }

    public int ToRgba32()
    {
        return (((((R << 8) | G) << 8) | B) << 8) | A;
    }

    public int ToRgb24()
    {
        return (((R << 8) | G) << 8) | B;
    }

    /// <summary>
    /// Uppercase hex in RRGGBBAA order with alpha, or RRGGBB without, and no leading '#'.
    /// </summary>
    public string ToHtml(bool alpha = true)
    {
        return alpha ? ToRgba32().ToString("X8") : ToRgb24().ToString("X6");
    }

    /// <summary>
    /// Reads channels from the low byte upward, reversing ToArgb32.
    /// </summary>
    public static RALLEREXColor FromArgb(int argb)
    {
        var b = (byte)(argb & 0xFF);
        argb >>= 8;
        var g = (byte)(argb & 0xFF);
        argb >>= 8;
        var r = (byte)(argb & 0xFF);
        argb >>= 8;
        var a = (byte)(argb & 0xFF);
        return new RALLEREXColor(r, g, b, a);
    }
}
