/*
 * Holds one circuit effect addressed by network, unit and circuit, and reads or writes it as a
 * fixed-size record in a second's command stream.
 */
using System.IO;

namespace ZenriVel.DotNetShared.PlaybackFile;

/// <summary>
/// One timed effect on a single RALLEREX circuit, stored as command code 2.
/// </summary>
public class RALLEREXCircuitCommand : ILightCommand, ILightCommandRALLEREX
{
    public RALLEREXCircuitCommand(short sendTime, byte networkNumber, byte unitId, short circuit, ChannelEffectEnum effect, byte startIntensity, byte endIntensity, int duration, bool masterDimmable)
    {
        SendTime = sendTime;
        NetworkNumber = networkNumber;
        UnitId = unitId;
        Circuit = circuit;
        Effect = effect;
        StartIntensity = startIntensity;
        EndIntensity = endIntensity;
        Duration = duration;
        MasterDimmable = masterDimmable;
    }

    /// <exception cref="InvalidDataException"/>
    public RALLEREXCircuitCommand(short sendTime, BinaryReader reader)
    {
        SendTime = sendTime;
        MasterDimmable = reader.ReadBoolean();
        NetworkNumber = reader.ReadByte();
        UnitId = reader.ReadByte();
        Circuit = reader.ReadInt16();
        Effect = (ChannelEffectEnum)reader.ReadByte();
        StartIntensity = reader.ReadByte();
        EndIntensity = reader.ReadByte();
        Duration = reader.ReadInt32();
    }
    
    
    public short SendTime { get; }
    
    /// <summary>
    /// OneSecond.LoadCompressed builds this type when it reads code 2.
    /// </summary>
    public short CommandCode => 2;

    public string Description
    {
        get
        {
            // The network name comes from the shared NetworkPreferences instance, so the text
            // follows the current name settings; unit 10 prints as 0A.
            string networkName = NetworkPreferences.Instance.GetRallerexNetName(NetworkNumber);
            return $"RALLEREX {networkName}-{UnitId:X2}-{Circuit} {Effect} {StartIntensity} to {EndIntensity} for {Duration}";
        }
    }

    public byte NetworkNumber { get; }

    public byte UnitId { get; }

    public short Circuit { get; }

    public ChannelEffectEnum Effect { get; }

    public byte StartIntensity { get; }

    public byte EndIntensity { get; }

    public int Duration { get; }
    
    public bool MasterDimmable { get; }

    /// <summary>
    /// Writes 16 bytes: send time 2, code 2, flag 1, network 1, unit 1, circuit 2, effect 1, the
    /// two intensities 1 each, and duration 4.
    /// </summary>
    public void Save(BinaryWriter writer)
    {
        writer.Write(SendTime);
        writer.Write(CommandCode);
        writer.Write(MasterDimmable);
        writer.Write(NetworkNumber);
        writer.Write(UnitId);
        writer.Write(Circuit);
        writer.Write((byte)Effect);
        writer.Write(StartIntensity);
        writer.Write(EndIntensity);
        writer.Write(Duration);
    }
    
}
