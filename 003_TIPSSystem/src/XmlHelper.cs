using System;

namespace TIPSSystem
{
    /// <summary>
    /// Reads the OEM and ink files that are kept encrypted.
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// The cipher of these files is not part of this project, so nothing is decoded: this
        /// throws, and OemSettings and InkTypes take their own fallback paths.
        /// </summary>
        public string DecryptXml(string fileName, bool flag)
        {
            throw new NotSupportedException(string.Format("Encrypted file {0} cannot be read.", fileName));
        }
    }
}
