/*
 * Media player states; Stop is zero and so the default value.
 */
namespace ZenriVel.DotNetShared.OS.Interfaces;

public enum RallerexMediaState
{
    Stop,
    Play,
    Pause
}
