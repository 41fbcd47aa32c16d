namespace ZenriVel.DotNetShared.SDCards;

/// <summary>
///     Enum for port protocol
/// </summary>
public enum PortProtocol
{
    /// <summary>
    ///     RALLEREX
    /// </summary>
    RALLEREX = 1,

    /// <summary>
    ///     Enhanced RALLEREX
    /// </summary>
    ELOR,

    /// <summary>
    ///     DMX
    /// </summary>
    DMX,

    /// <summary>
    ///     Link
    /// </summary>
    Link,

    /// <summary>
    ///     None or unknown value
    /// </summary>
    None = 0
}
