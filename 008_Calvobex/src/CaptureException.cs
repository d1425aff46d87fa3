/*
 * An exception type whose message is produced by StringDecryptor when it is constructed.
 */
using System;

internal class CaptureException : Exception
{
    internal CaptureException() : base(StringDecryptor.DecryptString("", 60259)) // Constructor.
    {
    }
}
