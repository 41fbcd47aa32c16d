/*
 * DMX IP address modes; MULTICAST is zero and so the default value.
 */
namespace ZenriVel.DotNetShared;

public enum DmxIPAddressType
{
    MULTICAST,
    SPECIFY,
    LOCAL_LOOP_BACK
}
