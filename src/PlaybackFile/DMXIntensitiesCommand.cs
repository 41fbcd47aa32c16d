/*
 * A run of consecutive DMX channel levels in one universe, stored as command code 3 with a
 * length-prefixed byte array.
 */
using System.IO;

namespace ZenriVel.DotNetShared.PlaybackFile;

public class DMXIntensitiesCommand : ILightCommand, ILightCommandDMX
{
    public DMXIntensitiesCommand(short sendTime, short universe, short channel, byte[] intensityData, bool masterDimmable)
    {
        SendTime = sendTime;
        Universe = universe;
        FirstChannel = channel;
        IntensityData = intensityData;
        MasterDimmable = masterDimmable;
    }
    
    /// <exception cref="InvalidDataException"/>
    public DMXIntensitiesCommand(short sendTime, BinaryReader reader)
    {
        SendTime = sendTime;
        MasterDimmable = reader.ReadBoolean();
        Universe = reader.ReadInt16();
        FirstChannel = reader.ReadInt16();
        // A negative count or one above 512 is rejected before any bytes are read, so a damaged
        // record cannot request an oversized array.
        int count = reader.ReadInt32();
        if (count is < 0 or > 512)
        {
            throw new InvalidDataException("Invalid array length");
        }
        IntensityData = reader.ReadBytes(count);
    }
    
    public short SendTime { get; }

    public short CommandCode => 3;

    public short Universe { get; }

    public short FirstChannel { get; }

    public byte[] IntensityData { get; }

    /// <summary>
    /// Shows the channel range the data covers: first channel 10 with 4 bytes gives "10 to 13".
    /// </summary>
    public string Description => $"DMX Univ {Universe}: {FirstChannel} to {FirstChannel + IntensityData.Length - 1}";
    
    public bool MasterDimmable { get; }
    
    public void Save(BinaryWriter writer)
    {
        writer.Write(SendTime);
        writer.Write(CommandCode);
        writer.Write(MasterDimmable);
        writer.Write(Universe);
        writer.Write(FirstChannel);
        // The Int32 count goes before the bytes so the reader knows how many to take; with n
        // levels the record is 13 bytes plus n.
        writer.Write(IntensityData.Length);
        writer.Write(IntensityData);
    }
}
