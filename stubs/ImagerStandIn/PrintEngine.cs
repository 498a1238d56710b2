// Stand-in for the print engine ("imager"), a device that cannot be had here: written from the
// callers in V4Communications (Imager, ImagerPort, V4DiscoveryHandler, V4FirmwareLoader).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Tsg.IO;
using Tsg.Ports;
using Tsg.Utilities;
using V4Communications;
using V4Communications.V4Messages;

namespace ImagerStandIn
{
    /// <summary>
    /// One imager on 127.0.0.1: the V4 framing on the emulator ports of its controller number
    /// (commands 20000+2(n-1), events 20000+2n-1), firmware uploads on 10003 and discovery on
    /// UDP 4352. Every command is ACKed once, in order; answers go back on the socket the
    /// command came in on, the engine's own events (power-up, ready to print, pages, purge done,
    /// errors) on the events socket. While Running it prints one page every PagePeriod ms: the
    /// oldest print record waiting, or, with none waiting and RecordsOnly off, the next page of
    /// the job (1, 2, ...).
    /// </summary>
    public class PrintEngine : IDisposable
    {
        private const byte STX = 0x02;
        private const byte ETX = 0x03;
        private const int FIRMWARE_PORT = 10003;
        private const int DISCOVERY_PORT = 4352;
        private const int MAX_IMAGE_LENGTH = 16 * 1024 * 1024;
        private const uint ENCODER_TICKS_PER_PAGE = 1000;
        private const ulong PIXELS_PER_PAGE = 50000;
        private const uint NOZZLES = 300;
        private const int RASTER_BUFFERS = 8;
        private const int INPUTS = 7;
        private const int OUTPUTS = 2;

        private readonly object m_lock = new object();
        private int m_number;
        private uint m_firmwareRevision;
        private byte[] m_mac;
        private IPAddress m_ipAddress = IPAddress.Loopback;
        private IPAddress m_ipMask = IPAddress.Parse("255.0.0.0");
        private IPAddress m_ipGateway = IPAddress.Any;

        private TcpListener m_commandListener;
        private TcpListener m_eventListener;
        private TcpListener m_firmwareListener;
        private UdpPort m_udpPort;
        private Socket m_commands;
        private Socket m_events;
        private ManualResetEvent m_stopEvent;

        private ImagerState m_state = ImagerState.Idle;
        private bool m_paused;
        private string m_jobName = "";
        private DateTime m_jobStartTime = DateTime.MinValue;
        private uint m_pagesPrinted;
        private uint m_nextPage = 1;
        private uint m_lastPage;
        private uint m_encoderCount;
        private ulong m_pixelsPrinted;
        private Queue<PrintRecord> m_records = new Queue<PrintRecord>();
        private byte[] m_database = new byte[0];
        private List<PrintJobsList.PrintJobId> m_jobs = new List<PrintJobsList.PrintJobId>();
        private int m_jobsStored;
        private Dictionary<uint, uint> m_registers = new Dictionary<uint, uint>();
        private HashSet<byte> m_pens = new HashSet<byte>();
        private byte[] m_outputs = new byte[OUTPUTS];
        private List<KeyValuePair<MessageID, byte[]>> m_received = new List<KeyValuePair<MessageID, byte[]>>();

        /// <summary>
        /// Milliseconds between pages while Running.
        /// </summary>
        public int PagePeriod { get; set; }

        /// <summary>
        /// True for a job that takes its data from print records: then a page is printed only
        /// for a record received.
        /// </summary>
        public bool RecordsOnly { get; set; }

        /// <summary>
        /// The platform a firmware image must name (S0 record) to be taken.
        /// </summary>
        public string PlatformName { get; set; }

        /// <summary>
        /// Cartridge ids of pens A to D as PEN_IDS reports them (ink id in bits 11-21).
        /// </summary>
        public uint[] PenIds { get; private set; }

        public PrintEngine(int controllerNumber, uint firmwareRevision)
        {
            m_number = controllerNumber;
            m_firmwareRevision = firmwareRevision;
            m_mac = new byte[] { 0x00, 0x03, 0xF4, 0x00, 0x00, (byte)controllerNumber };
            PagePeriod = 500;
            PlatformName = Imager.GetHardwareType(firmwareRevision).ToString();
            PenIds = new uint[] { 1 << 11, 1 << 11, 1 << 11, 1 << 11 };
        }

        public int CommandPort
        {
            get { return 20000 + 2 * (m_number - 1); }
        }

        public int EventPort
        {
            get { return 20000 + 2 * m_number - 1; }
        }

        public uint FirmwareRevision
        {
            get { lock (m_lock) { return m_firmwareRevision; } }
        }

        public ImagerState State
        {
            get { lock (m_lock) { return m_state; } }
        }

        public MACAddress MACAddress
        {
            get { return new MACAddress(m_mac); }
        }

        /// <summary>
        /// The address discovery reports; AssignIPAddress changes it.
        /// </summary>
        public IPAddress IPAddress
        {
            get { lock (m_lock) { return m_ipAddress; } }
        }

        /// <summary>
        /// Every frame received, in order: its message id and body.
        /// </summary>
        public List<KeyValuePair<MessageID, byte[]>> Received
        {
            get { lock (m_lock) { return new List<KeyValuePair<MessageID, byte[]>>(m_received); } }
        }

        /// <summary>
        /// The bodies received under this id, read as T.
        /// </summary>
        public List<T> ReadReceived<T>(MessageID id) where T : IBinaryReadWrite, new()
        {
            List<T> messages = new List<T>();
            foreach (KeyValuePair<MessageID, byte[]> received in Received)
            {
                if (received.Key == id)
                {
                    T message = new T();
                    message.Read(new TsgBinaryReader(new MemoryStream(received.Value), true));
                    messages.Add(message);
                }
            }
            return messages;
        }

        public void Start()
        {
            m_stopEvent = new ManualResetEvent(false);
            m_commandListener = Listen(CommandPort);
            m_eventListener = Listen(EventPort);
            m_firmwareListener = Listen(FIRMWARE_PORT);
            m_udpPort = new UdpPort(DISCOVERY_PORT);
            m_udpPort.ReceivedData += OnDiscoveryData;
            StartThread(AcceptLoop, m_commandListener);
            StartThread(AcceptLoop, m_eventListener);
            StartThread(FirmwareLoop, null);
            StartThread(PrintLoop, null);
        }

        public void Stop()
        {
            m_stopEvent.Set();
            m_commandListener.Stop();
            m_eventListener.Stop();
            m_firmwareListener.Stop();
            m_udpPort.Close();
            DropConnections();
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Sends an IMAGER_ERROR_EVENT, as the engine does when it meets a fault.
        /// </summary>
        public void SendError(uint errorCode, uint errorData)
        {
            SendEvent(MessageID.IMAGER_ERROR_EVENT, new ImagerError { ErrorCode = errorCode, ErrorData = errorData });
        }

        private static TcpListener Listen(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            return listener;
        }

        private static void StartThread(ParameterizedThreadStart start, object state)
        {
            Thread thread = new Thread(start);
            thread.IsBackground = true;
            thread.Start(state);
        }

        /// <summary>
        /// A new connection replaces the one before it; the events socket gets POWER_UP at once.
        /// </summary>
        private void AcceptLoop(object state)
        {
            TcpListener listener = (TcpListener)state;
            bool events = listener == m_eventListener;
            while (true)
            {
                Socket socket;
                try
                {
                    socket = listener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                socket.NoDelay = true;
                lock (m_lock)
                {
                    Close(events ? m_events : m_commands);
                    if (events)
                    {
                        m_events = socket;
                    }
                    else
                    {
                        m_commands = socket;
                    }
                }
                StartThread(ReadLoop, socket);
                if (events)
                {
                    SendPowerUp();
                }
            }
        }

        /// <summary>
        /// Reads frames: an 8-byte header, then numBytesToFollow - 3 bytes ending in ETX. A frame
        /// with a wrong ETX is dropped, as ImagerPort drops one.
        /// </summary>
        private void ReadLoop(object state)
        {
            Socket socket = (Socket)state;
            byte[] header = new byte[Header.Size];
            while (ReadFully(socket, header))
            {
                uint toFollow = (uint)(header[1] << 24 | header[2] << 16 | header[3] << 8 | header[4]);
                byte[] body = new byte[0];
                if (toFollow > 3)
                {
                    byte[] rest = new byte[toFollow - 3];
                    if (!ReadFully(socket, rest))
                    {
                        break;
                    }
                    if (rest[rest.Length - 1] != ETX)
                    {
                        Logger.AddLog(LogType.Error, "ImagerStandIn", "Frame 0x{0:x} dropped: no ETX", header[7]);
                        continue;
                    }
                    body = new byte[rest.Length - 1];
                    Array.Copy(rest, body, body.Length);
                }
                HandleCommand(socket, header[7], body);
            }
            lock (m_lock)
            {
                if (m_commands == socket)
                {
                    m_commands = null;
                }
                if (m_events == socket)
                {
                    m_events = null;
                }
            }
            Close(socket);
        }

        private static bool ReadFully(Socket socket, byte[] buffer)
        {
            int read = 0;
            try
            {
                while (read < buffer.Length)
                {
                    int count = socket.Receive(buffer, read, buffer.Length - read, SocketFlags.None);
                    if (count <= 0)
                    {
                        return false;
                    }
                    read += count;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// ACKs the command, then acts on it and answers, all under m_lock, so that every answer
        /// follows from the commands before it.
        /// </summary>
        private void HandleCommand(Socket socket, byte id, byte[] body)
        {
            MessageID command = (MessageID)id;
            Logger.AddLog(LogType.Debug, "ImagerStandIn", "Received {0} ({1} bytes)", V4Messages.GetMessageName(id), body.Length);
            lock (m_lock)
            {
                m_received.Add(new KeyValuePair<MessageID, byte[]>(command, body));
                Send(socket, MessageID.GUI_ACK_MSG, new AcknowledgeMsg { messageID = id, encoderCount = m_encoderCount });
                switch (command)
                {
                    case MessageID.POWER_UP_REQUEST:
                        SendPowerUp();
                        break;
                    case MessageID.QUERY_STATUS_REQUEST:
                        Send(socket, MessageID.QUERY_STATUS_RESPONSE, GetStatus());
                        break;
                    case MessageID.START_PRINT:
                    case MessageID.LOAD_XML_JOB:
                        m_state = ImagerState.ReadyToPrint;
                        m_paused = false;
                        m_jobName = command == MessageID.START_PRINT ? Read(new StartPrint(), body).fileName ?? "" : "";
                        m_jobStartTime = DateTime.Now;
                        m_pagesPrinted = 0;
                        m_nextPage = 1;
                        m_records.Clear();
                        SendEvent(MessageID.READY_TO_PRINT_EVENT, null);
                        break;
                    case MessageID.ENABLE_PRINTING:
                    case MessageID.RESUME_PRINTING:
                        if (m_state == ImagerState.ReadyToPrint && (m_paused || command == MessageID.ENABLE_PRINTING))
                        {
                            m_state = ImagerState.Printing;
                            m_paused = false;
                        }
                        break;
                    case MessageID.PAUSE_PRINTING:
                        if (m_state == ImagerState.Printing)
                        {
                            m_state = ImagerState.ReadyToPrint;
                            m_paused = true;
                        }
                        break;
                    case MessageID.STOP_PRINTING:
                    case MessageID.CLEAR_PRINTING_SYSTEM:
                        m_state = ImagerState.Idle;
                        m_paused = false;
                        m_records.Clear();
                        break;
                    case MessageID.CLEAR_ALL_IMAGE_BUFFERS:
                        m_records.Clear();
                        break;
                    case MessageID.PRINT_RECORD:
                        m_records.Enqueue(Read(new PrintRecord(), body));
                        break;
                    case MessageID.SET_PEN_CONFIGURATION:
                        m_pens.Add(Read(new SetPenConfiguration(), body).penId);
                        break;
                    case MessageID.SET_OUTPUT_CHANNEL:
                        SetOutputChannel output = Read(new SetOutputChannel(), body);
                        if (output.outputChannelNum < OUTPUTS)
                        {
                            m_outputs[output.outputChannelNum] = output.outputValue;
                        }
                        break;
                    case MessageID.IO_STATES_REQUEST:
                        Send(socket, MessageID.IO_STATES_EVENT, new IoStates { numInputsReported = INPUTS, inputs = new byte[INPUTS],
                            numOutputsReported = OUTPUTS, outputs = (byte[])m_outputs.Clone() });
                        break;
                    case MessageID.GET_PEN_IDS:
                        PenIdsResponse pens = new PenIdsResponse();
                        foreach (uint penId in PenIds)
                        {
                            pens.PenIds.Add(new PenIdsResponse.PenCartridgeId { penId = penId });
                        }
                        Send(socket, MessageID.PEN_IDS, pens);
                        break;
                    case MessageID.STORE_PRINT_JOB:
                        string name = "Job" + (++m_jobsStored);
                        m_jobs.Add(new PrintJobsList.PrintJobId { fileName = name + ".ijs", fileSize = (uint)body.Length, printJobName = name });
                        break;
                    case MessageID.DELETE_PRINT_JOB:
                        string fileName = Read(new Filename(), body).fileName;
                        m_jobs.RemoveAll(job => job.fileName == fileName);
                        break;
                    case MessageID.LIST_PRINT_JOBS:
                        PrintJobsList list = new PrintJobsList();
                        list.printJobs.AddRange(m_jobs);
                        Send(socket, MessageID.PRINT_JOBS_LIST_RETURN, list);
                        break;
                    case MessageID.TEST_PURGE:
                        SendEvent(MessageID.PURGE_DONE, null);
                        break;
                    case MessageID.SET_PEN_INK_LEVEL:
                        // One count serves every pen here.
                        SetPenInkLevel level = Read(new SetPenInkLevel(), body);
                        m_pixelsPrinted = ((ulong)level.Ucount << 32) | level.Lcount;
                        break;
                    case MessageID.LOAD_EMBEDDED_DATABASE:
                        m_database = body;
                        break;
                    case MessageID.CLEAR_EMBEDDED_DATABASE:
                        m_database = new byte[0];
                        break;
                    case MessageID.REQUEST_EMBEDDED_DATABASE:
                        Send(socket, MessageID.EMBEDDED_DATABASE_FILE, new RequestEmbeddedDatabaseResponse(0, true) { data = m_database });
                        break;
                    case MessageID.REQUEST_RECORD_COUNT:
                        Send(socket, MessageID.RECORD_COUNT, new RequestRecordCountResponse { recordCount = m_pagesPrinted });
                        break;
                    case MessageID.WRITE_FPGA_REGISTER:
                        WriteFpgaRegister write = Read(new WriteFpgaRegister(), body);
                        m_registers[write.fpgaAddress] = write.fpgaData;
                        break;
                    case MessageID.READ_FPGA_REGISTER:
                        uint address = Read(new ReadFpgaRegister(), body).fpgaAddress;
                        Send(socket, MessageID.READ_FPGA_REGISTER_RETURN, new ReadFpgaRegisterResponse { fpgaAddress = address, fpgaData = ReadRegister(address) });
                        break;
                    case MessageID.READ_BULK_DATA:
                        ReadBulkData bulk = Read(new ReadBulkData(), body);
                        ReadBulkDataReturn bulkReturn = new ReadBulkDataReturn { startAddress = bulk.startAddress, readLength = bulk.readLength };
                        bulkReturn.data = new uint[bulk.readLength];
                        for (uint i = 0; i < bulk.readLength; i++)
                        {
                            bulkReturn.data[i] = ReadRegister(bulk.startAddress + (bulk.incrementAddress != 0 ? 4 * i : 0));
                        }
                        Send(socket, MessageID.READ_BULK_DATA_RETURN, bulkReturn);
                        break;
                    case MessageID.IMAGE_PREVIEW:
                        // The last page's image: one column per encoder tick, one row per nozzle
                        // of each pen configured. Next_Buffer 0 asks for no more previews.
                        if (Read(new ImagePreview(), body).Next_Buffer != 0)
                        {
                            Send(socket, MessageID.IMAGE_PREVIEW_RESPONSE, new ImagePreviewData { PageNumber = m_lastPage,
                                M_Width_Pixels = ENCODER_TICKS_PER_PAGE, M_Height_Pixels = NOZZLES * (uint)m_pens.Count });
                        }
                        break;
                }
            }
        }

        private static T Read<T>(T message, byte[] body) where T : IBinaryReadWrite
        {
            try
            {
                message.Read(new TsgBinaryReader(new MemoryStream(body), true));
            }
            catch (Exception)
            {
                // A short or garbled body leaves the rest of the fields at their defaults.
            }
            return message;
        }

        private uint ReadRegister(uint address)
        {
            uint value;
            m_registers.TryGetValue(address, out value);
            return value;
        }

        private ImagerStatus GetStatus()
        {
            ImagerStatus status = new ImagerStatus { State = m_state, PagesPrinted = m_pagesPrinted, JobName = m_jobName, JobStartTime = m_jobStartTime };
            status.EncoderRate = m_state == ImagerState.Printing ? ENCODER_TICKS_PER_PAGE * 1000 / (uint)PagePeriod : 0;
            foreach (PenStatus pen in status.PenStatusList)
            {
                pen.TestStatusOK = true;
                pen.GoodNozzles = NOZZLES;
                pen.PixelsPrinted = m_pixelsPrinted;
            }
            return status;
        }

        private void SendPowerUp()
        {
            SendEvent(MessageID.POWER_UP_MSG, new PowerUpMsg { FirmwareRevision = FirmwareRevision, ProtocolRevision = "4", InternalInkDB = "", ExternalInkDB = "" });
        }

        private void PrintLoop(object state)
        {
            ManualResetEvent stopEvent = m_stopEvent;
            while (!stopEvent.WaitOne(PagePeriod))
            {
                RasterBufferReadyForData page = PrintPage();
                if (page != null)
                {
                    SendEvent(MessageID.READY_FOR_DATA_MSG, page);
                }
            }
        }

        /// <summary>
        /// Prints one page while Running; null when there is nothing to print.
        /// </summary>
        private RasterBufferReadyForData PrintPage()
        {
            lock (m_lock)
            {
                if (m_state != ImagerState.Printing || (RecordsOnly && m_records.Count == 0))
                {
                    return null;
                }
                PrintRecord record = m_records.Count > 0 ? m_records.Dequeue() : new PrintRecord { uliPageNumber = m_nextPage };
                m_nextPage = record.uliPageNumber + 1;
                m_lastPage = record.uliPageNumber;
                m_pagesPrinted++;
                m_encoderCount += ENCODER_TICKS_PER_PAGE;
                m_pixelsPrinted += PIXELS_PER_PAGE;
                RasterBufferReadyForData page = new RasterBufferReadyForData { ucBufferNum = record.ucBufferNum, uliPageNumber = record.uliPageNumber,
                    ucNumFPGABuffsRemaining = (byte)Math.Max(0, RASTER_BUFFERS - m_records.Count), encoderCount = m_encoderCount, pagePrinted = true };
                page.pen8000Ink = page.penA000Ink = page.penC000Ink = page.penE000Ink = (uint)m_pixelsPrinted;
                return page;
            }
        }

        private void SendEvent(MessageID id, IBinaryReadWrite body)
        {
            Socket socket;
            lock (m_lock)
            {
                socket = m_events;
            }
            Send(socket, id, body);
        }

        /// <summary>
        /// Frames the body: header (numBytesToFollow = body + 4, checksum and sequence 0), body,
        /// ETX. A body-less message still goes out with an empty body.
        /// </summary>
        private static void Send(Socket socket, MessageID id, IBinaryReadWrite body)
        {
            if (socket == null)
            {
                return;
            }
            MemoryStream bodyStream = new MemoryStream();
            if (body != null)
            {
                body.Write(new TsgBinaryWriter(bodyStream, true));
            }
            Header header = new Header { stx = STX, numBytesToFollow = (uint)bodyStream.Length + 4, messageID = (byte)id };
            MemoryStream frame = new MemoryStream();
            TsgBinaryWriter writer = new TsgBinaryWriter(frame, true);
            header.Write(writer);
            writer.Write(bodyStream.ToArray());
            writer.Write(ETX);
            writer.Flush();
            lock (socket)
            {
                try
                {
                    socket.Send(frame.ToArray());
                }
                catch (Exception e)
                {
                    Logger.AddLog(LogType.Debug, "ImagerStandIn", "Send of {0} failed: {1}", id, e.Message);
                }
            }
        }

        private static void Close(Socket socket)
        {
            if (socket != null)
            {
                try
                {
                    socket.Shutdown(SocketShutdown.Both);
                }
                catch (Exception)
                {
                    // Already down.
                }
                socket.Close();
            }
        }

        private void DropConnections()
        {
            Socket commands;
            Socket events;
            lock (m_lock)
            {
                commands = m_commands;
                events = m_events;
                m_commands = null;
                m_events = null;
            }
            Close(commands);
            Close(events);
        }

        /// <summary>
        /// Takes one upload as V4FirmwareLoader sends it and answers with its status byte. A new
        /// image is "flashed": the engine drops its links and reports the new revision in the
        /// POWER_UP of the next connection.
        /// </summary>
        private void FirmwareLoop(object state)
        {
            while (true)
            {
                Socket socket;
                try
                {
                    socket = m_firmwareListener.AcceptSocket();
                }
                catch (Exception)
                {
                    return;
                }
                uint version;
                byte status = TakeFirmware(socket, out version);
                try
                {
                    socket.Send(new byte[] { status });
                }
                catch (Exception)
                {
                    // The loader reports the lost answer itself.
                }
                Close(socket);
                Logger.AddLog(LogType.Info, "ImagerStandIn", "Firmware {0}: status {1}", version, status);
                if (status == 0)
                {
                    lock (m_lock)
                    {
                        m_firmwareRevision = version;
                        m_state = ImagerState.Idle;
                    }
                    DropConnections();
                }
            }
        }

        /// <summary>
        /// 0 = taken, 1 = length wrong, 2 = checksum wrong, 3 = another platform.
        /// </summary>
        private byte TakeFirmware(Socket socket, out uint version)
        {
            version = 0;
            byte[] header = new byte[16 + Defines.NameLen];
            if (!ReadFully(socket, header))
            {
                return 1;
            }
            TsgBinaryReader reader = new TsgBinaryReader(new MemoryStream(header), true);
            reader.ReadUInt32();
            uint length = reader.ReadUInt32();
            uint checksum = reader.ReadUInt32();
            version = reader.ReadUInt32();
            string platform = reader.ReadAscii(Defines.NameLen, true);
            if (length == 0 || length % 4 != 0 || length > MAX_IMAGE_LENGTH)
            {
                return 1;
            }
            byte[] image = new byte[length];
            if (!ReadFully(socket, image))
            {
                return 1;
            }
            uint sum = 0;
            for (int i = 0; i < image.Length; i += 4)
            {
                sum += (uint)(image[i] << 24 | image[i + 1] << 16 | image[i + 2] << 8 | image[i + 3]);
            }
            if (sum != checksum)
            {
                return 2;
            }
            return platform == PlatformName ? (byte)0 : (byte)3;
        }

        /// <summary>
        /// "BURN" + 'R' is answered with the config record, broadcast like a device on another
        /// subnet must; "BURN" + 'I' with this MAC takes the new address, mask and gateway. Only
        /// requests from this machine are heard (from 127.x, or from 0.0.0.0 where loopback is
        /// the only link), so no answer leaves it.
        /// </summary>
        private void OnDiscoveryData(byte[] data, IPEndPoint remoteEndPoint)
        {
            if (!(IPAddress.IsLoopback(remoteEndPoint.Address) || remoteEndPoint.Address.Equals(IPAddress.Any)) || data.Length < 5 || Encoding.ASCII.GetString(data, 0, 4) != "BURN")
            {
                return;
            }
            if (data[4] == 'R')
            {
                m_udpPort.Send(GetConfigRecord(), new IPEndPoint(IPAddress.Broadcast, remoteEndPoint.Port));
            }
            else if (data[4] == 'I' && data.Length >= 23 && BitConverter.ToString(data, 5, 6) == BitConverter.ToString(m_mac))
            {
                lock (m_lock)
                {
                    m_ipAddress = new IPAddress(data.Skip(11).Take(4).ToArray());
                    m_ipMask = new IPAddress(data.Skip(15).Take(4).ToArray());
                    m_ipGateway = new IPAddress(data.Skip(19).Take(4).ToArray());
                }
            }
        }

        /// <summary>
        /// "NETB", 'R', then the 148-byte config record V4DiscoveryHandler reads; its checksum
        /// is the 16-bit sum of the record's bytes.
        /// </summary>
        private byte[] GetConfigRecord()
        {
            MemoryStream stream = new MemoryStream();
            TsgBinaryWriter writer = new TsgBinaryWriter(stream, true);
            writer.Write(0x4E455442u);
            writer.Write((byte)'R');
            writer.Write(148u);
            lock (m_lock)
            {
                writer.Write(m_ipAddress);
                writer.Write(m_ipMask);
                writer.Write(m_ipGateway);
            }
            writer.Write(IPAddress.Any);
            writer.Write(115200u);
            writer.Write(new byte[] { 0, 1, 0 });
            writer.WriteAsciiFixedLength("", 80, '\0', true);
            writer.Write(m_mac);
            writer.Write((byte)0);
            writer.Write(IPAddress.Any);
            writer.Write(new byte[7 * 4]);
            writer.Flush();
            byte[] record = stream.ToArray();
            ushort checksum = 0;
            for (int i = 5; i < record.Length; i++)
            {
                checksum += record[i];
            }
            writer.Write(checksum);
            writer.Flush();
            return stream.ToArray();
        }
    }
}
