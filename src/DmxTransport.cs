/*
 * Lower-case DMX transport names; adapter is zero, so it is the default.
 */
namespace ZenriVel.DotNetShared;

public enum DmxTransport
{
    adapter,
    e131,
    artnet
}
