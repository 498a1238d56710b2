using System.Xml.Serialization;
using Tsg.IO;
using Tsg.UI;

namespace TIPSSystem.SimpleIps
{
    #region ISingleLineCommand
    /// <summary>
    /// Definesa base set of features that are shared by all binary
    /// command messages that support a single line of processing.
    /// </summary>
    public interface ISingleLineCommand : ISimpleIpsCommand, IBinaryReadWrite, IXmlSerializable
    {
        /// <summary>
        /// Gets the line number associated with this message instance.
        /// </summary>
        int LineNumber { get; }
    }
    #endregion
}
