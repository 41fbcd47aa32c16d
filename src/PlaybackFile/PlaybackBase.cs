/*
 * Shared model of a playback file: header settings, loop points, a lights-off block and one
 * command block per second of the show. Sections are addressed by index, with three fixed sections
 * ahead of the seconds, and Second2SectionStartIdx and SectionStartIdx2Second map between the two
 * numberings. Subclasses fill the model with SettingsFromBytes and LoopsFromBytes, or build it
 * with SetLength, SetMusicFilename and AddLoop and then serialize it with SettingsToBytes and
 * LoopsToBytes. Each read method must keep the field order of its write method, because no field
 * names are stored.
 */
using System.IO;
using System.Numerics;
using System.Text;
using ZenriVel.DotNetShared.OS.Interfaces;

namespace ZenriVel.DotNetShared.PlaybackFile;

public class PlaybackBase : IShellCommandInfo
{
    public const int CurrentFileVersion = 1;
    protected static readonly byte[] FilePrefix = "LORP"u8.ToArray();
    /// <summary>
    /// Settings, loops and lights-off sit at section indexes 0, 1 and 2; the per-second sections
    /// start after them.
    /// </summary>
    protected const int FixedSectionCount = 3;
    
    private readonly List<LoopBackPoint> loops;
    
    public int FileVersion { get; protected set; } = CurrentFileVersion;
    public OneSecond LightsOff { get; } = new();

    protected List<long> SectionStartList { get; } = [];

    public PlaybackBase()
    {
        SecondsList = [];
        Seconds = SecondsList.AsReadOnly();
        loops = [];
        LoopList = loops.AsReadOnly();
    }
    
    public string CommandKey { get; protected set; }
    public string PreviewId { get; protected set; }
    public int PreviewRevision { get; protected set; }
    public Flags32 EnhancedRallerexFlags { get; protected set; }

    /// <summary>
    /// Any sequence with a null or empty media path counts as an animation.
    /// </summary>
    public bool IsAnimation => string.IsNullOrEmpty(MediaRelPath);
    public bool HasAnimationLoops => IsAnimation && LoopList.Count > 0;
    public int Length { get; private set; }
    public IReadOnlyList<LoopBackPoint> LoopList { get; }
    
    public string Filepath { get; protected set; }
    public string Author { get; protected set; }
    public string CreatedAt { get; protected set; }
    public string MediaFilename { get; private set; }
    public string ModifiedBy { get; protected set; }
    public string MusicAlbum { get; protected set; }
    public string MusicArtist { get; protected set; }
    public string MusicTitle { get; protected set; }
    public string MediaRelPath { get; private set; }
    public bool IsVideoMedia { get; private set; }
    public bool IsMidiMedia { get; private set; }
    
    public IReadOnlyList<OneSecond> Seconds { get; }


    /// <summary>
    /// Writable list behind Seconds; a slot may hold null, because PlaybackReader leaves seconds
    /// empty until they are loaded.
    /// </summary>
    protected List<OneSecond> SecondsList { get; }
    
    protected void AddLoop( LoopBackPoint loop)
    {
        loops.Add(loop);
    }

    protected void AddLoops(IEnumerable<LoopBackPoint> loopCollection)
    {
        loops.AddRange(loopCollection);
    }
    
    /// <exception cref="InvalidDataException"/>
    /// <exception cref="EndOfStreamException"/>
    /// <exception cref="IOException"/>
    protected void LoopsFromBytes(BinaryReader reader)
    {
        // Appends to any loops already held; a count of zero or below reads no loops.
        int loopCount = reader.ReadInt32();
        for (int i = 0; i < loopCount; ++i)
        {
            loops.Add(new LoopBackPoint(reader));
        }
    }

    /// <summary>
    /// The layout is an Int32 count followed by 16 bytes per loop, so two loops take 36 bytes.
    /// </summary>
    protected byte[] LoopsToBytes()
    {
        using var tempWriter = new MemoryStream();
        using (var writer = new BinaryWriter(tempWriter, Encoding.UTF8, true))
        {
            writer.Write(loops.Count);
            foreach (var loop in loops)
            {
                loop.Save(writer);
            }
        }
        return tempWriter.ToArray();
    }
    
    protected int Second2SectionStartIdx(int second)
    {
        // Second 0 maps to section index 3.
        return second + FixedSectionCount;
    }

    protected int SectionStartIdx2Second(int sectionStart)
    {
        return sectionStart - FixedSectionCount;
    }

    /// <summary>
    /// Length is kept in milliseconds, and the seconds list gets one slot per started second plus
    /// one: 1050 centiseconds gives a Length of 10500 and 11 slots, while 0 gives 1 slot.
    /// </summary>
    protected void SetLength(int totalCentiseconds)
    {
        Length = totalCentiseconds * 10; // convert to milliseconds
        int numSeconds = (totalCentiseconds / 100) + 1;
        
        SecondsList.Clear();
        SecondsList.Capacity = numSeconds;
        for (int i = 0; i < numSeconds; ++i)
        {
            SecondsList.Add(new OneSecond());
        }
    }
    
    
    /// <summary>
    /// Both media-type flags are cleared first so that a path change never keeps the old kind; an
    /// empty path also clears MediaFilename.
    /// </summary>
    protected void SetMusicFilename(string mediaRelPath)
    {
        MediaRelPath = mediaRelPath;
        IsVideoMedia = false;
        IsMidiMedia = false;

        if (string.IsNullOrEmpty(MediaRelPath))
        {
            MediaFilename = string.Empty;
            return;
        }
        
        // The stored path is relative; only a resolved, nonempty path sets MediaFilename and the
        // video and MIDI flags.
        var audioPath = Global.RALLEREXPath.ResolveFilePath(MediaRelPath, PathIds.Audio);
        if (!string.IsNullOrEmpty(audioPath))
        {
            MediaFilename = audioPath;
            IsVideoMedia = FileUtils.IsVideoFile(MediaFilename);
            IsMidiMedia = FileUtils.IsMidiFile(MediaFilename);
        }
    }
    
    
    protected void SettingsFromBytes(BinaryReader reader)
    {
        // Length is read as stored, without going through SetLength, so the seconds list is left
        // unchanged.
        Length = reader.ReadInt32();
        string mediaFilename = reader.ReadString();
        SetMusicFilename(mediaFilename);
        CommandKey = reader.ReadString();
        PreviewId = reader.ReadString();
        PreviewRevision = reader.ReadInt32();
        EnhancedRallerexFlags= new Flags32(reader.ReadInt32());
        Author = reader.ReadString();
        CreatedAt = reader.ReadString();
        ModifiedBy = reader.ReadString();
        MusicAlbum = reader.ReadString();
        MusicArtist = reader.ReadString();
        MusicTitle = reader.ReadString();
        Filepath = reader.ReadString();
    }

    /// <summary>
    /// Null strings are written as empty, so after a round trip they come back as empty strings
    /// rather than null.
    /// </summary>
    protected byte[] SettingsToBytes()
    {
        using var tempWriter = new MemoryStream();
        using (var writer = new BinaryWriter(tempWriter, Encoding.UTF8, true))
        {
            writer.Write(Length);
            writer.Write(MediaRelPath ?? string.Empty);
            writer.Write(CommandKey ?? string.Empty);
            writer.Write(PreviewId ?? string.Empty);
            writer.Write(PreviewRevision);
            writer.Write(EnhancedRallerexFlags.Value);
            writer.Write(Author ?? string.Empty);
            writer.Write(CreatedAt ?? string.Empty);
            writer.Write(ModifiedBy ?? string.Empty);
            writer.Write(MusicAlbum ?? string.Empty);
            writer.Write(MusicArtist ?? string.Empty);
            writer.Write(MusicTitle ?? string.Empty);
            writer.Write(Filepath ?? string.Empty);
        }
        return tempWriter.ToArray();
    }

}
