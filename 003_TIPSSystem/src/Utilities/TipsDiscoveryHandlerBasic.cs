/*
 * Sends and receives framed discovery messages over UDP between a director and a producer. Each
 * packet starts with a fixed header constant and an int message ID, followed by the message body.
 * BuildMessage writes that frame, and OnUdpPortReceivedData reads it back and fires a
 * DiscoveryMessageEvent through EventManager for each recognized ID. Startup must run before
 * SendMessage, since it creates the port used for both sending and receiving.
 */
using System;
using System.Net;
using System.IO;
using Tsg.Discovery;
using Tsg.Ports;
using Tsg.Messaging;
using Tsg.IO;
using TIPSSystem.Configuration;
using Ips.Interface;
using TSGCompact.UI.CE;

namespace TIPSSystem.Utilities
{
	/// <summary>
	/// Basic implementation of IDiscoveryHandler.
	/// The UDP methods are used for discovery and can only be called when
	/// in Initializing Mode.  ie) update commands.
	/// </summary>
	public class TipsDiscoveryHandlerBasic : IDiscoveryHandler
	{
		#region TIPS Configuration Management Message Definition
		public enum BelongTo
		{
			Director,
			Producer
		}
		#endregion

		#region TIPS Message Definitions
		/// <summary>
		/// Packets whose first four bytes do not read as this value are ignored.
		/// </summary>
		private const uint TIPS_MESSAGE_HEADER = 0xABCDDCBA;

		private const int PRODUCER_PORT = 4624;
		private const int DIRECTOR_PORT = 4625;

		private BelongTo m_belongTo = BelongTo.Director;
		private int m_localPort = DIRECTOR_PORT;
		private int m_remotePort = PRODUCER_PORT;
		#endregion

		#region Members

		private UdpPort m_udpPort = null;

		#endregion

		/// <summary>
		/// The role picks mirrored ports: a Director listens on 4625 and sends to 4624, and a
		/// Producer listens on 4624 and sends to 4625.
		/// </summary>
		public TipsDiscoveryHandlerBasic(BelongTo belongTo)
		{
			m_belongTo = belongTo;
			if (m_belongTo == BelongTo.Director)
			{
				m_localPort = DIRECTOR_PORT;
				m_remotePort = PRODUCER_PORT;
			}
			else
			{
				m_localPort = PRODUCER_PORT;
				m_remotePort = DIRECTOR_PORT;
			}
			m_udpPort = null;
		}

		private void OnUdpPortReceivedData(byte[] data, IPEndPoint remoteEndPoint)
		{
			MemoryStream mem = new MemoryStream(data);
			TsgBinaryReader reader = new TsgBinaryReader(mem, false);
			try
			{
				uint header = reader.ReadUInt32();
				if (header == TIPS_MESSAGE_HEADER)
				{
					int messageId = reader.ReadInt32();
					// Only IDs 1003, 1005 and 1006 are decoded; any other ID is dropped without an
					// event.
					switch (messageId)
					{
						case 1003:
							{
								Tsg.Discovery.DiscoveryMessages.FlashDevice msg = new Tsg.Discovery.DiscoveryMessages.FlashDevice();
								msg.Read(reader);
								EventManager.FireEvent(Guid.Empty, new DiscoveryMessageEvent(1003, msg, remoteEndPoint));
							}
							break;
						case 1005:
							{
								Tsg.Discovery.DiscoveryMessages.GetLoadedJobsList msg = new Tsg.Discovery.DiscoveryMessages.GetLoadedJobsList();
								msg.Read(reader);
								EventManager.FireEvent(Guid.Empty, new DiscoveryMessageEvent(1005, msg, remoteEndPoint));
							}
							break;
                        case 1006:
						    {
							    Tsg.Discovery.DiscoveryMessages.GetLoadedJobsListResponse msg = new Tsg.Discovery.DiscoveryMessages.GetLoadedJobsListResponse();
							    msg.Read(reader);
							    EventManager.FireEvent(Guid.Empty, new DiscoveryMessageEvent(1006, msg, remoteEndPoint));
						    }
						    break;
                    }
				}
			}
			catch (Exception e1)
			{
				// Read failures from a short or malformed packet are shown in a message box rather
				// than passed back to the UDP port.
				CustomMessageBox.Show(e1.Message);
			}
			finally
			{
				mem.Close();
				reader.Close();
			}
		}

		private byte[] BuildMessage(int messageId, object data)
		{
			MemoryStream mem = new MemoryStream();
			TsgBinaryWriter writer = new TsgBinaryWriter(mem, false);
			writer.Write(TIPS_MESSAGE_HEADER);
			writer.Write(messageId);
			// The body is written only for IBinaryReadWrite data; null or any other object yields
			// a frame of header and ID only.
			if (data != null && data is IBinaryReadWrite)
				((IBinaryReadWrite)data).Write(writer);
			mem.Close();
			writer.Close();
			return mem.ToArray();
		}
		#region IDiscoveryHandler Members

		public void Startup()
		{
			m_udpPort = new UdpPort(m_localPort);
			m_udpPort.ReceivedData += new UdpPort.ReceivedDataHandler(OnUdpPortReceivedData);
		}

		public void Discover()
		{
		}

		public void Shutdown()
		{
			if (m_udpPort != null)
			{
				m_udpPort.Dispose();
			}
		}

		public Type HandlerType
		{
			get
			{
				return this.GetType();
			}
		}

		public event DiscoveredNewDeviceDelegate DiscoveredNewDevice;

		/// <summary>
		/// m_udpPort is null until Startup runs, so calling this earlier fails; the destination
		/// port is the remote port chosen by the role.
		/// </summary>
		public void SendMessage(IPAddress ipAddress, int messageId, IBinaryReadWrite message)
		{

			byte[] data = BuildMessage(messageId, message);
			IPEndPoint remoteEndPoint = new IPEndPoint(ipAddress, m_remotePort);
			m_udpPort.Send(data, remoteEndPoint);
		}

		#endregion IDiscoveryHandler Members
	}
}
