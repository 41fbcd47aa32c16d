namespace ZenriVel.DotNetShared;

/// <summary>
/// Generation of a sequence file format.
/// </summary>
public enum SequenceFileGeneration
{
    /// <summary>
    ///     We have no idea we have failed to determine what type
    /// </summary>
    Unknown,

    /// <summary>
    ///     The main part that all files has
    /// </summary>
    Legacy,

    /// <summary>
    ///     Is version 8-10, which is 2D only
    /// </summary>
    S5
}
