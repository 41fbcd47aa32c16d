/*
 * Ranks the SuperStar tiers so that values rise as the count in each name rises, which lets tiers
 * be compared by number; the gaps between values are uneven.
 */
using System.Reflection;

namespace ZenriVel.DotNetShared;

[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
public enum EnumSuperStarFeatureLevel
{
    SS_FEATURE_LEVEL_DEMO = 0,
    SS_FEATURE_LEVEL_2_CCR = 20,
    SS_FEATURE_LEVEL_4_CCR = 40,
    SS_FEATURE_LEVEL_8_CCR = 60,
    SS_FEATURE_LEVEL_16_CCR = 70,
    SS_FEATURE_LEVEL_24_CCR = 80,
    SS_FEATURE_LEVEL_40_CCR = 83,
    SS_FEATURE_LEVEL_60_CCR = 85,
    SS_FEATURE_LEVEL_80_CCR = 86,
    SS_FEATURE_LEVEL_160_CCR = 88,
    SS_FEATURE_LEVEL_320_CCR = 90,
    /// <summary>
    /// Alias that shares 90 with the top tier.
    /// </summary>
    SS_FEATURE_LEVEL_MAX = SS_FEATURE_LEVEL_320_CCR
}
