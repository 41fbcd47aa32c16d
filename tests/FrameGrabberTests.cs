/*
 * Tests the shared FrameGrabber registry with XyzGrabber, which opens any file whose name does not
 * start with "bad". Before each test the constructor registers it on FrameGrabber.Instance,
 * together with a type that is not a grabber. Extensions match whatever their case.
 * CreateFrameGrabber throws ArgumentException for extensions that are not registered, while
 * TestFile reports failures as false.
 */
using SkiaSharp;

namespace ZenriVel.DotNetShared.Tests;

public class FrameGrabberTests
{
    /// <summary>Stands for a host's movie plug-in: files named "bad..." fail to open.</summary>
    public sealed class XyzGrabber(string filename) : OS.Interfaces.IFrameGrabber
    {
        public string Filename { get; } = filename;
        public int Width => 1;
        public int Height => 1;
        public long Duration => 0;
        public void Open(TimeSpan timeout, CancellationToken token)
        {
            if (Path.GetFileName(Filename).StartsWith("bad")) throw new IOException("cannot open");
        }
        public void Close() { }
        public SKBitmap GetFrameAt(long millisecond) => new(Width, Height);
        public void Dispose() { }
    }

    private readonly FrameGrabber grabbers = FrameGrabber.Instance;

    public FrameGrabberTests()
    {
        grabbers.Register(".xyz", typeof(XyzGrabber));
        grabbers.Register(".abc", typeof(string)); // not an IFrameGrabber: ignored
    }

    [Fact]
    public void CreatesRegisteredGrabberWhateverTheExtensionCase()
    {
        var grabber = grabbers.CreateFrameGrabber("a.XYZ");

        Assert.Equal("a.XYZ", Assert.IsType<XyzGrabber>(grabber).Filename);
        Assert.Contains("*.xyz", grabbers.FileDialogFilter);
        // The same file name must give the same lock object each time.
        Assert.Same(grabbers.GetMovieFileLockObject("a.XYZ"), grabbers.GetMovieFileLockObject("a.XYZ"));
    }

    [Theory]
    [InlineData("a.mov")]
    [InlineData("a.abc")]
    [InlineData("")]
    public void UnknownExtensionThrows(string filename)
    {
        Assert.Throws<ArgumentException>(() => grabbers.CreateFrameGrabber(filename));
    }

    [Theory]
    [InlineData("good.xyz", true)]
    [InlineData("bad.xyz", false)]
    [InlineData("good.mov", false)]
    public void TestFileTellsWhetherTheFirstFrameLoads(string filename, bool expected)
    {
        Assert.Equal(expected, grabbers.TestFile(filename, CancellationToken.None));
    }
}
