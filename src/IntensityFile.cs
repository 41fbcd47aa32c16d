using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace ZenriVel.DotNetShared
{
    /// <summary>
    /// Class to read and play preview of .lorprobe cache file created for RALLEREX when we simulate a sequence.
    /// </summary>
    [Obfuscation(Exclude = false, Feature = "preset(maximum)")]
    public class IntensityFile : IDisposable
    {
        readonly List<ChannelRangeClass> channelRanges = new();
        readonly List<string> propNames = new();
        private readonly long frameStartPosition;
        private BinaryReader reader;
        private FileStream stream;

        /// <summary>
        /// Constructor to open file after creation.
        /// </summary>
        /// <param name="intensityFile">fully qualified filename</param>
        public IntensityFile(string intensityFile)
        {
            this.ChannelRanges = channelRanges.AsReadOnly();
            this.PropNames = propNames.AsReadOnly();

            // The stream stays open for playback until Dispose; the header is read immediately, in
            // the fixed order below.
            stream = File.Open(intensityFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            reader = new BinaryReader(stream, UnicodeEncoding.Unicode);

            try
            {
                this.LayoutVersion = reader.ReadInt32();
                this.Resolution = reader.ReadInt32();
                this.TimePoints = reader.ReadInt32();

                var numberOfProps = reader.ReadInt32();

                this.FrameSize = 0;

                for (int i = 0; i < numberOfProps; i++)
                {
                    var nameByteLength = reader.ReadInt32();
                    var nameBytes = reader.ReadBytes(nameByteLength);
                    // Names are UTF-16 with a byte length prefix, so the length counts bytes, not
                    // characters.
                    var propName = UnicodeEncoding.Unicode.GetString(nameBytes);
                    this.propNames.Add(propName);

                    var numberOfRanges = reader.ReadInt32();

                    for (int j = 0; j < numberOfRanges; j++)
                    {
                        var type = (RALLEREXDeviceType)reader.ReadInt32();
                        var network = reader.ReadInt32();
                        var unit = reader.ReadByte();
                        var circuitStart = reader.ReadInt16();
                        var channelCountInRange = reader.ReadInt16();
                        // controller id was not valid until network id was also included
                        if (type != RALLEREXDeviceType.RALLEREX) unit = 0;
                        channelRanges.Add(new ChannelRangeClass(type, network, unit, circuitStart, channelCountInRange));
                        // FrameSize is the channel count summed over all ranges of all props, and is
                        // the byte count of each frame.
                        this.FrameSize += channelCountInRange;
                    }
                }

                // E.g. 600 time points at a resolution of 5 give 3000 centiseconds, 30 seconds.
                this.TotalCentiseconds = this.TimePoints * this.Resolution;
                // Saved so StartOver can return to the first frame without rereading the header.
                frameStartPosition = stream.Position;
            }
            catch
            {
                // The caller gets no object to dispose, so the file is closed here.
                reader.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Channel ranges of each prop or submodel
        /// </summary>
        public IReadOnlyList<ChannelRangeClass> ChannelRanges { get; }

        /// <summary>
        /// Name of each prop or submodel
        /// </summary>
        public IReadOnlyList<string> PropNames { get; }

        /// <summary>
        /// Total number of props or submodels.
        /// </summary>
        public int PropCount => PropNames.Count;

        /// <summary>
        /// Layout version read from the file header.
        /// </summary>
        public int LayoutVersion { get; }

        /// <summary>
        /// How many centiseconds pass between frames.
        /// </summary>
        public int Resolution { get; }

        /// <summary>
        /// Number of frames of intensity in sequence. Sequence length is number of frames * Resolution
        /// </summary>
        public int TimePoints { get; }

        /// <summary>
        /// Number of channels per frame of intensity.  Sum of numbers in the ranges.
        /// </summary>
        public int FrameSize { get; }

        /// <summary>
        /// Sequence length in centiseconds.
        /// </summary>
        public int TotalCentiseconds { get; }

        /// <summary>
        /// Convert frame number into timestamp.
        /// </summary>
        /// <param name="tick">frame number</param>
        /// <returns>timestamp in centiseconds</returns>
        public int TickToCentisecond(int tick) => tick * this.Resolution;

        /// <summary>
        /// Read next frame of each intensity value.  Call N times where N is TimePoints number to run entire sequence.
        /// </summary>
        /// <returns>array of size FrameSize.  each element is intensity of one channel.  Arranged by property first.  First X channels are first prop.  Next Y are second prop, etc.</returns>
        public byte[] GetNextFrame() => reader?.ReadBytes(this.FrameSize);

        /// <summary>
        /// move file position to start of first frame to play again.
        /// </summary>
        public void StartOver()
        {
            if (stream != null)
            {
                stream.Position = this.frameStartPosition;
            }
        }

        public List<string> GetChannelList(TextUtils.Channel2StringHandler channelStringFunc)
        {
            var toReturn = new List<string>();

            foreach (var range in this.ChannelRanges)
            {
                var circuitId = range.CircuitStart;
                for (int i = 0; i < range.CircuitCount; i++)
                {
                    // One name per channel, in the same order as the bytes of a frame.
                    var name = channelStringFunc((int)range.DeviceType, range.NetworkNumber, range.UnitNumber, circuitId);
                    toReturn.Add(name);
                    circuitId++;
                }
            }

            return toReturn;
        }

        public void Dispose()
        {
            // Disposing the reader also closes the underlying stream.
            reader?.Dispose();
            reader = null;
            stream = null;
        }
    }
}
