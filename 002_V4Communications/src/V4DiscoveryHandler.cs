/*
 * Finds imagers on the local network over UDP broadcast and can assign their IP settings. Startup
 * must run first: it opens the port, hooks the receive handler and builds the broadcast endpoint
 * that Discover and AssignIPAddress send to. Discover broadcasts a five-byte request. Each reply
 * that starts with the device-to-PC key and carries the read action is parsed by the nested
 * ImagerRecord and raised through DiscoveredNewDevice as an EthernetDevice. Shutdown closes the
 * port.
 */
using System;
using System.Net;
using Tsg.Discovery;
using Tsg.IO;
using Tsg.Ports;
using Tsg.Utilities;
using System.Runtime.InteropServices;
using System.IO;

namespace V4Communications
{
  /// <summary>
  /// Summary description for V4DiscoveryHandler.
  /// </summary>
  public class V4DiscoveryHandler : IDiscoveryHandler
  {
    private const int V4_BROADCAST_PORT = 4352;

    //
    // Member Variables
    //
    private UdpPort m_udpPort;
    private IPEndPoint m_endPoint;

    #region Events
    public event DiscoveredNewDeviceDelegate DiscoveredNewDevice;
    #endregion

    #region Constructor
    public V4DiscoveryHandler()
    {
      m_udpPort = null;
      m_endPoint = null;
    }
    #endregion

    #region Event handlers
    private void OnUdpPortReceivedData(byte[] data, IPEndPoint remoteEndPoint)
    {
      // The first four bytes are read as a big-endian key and the fifth as the action; packets
      // with another key or action are ignored.
      uint dwKeyValue = System.BitConverter.ToUInt32(data, 0);
      dwKeyValue = (uint)IPAddress.NetworkToHostOrder((int)dwKeyValue);
      byte bAction = data[4];

      if (dwKeyValue == ImagerRecord.VERIFY_FROM_NDK_TO_PC)
      {
        switch (bAction)
        {
          case ImagerRecord.NBAUTO_READ:
            ProcessImagerRecord(data);
            break;
        }
      }
    }
    #endregion

    #region Private methods
    private void ProcessImagerRecord(byte[] data)
    {
      MemoryStream msIn = new MemoryStream(data);
      TsgBinaryReader tsgReader = new TsgBinaryReader(msIn, true);
      try
      {
        ImagerRecord imagerRecord = new ImagerRecord();
        // A read or parse failure, such as a reply shorter than the 153 bytes Read consumes, is
        // logged and swallowed, and no device is raised.
        imagerRecord.Read(tsgReader);

        EthernetDevice foundDevice = new EthernetDevice(imagerRecord.MACAddress.ToString(), imagerRecord.IPAddress,
          this.HandlerType.ToString());
        foundDevice.MACAddress = imagerRecord.MACAddress;
        foundDevice.IPMask = imagerRecord.IPMask;
        foundDevice.IPGateway = imagerRecord.IPGateway;

        // Raising an event with no subscribers would throw, hence the check.
        if (DiscoveredNewDevice != null)
        {
          DiscoveredNewDevice(foundDevice);
        }
      }
      catch (Exception ex)
      {
        Tsg.Utilities.Logger.AddLog(ex, "V4DiscoveryHandler", "ProcessImagerRecord Caught exception");
      }
      finally
      {
        msIn.Close();
        tsgReader.Close();
      }
    }
    #endregion

    #region IDiscoveryHandler Members
    public void Startup()
    {
      m_udpPort = new UdpPort(V4_BROADCAST_PORT);
      m_udpPort.ReceivedData += new UdpPort.ReceivedDataHandler(this.OnUdpPortReceivedData);

      m_endPoint = new IPEndPoint(IPAddress.Broadcast, V4_BROADCAST_PORT);
    }

    public void Discover()
    {
      ImagerRecord imagerRecord = new ImagerRecord();
      // The request holds only the network-order key and the NBAUTO_READ action byte, 5 bytes in
      // all.
      byte[] data = imagerRecord.GetBroadcastData();
      // Throws if Startup has not run, since the port is still null.
      m_udpPort.Send(data, m_endPoint);
    }

    public void Shutdown()
    {
      if (m_udpPort != null)
      {
        m_udpPort.Close();
      }
    }

    public Type HandlerType 
    { 
      get 
      { 
        return this.GetType(); 
      } 
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="ipAddress"></param>
    /// <param name="messageId"></param>
    /// <param name="message"></param>
    public void SendMessage(IPAddress ipAddress, int messageId, IBinaryReadWrite message)
    {
    }

    /// <summary>
    /// 
    /// </summary>
    /// <param name="macAddress"></param>
    /// <param name="ipAddress"></param>
    /// <param name="mask"></param>
    /// <param name="gateway"></param>
    /// <returns></returns>
    public bool AssignIPAddress(MACAddress macAddress, IPAddress ipAddress, IPAddress mask, IPAddress gateway)
    {
      // Packet layout: key, one action byte, the MAC bytes, then the IP address, mask and gateway
      // as 4 bytes each.
      MemoryStream msOut = new MemoryStream();
      TsgBinaryWriter tsgWriter = new TsgBinaryWriter(msOut, true);

      tsgWriter.Write(ImagerRecord.VERIFY_FROM_PC_TO_NDK);
      tsgWriter.Write((byte) 0x49);
      tsgWriter.Write(macAddress.AddressBytes, false);
      tsgWriter.Write(ipAddress.GetAddressBytes(), false);
      tsgWriter.Write(mask.GetAddressBytes(), false);
      tsgWriter.Write(gateway.GetAddressBytes(), false);

      // MemoryStream.ToArray still returns the written bytes after Close, so the stream can be
      // closed before sending.
      msOut.Close();
      tsgWriter.Close();

      // Sent to the broadcast endpoint as in Discover. No reply is awaited, so the method returns
      // true once the send returns.
      m_udpPort.Send(msOut.ToArray(), m_endPoint);

      return true;
    }
    #endregion

    #region Private class ImagerRecord
    /// <summary>
    /// Decodes one device reply into tfpc and exposes its MAC, IP, mask and gateway; it also builds
    /// the discovery request.
    /// </summary>
    class ImagerRecord : IBinaryReadWrite
    {
      /// <summary>
      /// Structure to map the controller data on receiving.
      /// </summary>
      public struct ToFromPcStruct
      {
        public uint m_dwKeyValue;
        public byte m_bAction;
        public ConfigRecord m_cf;
      };

      /// <summary>
      /// This structure is filled from the Flash configuration area on the NDK board.
      /// </summary>
      public struct ConfigRecord
      {
        public uint m_Len;			                //Length of record
        /// <summary>
        /// The MarshalAs sizes give the record's fixed array lengths, and Read fills the same
        /// fields with matching byte counts.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)] 
        public byte[] ip_Addr; //Controllers IP address
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)] 
        public byte[] ip_Mask;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)] 
        public byte[] ip_GateWay;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)] 
        public byte[] ip_TftpServer;
        public uint baud_rate;
        public byte wait_seconds;
        public byte bBoot_To_Application;
        public byte bException_Action;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=80)] 
        public byte[] m_FileName; //Config file name
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=6)] 
        public byte[] mac_address;
        public byte fill;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=4)] 
        public byte[] ip_DNS;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst=7)] 
        public uint[] m_Unused;    //Room for expansion
        public ushort checksum;	
      };

      /// <summary>
      /// Keys that open packets: requests carry the first, and only replies with the second are
      /// processed.
      /// </summary>
      public const uint VERIFY_FROM_PC_TO_NDK = 0x4255524E;
      public const uint VERIFY_FROM_NDK_TO_PC = 0x4E455442;
      public const byte NBAUTO_READ = 0x52;

  #region IBinaryReadWrite Members
  public MACAddress MACAddress
  {
    get
    {
      return new MACAddress(tfpc.m_cf.mac_address);
    }
  }
  public IPAddress IPAddress
  {
    get
    {
      // The four address bytes become a dotted-quad string that IPAddress.Parse reads back; IPMask
      // and IPGateway do the same.
      return IPAddress.Parse(String.Format("{0}.{1}.{2}.{3}", tfpc.m_cf.ip_Addr[0], tfpc.m_cf.ip_Addr[1],
        tfpc.m_cf.ip_Addr[2], tfpc.m_cf.ip_Addr[3]));      
    }
  }

  public IPAddress IPMask
  {
    get
    {
      return IPAddress.Parse(String.Format("{0}.{1}.{2}.{3}", tfpc.m_cf.ip_Mask[0], tfpc.m_cf.ip_Mask[1],
        tfpc.m_cf.ip_Mask[2], tfpc.m_cf.ip_Mask[3]));      
    }
  }

  public IPAddress IPGateway
  {
    get
    {
      return IPAddress.Parse(String.Format("{0}.{1}.{2}.{3}", tfpc.m_cf.ip_GateWay[0],
        tfpc.m_cf.ip_GateWay[1], tfpc.m_cf.ip_GateWay[2], tfpc.m_cf.ip_GateWay[3]));      
    }
  }

  public ToFromPcStruct tfpc;

  public ImagerRecord()
  {
    tfpc = new ToFromPcStruct();
  }

  public byte[] GetBroadcastData()
  {
    this.tfpc.m_dwKeyValue = (uint)IPAddress.HostToNetworkOrder((int)VERIFY_FROM_PC_TO_NDK);
    this.tfpc.m_bAction = NBAUTO_READ;

    MemoryStream msOut = new MemoryStream();
    TsgBinaryWriter tsgWriter = new TsgBinaryWriter(msOut, false);

    tsgWriter.Write(this.tfpc.m_dwKeyValue);
    tsgWriter.Write(this.tfpc.m_bAction);

    msOut.Close();
    tsgWriter.Close();

    return msOut.ToArray();
  }

  public void Write(TsgBinaryWriter writer)
  {
    throw new Exception("The method or operation is not implemented.");
  }

  public void Read(TsgBinaryReader reader)
  {
    // Fields are read in layout order: 5 header bytes, then 148 configuration bytes (4 length, 16
    // for four addresses, 4 baud, 3 single bytes, 80 file name, 6 MAC, 1 fill, 4 DNS, 28 spare, 2
    // checksum), 153 in all.
    this.tfpc.m_dwKeyValue = reader.ReadUInt32();
    this.tfpc.m_bAction = reader.ReadByte();
    this.tfpc.m_cf.m_Len = reader.ReadUInt32();
    this.tfpc.m_cf.ip_Addr = reader.ReadBytes(4);
    this.tfpc.m_cf.ip_Mask = reader.ReadBytes(4);
    this.tfpc.m_cf.ip_GateWay = reader.ReadBytes(4);
    this.tfpc.m_cf.ip_TftpServer = reader.ReadBytes(4);
    this.tfpc.m_cf.baud_rate = reader.ReadUInt32();
    this.tfpc.m_cf.wait_seconds = reader.ReadByte();
    this.tfpc.m_cf.bBoot_To_Application = reader.ReadByte();
    this.tfpc.m_cf.bException_Action = reader.ReadByte();
    this.tfpc.m_cf.m_FileName = reader.ReadBytes(80);
    this.tfpc.m_cf.mac_address = reader.ReadBytes(6);
    this.tfpc.m_cf.fill = reader.ReadByte();
    this.tfpc.m_cf.ip_DNS = reader.ReadBytes(4);
    this.tfpc.m_cf.m_Unused = new uint[7];
    for (int i = 0; i < 7; i++)
    {
      this.tfpc.m_cf.m_Unused[i] = reader.ReadUInt32();
    }
    this.tfpc.m_cf.checksum = reader.ReadUInt16();
  }
  #endregion
};


    #endregion
  }
}
