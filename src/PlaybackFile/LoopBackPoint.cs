/*
 * A loop range given in centiseconds with its playback speed, stored as 16 bytes: two Int32 times
 * followed by a double.
 */
using System.IO;

namespace ZenriVel.DotNetShared.PlaybackFile;

public class LoopBackPoint
{
    public LoopBackPoint(int startCSec, int endCSec, double speedRatio)
    {
        StartCSec = startCSec;
        EndCSec = endCSec;
        SpeedRatio = speedRatio;
    }

    /// <exception cref="InvalidDataException"/>   
    /// <exception cref="IOException"/>   
    /// <exception cref="EndOfStreamException"/>   
    internal LoopBackPoint(BinaryReader reader)
    {
        StartCSec = reader.ReadInt32();
        EndCSec = reader.ReadInt32();
        SpeedRatio = reader.ReadDouble();
    }

    public int StartCSec { get; }
    public int EndCSec { get; }
    public double SpeedRatio { get; }

    /// <summary>
    /// A point whose start equals its end, such as 500 to 500, counts as an end marker rather than
    /// a range.
    /// </summary>
    public bool IsEndMarker => StartCSec == EndCSec;
    
    internal void Save(BinaryWriter writer)
    {
        writer.Write(StartCSec);
        writer.Write(EndCSec);
        writer.Write(SpeedRatio);
    }
}
