using System;
using Tsg;

namespace TIPSSystem.Licensing
{
    /// <summary>
    /// Parent class of all exceptions licensing related.
    /// </summary>
    public class IpsLicenseException : TSGException
    {
        /// <summary>
        /// Constructs the object.
        /// </summary>
        public IpsLicenseException()
            : base()
        {
        }

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="message">Message describing the exception.</param>
        public IpsLicenseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Constructs the object.
        /// </summary>
        /// <param name="message">Message describing the exception.</param>
        /// <param name="innerException">Inner exception.</param>
        public IpsLicenseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
