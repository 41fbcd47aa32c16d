/*
 * Holds a block of levels for consecutive circuits on one network unit, written as a
 * length-prefixed record in a second's command stream.
 */
using System.IO;

namespace ZenriVel.DotNetShared.PlaybackFile;

/// <summary>
/// A run of consecutive RALLEREX circuit levels on one unit, stored as command code 4.
/// </summary>
public class RALLEREXIntensitiesCommand : ILightCommand, ILightCommandRALLEREX
{
    public RALLEREXIntensitiesCommand(short sendTime, byte networkNumber, byte unitId, short circuit, byte[] intensityData, bool masterDimmable)
    {
        SendTime = sendTime;
        NetworkNumber = networkNumber;
        UnitId = unitId;
        FirstCircuit = circuit;
        IntensityData = intensityData;
        MasterDimmable = masterDimmable;
    }

    /// <exception cref="InvalidDataException"/>   
    /// <exception cref="EndOfStreamException"/>   
    /// <exception cref="IOException"/>   
    public RALLEREXIntensitiesCommand(short sendTime, BinaryReader reader)
    {
        // Expects the send time and command code to have been consumed already by
        // OneSecond.LoadCompressed.
        SendTime = sendTime;
        MasterDimmable = reader.ReadBoolean();
        NetworkNumber = reader.ReadByte();
        UnitId = reader.ReadByte();
        FirstCircuit = reader.ReadInt16();
        // A count below 0 or above 512 throws before any bytes are read, which caps one record at
        // 512 levels.
        int count = reader.ReadInt32();
        if (count is < 0 or > 512)
        {
            throw new InvalidDataException("Invalid array length");
        }
        IntensityData = reader.ReadBytes(count);
    }
    
    public short SendTime { get; }

    public short CommandCode => 4;

    public byte NetworkNumber { get; }

    public byte UnitId { get; }

    public short FirstCircuit { get; }

    public byte[] IntensityData { get; }
    public bool MasterDimmable { get; }

    public string Description
    {
        get
        {
            string networkName = NetworkPreferences.Instance.GetRallerexNetName(NetworkNumber);
            // Reports the covered circuit range with the unit in hex: unit 10, first circuit 1 and
            // 8 levels give "0A: 1 to 8".
            return $"RALLEREX {networkName}-{UnitId:X2}: {FirstCircuit} to {FirstCircuit + IntensityData.Length - 1}";
        }
    }
    
    public void Save(BinaryWriter writer)
    {
        writer.Write(SendTime);
        writer.Write(CommandCode);
        writer.Write(MasterDimmable);
        writer.Write(NetworkNumber);
        writer.Write(UnitId);
        writer.Write(FirstCircuit);
        // The count is written before the bytes, matching the reader; with n levels the record
        // takes 13 bytes plus n.
        writer.Write(IntensityData.Length);
        writer.Write(IntensityData);
    }
}
