using System;
using Tsg.IO;
using Tsg.UI;

namespace TIPSSystem.DynamicData
{
    #region IddCommand
    /// <summary>
    /// Defines the base set of features that are shared by all 
    /// nipip messages.
    /// </summary>
    public interface IddCommand : IBinaryReadWrite
    {
        /// <summary>
        /// Gets the identifier associated with this simple ip message type.
        /// </summary>
        byte MessageID { get; }

        /// <summary>
        /// Gets the name of the ip message.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets and sets the endpoint that sent this ip message.
        /// </summary>
        object Source { get; set; }

        /// <summary>
        /// Build and return the message byte array given the current state.
        /// </summary>
        byte[] BuildMessage();

        /// <summary>
        /// String representation of this instance.
        /// </summary>
        string ToByteString();
    }
    #endregion

    #region ddCommand
    /// <summary>
    /// Stored in a single byte as MessageID, so values must stay unique and within 0x00 to 0xFF.
    /// </summary>
    public enum ddCommand : byte
    {
        /// <summary>
        /// None is 0, so default(ddCommand) is None.
        /// </summary>
        None = 0x00,

        /// <summary>
        /// Values are grouped as 0x10-0x15, 0x20-0x27, 0x30 and 0xF0; a new member needs a value
        /// unused here.
        /// </summary>
        Execute_Purge = 0x10,

        Clear_Print_System = 0x11,

        Get_System_Status = 0x12,

        Initialize_Static_Record_Data = 0x13,

        StopJob = 0x14,

        StartJob = 0x15,

        Command_Acknowledge = 0x20,

        Imager_Error = 0x21,

        Imager_Warning = 0x22,

        System_Not_Ready = 0x23,

        System_Ready = 0x24,

        Data_Acknowledge = 0x25,

        Purge_Cycle_Completed = 0x26,

        Page_Printed = 0x27,

        KeepAlive = 0x30,

        //"slave" data commands
        PrintDynamicData = 0xF0
    }
    #endregion
}
