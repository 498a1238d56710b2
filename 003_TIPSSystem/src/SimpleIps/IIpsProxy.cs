using System;
using System.Net;

namespace TIPSSystem.SimpleIps
{
    /// <summary>
    /// Defines the minimum required functions that an ip-client udp port
    /// must implement to be used to communicate to the controller.
    /// </summary>
    public interface IIpsProxy
    {
        /// <summary>
        /// Port associated with this proxy
        /// </summary>
        int Port { get; }

        /// <summary>
        /// Protocol format associated with this proxy
        /// </summary>
        ProtocolFormat Format { get; }

        /// <summary>
        /// Buffer size associated with this proxy
        /// </summary>
        int BufferSize { get; }

        /// <summary>
        /// Send the specified message.
        /// </summary>
        /// <param name="msg"></param>
        void SendMessage(IPEndPoint endPoint, ISimpleIpsCommand msg);

        /// <summary>
        /// Send the specified message and wait for a response.
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="msg"></param>
        /// <param name="timeout"></param>
        /// <param name="responsemsg"></param>
        /// <returns></returns>
        bool SendMessageAndGetResponse(IPEndPoint endPoint, ISimpleIpsCommand msg, int timeout, SimpleIpsCommand responseId, out ISimpleIpsCommand responseMsg);

        /// <summary>
        /// Send a message and expect an Ack response.  If the Ack Timeout equals 0 the 
        /// normal behavior of the transmission is honored.  If the ack timeout is greater 
        /// than 0, then the TCP transmission is aborted after the timeout has elapsed and 
        /// false is resulted.
        /// </summary>
        /// <param name="endPoint"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        bool SendMessageAndGetAck(IPEndPoint endPoint, ISimpleIpsCommand msg, int timeout);

        /// <summary>
        /// Disconnect the client
        /// </summary>
        void Disconnect();

        /// <summary>
        /// Check to see if the client udp port is connected.
        /// </summary>
        /// <returns></returns>
        bool IsConnected();
    }
}
