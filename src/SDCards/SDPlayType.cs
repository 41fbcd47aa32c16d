namespace ZenriVel.DotNetShared.SDCards;

/// <summary>
///     Playtype
/// </summary>
public enum SDPlayType
{
    NoneOrInvalid,

    /// <summary>
    /// Zero is NoneOrInvalid, so default values read as invalid.
    /// </summary>
    Always, //the thing is should always play when scheduled

    Schedule, //the old value from the schedule item.

    TriggerOpen, //trigger type

    TriggerClosed
}
