/*
 * Holds a start color and an end color together as one mutable value, with a constructor that sets
 * both at once.
 */
using System.Drawing;
using System.Reflection;

namespace ZenriVel.DotNetShared.Colors
{
    using Color = System.Drawing.Color;

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public struct ColorPair
    {
        public Color StartColor { readonly get; set; }

        public Color EndColor { readonly get; set; }

        public ColorPair(Color newStartColor, Color newEndColor)
        {
            StartColor = newStartColor;
            EndColor = newEndColor;
        } 
    }
}
