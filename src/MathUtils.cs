using System;
using System.Collections.Generic;
using SkiaSharp;

namespace ZenriVel.DotNetShared;

public static class MathUtils
{
    /// <summary>
    /// The conventional frequency (in Hertz (Hz)) to use a reference for A4.
    /// For orchestral music, a frequency of 442 is often used.
    /// </summary>
    public const double FrequencyA4 = 440;

    /// <summary>
    /// The frequency (in Hertz (Hz)) for C0, the zero-th playable note.
    /// </summary>
    public const double FrequencyC0 = 16.3516;

    /// <summary>
    /// The MIDI note number denoting C0. Other than in scientific notation,
    /// this note is considered the 0th C note. Some people consider this
    /// the 1st C note.
    /// </summary>
    public const int MidiC0 = 12;

    /// <summary>
    /// The MIDI note number denoting C8.
    /// </summary>
    public const int MidiC8 = 108;

    public static bool HasFlag(int input, int flag) => (input & flag) == flag;
    public static bool HasFlag(long input, int flag) => (input & flag) == flag;

    public static byte NibbleLower(byte b) => (byte)(b & 0xf);

    public static byte NibbleUpper(byte b) => (byte)((b >> 4) & 0xF);

    /// <summary>
    /// Example: 0x47 gives 4 * 10 + 7 = 47.
    /// </summary>
    public static int BcdToInt(byte b) => (NibbleUpper(b) * 10) + NibbleLower(b);

    public static byte ByteToBcd(int b)
    {
        (byte upper, byte lower) = Math.DivRem((byte)b, (byte)10);
        return (byte)((upper << 4) | lower);
    }

    public static int OneIfNotNull(object? o) => o != null ? 1 : 0;

    public static int Div10(int number)
    {
        // Rounds half away from zero: 15 gives 2, -15 gives -2, 14 gives 1.
        int add = (number < 0) ? -5 : 5;
        return (number + add) / 10;
    }

    /// <summary>
    /// Maps 0..255 to 0..100 with rounding: 128 gives (12800 + 127) / 255 = 50.
    /// </summary>
    public static byte ByteToPct(int value) => (byte)Math.Clamp(((value * 100) + 127) / 255, 0, 100);

    /// <summary>
    /// Lists with zero or one item count as ordered; equal neighbours are allowed.
    /// </summary>
    public static bool IsIncreasingOrder(List<int> valueList)
    {
        bool isInOrder = true;
        for (int i = 1; i < valueList.Count && isInOrder; i++)
        {
            isInOrder = valueList[i] >= valueList[i - 1];
        }
        return isInOrder;
    }

    public static bool IsDecreasingOrder(List<int> valueList)
    {
        bool isInOrder = true;
        for (int i = 1; i < valueList.Count && isInOrder; i++)
        {
            isInOrder = valueList[i] <= valueList[i - 1];
        }
        return isInOrder;
    }

    /// <summary>
    /// Indexed by MIDI note mod 12, starting at C.
    /// </summary>
    public static readonly string[] NoteNames = ["C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B"];

    /// <summary>
    /// Converts a frequency to its closest corresponding note name.
    /// </summary>
    public static string FreqToNoteName(double freq) => MidiNoteToNoteName(Convert.ToInt32(FreqToMidiNote(freq)));

    /// <summary>
    /// Converts a MIDI note number to a frequency.
    /// </summary>
    /// <param name="midiNote">The MIDI note number to convert to a frequency.</param>
    /// <remarks>
    /// For more information see http://en.wikipedia.org/wiki/Piano_key_frequencies
    /// </remarks>
    public static double MidiNoteToFreq(int midiNote) => Math.Pow(2, ((midiNote - 69) / 12.0)) * FrequencyA4;

    /// <summary>
    /// Returns a fractional MIDI note number for the given frequency.
    /// </summary>
    /// <param name="freq">The frequency to convert to a MIDI note number.</param>
    public static double FreqToMidiNote(double freq)
    {
        if (freq <= 0)
        {
            return 0;
        }
        // Example: 440 Hz gives 69 and 880 Hz gives 81; non-positive frequencies give 0.
        return (12 * Math.Log(freq / FrequencyA4, 2)) + 69.0;
    }

    public static string MidiNoteToNoteName(int midiNote)
    {
        // Octave numbering starts at MIDI 12, so 60 gives "C4" and notes below 12 give an empty
        // name.
        int diff = midiNote - MidiC0;
        if (diff < 0)
        {
            return string.Empty;
        }
        int wholePart = diff / 12;
        int remainder = diff % 12;
        return NoteNames[remainder] + wholePart.ToString();
    }
    public static byte[] GetBigEndian(int intValue)
    {
        // BitConverter follows machine byte order, so bytes are reversed on little-endian hosts to
        // give network order.
        byte[] bytes = BitConverter.GetBytes(intValue);
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(bytes);
        }
        return bytes;
    }

    /// <summary>
    /// Performs linear interpolation between two points
    /// </summary>
    /// <param name="pt1">Point when the amount is zero</param>
    /// <param name="pt2">Point when the amount is one</param>
    /// <param name="amount">Amount to interpolate between the two points</param>
    /// <returns>Interpolated point</returns>
    [CLSCompliant(false)]
    public static SKPoint Interpolate(SKPoint pt1, SKPoint pt2, float amount)
    {
        return new SKPoint(Interpolate(pt1.X, pt2.X, amount), Interpolate(pt1.Y, pt2.Y, amount));
    }

    /// <summary>
    /// Performs linear interpolation between two values
    /// </summary>
    /// <param name="value1">Value when the amount is zero</param>
    /// <param name="value2">Value when the amount is one</param>
    /// <param name="amount">Amount to interpolate between the two values</param>
    /// <returns>Interpolated value</returns>
    public static float Interpolate(float value1, float value2, float amount)
    {
        return value1 + ((value2 - value1) * amount);
    }
}
