/*
 * Checks Crc16 and MathUtils against known values: BCD and nibble conversions, flag tests,
 * rounding division, percentages, MIDI note and frequency conversions, big-endian bytes and
 * interpolation. A theory checks the order tests on sorted, reverse-sorted, unsorted and empty
 * lists.
 */
using SkiaSharp;

namespace ZenriVel.DotNetShared.Tests;

public class MathTests
{
    [Fact]
    public void ChecksumAndMathJobsGiveKnownValues()
    {
        var crc = new Crc16();
        // 0xBB3D is the standard CRC-16/ARC check value for "123456789".
        Assert.Equal(0xBB3D, crc.ComputeChecksum("123456789"u8.ToArray()));
        Assert.Equal(0, crc.ComputeChecksum([]));
        Assert.Equal(BitConverter.GetBytes((ushort)0xBB3D), crc.ComputeChecksumBytes("123456789"u8.ToArray()));

        Assert.Equal(47, MathUtils.BcdToInt(0x47));
        Assert.Equal(0x47, MathUtils.ByteToBcd(47));
        Assert.Equal((4, 7), (MathUtils.NibbleUpper(0x47), MathUtils.NibbleLower(0x47)));
        Assert.True(MathUtils.HasFlag(0b1011, 0b0011));
        Assert.False(MathUtils.HasFlag(0b1001L, 0b0011));
        // Halves round away from zero: 15 gives 2, -15 gives -2 and 14 gives 1.
        Assert.Equal((2, -2, 1), (MathUtils.Div10(15), MathUtils.Div10(-15), MathUtils.Div10(14)));
        // 128 is 50.2% of 255 and is expected as 50.
        Assert.Equal((50, 100, 0), (MathUtils.ByteToPct(128), MathUtils.ByteToPct(255), MathUtils.ByteToPct(0)));
        Assert.Equal(1, MathUtils.OneIfNotNull(""));

        Assert.Equal(440, MathUtils.MidiNoteToFreq(69), 6);
        // 880 Hz is one octave, or 12 notes, above the 440 Hz of note 69.
        Assert.Equal(81, MathUtils.FreqToMidiNote(880), 6);
        Assert.Equal(0, MathUtils.FreqToMidiNote(0));
        Assert.Equal("C4", MathUtils.MidiNoteToNoteName(60));
        Assert.Equal("", MathUtils.MidiNoteToNoteName(11));
        // 445 Hz is nearest to 440, so the note is A4.
        Assert.Equal("A4", MathUtils.FreqToNoteName(445));
        Assert.Equal(MathUtils.FrequencyC0, MathUtils.MidiNoteToFreq(MathUtils.MidiC0), 3);

        Assert.Equal(new byte[] { 0x01, 0x02, 0x03, 0x04 }, MathUtils.GetBigEndian(0x01020304));
        Assert.Equal(2.5f, MathUtils.Interpolate(0f, 10f, 0.25f));
        Assert.Equal(new SKPoint(2.5f, 15f), MathUtils.Interpolate(new SKPoint(0, 10), new SKPoint(10, 30), 0.25f));
    }

    /// <summary>
    /// Equal neighbours count as ordered, and an empty list counts as both increasing and
    /// decreasing.
    /// </summary>
    [Theory]
    [InlineData(new int[0], true, true)]
    [InlineData(new[] { 1, 2, 2, 5 }, true, false)]
    [InlineData(new[] { 5, 2, 2, 1 }, false, true)]
    [InlineData(new[] { 1, 3, 2 }, false, false)]
    public void OrderChecksAllowEqualNeighbours(int[] values, bool increasing, bool decreasing)
    {
        Assert.Equal(increasing, MathUtils.IsIncreasingOrder([.. values]));
        Assert.Equal(decreasing, MathUtils.IsDecreasingOrder([.. values]));
    }
}
