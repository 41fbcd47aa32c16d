/*
 * Builds the file names and card paths for show files: a show number becomes "S" plus its digit, a
 * two-letter base code plus a port number becomes an extension, and a sequence number becomes two
 * digits or a marker. Temporary names start with HubTempPrefix, which keeps them apart from the
 * final names that GetFilename and GetConfigPath build. Out-of-range show, port or sequence
 * numbers throw before any name is returned.
 */
namespace ZenriVel.DotNetShared.SDCards;

public static class SDUtils {
    public const string HubTempPrefix = "~~~PRIRARO";
    public const int MaxShowsPerCard = 9;
    public const int MaxPortsPerDirector = 9;

    /// <summary>
    /// These markers are negative so they cannot clash with real sequence numbers 0 to 99;
    /// GetTempPath turns them into "ST" and "FI", while GetFilename leaves them out.
    /// </summary>
    public const int StartSeqNum = -1;
    public const int FillerSeqNum = -2;

    public const short DMXSeqHeaderTagEndOfHeader = 0;
    public const short DMXSeqHeaderTagUniverse = 1;
    public const short DMXSeqHeaderTagSequenceFilename = 2;

    public const int DMXStdAdvanceMSec = 20;

    private const string ConfigBase = "CONFIG";
    private const string ConfigExt = ".CFG";

    public static string ShowNumberString(int showNumber) {
        if (showNumber < 1 || showNumber > MaxShowsPerCard) {
            throw new ArgumentOutOfRangeException(nameof(showNumber));
        }

        return "S" + showNumber;
    }
    /// <summary>
    /// Port 1 gets a full three-letter extension, and ports 2 to 9 swap the last letter for the
    /// port digit; for example, "DM" with port 3 gives ".DM3". "MP" is accepted only on port 1; on
    /// any other port it throws ArgumentException.
    /// </summary>
    public static string GetFileExt(string baseExt, int portNumber) {
        if (portNumber < 1 || portNumber > MaxPortsPerDirector) {
            throw new ArgumentOutOfRangeException(nameof(portNumber));
        }

        if (portNumber == 1) {
            return baseExt switch {
                "SE" => ".SEQ",
                "EN" => ".ENH",
                "DM" => ".DMX",
                "EX" => ".EXH",
                "MP" => ".MP3",
                _ => throw new ArgumentException($"Invalid file extension: {baseExt}")
            };
        }

        return baseExt switch {
            "SE" => ".SE" + portNumber,
            "EN" => ".EN" + portNumber,
            "DM" => ".DM" + portNumber,
            "EX" => ".EX" + portNumber,
            _ => throw new ArgumentException($"Invalid file extension: {baseExt}")
        };
    }
    /// <summary>
    /// The show number and port are range-checked inside ShowNumberString and GetFileExt, so a bad
    /// value surfaces from those calls.
    /// </summary>
    public static string GetTempPath(string cardPath, int showNumber, int seqNumber, string baseExt, int portNumber = 1) {
        if (seqNumber > 99) {
            throw new ArgumentOutOfRangeException(nameof(seqNumber));
        }

        if (string.IsNullOrEmpty(cardPath)) {
            throw new ArgumentNullException(nameof(cardPath));
        }

        string showStr = ShowNumberString(showNumber);
        string extStr = GetFileExt(baseExt, portNumber);

        string seqStr = seqNumber switch {
            FillerSeqNum => "FI",
            StartSeqNum => "ST",
            _ => seqNumber.ToString("00")
        };

        // For example, show 1, start, "SE", port 1 gives "~~~PRIRAROS1ST.SEQ" under cardPath.
        return Path.Combine(cardPath, HubTempPrefix + showStr + seqStr + extStr);
    }
    public static string GetTempConfigPath(string cardPath, int showNumber) {
        if (string.IsNullOrEmpty(cardPath)) {
            throw new ArgumentNullException(nameof(cardPath));
        }

        return Path.Combine(cardPath, HubTempPrefix + ShowNumberString(showNumber) + ConfigExt);
    }
    /// <summary>
    /// Start and Filler replace any passed seqNumber with their negative markers, so no digits
    /// appear: show 2, Filler, "EN" gives "S2FILLER.ENH". Other types keep the number: show 3, seq
    /// 7, "SE", port 2 gives "S3FILE07.SE2". The check above 99 runs first, so even Start throws on
    /// 100.
    /// </summary>
    public static string GetFilename(int showNumber, SDShowFileType fileType, string baseExt, int seqNumber = 0, int portNumber = 1) {
        if (seqNumber > 99) {
            throw new ArgumentOutOfRangeException(nameof(seqNumber));
        }

        string fileTypeStr;
        switch (fileType) {
        case SDShowFileType.Start:
            fileTypeStr = "START";
            seqNumber = StartSeqNum;
            break;
        case SDShowFileType.Filler:
            fileTypeStr = "FILLER";
            seqNumber = FillerSeqNum;
            break;
        default:
            fileTypeStr = "FILE";
            break;
        }

        string showStr = ShowNumberString(showNumber);
        string seqStr = seqNumber < 0 ? string.Empty : seqNumber.ToString("00");
        string extStr = GetFileExt(baseExt, portNumber);

        return showStr + fileTypeStr + seqStr + extStr;
    }
    /// <summary>
    /// For show 4 this gives "S4CONFIG.CFG" under cardPath, while GetTempConfigPath gives
    /// "~~~PRIRAROS4.CFG".
    /// </summary>
    public static string GetConfigPath(string cardPath, int showNumber) {
        if (string.IsNullOrEmpty(cardPath)) {
            throw new ArgumentNullException(nameof(cardPath));
        }

        return Path.Combine(cardPath, ShowNumberString(showNumber) + ConfigBase + ConfigExt);
    }
}
