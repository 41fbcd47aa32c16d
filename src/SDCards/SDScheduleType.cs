namespace ZenriVel.DotNetShared.SDCards;

/// <summary>
///     Schedule enum
/// </summary>
public enum SDScheduleType
{
    NoneOrInvalid,
    Continuous,
    Onetime,
    Every60,
    Every30,
    Every15,
    Every10,
    /// <summary>
    /// Fixed at 10, leaving room for more interval values.
    /// </summary>
    Roundrobin = 10 //keep numeric with space
}
