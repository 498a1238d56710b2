using Tsg.Ports;

namespace TIPSSystem.DynamicData
{
    /// <summary>
    /// Defines the minimum required functions that an ip-client tcp port
    /// must implement to be used to communicate to the controller.
    /// </summary>
    public interface IDDProxy
    {
        /// <summary>
        /// Test the status of the underlying ip-client tcp port.
        /// </summary>
        /// <returns></returns>
        bool IsConnected();

        /// <summary>
        /// Connect the ip-client tcp port.
        /// </summary>
        /// <returns></returns>
        bool Connect();

        /// <summary>
        /// Disconnect the ip-client tcp port.
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Send a message as a string.
        /// </summary>
        /// <param name="msg"></param>
        void SendMessage(IddCommand msg);

        /// <summary>
        /// Read-only in the interface; callers cannot change which index a proxy reports.
        /// </summary>
        int LineIndex { get; }
    }
}
