/*
 * Gathers the executable file names of related programs as constants, so every caller refers to
 * each program by one shared string.
 */
using System.Diagnostics.CodeAnalysis;

namespace ZenriVel.DotNetShared;

public class ProgramNames
{
    public const string Hardware = "RALLEREXHardware.exe";

    public const string Sequencer = "RALLEREXSequencer.exe";

    public const string ServoDogUtility = "ServoDogUtility.exe";

    public const string SuperStar = "SSEdit.exe";

    public const string Tray = "RALLEREXTray.exe";

    public const string PixCon16Config = "RALLEREX Assistant V2.3.24.exe";
}
