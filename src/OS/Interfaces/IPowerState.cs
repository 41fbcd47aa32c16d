/*
 * Returns the current power state as a string.
 */
namespace ZenriVel.DotNetShared.OS.Interfaces;

public interface IPowerState
{
    string GetState();
}
