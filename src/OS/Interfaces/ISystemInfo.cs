/*
 * Reports the host's CPU, OS, graphics, memory and app bitness, and writes them to a logger along
 * with the app version text.
 */
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.OS.Interfaces;

public interface ISystemInfo
{
    int AppBits { get; }
    string CpuName { get; }
    string OsNameAndVersion { get; }
    List<string> GraphicsDesc { get; }
    string TotalMemory { get; }
    void WriteToLog(ILogger logger, string appVersionText);
}
