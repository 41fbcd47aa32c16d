/*
 * Runs the online download jobs against files the tests write into TestHost.ServedFolder and fetch
 * by URL under TestHost.Paths.RALLEREXServer. Each test serves a file with Serve, runs one
 * downloader and then checks what was parsed or written to disk. Together they cover cached
 * downloads, URL joining, hub links, prop sources, the prop name list, preview tags, the shared
 * config and the update check. Several downloaders are singletons reading a fixed relative path,
 * so a test serves its file under exactly that path.
 */
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared.Online;

namespace ZenriVel.DotNetShared.Tests;

/// <summary>
/// The online jobs against the local server stand-in (TestHost.ServedFolder is what it serves).
/// </summary>
public class OnlineTests
{
    private static readonly ILogger Logger = Global.LogFactory.CreateLogger<OnlineTests>();

    /// <summary>Puts a file on the local server; returns its URL.</summary>
    private static string Serve(string relativePath, string content)
    {
        var path = Path.Combine(TestHost.ServedFolder, relativePath);
        // The relative path may name folders that do not exist yet.
        FileUtils.CreateDirectoryForFile(path);
        File.WriteAllText(path, content);
        return OnlineClient.UrlCombine(TestHost.Paths.RALLEREXServer, relativePath)!;
    }

    [Fact]
    public async Task DownloadToDiskFetchesKeepsCacheRefetchesAndKeepsCopyOnMissingFile()
    {
        // A fresh folder per run keeps cached copies from earlier runs from affecting the result.
        var relativePath = $"e1/{Guid.NewGuid():N}/file.txt";
        var url = Serve(relativePath, "one");
        var offline = TestHost.Paths.GetOfflinePath(url);
        var client = OnlineClient.Instance;

        Assert.True(await client.DownloadToDiskAsync(Logger, url, offline));
        Assert.Equal("one", File.ReadAllText(offline));
        Serve(relativePath, "two");
        // The server now holds "two", but the copy on disk is still within the cache time. Both
        // the async and the sync calls therefore skip the download, return false and leave "one"
        // in place.
        Assert.False(await client.DownloadToDiskAsync(Logger, url, offline));
        Assert.False(client.DownloadToDisk(Logger, url, offline, default));
        Assert.Equal("one", File.ReadAllText(offline));
        // A cacheHours value of -1 ignores the cached copy and fetches "two".
        Assert.True(client.DownloadToDisk(Logger, url, offline, default, cacheHours: -1));
        Assert.Equal("two", File.ReadAllText(offline));

        // A failed fetch returns false and keeps the last good copy on disk.
        Assert.False(await client.DownloadToDiskAsync(Logger, url + ".missing", offline, cacheHours: -1));
        Assert.False(client.DownloadToDisk(Logger, url + ".missing", offline, default, cacheHours: -1));
        Assert.Equal("two", File.ReadAllText(offline));
    }

    /// <summary>
    /// The parts join with exactly one slash between them. A leading slash is dropped, a missing
    /// one is added, a backslash becomes a slash, an empty middle part is skipped, and a null first
    /// part gives the second part alone.
    /// </summary>
    [Theory]
    [InlineData("http://a.test/", "/b.txt", null, "http://a.test/b.txt")]
    [InlineData("http://a.test", "b.txt", null, "http://a.test/b.txt")]
    [InlineData(null, "b.txt", null, "b.txt")]
    [InlineData("http://a.test/", "b/", "\\c.txt", "http://a.test/b/c.txt")]
    [InlineData("http://a.test/", "", "c.txt", "http://a.test/c.txt")]
    public void UrlCombineJoinsWithOneSlash(string? url1, string url2, string? url3, string expected)
        => Assert.Equal(expected, url3 == null ? OnlineClient.UrlCombine(url1, url2) : OnlineClient.UrlCombine(url1, url2, url3));

    [Fact]
    public async Task OnlineLinksReadHttpLinksOfServedHubConfig()
    {
        Serve("hub/lorhub.cfg", "<hub><URLs><Forum url=\"https://forum.test/\" index=\"2\"/><Files url=\"ftp://files.test/\"/></URLs></hub>");

        await RALLEREXOnlineLinks.Instance.DownloadDataAsync(default);

        // Only the https link counts, so the ftp entry is left out. Lookup by name ignores case:
        // "forum" finds the Forum entry.
        Assert.Equal(1, RALLEREXOnlineLinks.Instance.LinkCount);
        Assert.Equal("https://forum.test/", RALLEREXOnlineLinks.Instance.GetUrl("forum"));
        Assert.Null(RALLEREXOnlineLinks.Instance.GetUrl("Files"));
    }

    [Fact]
    public async Task PropLinksReadServedSourcesWithNameAndLink()
    {
        Serve("xmlprops/lorpropsources.xml", "<sources><source name=\"Props\" link=\"http://props.test/\" LightsColumn=\"Lights\"/><source name=\"No link\"/></sources>");

        await OnlinePropLinks.Instance.DownloadDataAsync(true, default);

        // The source with no link is dropped, leaving one. Its LightsColumn attribute becomes
        // LightsColumnDef.
        var source = Assert.Single(OnlinePropLinks.Instance.Sources);
        Assert.Equal(("Props", "http://props.test/", "Lights"), (source.Description, source.Url, source.LightsColumnDef));
    }

    [Fact]
    public async Task PixiePropsReplaceTheListOnlyWithEnoughNames()
    {
        static string PropTable(IEnumerable<string> names) => $"<props>{string.Concat(names.Select(n => $"<LORPROPID propName=\"{n}\"/>"))}</props>";
        var names = Enumerable.Range(1, 12).Select(i => $"Prop {i}").ToArray();
        Serve("shared/LORPProp.cfg", PropTable(names));

        await PixieProps.DownloadDataAsync(default);
        // Loads the twelve downloaded names.
        PixieProps.LoadFile();
        var few = Path.Combine(TestHost.NewFolder(), "few.cfg");
        File.WriteAllText(few, PropTable(names[..11]));
        // The eleven-name file is not taken, so the list keeps the twelve names after the leading
        // "No prop selected" entry.
        PixieProps.LoadFile(few);

        Assert.Equal(["No prop selected", .. names], PixieProps.PropList.ToArray());
    }

    [Fact]
    public async Task PreviewTagsSkipBlankAndOverLongLines()
    {
        // Blank lines are skipped and surrounding spaces trimmed. The 100-character line is
        // dropped, while the 99-character line is kept.
        Serve("Hacks/preview.txt", $"Tree\n\n  Arch  \n{new string('x', 100)}\n{new string('y', 99)}\n");

        await PreviewTags.Instance.DownloadDataAsync();

        Assert.Equal(["Tree", "Arch", new string('y', 99)], PreviewTags.Instance.Tags);
    }

    [Fact]
    public async Task ConfigSavedServedDownloadedAndLoadedKeepsItsFields()
    {
        var saved = new RALLEREXConfig { CrashReportToEmail = "to@mail.test", MailjetApiKey = "key", CloudUrl = "http://cloud.test/", IpLocatorUrl = "http://ip.test/" };
        var served = Path.Combine(TestHost.ServedFolder, RALLEREXConfig.Filename);
        FileUtils.CreateDirectoryForFile(served);
        // Saving into the served folder under the config's own file name lets DownloadDataAsync
        // fetch it.
        saved.SaveConfig(served);

        await RALLEREXConfig.DownloadDataAsync(default);

        // LoadConfig with no path reads the downloaded copy, and strict equivalence compares every
        // field. A missing file yields null rather than an exception.
        Assert.Equivalent(saved, RALLEREXConfig.LoadConfig(), strict: true);
        Assert.Null(RALLEREXConfig.LoadConfig(Path.Combine(TestHost.NewFolder(), "missing.bin")));
    }

    [Theory]
    [InlineData("5.2.1", "", "5.4.1")]
    [InlineData("5.2.1", "5.4.1", null)]
    [InlineData("5.4.1", "", null)]
    [InlineData("7.0.0", "", null)]
    public async Task UpdateCheckerFindsNewestReleaseOfSameMajorNotYetShown(string current, string lastShown, string? expected)
    {
        // Release titles name the product as the code's own pattern does; the name is taken from
        // that pattern. The running version is Major.Minor.Build, as PostInstall.AppVersion is.
        var pattern = ((Regex)typeof(UpdateChecker).GetMethod("SoftwareReleaseSubjectLineRegex", BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, null)!).ToString();
        // The product name is the pattern's text up to its first backslash.
        var product = pattern[..pattern.IndexOf('\\')];
        // 6.0.0 belongs to another major version, and 5.1.0 and 5.2.0 are older than 5.2.1.
        var items = string.Concat(new[] { "5.3.0", "6.0.0", "5.4.1", "5.1.0", "5.2.0" }
            .Select(v => $"<item><title>{product} version {v} released</title><link>http://news.test/{v}</link></item>"));
        var url = Serve($"e4/{Guid.NewGuid():N}.rss", $"<rss><channel>{items}</channel></rss>");
        var checker = new UpdateChecker();

        await checker.CheckAsync(url, Version.Parse(current), lastShown, default);

        // From 5.2.1, the newest same-major release is 5.4.1, but it is not reported once 5.4.1
        // was last shown. Running 5.4.1 or 7.0.0 leaves nothing newer in the same major version.
        Assert.Equal(expected != null, checker.FoundUpdate);
        Assert.Equal(expected ?? "", checker.UpdateVersion);
    }
}
