using System;
using System.IO;

/// <summary>
/// Unpacks the compressed constant table resource read by ResourceTable.
/// The table and its packing stay hidden in this build: the stream is not unpacked.
/// </summary>
internal static class StreamDecompressor
{
    internal static Stream egv(Stream stream)
    {
        throw new NotSupportedException("The constant table resource is not part of this build.");
    }
}
