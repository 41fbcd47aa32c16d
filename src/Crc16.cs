/*
 * Table-driven CRC-16 with reflected polynomial 0xA001 and initial value 0; the constructor builds
 * the 256-entry table that ComputeChecksum uses, one lookup per byte.
 */
namespace ZenriVel.DotNetShared
{
    using System;
    using System.Collections.Generic;

    //CRC16 implementation
    public class Crc16
    {
        readonly ushort[] table = new ushort[256];

        const ushort Polynomial = 0xA001;

        public Crc16()
        {
            for (ushort i = 0; i < table.Length; ++i)
            {
                ushort result = 0;
                ushort index = i;
                for (byte j = 0; j < 8; j++)
                {
                    // Each entry is the CRC of its index byte alone, shifted out least-significant
                    // bit first.
                    if (((result ^ index) & 0x0001) != 0)
                    {
                        result = (ushort)((result >> 1) ^ Polynomial);
                    }
                    else
                    {
                        result >>= 1;
                    }

                    index >>= 1;
                }

                table[i] = result;
            }
        }

        public ushort ComputeChecksum(IList<byte> bytes)
        {
            ushort crc = 0;
            for(int i = 0; i < bytes.Count; i++)
            {
                // The low byte of the running CRC XOR the input byte picks the entry, and the high
                // byte shifts down to meet it.
                byte index = (byte)(crc ^ bytes[i]);
                crc = (ushort)((crc >> 8) ^ table[index]);
            }
            return crc;
        }

        public byte[] ComputeChecksumBytes(IList<byte> bytes)
        {
            ushort crc = ComputeChecksum(bytes);
            // BitConverter uses the host's byte order, low byte first on little-endian machines.
            return BitConverter.GetBytes(crc);
        }
    }
}
