/*
 * Opens a playback file, checks its header and index, and keeps the stream open so each second's
 * commands can be loaded on demand. The constructor reads the settings, loops and lights-off
 * sections at once and leaves one empty slot in Seconds for each remaining section. LoadSecond,
 * LoadSeconds and LoadAllSeconds later decompress chosen seconds using the offsets held in
 * SectionStartList. Dispose closes the file.
 */
using System.IO;
using System.Linq;

namespace ZenriVel.DotNetShared.PlaybackFile;

public class PlaybackReader : PlaybackBase, IDisposable
{
    private readonly FileStream fileStream;
    private bool isDisposed;

    /// <exception cref="FileNotFoundException"/>
    /// <exception cref="InvalidDataException"/>
    public PlaybackReader(string filename)
    {
        PlaybackFile = filename;
        fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read);
        try
        {
            // leaveOpen keeps fileStream open after this reader is disposed, because later loads
            // still read from it.
            using (var normalReader = new BinaryReader(fileStream, System.Text.Encoding.UTF8, true))
            {
                var prefix = normalReader.ReadBytes(4);
                if (!FilePrefix.SequenceEqual(prefix))
                {
                    throw new InvalidDataException("Not a valid playback file");
                }

                FileVersion = normalReader.ReadInt32();
                if (FileVersion > CurrentFileVersion)
                {
                    throw new InvalidDataException("Playback file was created with a later version of the software.");
                }

                // The count must cover the three fixed sections and fit in the bytes left at eight
                // bytes per entry, so a bad count fails before the loop starts.
                int indexCount = normalReader.ReadInt32();
                if (indexCount < FixedSectionCount ||
                    indexCount > (fileStream.Length - fileStream.Position) / sizeof(long))
                    throw new InvalidDataException("Invalid index.");

                // Each stored offset was XORed with eight bytes from a Random seeded with the
                // index count; reseeding with the same count produces the same bytes, provided the
                // offsets are read in order.
                var deobfuscator = new Random(indexCount);
                long prevIndexOffset = 0;

                SectionStartList.Clear();
                SectionStartList.Capacity = indexCount;
            
                for (int i = 0; i < indexCount; ++i)
                {
                    var obfuscated = normalReader.ReadInt64();
                    // reconstruct index, that was obfuscated by relying on reproducible random
                    // numbers which aren't a security mechanism per se, but raise the bar for 
                    // users to accidentally mess things up.
                    byte[] rawData = new byte[8];
                    deobfuscator.NextBytes(rawData);
                    var xorData = BitConverter.ToInt64(rawData, 0);
                    var indexOffset = obfuscated ^ xorData;
                    // An offset may not go backwards or past the end of the file, so every section
                    // size is zero or more.
                    if (indexOffset < prevIndexOffset || indexOffset > fileStream.Length)
                        throw new InvalidDataException("Invalid index.");
                    SectionStartList.Add(indexOffset);
                    prevIndexOffset = indexOffset;
                }
            
                // The file length is added as a final entry so the last section also has an end;
                // with three index entries, the lights-off block ends at the end of the file.
                SectionStartList.Add(fileStream.Length );

                fileStream.Position = SectionStartList[0];
                SettingsFromBytes(normalReader);

                fileStream.Position = SectionStartList[1];
                LoopsFromBytes(normalReader);

                byte[] compressed = GetCompressedData(SectionStartList[2], SectionStartList[3]);
                if (compressed is not null)
                {
                    LightsOff.LoadCompressed(compressed);
                }

                SecondsList.Clear();
                // One null slot is made per second section: an index of 10 entries gives seconds 0
                // to 6.
                for (int sec = FixedSectionCount; sec < indexCount; ++sec)
                {
                    SecondsList.Add(null);
                }
            }
        }
        catch
        {
            // The caller gets no reader to dispose, so the stream is closed here.
            fileStream.Dispose();
            throw;
        }
    }
    
    public string PlaybackFile { get; }
    
    /// <summary>
    /// Indexes outside the seconds list are skipped; for example, ClearSeconds(-1, 3) clears only
    /// seconds 0 and 1.
    /// </summary>
    public void ClearSeconds(int startSecond, int numSeconds)
    {
        for(int i = 0; i < numSeconds; ++i)
        {
            var clearSecond = startSecond + i;
            if (clearSecond >= 0 && clearSecond < SecondsList.Count)
            {
                SecondsList[clearSecond] = null;
            }
        }
    }

    public virtual void Dispose()
    {
        // isDisposed is set only after the stream closes, so a failed close lets a later call try
        // again.
        if (isDisposed)
            return;

        try
        {
            fileStream.Dispose();
            isDisposed = true;
        }
        catch (Exception)
        {
            // Don't raise exceptions here
        }
    }
    
    public void LoadAllSeconds()
    {
        LoadSeconds(0, Seconds.Count);
    }

    /// <exception cref="IndexOutOfRangeException"/>
    /// <exception cref="InvalidDataException"/>
    /// <exception cref="IOException"/>
    public void LoadSeconds(int startSecond, int numSeconds)
    {
        // Loads the requested window and drops every other second, so only that range stays in
        // memory: LoadSeconds(5, 3) keeps seconds 5, 6 and 7.
        int endSecond = startSecond + numSeconds - 1;
        for (int i = 0; i < Seconds.Count; ++i)
        {
            if (i >= startSecond && i <= endSecond)
            {
                LoadSecond(i);
            }
            else
            {
                SecondsList[i] = null;
            }
        }
    }
    
    /// <exception cref="IndexOutOfRangeException"/>
    /// <exception cref="InvalidDataException"/>
    /// <exception cref="IOException"/>
    protected void LoadSecond(int second)
    {

        // Out-of-range seconds and seconds already loaded are left untouched, so repeated calls do
        // no extra reading.
        if (second >= 0 && second < SecondsList.Count)
        {
            if (SecondsList[second] == null)
            {
                var sectionStart = Second2SectionStartIdx(second);
                long sectionOffset = SectionStartList[sectionStart];
                long nextSectionOffset = SectionStartList[sectionStart + 1];
                
                // The section runs to the next offset, which for the last second is the file
                // length added in the constructor.
                var compressedData = GetCompressedData(sectionOffset, nextSectionOffset);

                if (compressedData == null)
                {
                    SecondsList[second] = null;
                }
                else
                {
                    var sec = new OneSecond();
                    sec.LoadCompressed(compressedData);
                    SecondsList[second] = sec;
                }
            }
        }
    }


    private byte[] GetCompressedData(long sectionStart, long sectionStartNext)
    {
        // An empty or reversed range returns null; otherwise the whole range must be read, or an
        // IOException is thrown.
        int size = (int)(sectionStartNext - sectionStart);
        if (size <= 0) return null;
        byte[] data = new byte[size];
        fileStream.Position = sectionStart;
        if (fileStream.Read(data, 0, size) < size)
        {
            throw new IOException( $"Unable to read {size} bytes at position {sectionStart} from file: {Filepath}");
        }
        return data;
    }
}
