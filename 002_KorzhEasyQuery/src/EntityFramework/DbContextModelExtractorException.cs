/*
 * Error raised during extraction when a lookup display property is missing or is not a string; the
 * older type is kept obsolete as an error, so any use of it fails to compile.
 */
using System;

namespace Korzh.EasyQuery.EntityFramework
{

    public class DbContextModelExtractorException : Exception
    {
        public DbContextModelExtractorException(string message)
            : base(message)
        { }
    }

    [Obsolete("Use EqDbContextLoaderException instead.", true)]
    public class DbContextLoaderException : DbContextModelExtractorException
    {
        public DbContextLoaderException(string message)
            : base(message)
        { }
    }

}
