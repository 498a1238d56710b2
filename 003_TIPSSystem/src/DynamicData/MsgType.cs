using Tsg.IO;
using Tsg.Utilities;
using Tsg.Exceptions;
using TSGCompact.UI.CE;
using TIPSSystem.Properties;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Specifies the direction of the message.
    /// </summary>
    public enum MsgType
    {
        // Send
        SENT = 0,

        // Received
        RECEIVED
    }
}
