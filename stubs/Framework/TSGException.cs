// Stand-in for the maker's framework (Tsg), which cannot be had: written from its callers.
using System;

namespace Tsg
{
    /// <summary>
    /// Base of the framework's exceptions.
    /// </summary>
    public class TSGException : Exception
    {
        public TSGException()
        {
        }

        public TSGException(string message)
            : base(message)
        {
        }

        public TSGException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
