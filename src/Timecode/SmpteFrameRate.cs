namespace ZenriVel.DotNetShared.Timecode
{
    /// <summary>
    /// The SMPTE frame rates a time code can be counted in.
    /// </summary>
    public enum SmpteFrameRate
    {
        Smpte24,
        Smpte25,
        Smpte2997Drop,
        Smpte2997NonDrop,
        Smpte30
    }
}
