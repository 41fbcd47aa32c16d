/*
 * Lists the ways a show can start; immediate is first, so it is the default value.
 */
namespace ZenriVel.DotNetShared.Shows
{
	public enum ShowStartupType
	{
		SHOW_STARTUP_TYPE_IMMEDIATE,
		SHOW_STARTUP_TYPE_TRIGGER,
		SHOW_STARTUP_TYPE_BACKGROUND_THEN_TRIGGER,
		SHOW_STARTUP_TYPE_PAUSED,
	}
}
