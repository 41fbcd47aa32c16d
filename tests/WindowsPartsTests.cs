using System.Reflection;
using ZenriVel.DotNetShared.Activation;
using ZenriVel.DotNetShared.Properties;

namespace ZenriVel.DotNetShared.Tests;

/// <summary>
/// The parts of the Windows-only jobs (G1-G3) that are pure code and run on this machine.
/// </summary>
public class WindowsPartsTests
{
    [Fact]
    public void ComputerIdRoundTripsThroughItsStringAndCompressedForms()
    {
        var id = new ComputerId(Convert.FromHexString("F3A5C96E1BD4877F20"));
        var text = id.ToString();
        Assert.Equal(text, new ComputerId(text).ToString());

        // Compress is internal: Activation sends its result as the machine's compressed id.
        var compress = typeof(ComputerId).GetMethod("Compress", BindingFlags.Instance | BindingFlags.NonPublic)!;
        Assert.Equal(text, new ComputerId((byte[])compress.Invoke(id, null)!).ToString());
    }

    [Fact]
    public void ComputerIdMatchesItsOwnIdOnly()
    {
        var id = new ComputerId(Enumerable.Repeat((byte)0xFF, 9).ToArray());
        // Every weighted item of the other machine is missing or differs.
        var other = new ComputerId(Enumerable.Repeat((byte)0xFE, 9).ToArray());
        Assert.True(id.MatchesId(id.ToString()));
        Assert.False(id.MatchesId(other.ToString()));
        Assert.Throws<ArgumentNullException>(() => id.MatchesId(""));
    }

    [Fact]
    public void RegistryMonitorRefusesUnlistedHiveAndEmptyName()
    {
        var hive = Assert.Throws<ArgumentException>(() => new RegistryMonitor(@"HKEY_DYN_DATA\Software"));
        Assert.Equal("name", hive.ParamName);
        var empty = Assert.Throws<ArgumentNullException>(() => new RegistryMonitor(""));
        Assert.Contains(Resources.RegistryMonitor_RegistryMonitor_name_cannot_be_null_, empty.Message);
    }

    [Fact]
    public void RegistryMonitorCanBeDisposedTwice()
    {
        var monitor = new RegistryMonitor(@"HKCU\Software");
        monitor.Dispose();
        monitor.Dispose();
        Assert.False(monitor.IsMonitoring);
    }

    [Fact]
    public void PostInstallGivesTheAppVersionAndItsPublicText()
    {
        Assert.Equal(new Version(60, 4, 2), PostInstall.AppVersion);
        Assert.Equal("60.4.2", PostInstall.AppVersionPublic);
    }
}
