/*
 * Writes byte arrays to a file, either replacing it or appending to it, and reports failures as
 * false return values rather than exceptions. The stream opens in the constructor, every Write
 * goes through the same BinaryWriter, and Close releases it. After a failed open, each Write
 * returns false and Close does nothing.
 */
using System;
using System.IO;

///
//
// Class to open a file for write.
//
///
 
internal class FileWriterWrapper
{
    private readonly FileStream fsWrite;
    private readonly BinaryWriter binWriter;
    private readonly Boolean valid;

    internal FileWriterWrapper(String fileName, Boolean overWrite = false) // Constructor.
    {
        try
        {
            // With overWrite false, an existing file is appended to and a missing one is created;
            // with true, the file is truncated or created.
            fsWrite = (overWrite) ? new FileStream(fileName, FileMode.Create) : 
                                    new FileStream(fileName, (File.Exists(fileName))?FileMode.Append:FileMode.Create);
            binWriter = new BinaryWriter(fsWrite);
            valid = true;
        } catch {
            valid = false;
        }
    }

    internal Boolean Write(Byte[] buffer)
    {
        if (!valid || binWriter == null)
            return false;

        try
        {
            binWriter.Write(buffer);
        } catch {
            return false;
        }

        return true;
    }

    internal Boolean Write(Byte[] buffer, Int32 startIndex, Int32 copyCount)
    {
        if (!valid || binWriter == null)
            return false;

        try
        {
            // Writes copyCount bytes starting at startIndex; a range outside the buffer throws,
            // which is reported as false.
            binWriter.Write(buffer, startIndex, copyCount);
        } catch {
            return false;
        }

        return true;
    }

    internal void Close()
    {
        if (!valid)
            return;

        if (binWriter != null)
        {
            binWriter.Close();
            binWriter.Dispose();
        }

        if (fsWrite != null)
        {
            fsWrite.Close();
            fsWrite.Dispose();
        }
    }
}
