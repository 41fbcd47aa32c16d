namespace ZenriVel.DotNetShared.Windows.Registry;

/// <summary>
/// Value names under the suite's Shared registry key (RALLEREXRegistry.SharedKeyName).
/// </summary>
public interface IRegistryKeys
{
    const string IsInstalled = "IsInstalled";
    const string InstalledVersion = "InstalledVersion";
    const string TelemetryOption = "TelemetryOption";
}
