/*
 * Holds a show made of five playlists (startup, shutdown, main, musical and background), a list of
 * interactive groups, a startup type and trigger, and a preload flag, and saves it to and loads it
 * from text or files. ToText joins ten serialized parts in a fixed order, and FromText reads them
 * back by index, padding missing trailing parts, before EnforcePlaylistTypes resets each
 * playlist's type. HasSameContents compares two shows through that text. The static constructor
 * calls LicenseManager.Validate the first time the type is used.
 */
using System.ComponentModel;
using ZenriVel.DotNetShared.Utility.Serialization;
using DalraVel;

namespace ZenriVel.DotNetShared.Shows;

[LicenseProvider(typeof(MyLicenseManager))]
public class Show : IShow
{
    private readonly IPlaylist _startup;
    private readonly IPlaylist _shutdown;
    private readonly IPlaylist _main;
    private readonly IPlaylist _musical;
    private IPlaylist _background;
    private readonly List<InteractiveGroup> _interactiveGroups;
    private ShowStartupType _startupType;
    private Trigger? _startupTrigger;
    private bool _preloadSequences;
    private IMonitoredShowEvent _monitoring;

    public IPlaylist Startup => _startup;
    public IPlaylist Shutdown => _shutdown;
    public IPlaylist Main => _main;
    public IPlaylist Musical => _musical;
    public IPlaylist Background { get => _background; set => _background = value; }
    public List<InteractiveGroup> InteractiveGroups => _interactiveGroups;
    public ShowStartupType StartupType { get => _startupType; set => _startupType = value; }
    public Trigger StartupTrigger { get => _startupTrigger; set => _startupTrigger = value; }
    public bool PreloadSequences { get => _preloadSequences; set => _preloadSequences = value; }
    public IMonitoredShowEvent Monitoring { get => _monitoring; set => _monitoring = value; }

    public string ToText()
    {
        var parts = new List<string>();
        parts.Add(_startup.ToText());
        parts.Add(_shutdown.ToText());
        parts.Add(_main.ToText());
        parts.Add(_musical.ToText());
        // Index 4 is written as an empty slot. FromText skips it and reads the background from
        // index 5, so the part order here must stay in step with FromText.
        parts.Add(string.Empty);
        parts.Add(_background.ToText());
        // With no interactive groups, this part is the empty string rather than an empty
        // serialized list.
        parts.Add(_interactiveGroups.Count > 0 ? Serialize.ListToText(_interactiveGroups.Select(ig => ig.ToText())) : string.Empty);
        parts.Add(Serialize.LongToText((int)_startupType));
        // A null trigger is saved as an empty part, which FromText turns into new Trigger(0, 1, 1,
        // "") rather than null, so a null trigger comes back as that default.
        parts.Add(_startupTrigger?.ToText() ?? string.Empty);
        parts.Add(Serialize.BooleanToText(_preloadSequences));
        return Serialize.ListToText(parts);
    }

    public void ToFile(string filePath)
    {
        // GetDirectoryName gives an empty result for a bare file name; in that case no directory
        // is created and the file is written relative to the current directory. WriteAllText
        // replaces any existing file.
        var directoryPath = Path.GetDirectoryName(filePath);
        if (!string.IsNullOrEmpty(directoryPath) && !Directory.Exists(directoryPath))
        {
            Directory.CreateDirectory(directoryPath);
        }

        var showAsText = ToText();
        File.WriteAllText(filePath, showAsText);
    }

    /// <summary>
    /// Text with five to nine parts is padded with defaults, so shorter saved shows still load;
    /// fewer than five parts still fail on the index reads, as the playlists need their parts.
    /// </summary>
    public static Show FromText(string text)
    {
        var parts = Serialize.ListFromText(text);
        // For example, text with six parts (ending at the background) gets an empty groups part,
        // startup type 0, an empty trigger part and false added, reaching the ten parts read
        // below.
        if (parts.Count < 6)
        {
            parts.Add("(2,0,1,0,,)"); // an empty background playlist
        }

        if (parts.Count < 7)
        {
            parts.Add(string.Empty);
        }
        if (parts.Count < 8)
        {
            parts.Add(Serialize.LongToText(0));
        }
        if (parts.Count < 9)
        {
            parts.Add(string.Empty);
        }
        if (parts.Count < 10)
        {
            parts.Add(Serialize.BooleanToText(false));
        }

        var ret = new Show();
        ret.Startup.FromText(parts[0]);
        ret.Shutdown.FromText(parts[1]);
        ret.Main.FromText(parts[2]);
        ret.Musical.FromText(parts[3]);
        ret.Background.FromText(parts[5]);
        ret.InteractiveGroups.Clear();
        var groups = Serialize.ListFromText(parts[6]);
        foreach (var g in groups)
        {
            ret.InteractiveGroups.Add(new InteractiveGroup(g));
        }
        ret.StartupType = (ShowStartupType)Serialize.LongFromText(parts[7]);
        ret.StartupTrigger = string.IsNullOrEmpty(parts[8]) ? new Trigger(0, 1, 1, "") : Trigger.FromText(parts[8]);
        ret.PreloadSequences = Serialize.BooleanFromText(parts[9]);

        // Runs after loading so the playlist types match those the constructor creates, whatever
        // types the text carried.
        ret.EnforcePlaylistTypes();
        return ret;
    }

    public static Show FromFile(string filePath)
    {
        var showText = File.ReadAllText(filePath);
        return FromText(showText);
    }

    public bool HasSameContents(IShow other)
    {
        // Monitoring is not part of ToText, so two shows that differ only in it count as the same.
        // A null argument gives false, and the ordinal comparison is case-sensitive.
        return other != null && this.ToText().Equals(other.ToText(), StringComparison.Ordinal);
    }

    private void EnforcePlaylistTypes()
    {
        Startup.PlaylistType = Playlist.PLAYLIST_TYPE.PT_MUSICAL;
        Shutdown.PlaylistType = Playlist.PLAYLIST_TYPE.PT_MUSICAL;
        Main.PlaylistType = Playlist.PLAYLIST_TYPE.PT_ANIMATION;
        Background.PlaylistType = Playlist.PLAYLIST_TYPE.PT_ANIMATION;
        Musical.PlaylistType = Playlist.PLAYLIST_TYPE.PT_MUSICAL;
    }

    public Show()
    {
        _startup = Playlist.CreateMusical(Playlist.MUSICAL_TYPE.MT_SEQUENTIAL);
        _shutdown = Playlist.CreateMusical(Playlist.MUSICAL_TYPE.MT_SEQUENTIAL);
        _main = Playlist.CreateAnimation(Playlist.ANIMATION_TYPE.AT_SEQUENTIAL);
        _musical = Playlist.CreateMusical(Playlist.MUSICAL_TYPE.MT_SEQUENTIAL);
        // Background alone is created as a concurrent playlist; the other four are sequential.
        Background = Playlist.CreateAnimation(Playlist.ANIMATION_TYPE.AT_CONCURRENT);
        _interactiveGroups = new List<InteractiveGroup>();
        _monitoring = new MonitoredShowEvent();
    }

    static Show()
    {
        LicenseManager.Validate(typeof(Show));
    }
}
