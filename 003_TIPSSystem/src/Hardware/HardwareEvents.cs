using System;
using Tsg.Exceptions;
using Tsg.Messaging;
using Tsg.Utilities;
using TIPSSystem.DynamicData;
using TIPSSystem.Interface;
using TIPSSystem.Utilities;

namespace TIPSSystem.Hardware
{
    /// <summary>
    /// Defines the minimum required interface that an object must implement
    /// in order to be event aware.
    /// </summary>
    public interface ISender
    {
        /// <summary>
        /// Send back a result message.
        /// </summary>
        /// <param name="lineIndex">The index of the print controller.</param>
        /// <param name="success">Boolean flag indicating success or failure of the operation.</param>
        /// <param name="errorType">Warning, Error, InkError, etc..</param>
        /// <param name="code">Passed through Code.</param>
        /// <param name="text">Text associated with this error.</param>
        void SendMessageBack(int lineIndex, bool success, ErrorType errorType, int code, string text);
    }

    /// <summary>
    /// Defines the different print mode states supported.
    /// </summary>
    public enum PrintMode
    {
        /// <summary>
        /// Controller is not performing a print operation
        /// </summary>
        None,

        /// <summary>
        /// Controller is in a configuration state
        /// </summary>
        Configuring,

        /// <summary>
        /// Controller is in a printing state
        /// </summary>
        Printing,

        /// <summary>
        /// Controller is in an aborting state
        /// </summary>
        Aborting,

        /// <summary>
        /// Controller is in a stopping state shutting down the hardware.
        /// </summary>
        Stopping,

        /// <summary>
        /// Controller is in a stopping state and a printing error occurred.
        /// </summary>
        StoppingOnError
    };

    /// <summary>
    /// Defines the different methods of stopping a print operation
    /// </summary>
    public enum StopMethod
    {
        /// <summary>
        /// The printer stops printing immediately after the last drop is sent for
        /// the page that is printing at the time of the "Stop."
        /// </summary>
        StopAfterEmptyingBuffers = 0,

        /// <summary>
        /// The printer continues to print until the end of the page.
        /// </summary>
        StopAfterEndOfPage = 1,

        /// <summary>
        /// Hard Stop after finding nulls
        /// </summary>
        StopLegacy = 2
    }
    /// <summary>
    /// Define the possible output stack lights.
    /// </summary>
    public enum StackLightOutput
    {
        /// <summary>
        /// NONE is -1, so default(StackLightOutput), which is zero, is GREEN rather than NONE.
        /// </summary>
        NONE = -1,
        /// <summary>
        /// GREEN through ALARM run 0 to 3 in declaration order; inserting a member shifts the later
        /// ones.
        /// </summary>
        GREEN = 0,
        YELLOW,
        RED,
        ALARM
    }

    /// <summary>
    /// Define the possible states of the stack light.
    /// </summary>
    public enum StackLightState
    {
        /// <summary>
        /// As with the outputs, default(StackLightState) is OFF, not NONE, because NONE is -1.
        /// </summary>
        NONE = -1,
        OFF = 0,
        SOLID,
        /// <summary>
        /// FLASH is 2; values are implicit after OFF, so order matters.
        /// </summary>
        FLASH
    }
}
