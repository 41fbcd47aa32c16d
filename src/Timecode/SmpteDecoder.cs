/*
 * Decodes timecode frames from a stream of 16-bit PCM sample buffers. Start must run first: it
 * derives the level thresholds and period-length limits from the sample rate and resets all state.
 * Each Process call turns its samples into short, long or unknown periods and appends them to a
 * pending list. It then scans that list, as a string of codes, for the sync word and decodes the
 * bits before each match into a TimeCode added to TimeCodes. Level state, counters and unconsumed
 * periods persist between calls, so a period or a frame can span two buffers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace ZenriVel.DotNetShared.Timecode
{
    [Obfuscation(Exclude=false, Feature="preset(maximum)")]
    public class SmpteDecoder
    {
        // The LTC sync word 0011111111111101 as periods: a 0 is "0", a 1 is "11".
        private static readonly string SyncWord = "00" + new string('1', 24) + "011";
        /// <summary>
        /// Indexed by the numeric PeriodType: a short period becomes '1', a long period '0' and an
        /// unknown one '?'.
        /// </summary>
        private static readonly char[] PeriodCodes = { '1', '0', '?' };

        /// <summary>
        /// Holds periods not yet consumed by a sync word match; DecodeFrames trims it from the
        /// front.
        /// </summary>
        private readonly List<PeriodData> _periodList;
        /// <summary>
        /// Polarity of the current half-cycle; neutral samples never change it, so a pass through
        /// the band between the thresholds does not end a period.
        /// </summary>
        private LevelState _state;

        private int _highThreshold;
        private int _lowThreshold;
        private int _maxShortPeriod;
        private int _minShortPeriod;
        private int _neutralThreshold;
        /// <summary>
        /// Counts samples at the current polarity, while the spike counter counts neutral samples
        /// inside the same period.
        /// </summary>
        private int _periodCounter;
        private int _spikeCounter;
        /// <summary>
        /// Changed only through Interlocked, so the increment and the read-and-zero are each
        /// atomic.
        /// </summary>
        private int _processCalled;


        public SmpteDecoder()
        {
            _periodList = new List<PeriodData>();
            IsRunning = false;
        }

        public double ThresholdRatio { get; private set; }

        public int SampleRate { get; private set; }

        public SmpteFrameRate SpecifiedFrameRate { get; private set; }

        /// <summary>
        /// Stays "N/A" after Start until a frame decodes, then holds a rate label or an error text.
        /// </summary>
        public string ReceivedFrameRate { get; private set; }

        public bool IsRunning { get; private set; }

        public ReadOnlyCollection<PeriodData> PeriodList => _periodList.AsReadOnly();

        /// <summary>
        /// Collects every decoded frame; Start clears it but Stop does not.
        /// </summary>
        public List<TimeCode> TimeCodes { get; } = new();

        public void Start(int sampleRate, SmpteFrameRate specifiedFrameRate, double thresholdRatio = 0.25)
        {
            SampleRate = sampleRate;
            SpecifiedFrameRate = specifiedFrameRate;
            ThresholdRatio = thresholdRatio;

            // With the default ratio, 32767 × 0.25 = 8191.75 rounds to 8192, so samples above 8192
            // are high, samples below -8192 are low and the rest are neutral.
            _highThreshold = Convert.ToInt32(short.MaxValue * ThresholdRatio);
            _lowThreshold = -_highThreshold;
            ReceivedFrameRate = "N/A";

            _spikeCounter = 0;
            _periodCounter = 0;
            _processCalled = 0;
            _state = LevelState.Neutral;

            _periodList.Clear();
            TimeCodes.Clear();

            // Period lengths in samples for 1920 and 2400 per second; at 48000 Hz they are 25 and
            // 20.
            var longPeriodLength = sampleRate / 1920.0D;
            var shortPeriodLength = sampleRate / 2400.0D;
            var longPeriodLengthD2 = longPeriodLength / 2.0D;
            var shortPeriodLengthD2 = shortPeriodLength / 2.0D;

            // At 48000 Hz, Convert.ToInt32 rounds these to a minimum of 7 (6.6), a maximum of 33
            // (33.25) and a short/long split of 16 ((12.5 + 20) / 2 = 16.25).
            _minShortPeriod = Convert.ToInt32(shortPeriodLengthD2 * 0.66);
            _maxShortPeriod = Convert.ToInt32(longPeriodLength * 1.33);
            _neutralThreshold = Convert.ToInt32((longPeriodLengthD2 + shortPeriodLength) / 2.0D);

            IsRunning = true;
        }

        /// <summary>
        /// Clears only the pending periods; TimeCodes, the thresholds and the level state remain,
        /// and Process does not read IsRunning.
        /// </summary>
        public void Stop()
        {
            IsRunning = false;
            _periodList.Clear();
        }

        public void Process(short[] pcmdata)
        {
            Interlocked.Increment(ref _processCalled);

            // Runs first so that DecodeFrames sees the periods from this buffer.
            IdentifyPeriods(pcmdata);
            DecodeFrames();
        }

        /// <summary>
        /// Returns the number of Process calls since the last reset and zeroes the count in the
        /// same step.
        /// </summary>
        public int GetAndResetProcessCount()
        {
            return Interlocked.Exchange(ref _processCalled, 0);
        }

        private void IdentifyPeriods(short[] samples)
        {
            foreach (var sample in samples)
            {
                var newState = sample > _highThreshold ? LevelState.High : sample < _lowThreshold ? LevelState.Low : LevelState.Neutral;

                // A neutral sample neither extends nor ends the period; it only adds to the spike
                // count.
                if (newState == LevelState.Neutral)
                {
                    // manage our spike counter (stop condition)
                    _spikeCounter++;
                }
                else if (newState == _state)
                {
                    // still transitioning
                    _periodCounter++;
                }
                else
                {
                    // track period
                    var sampleCount = _periodCounter + _spikeCounter;
                    // At 48000 Hz a 10-sample period is short, a 20-sample period is long, and 5
                    // or 40 samples, or more than 3 neutral samples, make it unknown.
                    var period = _spikeCounter > 3 || _periodCounter < _minShortPeriod || _periodCounter > _maxShortPeriod
                        ? PeriodType.UnknownPeriod
                        : _periodCounter < _neutralThreshold
                            ? PeriodType.ShortPeriod
                            : PeriodType.LongPeriod;
                    _periodList.Add(new PeriodData(period, sampleCount));

                    // reset
                    _spikeCounter = 0;
                    // Set to 1 because the current sample is the first one of the new polarity.
                    _periodCounter = 1;
                    _state = newState;
                }
            }
        }

        /// <summary>
        /// Treats the first character as the least significant bit: "1000" gives 1 and "0001" gives
        /// 8.
        /// </summary>
        static int BinaryToDecimal(string binaryString)
        {
            int decimalValue = 0;
            for (int i = binaryString.Length - 1; i >= 0; i--)
            {
                int bit = binaryString[i] == '1' ? 1 : 0;
                decimalValue = (decimalValue * 2) + bit;
            }
            return decimalValue;
        }

        private void DecodeFrames()
        {
            // One character per pending period, so positions in the string match indexes in the
            // list.
            var periodString = new string(_periodList.Select(p => p.PeriodCode).ToArray());

            bool foundSyncWord;
            do
            {
                var indexOfSyncWord = periodString.IndexOf(SyncWord, StringComparison.InvariantCulture);
                foundSyncWord = indexOfSyncWord >= 0;

                if (foundSyncWord)
                {
                    var workingString = periodString.Substring(0, indexOfSyncWord);
                    // Everything up to this index is consumed whether or not the frame decodes.
                    var matchingIndex = indexOfSyncWord + SyncWord.Length;

                    // At least 64 periods must come before the word, because a 0 bit is one long
                    // period and a 1 bit is a pair of short ones.
                    if (indexOfSyncWord >= 64 && !workingString.Contains('?'))
                    {
                        // Collapses each pair of short periods into one bit. Only a result of
                        // exactly 64 bits is decoded.
                        var translatedString = workingString
                                               .Replace("11", "1");

                        // If periods from more than one frame come before the sync word, the
                        // collapsed string is longer than 64 and is skipped.
                        if (translatedString.Length == 64 && !translatedString.Contains('?'))
                        {
                            // Bit 10 is the drop flag; each field is a units group plus a tens
                            // group, so frame bits 0–3 = "1001" (9) and 8–9 = "1000" (1) give 19.
                            var isDropFrame = translatedString[10] == '1';
                            var frames = (BinaryToDecimal(translatedString.Substring(8, 2)) * 10) + BinaryToDecimal(translatedString.Substring(0, 4));
                            var seconds = (BinaryToDecimal(translatedString.Substring(24, 3)) * 10) + BinaryToDecimal(translatedString.Substring(16, 4));
                            var minutes = (BinaryToDecimal(translatedString.Substring(40, 3)) * 10) + BinaryToDecimal(translatedString.Substring(32, 4));
                            var hours = (BinaryToDecimal(translatedString.Substring(56, 2)) * 10) + BinaryToDecimal(translatedString.Substring(48, 4));

                            // Adds up the samples of the data periods and the sync word; at 48000
                            // Hz a 1600-sample frame gives 48000 / 1600 = 30.
                            var samplesPerFrame = _periodList.Take(matchingIndex).Sum(p => p.SampleCount);

                            if (samplesPerFrame > 0 && frames < 30 && seconds < 60 && minutes < 60 && hours < 24)
                            {
                                // Convert.ToInt32 rounds to the nearest integer, so 1601 samples
                                // still gives 30.
                                var calculatedFps = Convert.ToInt32((double) SampleRate / samplesPerFrame);
                                if (calculatedFps is >= 24 and <= 30)
                                {
                                    try
                                    {
                                        var tc = new TimeCode(hours, minutes, seconds, frames, SpecifiedFrameRate);
                                        TimeCodes.Add(tc);
                                        var dropString = isDropFrame ? "DF" : "NDF";
                                        // A rate of 30 is labelled "29.97"; for example, 25 with
                                        // bit 10 clear gives "25NDF".
                                        var fpsString = calculatedFps == 30 ? "29.97" : calculatedFps.ToString();
                                        ReceivedFrameRate = fpsString + dropString;
                                    }
                                    catch (FormatException e)
                                    {
                                        // The TimeCode constructor rejected the fields; the frame
                                        // is dropped and the message is shown as the rate.
                                        ReceivedFrameRate = e.Message;
                                    }
                                }
                                else
                                {
                                    // The frame decoded but its sample span gives a rate outside
                                    // 24–30, so it is not added.
                                    ReceivedFrameRate = $"MOD24..30: {calculatedFps}";
                                }
                            }
                        }
                    }

                    // Dequeue what we have worked on, and set up for a new search.
                    _periodList.RemoveRange(0, matchingIndex);
                    // Trims the string to match the list, so the next IndexOf finds positions that
                    // are valid in the list.
                    periodString = periodString.Substring(matchingIndex, periodString.Length - matchingIndex);
                }
                else
                {
                    // trim the list here if needed to improve performance.
                    var lastQuestionMark = periodString.LastIndexOf("?", StringComparison.InvariantCulture);
                    // Any frame that includes a '?' fails the check above, so periods up to the
                    // last one are dropped; later periods stay because a sync word may complete
                    // with the next buffer.
                    if (lastQuestionMark >= 0)
                    {
                        _periodList.RemoveRange(0, lastQuestionMark + 1);
                    }
                }
            } while (foundSyncWord);

        }

        /// <summary>
        /// One classified period and the number of samples it spanned, including neutral ones.
        /// </summary>
        public readonly struct PeriodData
        {
            public PeriodData(PeriodType periodType, int sampleCount)
            {
                PeriodType = periodType;
                SampleCount = sampleCount;
                // The code is indexed by PeriodType, so reordering PeriodType changes the
                // characters that DecodeFrames matches.
                PeriodCode = PeriodCodes[(int)periodType];
            }

            public PeriodType PeriodType { get; }

            public int SampleCount { get; }

            public char PeriodCode { get; }

            public override string ToString() => $"{PeriodType}:{SampleCount}";
        }

        private enum LevelState
        {
            High,
            Low,
            Neutral
        }

        public enum PeriodType
        {
            ShortPeriod,
            LongPeriod,
            UnknownPeriod
        }
    }
}
