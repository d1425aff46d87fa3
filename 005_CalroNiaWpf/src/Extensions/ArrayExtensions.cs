/*
 * Formats bytes as uppercase hexadecimal text, two digits per byte with the high nibble first, so
 * {0x1F, 0xA0} gives "1FA0".
 */
using System.Linq;
using System.Text;

namespace CalroNia.Wpf.Extensions
{
    public static class ArrayExtensions
    {
        public static string ToHexString(this byte[] bytes)
        {
            var c = new StringBuilder(bytes.Length * 2);
            const string lookup = "0123456789ABCDEF";

            foreach (var b in bytes)
            {
                c.Append(lookup[b >> 4]);
                c.Append(lookup[b & 0xF]);
            }

            return c.ToString();
        }
    }
}
