/*
 * Tests the shell-command map. ShellCommands loads and saves keyed commands, each with a window
 * style, in a cmdmap.lcm XML file. It tracks a file version, picks up edits made on disk, and
 * skips malformed entries. ShellCommandHelper fills %TOKEN% templates from a sequence's details.
 * Every test shares the same map file, so each one writes the content it needs first, and Dispose
 * deletes the map and its .bak and .tmp files after every test.
 */
namespace ZenriVel.DotNetShared.Tests;

/// <summary>
/// ShellCommands keeps cmdmap.lcm in the host's Sequences folder, one folder for the whole test
/// run: its tests stay in this class and remove what they write.
/// </summary>
public class ShellCommandTests : IDisposable
{
    /// <summary>
    /// This is the path ShellCommands reads, so a test can write or edit the file behind it.
    /// </summary>
    private static readonly string MapFile = Path.Combine(TestHost.Paths.GetDirectory(PathIds.Sequences), "cmdmap.lcm");

    public void Dispose()
    {
        // File.Delete does nothing for a missing file, so cleanup works even when a test left no
        // backup or temp file.
        foreach (var file in new[] { MapFile, MapFile + ".bak", MapFile + ".tmp" })
            File.Delete(file);
    }

    [Fact]
    public async Task EntriesAreSavedLoadedDeletedAndReloadedWhenTheFileChanges()
    {
        using var editor = new ShellCommands();
        editor.Load(false);
        var key = editor.AddEntry("notify-send show", 1);
        editor.DeleteEntry(editor.AddEntry("echo done", 3));

        // A second instance reads only the first entry. The other was added and then deleted
        // before it was read.
        using var reader = new ShellCommands();
        // The reader is loaded with true. It is the instance expected to pick up the disk edit
        // below.
        reader.Load(true);
        Assert.Equal([(key, "notify-send show", 1)], reader.CommandList.Select(c => (c.Key, c.ShellCommand, c.WindowStyle)));
        Assert.Equal(2, reader.FileVersion);

        // The file is edited directly on disk. The loop then polls up to 100 times at 100 ms
        // intervals, about ten seconds, for the reader to show the change.
        File.WriteAllText(MapFile, File.ReadAllText(MapFile).Replace("notify-send show", "changed on disk"));
        string? command = null;
        for (var i = 0; i < 100 && command != "changed on disk"; i++)
        {
            await Task.Delay(100);
            reader.TryGetEntry(key, out command, out _);
        }

        Assert.Equal("changed on disk", command);
    }

    [Fact]
    public void EntriesWithBlankKeyOrCommandAreSkipped()
    {
        File.WriteAllText(MapFile, """
            <commandMap version="1">
              <command key="a" command="first" />
              <command key=" " command="blank key" windowStyle="1" />
              <command key="b" command=" " windowStyle="1" />
              <command key="c" command="bad style" windowStyle="x" />
              <command key="d" command="fourth" windowStyle="0" />
            </commandMap>
            """);
        using var commands = new ShellCommands();

        commands.Load(false);

        // Entries with a whitespace key or command are dropped, and so is one whose windowStyle
        // isn't a number. An entry with no windowStyle comes back with 2.
        Assert.Equal(["a first 2", "d fourth 0"], commands.CommandList.Select(c => $"{c.Key} {c.ShellCommand} {c.WindowStyle}"));
        // FileVersion is taken from the root's version attribute.
        Assert.Equal(1, commands.FileVersion);
    }

    [Fact]
    public void ReloadOfAFileThatFailsToReadKeepsTheCommands()
    {
        File.WriteAllText(MapFile, """<commandMap version="2"><command key="a" command="first" /></commandMap>""");
        using var commands = new ShellCommands();
        commands.Load(false);

        // The XML is cut off mid-element. The failed reload keeps the earlier list instead of
        // emptying it.
        File.WriteAllText(MapFile, """<commandMap version="2"><command key="b" command="second" /><command""");
        commands.Load(false);

        Assert.Equal(["a first"], commands.CommandList.Select(c => $"{c.Key} {c.ShellCommand}"));
    }

    [Fact]
    public async Task CommandsCanBeListedWhileAReloadRuns()
    {
        File.WriteAllText(MapFile, $"<commandMap>{string.Concat(Enumerable.Range(0, 200).Select(i => $"<command key=\"k{i}\" command=\"c{i}\" />"))}</commandMap>");
        using var commands = new ShellCommands();
        commands.Load(false);

        // Reloads run on another thread while this one reads the list. Every read must still count
        // all 200 entries, never a half-built list.
        var reloads = Task.Run(() =>
        {
            for (var i = 0; i < 200; i++)
                commands.Load(false);
        });
        while (!reloads.IsCompleted)
            Assert.Equal(200, commands.CommandList.Count);
        await reloads;
    }

    /// <summary>
    /// Supplies the fields that TemplateFiller draws its tokens from.
    /// </summary>
    private sealed record Sequence(string CommandKey, string Filepath, string Author, string CreatedAt, string MediaFilename,
        string ModifiedBy, string MusicAlbum, string MusicArtist, string MusicTitle) : IShellCommandInfo;

    [Fact]
    public void TemplateFillerFillsKnownTokensAndLeavesUnknownOnes()
    {
        // Feeds the %ENV_ZDS_SHELL_TEST% token. The token for a variable that isn't set comes out
        // empty.
        Environment.SetEnvironmentVariable("ZDS_SHELL_TEST", "env");
        var sequence = new Sequence("k", "/shows/intro.lms", "Ann", "2024-01-02", "/media/song.mp3", "Bob", "Album", "Artist", "Title");

        var filled = ShellCommandHelper.TemplateFiller(
            "run %SEQUENCE_FILENAME% %SEQUENCE_FILENAME_FULL% %SEQUENCE_FILENAME_NO_EXT% %SEQUENCE_AUTHOR% %SEQUENCE_MODIFIED_BY% " +
            "%SEQUENCE_CREATED_AT% %MEDIA_FILENAME% %MEDIA_FILENAME_FULL% %MEDIA_FILENAME_NO_EXT% %MEDIA_ARTIST% %MEDIA_ALBUM% " +
            "%MEDIA_TITLE% %ENV_ZDS_SHELL_TEST% %ENV_ZDS_NOT_SET%| 100%% %OTHER% 5%", sequence);

        // _FULL keeps the whole path, the plain token takes the file name, and _NO_EXT drops the
        // extension. %% becomes a single %, while unknown tokens and a lone trailing % stay as
        // written.
        Assert.Equal("run intro.lms /shows/intro.lms intro Ann Bob 2024-01-02 song.mp3 /media/song.mp3 song Artist Album " +
            "Title env | 100% %OTHER% 5%", filled);
    }
}
