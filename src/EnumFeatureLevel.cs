using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace ZenriVel.DotNetShared
{
    [Obfuscation(Feature = "preset(maximum)", Exclude = false)]
#pragma warning disable CA1069 // Enums values should not be duplicated
    public enum EnumFeatureLevel
    {
        FEATURE_LEVEL_DEMO = 0,
        FEATURE_LEVEL_BASIC = 10,
        FEATURE_LEVEL_BASIC_PLUS = 20,
        FEATURE_LEVEL_STANDARD = 30,
        FEATURE_LEVEL_ADVANCED = 40,
        FEATURE_LEVEL_PRO = 50,
        /// <summary>
        /// Both this alias and FEATURE_LEVEL_PRO map to 50, so turning 50 back into a name cannot
        /// tell the two apart.
        /// </summary>
        FEATURE_LEVEL_MAX = FEATURE_LEVEL_PRO
    }
#pragma warning restore CA1069 // Enums values should not be duplicated

}
