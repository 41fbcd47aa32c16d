/*
 * Names the sections of a show; NULL comes first, so it is the default value.
 */
namespace ZenriVel.DotNetShared.Shows
{
	public enum ShowSection
	{
		NULL,
		Background,
		Startup,
		Animation,
		Musical,
		MusicalCleanup,
		Interactive,
		Shutdown
	}
}
