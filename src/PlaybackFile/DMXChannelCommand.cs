/*
 * One timed DMX channel effect in a second's command stream, saved and loaded as a fixed binary
 * record with command code 0.
 */
using System.IO;

namespace ZenriVel.DotNetShared.PlaybackFile;

public class DMXChannelCommand : ILightCommand, ILightCommandDMX
{
    public DMXChannelCommand( short sendTime, short universe, short channel, ChannelEffectEnum effect,
        byte startIntensity, byte endIntensity, int duration, bool masterDimmable)
    {
        SendTime = sendTime;
        Universe = universe;
        Channel = channel;
        Effect = effect;
        StartIntensity = startIntensity;
        EndIntensity = endIntensity;
        Duration = duration;
        MasterDimmable = masterDimmable;
    }

    /// <exception cref="InvalidDataException"/>
    public DMXChannelCommand(short sendTime, BinaryReader reader)
    {
        SendTime = sendTime;
        MasterDimmable = reader.ReadBoolean();
        Universe = reader.ReadInt16();
        Channel = reader.ReadInt16();
        Effect = (ChannelEffectEnum)reader.ReadByte();
        StartIntensity = reader.ReadByte();
        EndIntensity = reader.ReadByte();
        Duration = reader.ReadInt32();
    }
    
    public short SendTime { get; }

    /// <summary>
    /// Code 0 is the value OneSecond.LoadCompressed switches on to rebuild this type.
    /// </summary>
    public short CommandCode => 0;

    public short Universe { get; }

    public short Channel { get; }

    public string Description => $"DMX Univ {Universe}-{Channel} {Effect} {StartIntensity} to {EndIntensity}";
    public bool MasterDimmable { get; }

    public ChannelEffectEnum Effect { get; }
    
    public byte StartIntensity { get; }

    public byte EndIntensity { get; }

    public int Duration { get; }

    /// <summary>
    /// Writes 16 bytes: send time 2, code 2, dimmable flag 1, universe 2, channel 2, effect 1, the
    /// two intensities 1 each, and duration 4.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(SendTime);
        writer.Write(CommandCode);
        writer.Write(MasterDimmable);
        writer.Write(Universe);
        writer.Write(Channel);
        writer.Write((byte)Effect);
        writer.Write(StartIntensity);
        writer.Write(EndIntensity);
        writer.Write(Duration);
    }
}
