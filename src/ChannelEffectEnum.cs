/*
 * Channel effect kinds, numbered from zero in declaration order, ending with NONE.
 */
using System.Reflection;

namespace ZenriVel.DotNetShared;

[Obfuscation(Feature = "preset(maximum)", Exclude = false)]
public enum ChannelEffectEnum
{
    INTENSITY,
    SHIMMER,
    TWINKLE,
    DMX_INTENSITY,
    NONE
}
