/*
 * Telemetry consent state used by IPostInstall; Unknown is zero, so an unset value reads as
 * Unknown.
 */
namespace ZenriVel.DotNetShared;

public enum TelemetryOptions
{
    Unknown,
    OptIn,
    OptOut
}
