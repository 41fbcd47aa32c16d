/*
 * Tests show files and their text format. A ShowFile with playlists, a startup trigger and
 * interactive groups is written to disk and read back, Playlist types round-trip, old short text
 * loads with defaults, and the Serialize helpers nest and escape parenthesised lists. Seq builds
 * paths inside the Sequences folder, because the file test checks how such paths are stored. Each
 * test that writes uses a fresh TestHost folder.
 */
using ZenriVel.DotNetShared.Shows;

namespace ZenriVel.DotNetShared.Tests;

public class ShowFileTests
{
    private static string Seq(string name) => Path.Combine(TestHost.Paths.GetDirectory(PathIds.Sequences), name);

    [Fact]
    public void ShowFileRoundTripsThroughAFile()
    {
        // Settings differ from the defaults so that HasSameContents compares more than default
        // values.
        var show = new ShowFile { StartupType = ShowStartupType.SHOW_STARTUP_TYPE_TRIGGER, StartupTrigger = new Trigger(1, 2, 3, "door"), PreloadSequences = true, StopOption = StopOption.AfterSong };
        show.Startup.Filenames.Add(new FilenameTimecode(Seq("intro.lms")));
        // A subfolder path and a non-zero timecode must both survive the round trip.
        show.Main.Filenames.Add(new FilenameTimecode(Seq("sub/main.las")) { Timecode = TimeSpan.FromSeconds(12) });
        show.Musical.Filenames.Add(new FilenameTimecode(Seq("song.lms")));
        show.Musical.Delay = TimeSpan.FromSeconds(5);
        show.Background.Filenames.Add(new FilenameTimecode(Seq("twinkle.las")));
        var group = new InteractiveGroup { Name = "Kids", Interruptible = true };
        group.AddTriggeredSequences(new TriggeredSequences(new Trigger(0, 4, 1), [Seq("a.lms"), Seq("b.lms")]));
        show.InteractiveGroups.Add(group);
        var file = Path.Combine(TestHost.NewFolder(), "show.lorshow");

        show.ToFile(file);
        var loaded = ShowFile.FromFile(file);

        Assert.True(loaded.HasSameContents(show));
        Assert.DoesNotContain(TestHost.Root, File.ReadAllText(file)); // paths are stored relative to Sequences
        // Paths read back as full Sequences paths again, and the musical delay keeps its value.
        Assert.Equal(Seq("song.lms"), loaded.Musical.Filenames[0].Filename);
        Assert.Equal(TimeSpan.FromSeconds(5), loaded.Musical.Delay);
        // A group marked Interruptible reads back with the TypeName Soundboard.
        Assert.Equal("Soundboard", loaded.InteractiveGroups[0].TypeName);
        Assert.Equal([Seq("a.lms"), Seq("b.lms")], loaded.InteractiveGroups[0].TriggeredSequences[0].Sequences);
        Assert.Equal(new Trigger(1, 2, 3, "door"), loaded.StartupTrigger);
    }

    [Fact]
    public void ShowWithAGroupWithoutTriggersRoundTrips()
    {
        // A group with no triggered sequences must still write and read back, both through text
        // and through a file.
        var show = new ShowFile { StartupTrigger = Trigger.Default() };
        show.InteractiveGroups.Add(new InteractiveGroup { Name = "Empty" });
        var file = Path.Combine(TestHost.NewFolder(), "show.lorshow");

        show.ToFile(file);

        Assert.True(ShowFile.FromText(show.ToText()).HasSameContents(show));
        Assert.Empty(ShowFile.FromFile(file).InteractiveGroups.Single().TriggeredSequences);
    }

    [Fact]
    public void FreshPlaylistReadsBackTheTypeAndSubTypeWritten()
    {
        var musical = new Playlist();
        // Loading into a fresh Playlist recovers both the playlist type and the subtype written by
        // the factory.
        musical.FromText(Playlist.CreateMusical(Playlist.MUSICAL_TYPE.MT_RANDOM).ToText());
        var animation = new Playlist();
        animation.FromText(Playlist.CreateAnimation(Playlist.ANIMATION_TYPE.AT_CONCURRENT).ToText());

        Assert.Equal((Playlist.PLAYLIST_TYPE.PT_MUSICAL, Playlist.MUSICAL_TYPE.MT_RANDOM), (musical.PlaylistType, musical.MusicalType));
        Assert.Equal((Playlist.PLAYLIST_TYPE.PT_ANIMATION, Playlist.ANIMATION_TYPE.AT_CONCURRENT), (animation.PlaylistType, animation.AnimationType));
    }

    [Fact]
    public void ShortOldTextLoadsWithDefaultsAndEnforcedPlaylistTypes()
    {
        // Six fields; Startup written as an animation and Main as a musical playlist.
        var show = ShowFile.FromText("((1,0,1,0,,),(0,1,2,0,,),(0,2,2,0,,),(0,1,2,0,,),,(2,0,1,0,,))");

        // The fields missing from the six written take defaults: immediate startup, immediate
        // stop, no preloading, no groups and the default trigger address.
        Assert.Equal(ShowStartupType.SHOW_STARTUP_TYPE_IMMEDIATE, show.StartupType);
        Assert.Equal(StopOption.Immediately, show.StopOption);
        Assert.False(show.PreloadSequences);
        Assert.Empty(show.InteractiveGroups);
        Assert.True(show.StartupTrigger!.HasSamePhysicalAddress(Trigger.Default()));
        // Startup comes back musical and Main comes back as an animation, whatever the text held.
        // Background reads as a concurrent animation.
        Assert.Equal(Playlist.PLAYLIST_TYPE.PT_MUSICAL, show.Startup.PlaylistType);
        Assert.Equal(Playlist.PLAYLIST_TYPE.PT_ANIMATION, show.Main.PlaylistType);
        Assert.Equal(Playlist.ANIMATION_TYPE.AT_CONCURRENT, show.Background.AnimationType);
    }

    [Fact]
    public void SerializeEscapesTextAndKeepsNestedLists()
    {
        // Mixes parentheses, a comma and asterisks, which must be escaped on the way in and
        // restored on the way out.
        const string odd = "a(b),c*S*";
        // A nested list goes in as the second element and an empty string as the third.
        var text = Serialize.ListToText([Serialize.StringToText(odd), Serialize.ListToText(["x", "(y,z)"]), ""]);

        var items = Serialize.ListFromText(text);

        Assert.Equal(3, items.Count);
        Assert.Equal(odd, Serialize.StringFromText(items[0]));
        // The nested list comes back as one text item. Parsing that item again gives its own
        // elements.
        Assert.Equal(["x", "(y,z)"], Serialize.ListFromText(items[1]));
        Assert.Equal("", items[2]);
    }

    /// <summary>
    /// Each case has an unclosed or misordered parenthesis, and ListFromText throws FormatException
    /// for all of them.
    /// </summary>
    [Theory]
    [InlineData("(a,b")]
    [InlineData(")a,b(")]
    [InlineData("(a,(b,c)")]
    public void BadlyParenthesisedListThrows(string text)
        => Assert.Throws<FormatException>(() => Serialize.ListFromText(text));
}
