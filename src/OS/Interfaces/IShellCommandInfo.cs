namespace ZenriVel.DotNetShared.OS.Interfaces;

public interface IShellCommandInfo
{
    /// <summary>
    /// Key that identifies the command.
    /// </summary>
    string CommandKey { get; }

    /// <summary>
    ///     Had to copy from extraction meta data because won't work on return from web dialog.
    /// </summary>
    string Filepath { get; }

    /// <summary>
    /// Metadata copied from the command file.
    /// </summary>
    string Author { get; }
    string CreatedAt { get; }
    string MediaFilename { get; }
    string ModifiedBy { get; }
    string MusicAlbum { get; }
    string MusicArtist { get; }
    string MusicTitle { get; }
}
