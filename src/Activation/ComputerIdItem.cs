/*
 * Holds one fingerprint field as a fixed-size byte array plus an availability flag. Store fills
 * the array from hashed input. FromString and ToString carry the field through hex text.
 * FromRawBits and ToRawBits carry it through a packed bit stream, sharing a cursor passed by ref
 * so several items can sit back to back in one buffer. Every loader calls Clear first, so a failed
 * parse leaves the item unavailable. CalculateMatch adds this item's weighted result to totals the
 * caller sums across items.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Reflection;

namespace ZenriVel.DotNetShared.Activation;

/// <summary>
/// A single fingerprint field with a configurable byte format.
///
/// Each item carries a bit length, an importance weight, and a "missing counts
/// as a match" flag. Its value is an opaque <c>bitLength</c>‑bit identifier
/// derived by hashing the raw hardware data; matching one item against another,
/// weighted and missing-aware, lets a verification tolerate some drift in the
/// client's hardware fingerprint.
///
/// The string form is: <c>[bitLength byte][available byte][raw value bytes…]</c>.
/// </summary>
[Obfuscation(Exclude = false, Feature = "preset(maximum)")]
public class ComputerIdItem
{
    /// <summary>
    /// Storage size, rounded up to whole bytes in the constructor; every parse and bit loop relies
    /// on it matching m_vValue.Length.
    /// </summary>
    private readonly int m_nBytes;
    private readonly double m_dMatchWeight;
    private readonly int m_nBitLength;
    private readonly bool m_bMissingIsMatch;

    /// <summary>
    /// Allocated once and never replaced, so Clear, Store and the parsers all write into the same
    /// array that Value hands out.
    /// </summary>
    private readonly byte[] m_vValue;

    public ComputerIdItem(int bitLength, double matchWeight, bool missingIsMatch)
    {
        m_nBitLength = bitLength;
        m_dMatchWeight = matchWeight;
        m_bMissingIsMatch = missingIsMatch;

        // Ceiling division: a bitLength of 12 gives 1 byte plus 1 for the remainder, so 2; a
        // bitLength of 16 gives exactly 2.
        int nBytes = bitLength / 8;
        if (bitLength % 8 > 0)
        {
            ++nBytes;
        }

        m_nBytes = nBytes;
        m_vValue = new byte[m_nBytes];

        Available = false;
    }

    public int BitLength { get { return m_nBitLength; } }

    public bool MissingIsMatch { get { return m_bMissingIsMatch; } }

    public bool Available { get; private set; }

    public byte[] Value { get { return m_vValue; } }

    // Compute a match between this item and another, adding to the running
    // match and possible totals.
    public void CalculateMatch(ComputerIdItem other, ref double matchPoints, ref double possiblePoints)
    {
        if (other == null)
        {
            throw new ArgumentNullException(nameof(other));
        }

        if (BitLength != other.BitLength)
        {
            throw new InvalidOperationException("Bit length mismatch");
        }

        // Both-available case: the weight always counts as possible and scores only when the bytes
        // are identical. If the other side is missing, it scores only when both items allow
        // missing as a match.
        if (Available)
        {
            possiblePoints += m_dMatchWeight;

            if (other.Available)
            {
                if (Value.SequenceEqual(other.Value))
                {
                    matchPoints += m_dMatchWeight;
                }
            }
            else if (MissingIsMatch && other.MissingIsMatch)
            {
                matchPoints += m_dMatchWeight;
            }
        }
        else
        {
            // When this side is missing and both items allow it, the weight scores in full,
            // whatever the other side holds.
            if (MissingIsMatch && other.MissingIsMatch)
            {
                possiblePoints += m_dMatchWeight;
                matchPoints += m_dMatchWeight;
            }
            else if (other.Available)
            {
                possiblePoints += m_dMatchWeight;
            }
            else
            {
                // When both are missing and missing is not a match, half the weight goes to each
                // total. For a weight of 4, both totals grow by 2, so the ratio moves toward 1
                // without the full weight.
                double dRatio = m_dMatchWeight / 2.0;
                matchPoints += dRatio;
                possiblePoints += dRatio;
            }
        }
    }

    public void Clear()
    {
        Available = false;
        Array.Clear(Value, 0, Value.Length);
    }

    // parse [bitLength][available][value bytes]
    public void FromString(string? idString)
    {
        // Clearing first means a null string leaves the item unavailable with a zeroed value
        // rather than holding stale data.
        Clear();

        if (idString == null)
        {
            return;
        }

        byte[] rawData = TextUtils.HexStringToByteArray(idString);

        // Expects exactly one bit-length byte, one flag byte and m_nBytes value bytes, for example
        // 4 bytes when BitLength is 12.
        if (rawData.Length != m_nBytes + 2)
        {
            throw new ArgumentException("Invalid data", nameof(idString));
        }

        var fieldBitLength = rawData[0];
        var fieldAvailable = rawData[1];

        if (fieldBitLength != BitLength)
        {
            throw new ArgumentException("Bit length mismatch", nameof(idString));
        }

        // When the flag is 0, the value stays zeroed even if the trailing bytes are not.
        if (fieldAvailable == 1)
        {
            Available = true;
            Array.Copy(rawData, 2, Value, 0, m_nBytes);
        }
        else if (fieldAvailable != 0)
        {
            throw new ArgumentException("Unexpected availability flag", nameof(idString));
        }
    }

    // parse [available bit][value bits]
    public void FromRawBits(byte[] buffer, ref int bitOffset)
    {
        Clear();

        // Bytes needed to reach the last bit this item can use. With bitOffset 0 and BitLength 16,
        // the last bit index is 16, so 17/8+1 = 3 bytes.
        int nMaxBytes = (bitOffset + 1 + BitLength) / 8 + 1;
        if (buffer.Length < nMaxBytes)
        {
            throw new InvalidOperationException("computer id item buffer is too small");
        }

        int nOffset = bitOffset / 8;
        int nBit = bitOffset % 8;
        // Bits are numbered from the most significant end of each byte, so bit 0 tests 0x80.
        int nBitTest = 0x01 << (7 - nBit);

        var buf = buffer[nOffset];
        if ((buf & nBitTest) != 0)
        {
            Available = true;
        }

        // advance past the availability bit
        ++bitOffset;

        nOffset = bitOffset / 8;
        nBit = bitOffset % 8;

        if (Available)
        {
            // Right-aligns a partial last byte. For BitLength 12, the excess is 4, so bits 8 to 11
            // land on indices 12 to 15, which are the low four bits 0x08 to 0x01 of Value[1].
            int nBitsExcess = (8 * m_nBytes) - BitLength;

            for (int nBitIndex = 0; nBitIndex < BitLength; ++nBitIndex)
            {
                int nBitIndexOut = nBitIndex;
                int CurByte = nBitIndexOut / 8;
                if (CurByte == m_nBytes - 1)
                {
                    nBitIndexOut += nBitsExcess;
                }

                int nBitByte = nBitIndexOut % 8;

                // get value
                int nBitTestIn = 0x01 << (7 - nBit);
                if ((buffer[nOffset] & nBitTestIn) != 0)
                {
                    // set value
                    int nBitTestOut = 0x01 << (7 - nBitByte);
                    Value[CurByte] |= (byte)nBitTestOut;
                }

                // advance bit offset
                ++bitOffset;
                nOffset = bitOffset / 8;
                nBit = bitOffset % 8;
            }
        }
        else
        {
            // not available — skip past the reserved value bits
            bitOffset += BitLength;
        }
    }

    // Compute this item's opaque value from raw source data: SHA‑256 the data,
    // then fold the digest's bits down into a BitLength‑bit identifier.
    public void Store(byte[] data)
    {
        if (BitLength < 1)
        {
            throw new InvalidOperationException("invalid bit length");
        }

        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        if (data.Length < 1)
        {
            throw new ArgumentException("Invalid data", nameof(data));
        }

        Clear();

        byte[] hashBytes;
        // SHA-256 yields 32 bytes, so nMaxBits is 256 and the stride chosen below is 37.
        using (var sha256 = SHA256.Create())
        {
            hashBytes = sha256.ComputeHash(data);
        }

        if (hashBytes == null || hashBytes.Length == 0)
        {
            throw new InvalidOperationException("hash provider failed");
        }

        var nMaxBits = 8 * hashBytes.Length;
        int nBitAdj = nMaxBits == 37 ? 7 : 37;

        int nBitIn = 0;
        int nBitOut = 0;
        int nBitTestOut = 1;

        // Each output bit reads the digest bit 37 places after the previous one, wrapping modulo
        // 256. Because 37 and 256 share no factor, up to 256 outputs read distinct bits.
        for (int nIndex = 0; nIndex < this.BitLength; ++nIndex)
        {
            int nByte = nBitIn / 8;
            int nBit = nBitIn % 8;
            int nBitTest = 0x01 << (7 - nBit);

            if ((hashBytes[nByte] & nBitTest) != 0)
            {
                // Output bits fill each byte from its least significant bit upward. Since Clear
                // zeroed the array and each bit is added once, += acts like a bitwise OR here.
                Value[nBitOut] += (byte)nBitTestOut;
            }

            nBitIn += nBitAdj;

            while (nBitIn >= nMaxBits)
            {
                nBitIn -= nMaxBits;
            }

            // double the tracking value
            nBitTestOut *= 2;

            // After eight bits the mask has reached 256, so output moves to the next byte and
            // restarts at 1.
            if (nBitTestOut == 256)
            {
                ++nBitOut;
                nBitTestOut = 1;
            }
        }

        Available = true;
    }

    // convenience overload: treat the string as UTF‑16 (.NET's native encoding)
    public void Store(string data)
    {
        // Uses Encoding.Unicode, so the hash input is the UTF-16 little-endian bytes of the
        // string.
        Store(System.Text.Encoding.Unicode.GetBytes(data));
    }

    // append [available bit][value bits]
    public void ToRawBits(List<byte> buffer, ref int bitOffset)
    {
        // Same size rule as FromRawBits. The buffer grows with zero bytes so that every index
        // written below exists.
        int nMaxBytes = (bitOffset + 1 + BitLength) / 8 + 1;

        if (nMaxBytes > buffer.Count)
        {
            int nDiff = nMaxBytes - buffer.Count;
            buffer.AddRange(Enumerable.Repeat<byte>(0, nDiff));
        }

        int nOffset = bitOffset / 8;
        int nBit = bitOffset % 8;

        int nBitTest = 0x01 << (7 - nBit);
        if (Available)
        {
            buffer[nOffset] |= (byte)nBitTest;
        }
        else
        {
            // Clears the bit rather than leaving it, so an existing buffer's old contents are
            // overwritten.
            nBitTest = ~nBitTest;
            buffer[nOffset] &= (byte)nBitTest;
        }

        ++bitOffset;

        nOffset = bitOffset / 8;
        nBit = bitOffset % 8;

        int nBitsExcess = (8 * m_nBytes) - BitLength;

        // All BitLength value bits are written even when the item is unavailable (they are zeros
        // after Clear), each one set or cleared explicitly. The partial last byte is read from its
        // low bits, mirroring FromRawBits.
        for (int nBitIndex = 0; nBitIndex < BitLength; ++nBitIndex)
        {
            int nBitIndexIn = nBitIndex;
            var CurByte = nBitIndexIn / 8;
            if (CurByte == m_nBytes - 1)
            {
                nBitIndexIn += nBitsExcess;
            }

            int nBitByte = nBitIndexIn % 8;

            int nBitTestIn = 0x01 << (7 - nBitByte);
            if ((Value[CurByte] & nBitTestIn) != 0)
            {
                // set value
                int nBitTestOut = 0x01 << (7 - nBit);
                buffer[nOffset] |= (byte)nBitTestOut;
            }
            else
            {
                int nBitTestOut = 0x01 << (7 - nBit);
                nBitTestOut = ~nBitTestOut;
                buffer[nOffset] &= (byte)nBitTestOut;
            }

            // advance bit offset
            ++bitOffset;
            nOffset = bitOffset / 8;
            nBit = bitOffset % 8;
        }
    }

    public override string ToString()
    {
        // Written in the layout FromString parses: bit length, then a 01 or 00 availability flag,
        // then the value bytes.
        string str = BitLength.ToString("X2");
        string avail = Available ? "01" : "00";
        string val = TextUtils.ByteArrayToHexString(Value, "", 0, 99999);

        return str + avail + val;
    }
}
