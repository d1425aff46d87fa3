using System;
using System.IO;

/// <summary>
/// Decodes the library's encrypted resources (the map page). The page and its encoding stay
/// hidden in this build: nothing is decoded.
/// </summary>
internal static class EncryptedFile
{
    internal static string DecryptToString(byte[] data)
    {
        throw new NotSupportedException("The map page resource is not part of this build.");
    }
}

/// <summary>
/// Unpacks the encoded part of a StreamXorDecoder stream. The encoding stays hidden in this
/// build: nothing is unpacked.
/// </summary>
internal static class ValueHelpers
{
    internal static void eeu(Stream source, Stream target)
    {
        throw new NotSupportedException("Encoded resources are not part of this build.");
    }
}
