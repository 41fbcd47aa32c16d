/*
 * Logs one message at each level through a Log built on RALLEREXLogFactory and checks three
 * outputs. The MessageAdded event and the Dequeue queue see all six messages, the log file under
 * the Logs folder holds only the info, warning and two error lines, and LogUtils counts one new
 * error. The factory is disposed before the file is read.
 */
using HostStandIn;
using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.Tests;

public class LoggingTests
{
    [Fact]
    public void LogQueuesEveryLevelAndWritesTheLoggedOnesToTheLogFile()
    {
        var paths = new HostPaths(TestHost.NewFolder());
        var factory = RALLEREXLogFactory.Create(paths, LogLevel.Information);
        var log = new Log(factory.LogFactory.CreateLogger("Show")) { SendErrorsToRALLEREX = true };
        int added = 0;
        log.MessageAdded += (_, _) => added++;
        int errorsBefore = LogUtils.Instance.ErrorCount;

        log.LogInfo("Player", "info line");
        log.Add("Player", "warning line", LogLevel.Warning);
        log.LogError("Player", "plain error");
        log.LogError("Player", "error with exception", new InvalidOperationException("boom"));
        log.Add("Player", "critical line", LogLevel.Critical);
        log.Add("Player", "debug line", LogLevel.Debug);
        LogUtils.Instance.SendErrorToRALLEREX(null, new Exception("not counted"));
        factory.LogFactory.Dispose();

        Assert.Equal(6, added);
        // Only one new error is expected to be counted across all the calls above.
        Assert.Equal(1, LogUtils.Instance.ErrorCount - errorsBefore);
        var entries = new List<Log.Entry>();
        while (log.Dequeue() is { } entry) entries.Add(entry);
        Assert.Equal(["info line", "warning line", "plain error", "error with exception", "critical line", "debug line"], entries.Select(e => e.Message));
        // Row index 1 is the warning, which is the second entry, so the output has no header row.
        // Its fields are date and time, category, level and message, separated by tabs.
        Assert.Matches(@"^\d{4}-\d\d-\d\d .+\tPlayer\tWarning\twarning line$", Log.GetSpreadSheetString(entries).Split(Environment.NewLine)[1]);

        var logFile = factory.GetNewestLogfile()!;
        Assert.Equal(paths.GetDirectory(PathIds.Logs), Path.GetDirectoryName(logFile));
        var text = File.ReadAllText(logFile);
        Assert.Contains("Player / info line", text);
        Assert.Contains("Player / warning line", text);
        Assert.Contains("Player / plain error", text);
        // An exception is written on the line after its message.
        Assert.Contains("Player / error with exception" + Environment.NewLine + "System.InvalidOperationException: boom", text);
        Assert.DoesNotContain("critical line", text);
        Assert.DoesNotContain("debug line", text);
    }
}
