/*
 * Exercises DirectoryCopier and JsonSettingsManager on real files in folders from
 * TestHost.NewFolder. The copier tests build one source tree with MakeTree and check overwriting,
 * an excluded folder name, the order of progress reports, a missing source and the error callback.
 * The callback's return value decides whether copying goes on. The settings tests check the
 * fallback to a fresh Settings, saving and reading back through new manager instances, and the
 * default file location.
 */
namespace ZenriVel.DotNetShared.Tests;

public class FileTests
{
    /// <summary>Records reports as they come (Progress&lt;T&gt; would post them later).</summary>
    private sealed class ListProgress : List<int>, IProgress<int>
    {
        /// <summary>
        /// Adding at once, on the reporting thread, means every report is already in the list when
        /// Copy's task completes.
        /// </summary>
        public void Report(int value) => Add(value);
    }

    /// <summary>
    /// Builds four files whose text is "new " plus their relative path, including a nested file and
    /// one under the folder named skip. The folders are made before each write.
    /// </summary>
    private static string MakeTree()
    {
        var src = TestHost.NewFolder();
        foreach (var rel in new[] { "a.txt", "sub/b.txt", "sub/deep/c.txt", "skip/d.txt" })
        {
            var path = Path.Combine(src, rel);
            FileUtils.CreateDirectoryForFile(path);
            File.WriteAllText(path, "new " + rel);
        }
        return src;
    }

    [Theory]
    [InlineData(false, "old")]
    [InlineData(true, "new a.txt")]
    public async Task DirectoryCopierCopiesTreeSkippingFolderAndKeepingOrOverwriting(bool overwrite, string expectedA)
    {
        var src = MakeTree();
        var dst = TestHost.NewFolder();
        // A file already sits at the destination, so the overwrite flag decides whether its text
        // stays "old".
        File.WriteAllText(Path.Combine(dst, "a.txt"), "old");
        var progress = new ListProgress();

        await new DirectoryCopier(_ => Task.FromResult(false)).Copy(src, dst, true, ["skip"], overwrite, progress, CancellationToken.None);

        Assert.Equal(expectedA, File.ReadAllText(Path.Combine(dst, "a.txt")));
        Assert.Equal("new sub/deep/c.txt", File.ReadAllText(Path.Combine(dst, "sub", "deep", "c.txt")));
        Assert.False(Directory.Exists(Path.Combine(dst, "skip")));
        // Comparing the reports with a sorted copy checks that they never go down, and the last
        // report must be 100.
        Assert.Equal(progress.Order(), progress);
        Assert.Equal(100, progress[^1]);
    }

    [Fact]
    public async Task DirectoryCopierThrowsForMissingSource()
    {
        var copier = new DirectoryCopier(_ => Task.FromResult(true));
        await Assert.ThrowsAsync<DirectoryNotFoundException>(() =>
            copier.Copy(Path.Combine(TestHost.NewFolder(), "none"), TestHost.NewFolder(), true, [], true, null!, CancellationToken.None));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task DirectoryCopierHandsCopyErrorsToTheCallback(bool handled)
    {
        var src = MakeTree();
        var dst = TestHost.NewFolder();
        Directory.CreateDirectory(Path.Combine(dst, "a.txt")); // a folder where the file should go
        var errors = new List<Exception>();
        // The callback records each exception and returns handled. True lets the copy go on, and
        // false makes Copy fail with that same exception.
        var copier = new DirectoryCopier(e => { errors.Add(e); return Task.FromResult(handled); });

        // The excluded-folder list is null here, so skip/d.txt is copied in the handled case.
        var copy = copier.Copy(src, dst, true, null!, true, null!, CancellationToken.None);

        if (handled)
        {
            await copy;
            Assert.True(File.Exists(Path.Combine(dst, "skip", "d.txt")));
        }
        else
        {
            Assert.Same(errors.Single(), await Assert.ThrowsAnyAsync<Exception>(() => copy));
        }
        // Only a.txt fails, so the callback runs once either way.
        Assert.Single(errors);
    }

    public class Settings
    {
        public string Name { get; set; } = "default";
        public int Count { get; set; }
    }

    /// <summary>A type of its own, so its default file is this test's alone.</summary>
    public class FileTestsDefaultSettings
    {
    }

    /// <summary>
    /// A missing file, broken JSON and the JSON literal null each give a new Settings with its
    /// default Name.
    /// </summary>
    [Theory]
    [InlineData(null)]
    [InlineData("{ not json")]
    [InlineData("null")]
    public void JsonSettingsManagerGivesNewSettingsForMissingOrInvalidFile(string? content)
    {
        var path = Path.Combine(TestHost.NewFolder(), "s.json");
        if (content != null)
        {
            File.WriteAllText(path, content);
        }

        var settings = new JsonSettingsManager<Settings>(path).Settings;

        Assert.Equal("default", settings.Name);
    }

    [Fact]
    public async Task JsonSettingsManagerSavesAndReadsBack()
    {
        var path = Path.Combine(TestHost.NewFolder(), "s.json");
        var manager = new JsonSettingsManager<Settings>(path);
        manager.Settings.Name = "saved";
        manager.Save();
        Assert.Equal("saved", new JsonSettingsManager<Settings>(path).Settings.Name);

        manager.Settings.Count = 7;
        await manager.SaveAsync();
        Assert.Equal(7, new JsonSettingsManager<Settings>(path).Settings.Count);
    }

    [Fact]
    public void JsonSettingsManagerDefaultFileIsInCommonData()
    {
        var manager = new JsonSettingsManager<FileTestsDefaultSettings>();

        Assert.Equal(Path.Combine(TestHost.Paths.GetDirectory(PathIds.CommonData), "FileTestsDefaultSettings.json"), manager.Filepath);
    }
}
