/*
 * Reads fixed-size binary fields through a scratch buffer that the caller supplies and reuses. The
 * buffer must hold at least 8 bytes, or the string length. Numbers can be byte-reversed to match
 * the file's byte order.
 */
using System;
using System.IO;
using System.Text;

namespace iSiMAN5.App.Controls.Map.Transformation.NTv2.IO
{
    internal static class BinaryReaderExtensions
    {
        public static int ReadInt32(this BinaryReader reader, byte[] buffer, bool reverse)
        {
            reader.Read(buffer, 0, 4);

            // BitConverter decodes in the machine's byte order, so reversing first converts a
            // field that was written in the opposite order.
            if (reverse)
                Array.Reverse(buffer, 0, 4);

            return BitConverter.ToInt32(buffer, 0);
        }

        public static double ReadDouble(this BinaryReader reader, byte[] buffer, bool reverse)
        {
            reader.Read(buffer, 0, 8);

            if (reverse)
                Array.Reverse(buffer, 0, 8);

            return BitConverter.ToDouble(buffer, 0);
        }

        public static string ReadString(this BinaryReader reader, byte[] buffer, int length)
        {
            reader.Read(buffer, 0, length);
            // Walks back over trailing bytes outside 33–126, such as spaces, nulls and control
            // codes; for example "ABC" padded with spaces to 8 bytes stops at i=2 and returns
            // "ABC".
            int i = length - 1;
            for ( ; i >= 0; i--)
            {
                int c = buffer[i];
                if (c > 32 && c <= 126)
                    break;
            }
            
            return Encoding.ASCII.GetString(buffer, 0, i + 1);
        }
    }
}
