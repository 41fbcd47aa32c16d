using System;
using System.Drawing;
using System.Reflection;

namespace ZenriVel.DotNetShared.Colors
{
    using Color = System.Drawing.Color;

    /// <summary>
    /// HSV helper class
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public static class HSV
    {
        /// <summary>
        /// Gets color for hue value with full saturation and value
        /// </summary>
        /// <param name="hue">The hue value- 0 to 1</param>
        public static Color Hue2Color(double hue)
        {
            return HSV2Color(new()
            {
                    Hue = hue,
                    Saturation = 1.0,
                    Value = 1.0
            });
        }


        /// <summary>
        /// Converts HSV to color.
        /// </summary>
        /// <param name="hsv">The HSV value</param>
        public static Color HSV2Color(HSVValue hsv)
        {
            double r, g, b;

            // Near-zero saturation is grey: all channels equal Value and hue is ignored.
            if (Math.Abs(hsv.Saturation) < 0.00001)
            {
                r = hsv.Value;
                g = hsv.Value;
                b = hsv.Value;
            }
            else
            {
                // Splits the hue circle into six sectors; hue 0.5 gives scaledHue 3.0, sector 3,
                // fraction 0.
                double scaledHue = hsv.Hue * 6;
                var sector = (int)scaledHue;
                var lowest = hsv.Value * (1 - hsv.Saturation);
                var fraction = scaledHue - sector;

                // The modulo sends hue 1.0 (sector 6) back to sector 0, red.
                switch (sector % 6)
                {

                case 0:
                    r = hsv.Value;
                    g = hsv.Value * (1 - hsv.Saturation * (1 - fraction));
                    b = lowest;
                    break;

                case 1:
                    r = hsv.Value * (1 - hsv.Saturation * fraction);
                    g = hsv.Value;
                    b = lowest;
                    break;

                case 2:
                    r = lowest;
                    g = hsv.Value;
                    b = hsv.Value * (1 - hsv.Saturation * (1 - fraction));
                    break;

                case 3:
                    r = lowest;
                    g = hsv.Value * (1 - hsv.Saturation * fraction);
                    b = hsv.Value;
                    break;

                case 4:
                    r = hsv.Value * (1 - hsv.Saturation * (1 - fraction));
                    g = lowest;
                    b = hsv.Value;
                    break;

                default:
                    r = hsv.Value;
                    g = lowest;
                    b = hsv.Value * (1 - hsv.Saturation * fraction);
                    break;
                }
            }

            // Casts truncate, so 0.999 * 255 gives 254; channels outside 0..1 wrap around in the
            // byte cast.
            return System.Drawing.Color.FromArgb((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
        }


        /// <summary>
        /// Combines the colors.
        /// </summary>
        /// <param name="huesatColor">Color for hue and sat</param>
        /// <param name="valueColor">Color for value</param>
        public static Color CombineColors(Color huesatColor, Color valueColor)
        {
            var hsv = Color2HSV(huesatColor);
            hsv.Value = Color2Value(valueColor);

            return hsv.ToColor();
        }


        /// <summary>
        /// Converts color HSV values to HSV struct
        /// </summary>
        /// <param name="color">The color to convert</param>
        public static HSVValue Color2HSV(Color color)
        {
            HSVValue result = new()
                              {
                                      Hue = color.GetHue() / 360.0
                              };

            int max = Math.Max(color.R, Math.Max(color.G, color.B));
            int min = Math.Min(color.R, Math.Min(color.G, color.B));

            // Saturation is 1 - min/max; for R=200, G=100, B=50 that is 1 - 50/200 = 0.75. Black
            // is defined as saturation 0.
            result.Saturation = (max == 0) ? 0.0 : (1.0 - ((double)min / max));

            result.Value = max / 255.0;

            return result;
        }


        /// <summary>
        /// Converts color to HSV value
        /// </summary>
        /// <param name="color">The color.</param>
        public static double Color2Value(Color color)
        {
            var max = Math.Max(color.R, Math.Max(color.G, color.B));

            // Value is the largest channel over 255, so R=200 gives about 0.784.
            return max / 255.0;
        }
    }
}
