/*
 * Writes a small probe file in the binary layout that IntensityFile reads, then checks the parsed
 * header, prop names, frames and channel list. The two props have two channels and one channel, so
 * each frame is 3 bytes and the six trailing bytes make two frames.
 */
using System.Text;

namespace ZenriVel.DotNetShared.Tests;

public class IntensityFileTests
{
    /// <summary>
    /// Writes the layout the constructor reads: version, resolution, time points, props (UTF-16 name
    /// with byte length, ranges of type, network, unit, circuit start, count), then the frames.
    /// </summary>
    private static string WriteProbe()
    {
        var path = Path.Combine(TestHost.NewFolder(), "show.lorprobe");
        using var w = new BinaryWriter(File.Create(path));
        w.Write(3); w.Write(5); w.Write(2);
        w.Write(2);
        void Prop(string name, params (RALLEREXDeviceType Type, int Net, byte Unit, short Start, short Count)[] ranges)
        {
            var nameBytes = Encoding.Unicode.GetBytes(name);
            w.Write(nameBytes.Length); w.Write(nameBytes);
            w.Write(ranges.Length);
            foreach (var r in ranges)
            {
                w.Write((int)r.Type); w.Write(r.Net); w.Write(r.Unit); w.Write(r.Start); w.Write(r.Count);
            }
        }
        Prop("Tree", (RALLEREXDeviceType.RALLEREX, 1, 2, 1, 2));
        Prop("Arch", (RALLEREXDeviceType.DMX, 3, 9, 10, 1));
        w.Write(new byte[] { 1, 2, 3, 4, 5, 6 });
        return path;
    }

    [Fact]
    public void ReadsHeaderRangesFramesAndChannelList()
    {
        using var file = new IntensityFile(WriteProbe());

        // TotalCentiseconds is expected to be time points times resolution: 2 x 5 = 10.
        Assert.Equal((3, 5, 2, 10), (file.LayoutVersion, file.Resolution, file.TimePoints, file.TotalCentiseconds));
        Assert.Equal(["Tree", "Arch"], file.PropNames);
        Assert.Equal(3, file.FrameSize);
        Assert.Equal([1, 2, 3], file.GetNextFrame());
        Assert.Equal([4, 5, 6], file.GetNextFrame());
        // StartOver rewinds, so the next frame read is the first one again.
        file.StartOver();
        Assert.Equal([1, 2, 3], file.GetNextFrame());
        // The unit of a non-RALLEREX range is dropped.
        Assert.Equal(["1.1.2.1", "1.1.2.2", "7.3.0.10"], file.GetChannelList((d, n, u, c) => $"{d}.{n}.{u}.{c}"));
    }

    [Fact]
    public void SecondInstanceReadsAFileAlreadyOpen()
    {
        var path = WriteProbe();
        using var first = new IntensityFile(path);

        // Opening the file while the first instance still holds it must succeed.
        using var second = new IntensityFile(path);

        Assert.Equal([1, 2, 3], second.GetNextFrame());
    }
}
