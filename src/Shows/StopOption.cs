/*
 * Holds two stop choices; Immediately is first, so it is the default value.
 */
namespace ZenriVel.DotNetShared.Shows
{
	public enum StopOption
	{
		Immediately,
		AfterSong
	}
}
