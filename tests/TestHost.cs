using System.Runtime.CompilerServices;
using HostStandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;

namespace ZenriVel.DotNetShared.Tests;

/// <summary>
/// Does once per test process what a host does at start: Global.Init with a logger factory and
/// its path service, here the stand-in over a temporary folder, whose server is the local server stand-in.
/// </summary>
internal static class TestHost
{
    public static string Root { get; } = Path.Combine(Path.GetTempPath(), "zds-tests-" + Guid.NewGuid().ToString("N"));

    /// <summary>
    /// The folder the local server stand-in serves files from.
    /// </summary>
    public static string ServedFolder { get; } = Directory.CreateDirectory(Path.Combine(Root, "served")).FullName;

    private static readonly LocalServer Server = new(ServedFolder);

    public static HostPaths Paths { get; } = new(Root, Server.Url);

    public static RALLEREXLogFactory LogFactory { get; private set; } = null!;

    [ModuleInitializer]
    internal static void Init()
    {
        LogFactory = RALLEREXLogFactory.Create(Paths, LogLevel.Debug);
        Global.Init(new ServiceCollection()
            .AddSingleton(LogFactory.LogFactory)
            .AddSingleton<ILORPath>(Paths)
            .BuildServiceProvider());
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        };
    }

    /// <summary>
    /// A new empty folder under the test root.
    /// </summary>
    public static string NewFolder() => Directory.CreateDirectory(Path.Combine(Root, "t", Guid.NewGuid().ToString("N"))).FullName;
}
