/*
 * Read-only description of a shell command: a key, a file path, and authoring and music metadata,
 * all exposed as strings.
 */
namespace ZenriVel.DotNetShared;

public interface IShellCommandInfo
{
    string CommandKey { get; }
    string Filepath { get; }
    string Author { get; }
    string CreatedAt { get; }
    string MediaFilename { get; }
    string ModifiedBy { get; }
    string MusicAlbum { get; }
    string MusicArtist { get; }
    string MusicTitle { get; }
}
