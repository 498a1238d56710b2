// Stand-in for the maker's framework (Tsg.Communications), which cannot be had: written from its callers.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Tsg.Communications
{
    /// <summary>
    /// One accepted client connection of a socket server.
    /// </summary>
    public interface ISocketClient
    {
        event EventHandler<EventArgs> ReceivedMessage;

        IPEndPoint RemoteEndPoint { get; }

        /// <summary>
        /// Takes over the accepted socket and starts serving it.
        /// </summary>
        void Startup(Socket socket);

        void Disconnect(Thread callingThread);
    }
}
