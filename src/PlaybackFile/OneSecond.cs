/*
 * Holds the light commands for one second of playback and converts them to and from a
 * Deflate-compressed block. A writer adds commands and then calls Compress once. Compress sorts
 * the commands by send time, appends the terminator and stores the bytes, after which the list is
 * sealed. A reader calls LoadCompressed, which decodes the records by their command code until it
 * reaches the terminator.
 */
using System.IO;
using System.IO.Compression;

namespace ZenriVel.DotNetShared.PlaybackFile;

public class OneSecond
{
    private readonly List<ILightCommand> lightCommands;

    public OneSecond()
    {
        lightCommands = new List<ILightCommand>(20);
        // A read-only view over the same list, so commands added later show through it.
        LightCommands = lightCommands.AsReadOnly();
    }

    /// <exception cref="InvalidDataException"/>   
    public void LoadCompressed(byte[] compressedData)
    {
        using var tempWriter = new MemoryStream();
        using (var tempReader = new MemoryStream(compressedData))
        using (var decompressor = new DeflateStream(tempReader, CompressionMode.Decompress))
        {
            decompressor.CopyTo(tempWriter);
        }

        bool seenLastCommand = false;
        tempWriter.Position = 0;

        using var reader = new BinaryReader(tempWriter);
        // Stops at the first code not handled by the switch, normally LastCommand's 9999; a block
        // that ends before any terminator makes the reader throw EndOfStreamException.
        while (!seenLastCommand)
        {
            short sendTime = reader.ReadInt16();
            ushort commandCode = reader.ReadUInt16();
            switch (commandCode)
            {
                case 0:
                    lightCommands.Add(new DMXChannelCommand(sendTime, reader));
                    break;
                case 3:
                    lightCommands.Add(new DMXIntensitiesCommand(sendTime, reader));
                    break;
                case 2:
                    lightCommands.Add(new RALLEREXCircuitCommand(sendTime, reader));
                    break;
                case 4:
                    lightCommands.Add(new RALLEREXIntensitiesCommand(sendTime, reader));
                    break;
                default:
                    seenLastCommand = true;
                    break;
            }
        }
    }

    public IReadOnlyList<ILightCommand> LightCommands { get; }
    public byte[] CompressedData { get; private set; }
    
    public void AddCommand(ILightCommand command)
    {
        // Once CompressedData is set, further additions are refused so that the list and the
        // stored bytes stay matched.
        if (CompressedData != null)
            throw new InvalidOperationException("Command list is already saved");
        
        lightCommands.Add(command);
    }

    public void Compress()
    {
        if (CompressedData != null)
            throw new InvalidOperationException("Command list is already saved");
        
        // Commands are written in send-time order; for example, send times 40, 10 and 25 are
        // written as 10, 25 and 40.
        lightCommands.Sort( static (a, b) => a.SendTime.CompareTo(b.SendTime));
        
        // The terminator stays in the list after compressing, so LightCommands then ends with it.
        lightCommands.Add(new LastCommand());

        using var tempWriter = new MemoryStream();
        using (var writer = new BinaryWriter(tempWriter, System.Text.Encoding.UTF8, true))
        {
            foreach (var command in lightCommands)
            {
                command.Save(writer);
            }
        }
        
        using var saveWriter = new MemoryStream();
        // Disposing the compressor flushes the final Deflate block before ToArray reads the
        // result.
        using (var compressor = new DeflateStream(saveWriter, CompressionLevel.Optimal, true))
        {
            tempWriter.Position = 0;
            tempWriter.CopyTo(compressor);
        }

        CompressedData = saveWriter.ToArray();
    }
}
