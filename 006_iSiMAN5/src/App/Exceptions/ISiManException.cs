/*
 * Application-specific exception, thrown for example when the data or temp folder cannot be
 * created; the constructor taking only an inner exception supplies the fixed message "Unknown
 * exception".
 */
using System;

namespace iSiMAN5.App.Exceptions
{
    internal class ISiManException : Exception
    {
        public ISiManException(string message)
            : base(message)
        { }

        public ISiManException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public ISiManException(Exception innerException)
            : this("Unknown exception", innerException)
        { }
    }
}
