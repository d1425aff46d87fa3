/*
 * Opens an existing file for reading and returns its whole content as one byte array, turning
 * failures into a null result instead of an exception. The stream opens in the constructor,
 * ReadAllBytes reads through it, and Close releases it.
 */
using System;
using System.IO;

///
//
// Class to open a file for read.
//
///
 
internal class FileReaderWrapper
{
    private readonly FileStream fsRead;
    private readonly BinaryReader binReader;
    private readonly Boolean valid;

    internal FileReaderWrapper(String fileName) // Constructor.
    {
        try
        {
            // A missing file leaves the wrapper invalid, so ReadAllBytes returns null and Close
            // does nothing.
            if (File.Exists(fileName))
            {
                fsRead = new FileStream(fileName, FileMode.Open, FileAccess.Read);
                binReader = new BinaryReader(fsRead);
                valid = true;
            }
            else
            {
                fsRead = null;
                binReader = null;
                valid = false;
            }
        } catch {
            valid = false;
        }
    }

    internal Byte[] ReadAllBytes()
    {
        // An empty file also gives null rather than an empty array.
        if (!valid || binReader == null || fsRead == null || (fsRead.Length <= 0))
            return null;

        try
        {
            // The reader asks for the stream's full length in one call, so the whole file comes
            // back at once.
            return binReader.ReadBytes((Int32)fsRead.Length);
        } catch {
            return null;
        }
    }

    internal void Close()
    {
        if (!valid)
            return;

        if (binReader != null)
        {
            binReader.Close();
            binReader.Dispose();
        }

        if (fsRead != null)
        {
            fsRead.Close();
            fsRead.Dispose();
        }
    }
}
