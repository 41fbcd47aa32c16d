/*
 * Two start modes for on-demand shows; PlayNext is zero, so it is the default.
 */
namespace ZenriVel.DotNetShared.Shows;

public enum OnDemandStartupType
{
    PlayNext,
    PlayImmediately
}
