/*
 * Tests the SMPTE decoder by building LTC audio from known time codes, feeding it through the
 * decoder, and checking which time codes come out and which rate text it reports. Ltc makes the
 * signal. Decode starts a decoder at 48 kHz and feeds it the samples.
 */
using ZenriVel.DotNetShared.Timecode;

namespace ZenriVel.DotNetShared.Tests;

public class SmpteTests
{
    /// <summary>
    /// LTC at 48 kHz: 80 biphase-mark bits a frame (a level change starts every bit, a 1 changes
    /// again mid-bit), the BCD fields at their bit offsets and the sync word in bits 64-79.
    /// </summary>
    private static short[] Ltc(int framesPerSecond, bool dropFrame, params (int H, int M, int S, int F)[] codes)
    {
        // Integer division sets the bit length in samples. At 30 fps it is 48000 / 2400 = 20
        // samples, and at 25 fps it is 48000 / 2000 = 24.
        var samplesPerBit = 48000 / (framesPerSecond * 80);
        var audio = new List<short>();
        short level = 16000;
        void Run(int samples)
        {
            // The level flips before every run is written, so each run starts with a level change,
            // as biphase mark needs.
            level = (short)-level;
            audio.AddRange(Enumerable.Repeat(level, samples));
        }
        foreach (var (h, m, s, f) in codes)
        {
            var bits = new bool[80];
            void Put(int at, int value, int width)
            {
                for (var i = 0; i < width; i++)
                    bits[at + i] = ((value >> i) & 1) == 1;
            }
            // Put writes the value least significant bit first. For frame 29 it puts 9 in bits 0-3
            // and 2 in bits 8-9.
            Put(0, f % 10, 4); Put(8, f / 10, 2); bits[10] = dropFrame;
            Put(16, s % 10, 4); Put(24, s / 10, 3); Put(32, m % 10, 4); Put(40, m / 10, 3);
            // Least significant bit first, this makes bits 64-79 read 0011111111111101.
            Put(48, h % 10, 4); Put(56, h / 10, 2); Put(64, 0b1011_1111_1111_1100, 16);
            foreach (var bit in bits)
            {
                // A 1 is two half runs and a 0 is one full run. At 20 samples a bit, a 1 is two
                // runs of 10, and an odd count gives the extra sample to the second run.
                if (bit) { Run(samplesPerBit / 2); Run(samplesPerBit - samplesPerBit / 2); }
                else Run(samplesPerBit);
            }
        }
        Run(samplesPerBit); // ends the last frame's last run
        return audio.ToArray();
    }

    private static SmpteDecoder Decode(short[] audio, SmpteFrameRate rate)
    {
        var decoder = new SmpteDecoder();
        decoder.Start(48000, rate);
        // Chunk makes buffers of 1000 samples, and the last one may be shorter.
        foreach (var buffer in audio.Chunk(1000))
            decoder.Process(buffer);
        return decoder;
    }

    [Fact]
    public void DecodesLtcAudioToTimeCodes()
    {
        var decoder = Decode(Ltc(30, false, (1, 2, 3, 4), (12, 34, 56, 29), (23, 59, 59, 0)), SmpteFrameRate.Smpte30);

        Assert.Equal(["01:02:03:04", "12:34:56:29", "23:59:59:00"], decoder.TimeCodes.Select(t => t.ToString()));
        Assert.Equal(new TimeCode(12, 34, 56, 29, SmpteFrameRate.Smpte30), decoder.TimeCodes[1]);
        Assert.Equal("29.97NDF", decoder.ReceivedFrameRate);
    }

    [Fact]
    public void NoiseGivesNoTimeCode()
    {
        // The fixed seed gives the same noise on every run.
        var random = new Random(8);
        var decoder = Decode(Enumerable.Range(0, 48000).Select(_ => (short)random.Next(short.MinValue, short.MaxValue)).ToArray(), SmpteFrameRate.Smpte30);

        Assert.Empty(decoder.TimeCodes);
        Assert.Equal("N/A", decoder.ReceivedFrameRate);
        Assert.True(decoder.PeriodList.Count < 100);
    }

    /// <summary>
    /// A time code is kept only when its frame number exists at the configured rate; drop frame
    /// skips frames 0 and 1 of each minute but every tenth.
    /// </summary>
    [Theory]
    [InlineData(25, false, SmpteFrameRate.Smpte25, 0, 24, "25NDF")]
    [InlineData(30, false, SmpteFrameRate.Smpte25, 0, 25, null)]
    [InlineData(30, true, SmpteFrameRate.Smpte2997Drop, 10, 0, "29.97DF")]
    [InlineData(30, true, SmpteFrameRate.Smpte2997Drop, 1, 1, null)]
    public void TimeCodeRefusesFramesOutsideItsRate(int fps, bool drop, SmpteFrameRate rate, int minutes, int frames, string? received)
    {
        var decoder = Decode(Ltc(fps, drop, (0, minutes, 0, frames)), rate);

        // Frame 25 does not exist at 25 fps, and frame 1 of minute 1 is a skipped drop-frame
        // number, so those rows expect no time code.
        Assert.Equal(received == null ? 0 : 1, decoder.TimeCodes.Count);
        if (received != null)
            Assert.Equal(received, decoder.ReceivedFrameRate);
        else
            Assert.Contains(rate.ToString(), decoder.ReceivedFrameRate);
    }
}
