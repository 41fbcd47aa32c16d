/*
 * Read-only host details: app bitness, CPU name, graphics descriptions as a list, and the
 * operating system's name, version and architecture.
 */
namespace ZenriVel.DotNetShared;

public interface ISystemInfo
{
    int AppBits { get; }
    string CpuName { get; }
    List<string> GraphicsDesc { get; }
    string OsArchitecture { get; }
    string OsName { get; }
    string OsVersion { get; }
}
