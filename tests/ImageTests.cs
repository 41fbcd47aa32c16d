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

    /// <summary>A 1x1 GIF with one frame per delay (in hundredths of a second).</summary>
    private static byte[] Gif(params byte[] delays)
    {
        var bytes = new List<byte>("GIF89a"u8.ToArray()) { 1, 0, 1, 0, 0x80, 0, 0, 0, 0, 0, 255, 255, 255 };
        foreach (var delay in delays)
        {
            bytes.AddRange([0x21, 0xF9, 4, 0, delay, 0, 0, 0]);           // graphic control: delay
            bytes.AddRange([0x2C, 0, 0, 0, 0, 1, 0, 1, 0, 0]);           // image descriptor 1x1
            bytes.AddRange([2, 2, 0x44, 0x01, 0]);                       // LZW data: one pixel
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
        using var image = ImageInfo.LoadBytes(Png(400, 200), CancellationToken.None, maxPixelDimension: 100);

        Assert.Equal((100, 50), (image.FirstImage.Width, image.FirstImage.Height));
        using var reencoded = SKBitmap.Decode(image.RawBytes);
        Assert.Equal(100, reencoded.Width);
    }

    [Fact]
    public void LoadBytesGivesGifFramesWithCumulativeTimes()
    {
        using var image = ImageInfo.LoadBytes(Gif(0, 5, 1), CancellationToken.None);

        Assert.Equal([100, 150, 250], image.ImageList.Select(f => f.FinishTime.TotalMilliseconds));
        Assert.Equal(TimeSpan.FromMilliseconds(250), image.TotalTime);
    }

    [Fact]
    public void EmbeddedNameRoundTripsToExternalName()
    {
        var embedded = ImageCache.ExternalNameToEmbeddedName(Path.Combine("x", "tree.png"));

        Assert.True(ImageCache.IsEmbbedFileReference(embedded));
        Assert.Equal(Path.Combine("show", "tree.png"), ImageCache.EmbeddedNameToExternalName(embedded, "show"));
    }
}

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
        cache.GetFile(files[0], CancellationToken.None); // now files[1] is the least recently used
        cache.GetFile(files[25], CancellationToken.None);

        Assert.False(cache.TryGetValue(files[1], out _));
        Assert.True(cache.TryGetValue(files[0], out _));
        Assert.True(cache.TryGetValue("*logo", out _));
        Assert.Equal(["*logo"], cache.EmbeddableFileNames);
        cache.Clear();
    }
}
