/*
 * Device kinds with implicit values, so SEQUENCE is 6 and DMX is 7; the obsolete members stay
 * declared so those later values do not shift.
 */
namespace ZenriVel.DotNetShared;

public enum RALLEREXDeviceType
{
    None,
    RALLEREX,

    [Obsolete("This value is deprecated as of version 5.0.0")]
    DIGITAL_IO,

    [Obsolete("This value is deprecated as of version 5.0.0")]
    X10,

    [Obsolete("This value is deprecated as of version 5.0.0")]
    DASHER,

    [Obsolete("This value is deprecated as of version 5.0.0")]
    BSOFT_DIGITAL_IO,
    SEQUENCE,
    DMX
}
