namespace ZenriVel.DotNetShared;

/// <summary>
/// How ColorUtils.MixColors combines a left (first) and a right (second) colour.
/// </summary>
public enum MixType
{
    Mix_Average,
    Mix_Overlay,
    Mix_Rt_Hides_Lt,
    Mix_Rt_Reveals_Lt,
    Mix_Maximum
}
