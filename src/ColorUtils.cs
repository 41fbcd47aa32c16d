/*
 * Converts colors to and from a packed integer and derives new colors by brightening, darkening,
 * blending and mixing two colors under a selectable rule. Methods that build a color use the
 * three-argument Color.FromArgb, so results are opaque and input alpha is dropped; that call
 * throws when a computed channel leaves 0..255. MixColors dispatches to MixMax or to inline
 * weighted averages, and the ColorPair overload of Get2ColorBlend forwards its two colors to the
 * per-channel blend.
 */
using System;
using System.Drawing;

namespace ZenriVel.DotNetShared
{
    public struct ColorPair
    {
        public Color startColor;
        public Color endColor;
        public ColorPair(Color newStartColor, Color newEndColor)
        {
            startColor = newStartColor;
            endColor = newEndColor;
        }
    }

    public static class ColorUtils
    {
        /// <summary>
        /// Unpacks the low byte as red, the next as green and the third as blue, ignoring the top
        /// byte; 255 gives pure red and 65280 gives pure green.
        /// </summary>
        public static Color FromRallerexColor(int rallerexColor)
        {
            byte r = (byte)(rallerexColor);
            byte g = (byte)(rallerexColor >> 8);
            byte b = (byte)(rallerexColor >> 16);

            return Color.FromArgb(r, g, b);
        }

        public static int ToRallerexColor(Color color)
        {
            // Inverse of FromRallerexColor; alpha is dropped. For example, (1, 2, 3) gives 1 + 512 +
            // 196608 = 197121.
            return color.R + (color.G << 8) + (color.B << 16);
        }

        public static int RallerexWhite()
        {
            // Equals ToRallerexColor of full white: 16777215 (0xFFFFFF).
            return 255 + (255 << 8) + (255 << 16);
        }

        public static bool IsBlack(Color c)
        {
            return ((c.R == 0) && (c.G == 0) && (c.B == 0));
        }

        /// <summary>
        /// Moves each channel toward 255 by pct percent of its remaining distance, truncating; with
        /// R = 100 and pct = 50 the step is 155 * 50 / 100 = 77, giving 177.
        /// </summary>
        public static Color Brighten(Color c, int pct)
        {
            int newR = ((255 - c.R) * pct) / 100;
            int newG = ((255 - c.G) * pct) / 100;
            int newB = ((255 - c.B) * pct) / 100;
            return Color.FromArgb(c.R + newR, c.G + newG, c.B + newB);
        }

        /// <summary>
        /// Scales each channel by factor, rounding to the nearest integer with ties to even; factor
        /// 0.5 turns 101 into 50.
        /// </summary>
        public static Color Darken(Color c, float factor)
        {
            int newR = System.Convert.ToInt32(factor * c.R);
            int newG = System.Convert.ToInt32(factor * c.G);
            int newB = System.Convert.ToInt32(factor * c.B);
            return Color.FromArgb(newR, newG, newB);
        }

        /// <summary>
        /// Returns a + b - a*b/256 truncated: a zero level returns the other level, 128 with 128
        /// gives 192, and 255 with 255 gives 255.99, truncated to 255.
        /// </summary>
        private static int CompressChannel(byte level0, byte level1)
        {
            double value0 = level0;
            double value1 = level1;

            return (int)(value0 + value1 - ((value0 * value1) / 256.0));
        }

        public static Color MixCompress(Color c0, Color c1)
        {
            return Color.FromArgb(CompressChannel(c0.R, c1.R),
                                  CompressChannel(c0.G, c1.G),
                                  CompressChannel(c0.B, c1.B));
        }

        public static Color MixMax(Color c0, Color c1)
        {
            return Color.FromArgb(System.Math.Max(c0.R, c1.R),
                                  System.Math.Max(c0.G, c1.G),
                                  System.Math.Max(c0.B, c1.B));
        }

        /// <summary>
        /// mixPercent weights c1 and 100 - mixPercent weights c0, each sum divided by 100 with
        /// truncation; with c0.R = 200, c1.R = 100 and mixPercent 25 the red is (15000 + 2500) /
        /// 100 = 175.
        /// </summary>
        public static Color MixColors(Color c0, Color c1, MixType mixType, int mixPercent)
        {
            switch (mixType)
            {
                case MixType.Mix_Average:
                    return Color.FromArgb(((c0.R * (100 - mixPercent)) + (c1.R * mixPercent)) / 100,
                                          ((c0.G * (100 - mixPercent)) + (c1.G * mixPercent)) / 100,
                                          ((c0.B * (100 - mixPercent)) + (c1.B * mixPercent)) / 100);
                case MixType.Mix_Overlay:
                    // Overlay equals the average except that an all-zero RGB on either side passes
                    // the other color through unchanged, alpha included.
                    if (IsBlack(c0)) return c1;
                    if (IsBlack(c1)) return c0;

                    return Color.FromArgb(((c0.R * (100 - mixPercent)) + (c1.R * mixPercent)) / 100,
                                          ((c0.G * (100 - mixPercent)) + (c1.G * mixPercent)) / 100,
                                          ((c0.B * (100 - mixPercent)) + (c1.B * mixPercent)) / 100);
                // Both masking cases test only whether c1 is black: Hides returns c0 where c1 is
                // black and black elsewhere, Reveals does the opposite.
                case MixType.Mix_Rt_Hides_Lt:
                    if (IsBlack(c1))
                        return c0;
                    else
                        return Color.Black;
                case MixType.Mix_Rt_Reveals_Lt:
                    if (IsBlack(c1))
                        return Color.Black;
                    else
                        return c0;
                case MixType.Mix_Maximum:
                    return MixMax(c0, c1);
            }

            return c0;
        }

        /// <summary>
        /// Adds the rounded fraction of the difference to c1: c1 = 10, c2 = 20, ratio 0.25 gives 10
        /// + round(2.5) = 12, since ties round to even; ratio 0 returns c1 and 1 returns c2.
        /// </summary>
        private static byte ChannelBlend(byte c1, byte c2, double ratio)
        {
            return (byte)(c1 + System.Convert.ToInt32(ratio * (c2 - c1)));
        }

        public static Color Get2ColorBlend(Color c1, Color c2, double ratio)
        {
            return Color.FromArgb(
                ChannelBlend(c1.R, c2.R, ratio),
                ChannelBlend(c1.G, c2.G, ratio),
                ChannelBlend(c1.B, c2.B, ratio));
        }

        public static Color Get2ColorBlend(ColorPair pair, double ratio)
        {
            return Get2ColorBlend(pair.startColor, pair.endColor, ratio);
        }

        /// <summary>
        /// Apply a foreground effect color (in RGB) on top of an existing light color (in RGB).
        /// What the light generates with this computation doesn't exactly match what the hardware generates,
        /// but this should produce a close approximation.
        /// </summary>
        /// <param name="effectColor">The effect color (in RGB).</param>
        /// <param name="lightColor">The evaluated color of the light (in RGB).</param>
        /// <returns>How dim (0-1) the light should appear because of the foreground color.</returns>
        public static float ApplyEffectColorToTradLight(Color effectColor, Color lightColor)
        {
            // When a channel of the light color is zero, map its
            // color correction to 1.0 to avoid a divide-by-zero situation.
            float color_correct_r = ((lightColor.R == 0) ? 1.0f : ((float)Math.Min(effectColor.R, lightColor.R) / lightColor.R));
            // Each factor lies in 0..1 because the numerator is capped at the light channel; for
            // light (200, 100, 0) and effect (100, 100, 255) the factors are 0.5, 1.0 and 1.0, so
            // 0.5 is returned.
            float color_correct_g = ((lightColor.G == 0) ? 1.0f : ((float)Math.Min(effectColor.G, lightColor.G) / lightColor.G));
            float color_correct_b = ((lightColor.B == 0) ? 1.0f : ((float)Math.Min(effectColor.B, lightColor.B) / lightColor.B));

            // Get the smallest color correct factor
            return Math.Min(Math.Min(color_correct_r, color_correct_g), color_correct_b);
        }
    }
}
