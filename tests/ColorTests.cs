/*
 * Checks the colour helpers against fixed values: packing into and out of the RALLEREX integer
 * form, brightening, darkening, blending, HSV conversion, RALLEREXColor and the two RGBWColor
 * types. MixColorsFollowsEachMixType runs MixColors once for each row of Mixes. RgbWithin lets the
 * HSV round trip differ by one in each channel.
 */
using System.Drawing;
using ZenriVel.DotNetShared.Colors;

namespace ZenriVel.DotNetShared.Tests;

public class ColorTests
{
    private static readonly Color Red = Color.FromArgb(200, 0, 0);
    private static readonly Color Blue = Color.FromArgb(0, 0, 200);
    private static readonly Color Black = Color.FromArgb(0, 0, 0);

    [Fact]
    public void ColourJobPacksBlendsAndConverts()
    {
        // The packed form keeps red in the lowest byte and blue in the third, so (1, 2, 3) becomes
        // 0x030201.
        var packed = ColorUtils.ToRallerexColor(Color.FromArgb(1, 2, 3));
        Assert.Equal(0x030201, packed);
        Assert.Equal(Color.FromArgb(1, 2, 3), ColorUtils.FromRallerexColor(packed));
        Assert.Equal(0xFFFFFF, ColorUtils.RallerexWhite());

        // The expected channels match moving each one half way to 255 and dropping the fraction:
        // 100 + 155 / 2 = 177.5 gives 177, and 0 + 255 / 2 gives 127.
        Assert.Equal(Color.FromArgb(177, 127, 255), ColorUtils.Brighten(Color.FromArgb(100, 0, 255), 50));
        Assert.Equal(Color.FromArgb(100, 50, 0), ColorUtils.Darken(Color.FromArgb(201, 100, 0), 0.5f));
        Assert.Equal(Color.FromArgb(125, 0, 0), ColorUtils.Get2ColorBlend(new ColorPair(Color.FromArgb(100, 0, 0), Red), 0.25));
        Assert.Equal(Color.FromArgb(192, 0, 0), ColorUtils.MixCompress(Color.FromArgb(128, 0, 0), Color.FromArgb(128, 0, 0)));
        Assert.Equal(0.5f, ColorUtils.ApplyEffectColorToTradLight(Color.FromArgb(128, 255, 255), Color.FromArgb(255, 0, 0)), 2);

        Assert.Equal(Color.FromArgb(0, 255, 255), HSV.Hue2Color(0.5));
        // Standard HSV saturation for this colour is (max - min) / max = (200 - 50) / 200 = 0.75.
        var hsv = HSV.Color2HSV(Color.FromArgb(200, 100, 50));
        Assert.Equal(0.75, hsv.Saturation, 3);
        Assert.Equal(Color.FromArgb(200, 100, 50), hsv.ToColor(), new RgbWithin(1));
        hsv.SafeSetValue(1.4);
        Assert.Equal(1.0, hsv.Value);
        Assert.Equal(Color.FromArgb(255, 0, 0), HSV.CombineColors(Color.FromArgb(10, 0, 0), Color.FromArgb(0, 0, 255)));

        var colour = new RALLEREXColor(16, 32, 48);
        Assert.Equal(unchecked((int)0xFF102030), colour.ToArgb32());
        Assert.Equal(colour, RALLEREXColor.FromArgb(colour.ToArgb32()));
        Assert.Equal("102030FF", colour.ToHtml());
        Assert.Equal("102030", colour.ToHtml(false));
        Assert.Equal(128, new RALLEREXColor(0.5f).G);

        // The white part is the smallest channel, 100, and it is taken off each channel, so 200,
        // 150, 100 become 100, 50, 0 with W 100.
        var split = new ZenriVel.DotNetShared.RGBWColor(200, 150, 100);
        Assert.Equal((100, 50, 0, 100), (split.R, split.G, split.B, split.W));
        var fromArgb = ZenriVel.DotNetShared.RGBWColor.FromArgb(unchecked((int)0xFFC89664));
        Assert.Equal((100, 50, 0, 100), (fromArgb.R, fromArgb.G, fromArgb.B, fromArgb.W));
        var colorsSplit = Colors.RGBWColor.FromArgb(0x00C89664);
        Assert.Equal((100, 50, 0, 100), (colorsSplit.R, colorsSplit.G, colorsSplit.B, colorsSplit.W));
    }

    /// <summary>
    /// Each row holds the mix type, the left colour, the right colour and the expected result, all
    /// mixed at level 25. Average and Overlay of red 200 and blue 200 expect 150 and 50, which is
    /// three quarters left and one quarter right. An unknown mix type expects the left colour
    /// unchanged.
    /// </summary>
    public static TheoryData<MixType, Color, Color, Color> Mixes => new()
    {
        { MixType.Mix_Average, Red, Blue, Color.FromArgb(150, 0, 50) },
        { MixType.Mix_Overlay, Black, Blue, Blue },
        { MixType.Mix_Overlay, Red, Black, Red },
        { MixType.Mix_Overlay, Red, Blue, Color.FromArgb(150, 0, 50) },
        { MixType.Mix_Rt_Hides_Lt, Red, Black, Red },
        { MixType.Mix_Rt_Hides_Lt, Red, Blue, Black },
        { MixType.Mix_Rt_Reveals_Lt, Red, Black, Black },
        { MixType.Mix_Rt_Reveals_Lt, Red, Blue, Red },
        { MixType.Mix_Maximum, Color.FromArgb(10, 200, 0), Color.FromArgb(20, 100, 5), Color.FromArgb(20, 200, 5) },
        { (MixType)99, Red, Blue, Red },
    };

    [Theory]
    [MemberData(nameof(Mixes))]
    public void MixColorsFollowsEachMixType(MixType mixType, Color left, Color right, Color expected)
    {
        Assert.Equal(expected.ToArgb(), ColorUtils.MixColors(left, right, mixType, 25).ToArgb());
    }

    /// <summary>
    /// Compares R, G and B within a tolerance and ignores alpha. GetHashCode returns the same value
    /// for every colour, because colours that count as equal here can differ in every channel.
    /// </summary>
    private sealed class RgbWithin(int tolerance) : IEqualityComparer<Color>
    {
        public bool Equals(Color x, Color y)
            => Math.Abs(x.R - y.R) <= tolerance && Math.Abs(x.G - y.G) <= tolerance && Math.Abs(x.B - y.B) <= tolerance;

        public int GetHashCode(Color obj) => 0;
    }
}
