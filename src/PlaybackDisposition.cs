/*
 * Playback target passed to ILORPath.GetPlaybackFilename; showplayer is the zero default.
 */
namespace ZenriVel.DotNetShared;

public enum PlaybackDisposition
{
    showplayer,
    sdcard,
    subsequence
}
