/*
 * Writes playback files with a test subclass of PlaybackBase and reads them back through
 * PlaybackReader. The writer lays out a header, an index of section offsets and then the
 * compressed sections. The tests check that settings, loops, lights-off commands and per-second
 * commands survive the round trip. They also check that damaged headers or oversized commands are
 * refused with the file closed, and that a compressed second accepts no more changes.
 */
using ZenriVel.DotNetShared.PlaybackFile;

namespace ZenriVel.DotNetShared.Tests;

public class PlaybackTests
{
    /// <summary>
    /// Writes a playback file the way the host's writer does: header, index obfuscated with
    /// Random(indexCount), then the settings, loops, lights-off and per-second sections.
    /// </summary>
    private sealed class Writer : PlaybackBase
    {
        /// <summary>
        /// SetLength(250) reads back as a Length of 2500 and yields three seconds, numbered 0 to 2.
        /// </summary>
        public Writer(int lengthCs, string media)
        {
            SetLength(lengthCs);
            SetMusicFilename(media);
            CommandKey = "key";
            PreviewId = "preview";
            PreviewRevision = 3;
            EnhancedRallerexFlags = new Flags32(5);
            Author = "author";
            MusicTitle = "title";
            AddLoop(new LoopBackPoint(100, 200, 1.5));
        }

        public byte[] Write(int version = CurrentFileVersion)
        {
            // Each section must be compressed before its CompressedData is written.
            LightsOff.Compress();
            var sections = new List<byte[]> { SettingsToBytes(), LoopsToBytes(), LightsOff.CompressedData };
            foreach (var second in Seconds)
            {
                second.Compress();
                sections.Add(second.CompressedData);
            }
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            writer.Write(FilePrefix);
            writer.Write(version);
            // Prefix, version and count fill the first 12 bytes, which puts the count at bytes 8
            // to 11.
            writer.Write(sections.Count);
            // Each 8-byte offset is XORed with 8 bytes drawn from a Random seeded with the section
            // count, so the stored values depend on that count.
            var random = new Random(sections.Count);
            // The sections start right after the index, which holds one long per section. With 4
            // sections, the first starts at 12 + 32 = 44.
            long offset = 12 + 8 * sections.Count;
            foreach (var section in sections)
            {
                var xor = new byte[8];
                random.NextBytes(xor);
                writer.Write(offset ^ BitConverter.ToInt64(xor));
                offset += section.Length;
            }
            // The sections are written in index order, matching the running offsets.
            sections.ForEach(writer.Write);
            writer.Flush();
            return stream.ToArray();
        }
    }

    private static string Save(byte[] data)
    {
        var path = Path.Combine(TestHost.NewFolder(), "show.lorplay");
        File.WriteAllBytes(path, data);
        return path;
    }

    [Fact]
    public void PlaybackReaderReadsBackSettingsLoopsLightsOffAndSeconds()
    {
        var writer = new Writer(250, "song.mp4");
        // Lights-off gets one full 512-channel DMX frame for universe 2.
        writer.LightsOff.AddCommand(new DMXIntensitiesCommand(0, 2, 1, new byte[512], false));
        writer.Seconds[0].AddCommand(new RALLEREXIntensitiesCommand(40, 1, 0x1A, 5, [1, 2, 3, 4], true));
        writer.Seconds[0].AddCommand(new DMXChannelCommand(10, 1, 10, ChannelEffectEnum.SHIMMER, 0, 255, 100, true));
        writer.Seconds[0].AddCommand(new RALLEREXCircuitCommand(30, 0, 2, 7, ChannelEffectEnum.TWINKLE, 10, 20, 50, false));
        writer.Seconds[0].AddCommand(new DMXIntensitiesCommand(20, 3, 10, [7, 8, 9], false));
        writer.Seconds[2].AddCommand(new DMXChannelCommand(5, 4, 1, ChannelEffectEnum.INTENSITY, 9, 9, 0, false));

        using var reader = new PlaybackReader(Save(writer.Write()));

        Assert.Equal((2500, "key", "preview", 3, 5, "author", "title"),
            (reader.Length, reader.CommandKey, reader.PreviewId, reader.PreviewRevision, reader.EnhancedRallerexFlags.Value, reader.Author, reader.MusicTitle));
        Assert.Equal(Path.Combine(TestHost.Paths.GetDirectory(PathIds.Audio), "song.mp4"), reader.MediaFilename);
        Assert.True(reader.IsVideoMedia);
        Assert.False(reader.IsAnimation);
        var loop = Assert.Single(reader.LoopList);
        Assert.Equal((100, 200, 1.5), (loop.StartCSec, loop.EndCSec, loop.SpeedRatio));
        var off = Assert.IsType<DMXIntensitiesCommand>(Assert.Single(reader.LightsOff.LightCommands));
        Assert.Equal((2, 512), (off.Universe, off.IntensityData.Length));

        Assert.Equal(3, reader.Seconds.Count);
        reader.LoadAllSeconds();
        var first = reader.Seconds[0].LightCommands;
        // The commands were added out of order but read back sorted by send time: 10, 20, 30, 40.
        Assert.Equal(new short[] { 10, 20, 30, 40 }, first.Select(c => c.SendTime));
        // Three values from channel 10 read as 10 to 12. Network 1 is Aux A and unit 0x1A prints
        // as 1A, so four values from circuit 5 give 5 to 8.
        Assert.Equal(new[]
        {
            "DMX Univ 1-10 SHIMMER 0 to 255",
            "DMX Univ 3: 10 to 12",
            "RALLEREX Regular-02-7 TWINKLE 10 to 20 for 50",
            "RALLEREX Aux A-1A: 5 to 8",
        }, first.Select(c => c.Description));
        Assert.Equal(new[] { true, false, false, true }, first.Select(c => c.MasterDimmable));
        Assert.Equal(new byte[] { 7, 8, 9 }, ((DMXIntensitiesCommand)first[1]).IntensityData);
        Assert.Equal(100, ((DMXChannelCommand)first[0]).Duration);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, ((RALLEREXIntensitiesCommand)first[3]).IntensityData);
        Assert.Empty(reader.Seconds[1].LightCommands);
        Assert.Equal("DMX Univ 4-1 INTENSITY 9 to 9", reader.Seconds[2].LightCommands[0].Description);

        // Loading only second 1 leaves seconds 0 and 2 unloaded.
        reader.LoadSeconds(1, 1);
        Assert.Equal(new[] { false, true, false }, reader.Seconds.Select(s => s != null));
    }

    [Theory]
    [InlineData("prefix")]
    [InlineData("version")]
    [InlineData("index count")]
    [InlineData("index offset")]
    [InlineData("run length")]
    public void InvalidPlaybackFilesAreRefused(string fault)
    {
        var writer = new Writer(50, string.Empty);
        // A 513-value frame makes the file unreadable, while 512 values are accepted.
        writer.LightsOff.AddCommand(new RALLEREXIntensitiesCommand(0, 0, 1, 1, new byte[fault == "run length" ? 513 : 512], false));
        var data = writer.Write(fault == "version" ? PlaybackBase.CurrentFileVersion + 1 : PlaybackBase.CurrentFileVersion);
        switch (fault)
        {
            case "prefix": data[0] = (byte)'X'; break;
            // Overwrites the count at bytes 8 to 11 so that it no longer matches the sections
            // written.
            case "index count": BitConverter.GetBytes(2).CopyTo(data, 8); break;
            // Byte 27 is the high byte of the second index entry, which spans bytes 20 to 27 in
            // little-endian order. Flipping a bit there moves that offset far outside the file.
            case "index offset": data[27] ^= 0x40; break;
        }

        var path = Save(data);
        Assert.Throws<InvalidDataException>(() => new PlaybackReader(path).Dispose());
        // The refused file is closed, so it opens with no sharing.
        File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();
    }

    [Fact]
    public void OneSecondRefusesChangesAfterCompress()
    {
        var second = new OneSecond();
        second.Compress();

        // A second can be compressed only once, and adding a command afterwards is refused as
        // well.
        Assert.Throws<InvalidOperationException>(second.Compress);
        Assert.Throws<InvalidOperationException>(() => second.AddCommand(new LastCommand()));
    }
}
