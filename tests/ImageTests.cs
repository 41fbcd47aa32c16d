/*
 * Checks how ImageInfo loads PNG, BMP and GIF data, checks ImageCache name conversion and, in
 * ImageCacheTests, the shared Global.ImageCache. Png and PngFile make solid red images. Gif writes
 * small GIFs byte by byte, so frame delays, disposal and rectangles are exact. Frame pixels are
 * compared with SkiaSharp's own SKCodec decoding of each frame. The cache test sets up a known
 * eviction order through its sequence of GetFile calls.
 */
using SkiaSharp;

namespace ZenriVel.DotNetShared.Tests;

public class ImageTests
{
    internal static byte[] Png(int width, int height)
    {
        using var bitmap = new SKBitmap(width, height);
        bitmap.Erase(SKColors.Red);
        return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
    }

    internal static string PngFile(string folder, string name, int width = 4, int height = 3)
    {
        var path = Path.Combine(folder, name);
        File.WriteAllBytes(path, Png(width, height));
        return path;
    }

    /// <summary>A GIF with one 1x1 red frame per delay (in hundredths of a second).</summary>
    private static byte[] Gif(params byte[] delays) => Gif([.. delays.Select(delay => (delay, (byte)1, (byte)0, (byte)0, (byte)1, (byte)1, 1))]);

    /// <summary>
    /// A 4x4 GIF with one frame per entry: its delay (in hundredths of a second), disposal (1 keep,
    /// 2 restore background, 3 restore previous), rectangle and colour index (1 red, 2 green,
    /// 3 blue; 0 is transparent).
    /// </summary>
    private static byte[] Gif(params (byte Delay, byte Disposal, byte X, byte Y, byte Width, byte Height, int Colour)[] frames)
    {
        var bytes = new List<byte>("GIF89a"u8.ToArray()) { 4, 0, 4, 0, 0x81, 0, 0, 0, 0, 0, 255, 0, 0, 0, 255, 0, 0, 0, 255 };
        foreach (var (delay, disposal, x, y, width, height, colour) in frames)
        {
            // Disposal goes into bits 2 to 4 of the packed byte, and the low bit turns on the
            // transparent colour index.
            bytes.AddRange([0x21, 0xF9, 4, (byte)(disposal << 2 | 1), delay, 0, 0, 0]); // graphic control: disposal, delay, transparent 0
            bytes.AddRange([0x2C, x, 0, y, 0, width, 0, height, 0, 0]);
            // LZW data in 3-bit codes: a clear code (4) before every two pixels keeps the code size,
            // then the end code (5).
            var codes = Enumerable.Range(0, width * height).SelectMany(p => p % 2 == 0 ? new[] { 4, colour } : [colour]).Append(5).ToArray();
            // Each code takes three bits and the total is rounded up to whole bytes: a 2x2 frame
            // gives codes 4, c, c, 4, c, c, 5, which is 21 bits or 3 bytes.
            var data = new byte[(codes.Length * 3 + 7) / 8];
            // Bit i of the stream is bit i % 3 of code i / 3, stored least significant first at
            // bit i % 8 of byte i / 8.
            for (int bit = 0; bit < codes.Length * 3; bit++)
                data[bit / 8] |= (byte)((codes[bit / 3] >> (bit % 3) & 1) << (bit % 8));
            // The minimum code size 2 is followed by one length-prefixed sub-block and a zero
            // terminator. A 4x4 frame needs at most 25 codes, which is 10 bytes, so one block is
            // enough.
            bytes.AddRange([2, (byte)data.Length, .. data, 0]);
        }
        bytes.Add(0x3B);
        return bytes.ToArray();
    }

    [Fact]
    public void LoadFileGivesPngWithItsSize()
    {
        using var image = ImageInfo.LoadFile(PngFile(TestHost.NewFolder(), "a.png", 40, 30), CancellationToken.None);

        Assert.Equal(1, image.FrameCount);
        Assert.Equal((40, 30), (image.FirstImage.Width, image.FirstImage.Height));
    }

    [Fact]
    public void LoadBytesScalesImageLargerThanMaxPixelDimension()
    {
        // A 400x200 image with a limit of 100 is expected to shrink to 100x50, keeping its aspect
        // ratio, and RawBytes should hold the smaller image.
        using var image = ImageInfo.LoadBytes(Png(400, 200), CancellationToken.None, maxPixelDimension: 100);

        Assert.Equal((100, 50), (image.FirstImage.Width, image.FirstImage.Height));
        using var reencoded = SKBitmap.Decode(image.RawBytes);
        Assert.Equal(100, reencoded.Width);
    }

    [Fact]
    public void LoadBytesKeepsTheFileBytesOfAScaledImageItCannotEncode()
    {
        // A 4x2 24-bit BMP (file header, info header, two rows of four white pixels).
        using var stream = new MemoryStream();
        using (var w = new BinaryWriter(stream))
        {
            w.Write("BM"u8); w.Write(78); w.Write(0); w.Write(54);
            w.Write(40); w.Write(4); w.Write(2); w.Write((short)1); w.Write((short)24);
            w.Write(new byte[24]); w.Write(Enumerable.Repeat((byte)255, 24).ToArray());
        }
        var bmp = stream.ToArray();

        // The 4x2 image with a limit of 2 is expected at 2x1, yet RawBytes must still equal the
        // original BMP bytes.
        using var image = ImageInfo.LoadBytes(bmp, CancellationToken.None, maxPixelDimension: 2);

        Assert.Equal((2, 1), (image.FirstImage.Width, image.FirstImage.Height));
        Assert.Equal(bmp, image.RawBytes);
    }

    [Fact]
    public void LoadBytesGivesGifFramesWithCumulativeTimes()
    {
        // Delays of 0, 5 and 1 hundredths are expected to last 100, 50 and 100 ms, so the finish
        // times add up to 100, 150 and 250.
        using var image = ImageInfo.LoadBytes(Gif(0, 5, 1), CancellationToken.None);

        Assert.Equal([100, 150, 250], image.ImageList.Select(f => f.FinishTime.TotalMilliseconds));
        Assert.Equal(TimeSpan.FromMilliseconds(250), image.TotalTime);
    }

    [Fact]
    public void GifFramesEqualEachFrameDecodedAloneAfterEveryDisposal()
    {
        // The frames are a full red frame that is kept, a green top-left square restored to
        // background, a blue bottom-right square restored to the previous frame, and one green
        // pixel at (3, 0).
        var gif = Gif((10, 1, 0, 0, 4, 4, 1), (10, 2, 0, 0, 2, 2, 2), (10, 3, 2, 2, 2, 2, 3), (10, 1, 3, 0, 1, 1, 2));

        using var image = ImageInfo.LoadBytes(gif, CancellationToken.None);

        using var codec = SKCodec.Create(new MemoryStream(gif));
        Assert.Equal(4, image.FrameCount);
        for (int i = 0; i < image.FrameCount; i++)
        {
            using var alone = new SKBitmap(codec.Info);
            // Prior frame -1 makes SKCodec decode frame i by itself, together with any earlier
            // frames it depends on.
            codec.GetPixels(alone.Info, alone.GetPixels(), new SKCodecOptions(i, -1));
            Assert.Equal(alone.Pixels, image.ImageList[i].Bitmap.Pixels);
        }
    }

    [Fact]
    public void EmbeddedNameRoundTripsToExternalName()
    {
        var embedded = ImageCache.ExternalNameToEmbeddedName(Path.Combine("x", "tree.png"));

        Assert.True(ImageCache.IsEmbbedFileReference(embedded));
        // The folder of the external name is not kept, and converting back places the file in the
        // given folder.
        Assert.Equal(Path.Combine("show", "tree.png"), ImageCache.EmbeddedNameToExternalName(embedded, "show"));
    }
}

/// <summary>
/// Tests in this collection run one at a time, as they share Global.ImageCache.
/// </summary>
[Collection("Global.ImageCache")]
public class ImageCacheTests
{
    [Fact]
    public void CacheKeepsEntriesEvictsLeastRecentlyUsedAndKeepsEmbedded()
    {
        var cache = Global.ImageCache;
        cache.Clear();
        var folder = TestHost.NewFolder();
        var files = Enumerable.Range(0, 26).Select(i => ImageTests.PngFile(folder, $"{i}.png")).ToArray();
        Assert.True(cache.AddEmbeddedEntry("*logo", ImageTests.Png(2, 2), CancellationToken.None));

        var first = cache.GetFile(files[0], CancellationToken.None);
        Assert.Same(first, cache.GetFile(files[0], CancellationToken.None));
        foreach (var file in files.Skip(1).Take(24))
        {
            cache.GetFile(file, CancellationToken.None);
        }
        // The test expects room for 25 file entries besides the embedded one, so loading file 25
        // then evicts file 1.
        cache.GetFile(files[0], CancellationToken.None); // now files[1] is the least recently used
        cache.GetFile(files[25], CancellationToken.None);

        Assert.False(cache.TryGetValue(files[1], out _));
        Assert.True(cache.TryGetValue(files[0], out _));
        Assert.True(cache.TryGetValue("*logo", out _));
        Assert.Equal(["*logo"], cache.EmbeddableFileNames);
        // Clearing leaves the shared cache empty for other tests.
        cache.Clear();
    }
}
