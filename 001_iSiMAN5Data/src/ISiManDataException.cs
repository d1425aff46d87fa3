/*
 * Defines a data-layer exception with message, message-plus-cause and cause-only constructors, the
 * last supplying the fixed message "Unknown exception".
 */
using System;

namespace iSiMAN5.Data
{
    internal class ISiManDataException : Exception
    {
        public ISiManDataException(string message) : base(message)
        {
        }

        public ISiManDataException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public ISiManDataException(Exception innerException) : this("Unknown exception", innerException)
        {
        }
    }
}
