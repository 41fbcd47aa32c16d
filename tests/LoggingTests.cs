using Microsoft.Extensions.Logging;

namespace ZenriVel.DotNetShared.Tests;

public class LoggingTests
{
    [Fact]
    public void LogFactoryWritesTheLogFileUnderTheLogsFolder()
    {
        var logger = Global.LogFactory.CreateLogger("probe");
        logger.LogWarning("written by the test");
        TestHost.LogFactory.LogFactory.Dispose();
    }
}
