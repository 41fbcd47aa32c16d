namespace ZenriVel.DotNetShared
{
    /// <summary>
    /// Struct for RGB for just passing data, not processing.
    /// </summary>
    public readonly record struct RGBStruct(byte R, byte G, byte B);
}
