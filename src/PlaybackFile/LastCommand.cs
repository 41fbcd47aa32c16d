/*
 * Terminator written after each second's commands; its code 9999 matches no case in the loading
 * switch, which ends the loop.
 */
using System.IO;

namespace ZenriVel.DotNetShared.PlaybackFile;

public class LastCommand : ILightCommand
{
#pragma warning disable CA1822
    public short SendTime => -1;
    public short CommandCode => 9999;
    public string Description => "End of List";
    public bool MasterDimmable => false;

    public void Save(BinaryWriter writer)
    {
        writer.Write(SendTime);
        writer.Write(CommandCode);
    }
}
