/*
 * Stores hue, saturation and value as doubles and converts back to a Color through HSV.HSV2Color;
 * only SafeSetValue clamps, the plain setters accept any number.
 */
using System.Drawing;
using System;
using System.Reflection;

namespace ZenriVel.DotNetShared.Colors
{
    using Color = System.Drawing.Color;

    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public struct HSVValue
    {
        public double Hue { readonly  get; set; }
        public double Saturation { readonly get; set; }
        public double Value { readonly get; set; }

        public Color ToColor()
        {
            return HSV.HSV2Color(this);
        }


        /// <summary>
        /// Clamps to the 0 to 1 range: 1.7 becomes 1.0 and -0.2 becomes 0.
        /// </summary>
        public void SafeSetValue(double newValue)
        {
            Value = Math.Max(0, Math.Min(1.0, newValue));
        }

    }
}
