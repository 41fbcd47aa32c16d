// The host's part, as a lighting-show program does it at start, then a few of the library's jobs.
using System.Drawing;
using System.Globalization;
using HostStandIn;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using ZenriVel.DotNetShared;

// Sets up the host's part first: a path service rooted in a temp folder and a log factory built on
// it, both handed to Global.Init so library code can reach them. It then runs colour mixing,
// channel parsing, a CRC and time formatting, and prints each result.
var root = Path.Combine(Path.GetTempPath(), "zds-example");
var paths = new HostPaths(root);
var logFactory = RALLEREXLogFactory.Create(paths, LogLevel.Information);
// Global.Init must run before anything reads Global.LogFactory, as the logger created next does.
Global.Init(new ServiceCollection()
    .AddSingleton(logFactory.LogFactory)
    .AddSingleton<ILORPath>(paths)
    .BuildServiceProvider());

var logger = Global.LogFactory.CreateLogger("Example");
logger.LogInformation("Example started");

var mixed = ColorUtils.MixColors(Color.FromArgb(200, 0, 0), Color.FromArgb(0, 0, 200), MixType.Mix_Average, 25);
Console.WriteLine($"Average mix of red and blue at 25%: {mixed.R},{mixed.G},{mixed.B}");

// Ten digits are read as device type, network, unit and circuit: this string gives RALLEREX,
// network 2, unit 5, circuit 17.
var channel = ChannelStruct.FromChannelString("1002005017");
Console.WriteLine($"Channel 1002005017: {channel.DeviceType} network {channel.NetworkNumber}, unit {channel.UnitNumber}, circuit {channel.Circuit}");

var crc = new Crc16().ComputeChecksum("123456789"u8.ToArray());
Console.WriteLine($"CRC16 of \"123456789\": 0x{crc:X4}");

RALLEREXTime.TryParse("1:02:03.40", out var centiseconds);
Console.WriteLine($"\"1:02:03.40\" is {centiseconds} cs: {RALLEREXTime.FormatWordString(centiseconds)}");
Console.WriteLine($"90 minutes: {TimeSpan.FromMinutes(90).ToElapsedTimeString(CultureInfo.InvariantCulture)}");

// The log factory is disposed before the newest log file's name is printed.
logFactory.LogFactory.Dispose();
Console.WriteLine($"Log file: {logFactory.GetNewestLogfile()}");
