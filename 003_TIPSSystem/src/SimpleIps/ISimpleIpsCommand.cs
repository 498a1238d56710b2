using System;
using System.Net;
using System.Xml.Serialization;
using Tsg.IO;
using Tsg.UI;

namespace TIPSSystem.SimpleIps
{
    #region ISimpleIpsCommand
    /// <summary>
    /// Defines the base set of features that are shared by all 
    /// SimpleIps messages.
    /// </summary>
    public interface ISimpleIpsCommand : IBinaryReadWrite, IXmlSerializable
    {
        /// <summary>
        /// Gets the identifier associated with this simple ip message type.
        /// </summary>
        byte MessageID { get; }

        /// <summary>
        /// Gets the unique identifier associated with this message.
        /// </summary>
        Guid Guid { get; }

        /// <summary>
        /// Gets the name of the SimpleIps message.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets and sets the endpoint that sent this IP message.
        /// </summary>
        IPEndPoint Source { get; set; }

        /// <summary>
        /// Build and return the message byte array given the current state.
        /// </summary>
        byte[] BuildMessage();
    }
    #endregion

    #region SimpleIpsCommand
    /// <summary>
    /// Byte-sized ids that run 0x10 to 0x19, then LoadRunXMLJob jumps to 0x20; a new member needs
    /// an unused value, not simply the next one.
    /// </summary>
    public enum SimpleIpsCommand : byte
    {
        /// <summary>
        /// None is 0, so default(SimpleIpsCommand) is None.
        /// </summary>
        None = 0x00,

        LineStatus = 0x10,

        LineStatusResponse = 0x11,

        Result = 0x12,

        RunJob = 0x13,

        SendLoadRunJob = 0x14,

        StopJob = 0x15,

        Ack = 0x16,

        LoadRunJob = 0x17,

        KeepAlive = 0x18,

        DirConfig = 0x19,

        LoadRunXMLJob = 0x20
    }
    #endregion
}
