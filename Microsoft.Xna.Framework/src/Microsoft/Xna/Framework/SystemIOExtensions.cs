using System;
using System.IO;

namespace Microsoft.Xna.Framework
{
    public static class SystemIOExtensions
    {
        public static void Write7BitEncodedInt(this BinaryWriter writer, int value)
        {
            // Casting to uint means a negative value always takes five bytes.
            Write7BitEncodedInt(writer, (uint)value);
        }

        public static void Write7BitEncodedInt(this BinaryWriter writer, uint value)
        {
            // Write out an int 7 bits at a time. The high bit of the byte,
            // when on, tells reader to continue reading more bytes.
            uint v = value; // support negative numbers
            while (v >= 0x80)
            {
                // Low 7 bits with the continue flag set. For 300 the bytes are 0xAC then 0x02.
                byte write = (byte)(v | 0x80);
                writer.Write(write);
                v >>= 7;
            }
            writer.Write((byte)v);
        }

        public static int Read7BitEncodedInt(this BinaryReader reader)
        {
            // Read out an int 7 bits at a time. The high bit
            // of the byte when on means to continue reading more bytes.
            int count = 0;
            int shift = 0;
            byte b;
            do
            {
                // Check for a corrupted stream.
                if (shift == 5 * 7)  // 5 bytes max per Int32, shift += 7
                    throw new System.FormatException("Stream corrupted, unable to read 7bit int");

                // ReadByte handles end of stream cases for us.
                b = reader.ReadByte();
                // Bits beyond 32 in the fifth byte are dropped. A negative int written by the
                // writer reads back unchanged.
                count |= (b & 0x7F) << shift;
                shift += 7;
            } while ((b & 0x80) != 0);
            return count;
        }
    }
}
