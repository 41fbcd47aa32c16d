namespace ZenriVel.DotNetShared;

/// <summary>
/// Up to 32 on/off flags packed into one int; bit i holds flag i.
/// </summary>
public readonly struct Flags32
{
    public Flags32(int value)
    {
        Value = value;
    }

    /// <summary>
    /// Flags past the 32nd are dropped.
    /// </summary>
    public Flags32(IEnumerable<bool> flags)
    {
        int value = 0;
        int bit = 0;
        foreach (bool flag in flags.Take(32))
        {
            if (flag)
            {
                value |= 1 << bit;
            }
            bit++;
        }
        Value = value;
    }

    public int Value { get; }
}
