/*
 * Copies a whole stream into a new or overwritten file, or into a byte array; the stream is
 * rewound first, so it must support seeking.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CalroNia.Wpf.Extensions
{
    public static class IOExtensions
    {
        public static void Save(this Stream stream, string path)
        {
            using (var fileStream = File.Create(path))
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// The whole content of the stream, read from its start like Save.
        /// </summary>
        public static byte[] ToBytes(this Stream stream)
        {
            using (var memoryStream = new MemoryStream())
            {
                stream.Seek(0, SeekOrigin.Begin);
                stream.CopyTo(memoryStream);
                return memoryStream.ToArray();
            }
        }
    }
}
