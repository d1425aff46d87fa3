/*
 * Copies a whole stream into a new or overwritten file; the stream is rewound first, so it must
 * support seeking.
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
    }
}
