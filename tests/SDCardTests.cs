/*
 * Round-trips SD card show configurations through SaveFileAsync and ReadFileAsync, and checks the
 * naming helpers in SDUtils and the text that DirectorPort gives. The save test builds a config
 * with show files, a schedule and cards of ports, writes it, reads it back and compares each
 * field. The refusal tests damage a saved file and expect FileLoadException or
 * InvalidOperationException. SaveSample supplies the minimal valid file those damage tests start
 * from.
 */
using System.Text;
using ZenriVel.DotNetShared.SDCards;

namespace ZenriVel.DotNetShared.Tests;

public class SDCardTests
{
    /// <summary>
    /// Adds one default card and saves as show 1 into a fresh folder, so every call returns a new
    /// file.
    /// </summary>
    private static async Task<string> SaveSample(SDCardShowConfig? config = null)
    {
        var folder = TestHost.NewFolder();
        config ??= new SDCardShowConfig();
        config.Cards.Add(new SDCardShowConfig.Card());
        var path = SDUtils.GetConfigPath(folder, 1);
        await config.SaveFileAsync(path, 0, CancellationToken.None);
        return path;
    }

    [Fact]
    public async Task SaveThenReadGivesBackTheConfig()
    {
        var folder = TestHost.NewFolder();
        var config = new SDCardShowConfig
        {
            PlayType = SDPlayType.TriggerOpen,
            PlaySchedType = SDScheduleType.Every30,
            BetweenShowOpt = SDBetweenShows.Filler,
            Interruptable = true,
            G3OrNewer = true,
            StartFile = new SDSequenceFile(Path.Combine(folder, "start.lms")),
            FillerFile = new SDSequenceFile(Path.Combine(folder, "filler.lms")),
        };
        config.ShowFiles.Add(new SDSequenceFile(Path.Combine(folder, "one.lms")));
        config.ShowFiles.Add(new SDSequenceFile(Path.Combine(folder, "two.lms")));
        config.SetSchedule(DayOfWeek.Monday, 18, 0, 22, 30);
        var first = new SDCardShowConfig.Card();
        first.Ports.Add(new DirectorPort { PortProtocol = PortProtocol.RALLEREX, PortSpeed = RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_500, SequenceNetwork = 2, Comment = "roof" });
        first.Ports.Add(new DirectorPort { PortProtocol = PortProtocol.Link });
        var second = new SDCardShowConfig.Card();
        second.Ports.Add(new DirectorPort { PortProtocol = PortProtocol.DMX, SequenceNetwork = 3 });
        config.Cards.AddRange([first, second]);
        var path = Path.Combine(folder, "S1CONFIG.CFG");

        // Saving with 1 reads back as a card ordinal of 2.
        await config.SaveFileAsync(path, 1, CancellationToken.None);
        var read = await SDCardShowConfig.ReadFileAsync(path);

        Assert.Equal((SDPlayType.TriggerOpen, SDScheduleType.Every30, SDBetweenShows.Filler), (read.PlayType, read.PlaySchedType, read.BetweenShowOpt));
        Assert.Equal((true, true, false), (read.Interruptable, read.G3OrNewer, read.IsLinkable));
        Assert.Equal((new TimeSpan(18, 0, 0), new TimeSpan(22, 30, 0)), (read.GetSchedule(DayOfWeek.Monday)!.StartTime, read.GetSchedule(DayOfWeek.Monday)!.EndTime));
        // Show files read back numbered from 01, in the order they were added.
        Assert.Equal(["01 one.lms", "02 two.lms"], read.ShowFiles.Select(f => f.ToString()));
        Assert.Equal(Path.Combine(folder, "start.lms"), read.StartFile!.Filepath);
        Assert.Equal(Path.Combine(folder, "filler.lms"), read.FillerFile!.Filepath);
        Assert.Equal((2, true, config.CardId), (read.CardOrdinal, read.CanEdit, read.CardId));
        // Network 2 of a Rallerex port is Aux B. The Link port has no speed, so its text ends in a
        // space.
        Assert.Equal(["Port 1 Aux B RALLEREX 500K", "Port 2 Link to other directors Link "], read.Cards[0].Ports.Select(p => p.ToString()));
        Assert.Equal("roof", read.Cards[0].Ports[0].Comment);
        // A DMX port reports 250K.
        Assert.Equal(["Port 1 Univ 3 DMX 250K"], read.Cards[1].Ports.Select(p => p.ToString()));
    }

    [Fact]
    public async Task ReadRefusesShortWrongFormatOrNewerFiles()
    {
        var shortFile = Path.Combine(TestHost.NewFolder(), "short.cfg");
        // 511 bytes is one short of the 512 bytes that the header-only test shows are enough to
        // read.
        File.WriteAllBytes(shortFile, new byte[511]);
        await Assert.ThrowsAsync<FileLoadException>(() => SDCardShowConfig.ReadFileAsync(shortFile));

        var wrongFormat = await SaveSample();
        var bytes = File.ReadAllBytes(wrongFormat);
        // Changing the first byte makes the format check fail.
        bytes[0] = 0x24;
        File.WriteAllBytes(wrongFormat, bytes);
        await Assert.ThrowsAsync<FileLoadException>(() => SDCardShowConfig.ReadFileAsync(wrongFormat));

        var newer = await SaveSample();
        bytes = File.ReadAllBytes(newer);
        // The saved file holds SaveFileVersion="2" as ASCII text. Writing 3 over the digit makes
        // the file newer than the reader accepts.
        var at = Encoding.ASCII.GetString(bytes).IndexOf("SaveFileVersion=\"2\"", StringComparison.Ordinal);
        bytes[at + "SaveFileVersion=\"".Length] = (byte)'3';
        File.WriteAllBytes(newer, bytes);
        await Assert.ThrowsAsync<InvalidOperationException>(() => SDCardShowConfig.ReadFileAsync(newer));
    }

    [Fact]
    public async Task ReadHeaderOnlyFileGivesItsSettingsAndOneCard()
    {
        var config = new SDCardShowConfig { PlayType = SDPlayType.TriggerOpen, Interruptable = true };
        config.SetSchedule(DayOfWeek.Monday, 18, 0, 22, 30);
        var path = await SaveSample(config);
        // Keeping only the first 512 bytes drops everything after the header. The read still
        // returns the header settings, and the result can be saved again.
        File.WriteAllBytes(path, File.ReadAllBytes(path)[..512]);

        var read = await SDCardShowConfig.ReadFileAsync(path);

        Assert.Equal((SDPlayType.TriggerOpen, true), (read.PlayType, read.Interruptable));
        Assert.Equal(new TimeSpan(18, 0, 0), read.GetSchedule(DayOfWeek.Monday)!.StartTime);
        await read.SaveFileAsync(path, 0, CancellationToken.None);
    }

    /// <summary>
    /// Main files carry a two-digit sequence number. DM with port 2 gives DM2, while the start and
    /// filler files here end in SEQ and ENH.
    /// </summary>
    [Theory]
    [InlineData(2, SDShowFileType.Main, "DM", 7, 2, "S2FILE07.DM2")]
    [InlineData(2, SDShowFileType.Start, "SE", 7, 1, "S2START.SEQ")]
    [InlineData(9, SDShowFileType.Filler, "EN", 0, 1, "S9FILLER.ENH")]
    public void SDUtilsFileNames(int show, SDShowFileType type, string ext, int seq, int port, string expected)
    {
        Assert.Equal(expected, SDUtils.GetFilename(show, type, ext, seq, port));
    }

    [Fact]
    public void SDUtilsPathsAndRanges()
    {
        // StartSeqNum selects the start-file form of the temporary name.
        Assert.Equal(Path.Combine("card", "~~~PRIRAROS1ST.SEQ"), SDUtils.GetTempPath("card", 1, SDUtils.StartSeqNum, "SE"));
        Assert.Equal(Path.Combine("card", "~~~PRIRAROS3.CFG"), SDUtils.GetTempConfigPath("card", 3));
        Assert.Equal(Path.Combine("card", "S3CONFIG.CFG"), SDUtils.GetConfigPath("card", 3));
        // Show number 10 is out of range, as is 10 for SE. MP is refused with an ArgumentException
        // even with port 2.
        Assert.Throws<ArgumentOutOfRangeException>(() => SDUtils.ShowNumberString(10));
        Assert.Throws<ArgumentOutOfRangeException>(() => SDUtils.GetFileExt("SE", 10));
        Assert.Throws<ArgumentException>(() => SDUtils.GetFileExt("MP", 2));
    }

    [Theory]
    [InlineData(PortProtocol.RALLEREX, 3, "Aux C", "500K")]
    [InlineData(PortProtocol.ELOR, 0, "Regular", "500K")]
    [InlineData(PortProtocol.DMX, 12, "Univ 12", "250K")]
    [InlineData(PortProtocol.Link, 0, "Link to other directors", "")]
    [InlineData(PortProtocol.None, 0, "Unassigned", "")]
    public void DirectorPortDescribesEachProtocol(PortProtocol protocol, int network, string networkDesc, string speedDesc)
    {
        // PortSpeed is 500K in every case, yet DMX reports 250K, Link and None report no speed,
        // and network 0 is named Regular for ELOR.
        var port = new DirectorPort { PortProtocol = protocol, SequenceNetwork = network, PortSpeed = RALLEREXNetworkSpeed.RALLEREX_NET_SPEED_500 };

        Assert.Equal((networkDesc, speedDesc), (port.NetworkDesc, port.SpeedDesc));
    }
}
