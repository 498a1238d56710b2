/*
 * Drives one imager over TCP. Connect opens the command and event ports, wires all three ports to
 * ProcessMessage, and starts a background thread. That thread sends queued messages one at a time
 * and blocks on each until ProcessMessage sees an ACK, and also until the reply arrives for a
 * message that expects one. Most Send methods build a V4 message and queue it through AddMessage,
 * while ProcessMessage parses each incoming message by command id and raises a matching event
 * through EventManager under this imager's Id. When idle, the thread queues status requests as
 * keep-alives, and Disconnect stops it and closes its handles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Net;

using Tsg.IO;
using Tsg.Messaging;
using Tsg.Ports;
using Tsg.Utilities;
using Tsg.Threading;
using V4Communications.V4Messages;
using V4Communications.ImagerMessages;

namespace V4Communications
{
    /// <summary>
    /// The nested classes below are the payloads passed to EventManager.FireEvent with this
    /// imager's Id; most copy fields out of a parsed message so handlers see plain properties.
    /// </summary>
    public class Imager
    {
        /// <summary>
        /// Raised with no data when READY_TO_PRINT_EVENT arrives.
        /// </summary>
        public class ReadyToPrintEvent
        {
        }

        /// <summary>
        /// Raised by Connect once both the command and event ports have connected and the queue
        /// thread is running.
        /// </summary>
        public class ConnectedEvent
        {

        }

        /// <summary>
        /// Raised by OnLostConnection, both when a port reports a lost connection and when the
        /// queue thread times out waiting for an ACK.
        /// </summary>
        public class DisconnectedEvent
        {
        }

        /// <summary>
        /// Carries the parsed POWER_UP_MSG; ProcessMessage has already copied its FirmwareRevision
        /// into VersionNumber before this is raised.
        /// </summary>
        public class PowerUpEvent
        {
            public PowerUpMsg PowerUpMsg { get; private set; }

            public PowerUpEvent(PowerUpMsg powerUpMsg)
            {
                PowerUpMsg = powerUpMsg;
            }
        }

        /// <summary>
        /// Built from an IO_STATES_EVENT; the counts and arrays come straight from the parsed
        /// IoStates, so Inputs and Outputs are the same array objects, not copies.
        /// </summary>
        public class IoStatesEvent
        {
            private byte numInputsReported;
            private byte numOutputsReported;
            private byte[] inputs;
            private byte[] outputs;

            public byte NumInputsReported
            {
                get { return numInputsReported; }
            }

            public byte NumOutputsReported
            {
                get { return numOutputsReported; }
            }

            public byte[] Inputs
            {
                get { return inputs; }
            }

            public byte[] Outputs
            {
                get { return outputs; }
            }

            public IoStatesEvent(byte numInputs, byte numOutputs, byte[] input, byte[] output)
            {
                numInputsReported = numInputs;
                numOutputsReported = numOutputs;
                inputs = input;
                outputs = output;
            }
        }

        /// <summary>
        /// Raised only for ACKs of LOAD_EMBEDDED_DATABASE and READ_ENCODER_COUNT; responseCode and
        /// encoderCount come unchanged from the AcknowledgeMsg.
        /// </summary>
        public class ReceivedAckEvent
        {
            /// <summary>
            /// Public fields, each set once by the constructor below.
            /// </summary>
            public byte messageID;
            public uint responseCode;
            public uint encoderCount;

            public ReceivedAckEvent(byte msgId, uint respCode, uint encoderValue)
            {
                messageID = msgId;
                responseCode = respCode;
                encoderCount = encoderValue;
            }
        }

        public class ImagerLogEvent
        {
            private string m_logMessage;
            public string LogMessage
            {
                get { return m_logMessage; }
            }

            public ImagerLogEvent(string logMessage)
            {
                m_logMessage = logMessage;
            }
        }

        /// <summary>
        /// ErrorCode just forwards to the wrapped ImagerError, so the event adds no state of its
        /// own.
        /// </summary>
        public class ImagerErrorEvent
        {
            public ImagerError ImagerError { get; private set; }
            public uint ErrorCode
            {
                get
                {
                    return ImagerError.ErrorCode;
                }
            }

            public ImagerErrorEvent(ImagerError imagerError)
            {
                ImagerError = imagerError;
            }
        }

        /// <summary>
        /// Never raised for warningCode 3, which ProcessMessage filters out before reaching
        /// FireEvent.
        /// </summary>
        public class ImagerWarningEvent
        {
            public ImagerWarning ImagerWarning { get; private set; }

            public ImagerWarningEvent(ImagerWarning imagerWarning)
            {
                ImagerWarning = imagerWarning;
            }
        }

        /// <summary>
        /// Snapshot of a READY_FOR_DATA_MSG: every value field is copied in the constructor, so the
        /// event does not depend on the parsed message object afterwards.
        /// </summary>
        public class RasterBufferReadyForDataEvent
        {
            private byte ucBufferNum;
            private byte ucNumFPGABuffsRemaining;
            private uint uliPageNumber;
            private uint pen8000Ink;
            private uint penA000Ink;
            private uint penC000Ink;
            private uint penE000Ink;
            private uint encoderCount;
            private bool pagePrinted;

            public RasterBufferReadyForDataEvent(RasterBufferReadyForData info)
            {
                ucBufferNum = info.ucBufferNum;
                ucNumFPGABuffsRemaining = info.ucNumFPGABuffsRemaining;
                uliPageNumber = info.uliPageNumber;
                pen8000Ink = info.pen8000Ink;
                penA000Ink = info.penA000Ink;
                penC000Ink = info.penC000Ink;
                penE000Ink = info.penE000Ink;
                encoderCount = info.encoderCount;
                pagePrinted = info.pagePrinted;
            }

            public byte BufferNum
            {
                get { return ucBufferNum; }
            }

            public byte NumFPGABuffersRemaining
            {
                get { return ucNumFPGABuffsRemaining; }
            }

            public uint PageNumber
            {
                get { return uliPageNumber; }
            }

            public uint Pen8000Ink
            {
                get { return pen8000Ink; }
            }

            public uint PenA000Ink
            {
                get { return penA000Ink; }
            }

            public uint PenC000Ink
            {
                get { return penC000Ink; }
            }

            public uint PenE000Ink
            {
                get { return penE000Ink; }
            }

            public uint EncoderCount
            {
                get { return encoderCount; }
            }

            public bool PagePrinted
            {
                get { return pagePrinted; }
            }
        }

        /// <summary>
        /// Wraps the Imager's own m_status object, so every ImagerStatusEvent refers to the same
        /// instance and also shows later updates to it.
        /// </summary>
        public class ImagerStatusEvent
        {
            private ImagerStatus m_imagerStatus;
            public ImagerStatus Status
            {
                get { return m_imagerStatus; }
            }

            public ImagerStatusEvent(ImagerStatus status)
            {
                m_imagerStatus = status;
            }
        }

        /// <summary>
        /// Holds the list reference from the parsed PrintJobsList rather than a copy.
        /// </summary>
        public class ImagerPrintJobsListEvent
        {
            private List<PrintJobsList.PrintJobId> printJobs;
            public List<PrintJobsList.PrintJobId> PrintJobs
            {
                get { return printJobs; }
            }

            public ImagerPrintJobsListEvent(PrintJobsList info)
            {
                printJobs = info.printJobs;
            }
        }

        public class ImagerPenIdsEvent
        {
            private List<PenIdsResponse.PenCartridgeId> penIds;
            public List<PenIdsResponse.PenCartridgeId> PenIds
            {
                get { return penIds; }
            }

            public ImagerPenIdsEvent(PenIdsResponse info)
            {
                penIds = info.PenIds;
            }
        }

        /// <summary>
        /// Raised for every READ_FPGA_REGISTER_RETURN, whether or not the read was queued with
        /// response tracking.
        /// </summary>
        public class ReadFpgaDataForHostEvent
        {
            public uint fpgaAddress;
            public uint fpgaData;

            public ReadFpgaDataForHostEvent(ReadFpgaRegisterResponse info)
            {
                fpgaAddress = info.fpgaAddress;
                fpgaData = info.fpgaData;
            }
        }

        /// <summary>
        /// Carries the start address, the length the imager reported and the data array from
        /// READ_BULK_DATA_RETURN; data is the parsed array itself.
        /// </summary>
        public class ReadBulkDataReturnEvent
        {
            public uint startAddress;
            public uint readLength;
            public uint[] data;

            public ReadBulkDataReturnEvent(ReadBulkDataReturn info)
            {
                startAddress = info.startAddress;
                readLength = info.readLength;
                data = info.data;
            }
        }

        /// <summary>
        /// Raised by SaveEmbeddedDataFile only after the last chunk. TotalLength is the file's
        /// length after that chunk was written, or 0 if writing failed.
        /// </summary>
        public class ImagerEmbeddedDatabaseFileEvent
        {
            private string dataFilePath;
            private long totalLength;
            public string DataFilePath
            {
                get { return dataFilePath; }
            }

            public long TotalLength
            {
                get { return totalLength; }
            }

            public ImagerEmbeddedDatabaseFileEvent(string file, long length)
            {
                dataFilePath = file;
                totalLength = length;
            }
        }

        public class ImagerRecordCountEvent
        {
            private uint recordCount;
            public uint RecordCount
            {
                get { return recordCount; }
            }

            public ImagerRecordCountEvent(uint count)
            {
                recordCount = count;
            }
        }

        /// <summary>
        /// Raised for each PAGE_LOADED_NOTIFICATION_EVENT with its encoder count, buffers remaining
        /// and page number.
        /// </summary>
        public class ImagerPageLoadedNotificationEvent
        {
            private uint m_encoderCount;
            private uint m_numBuffersRemaining;
            private uint m_pageNumber;
            public uint EncoderCount
            {
                get { return m_encoderCount; }
            }
            public uint NumBuffersRemaining
            {
                get { return m_numBuffersRemaining; }
            }
            public uint PageNumber
            {
                get { return m_pageNumber; }
            }

            public ImagerPageLoadedNotificationEvent(uint encoderCount, uint numBuffersRemaining, uint pageNumber)
            {
                m_encoderCount = encoderCount;
                m_numBuffersRemaining = numBuffersRemaining;
                m_pageNumber = pageNumber;
            }
        }

        /// <summary>
        /// One of these is raised for each input whose inputChanged flag is set. InputIndex is the
        /// zero-based position in the message's inputStates array, and NewValue is true for any
        /// nonzero state.
        /// </summary>
        public class ImagerInputChangedEvent
        {
            private int m_inputIndex;
            private bool m_newValue;
            private uint m_encoderTicks;
            public int InputIndex
            {
                get { return m_inputIndex; }
            }
            public bool NewValue
            {
                get { return m_newValue; }
            }
            public uint EncoderTicks
            {
                get { return m_encoderTicks; }
            }

            public ImagerInputChangedEvent(int inputIndex, bool newValue, uint encoderTicks)
            {
                m_inputIndex = inputIndex;
                m_newValue = newValue;
                m_encoderTicks = encoderTicks;
            }
        }

        /// <summary>
        /// Passed to TcpPort.Connect in Connect for the command and event ports.
        /// </summary>
        private const int CONNECT_TIMEOUT = 1500;

        private string m_name;
        private Guid m_id;
        /// <summary>
        /// Gates the queue thread: while it is false, the thread neither sends queued messages nor
        /// queues keep-alives.
        /// </summary>
        private bool m_online;
        /// <summary>
        /// Matters only with the emulator, where it selects the port numbers.
        /// </summary>
        private int m_imagerNumber;
        /// <summary>
        /// Idle time the queue thread waits before queuing a keep-alive. It is read at each wait,
        /// so a change through KeepAlivePeriod applies from the next wait on.
        /// </summary>
        private int m_keepAlivePeriod;
        private IPAddress m_ipAddress;
        private bool m_useEmulator;
        /// <summary>
        /// m_transmitPort carries queued commands, m_receivePort the event stream, and m_statusPort
        /// the direct requests of SendRequestStatus; all three feed ProcessMessage.
        /// </summary>
        private ImagerPort m_transmitPort;
        private ImagerPort m_receivePort;
        private ImagerPort m_statusPort;

        /// <summary>
        /// Checked on each keep-alive timeout; when it is false the timer still runs and only the
        /// status request is skipped.
        /// </summary>
        private bool m_keepAlivesEnabled;
        /// <summary>
        /// Created in Connect and closed in Disconnect. m_hKillThreadEvent ends the loop,
        /// m_receivedAckEvent is set on each GUI_ACK_MSG, and m_receivedResponseEvent is set when a
        /// tracked reply arrives.
        /// </summary>
        private ManualResetEvent m_hKillThreadEvent;
        private AutoResetEvent m_receivedAckEvent;
        private AutoResetEvent m_receivedResponseEvent;
        /// <summary>
        /// Counts queued messages: AddMessage releases it once per enqueue and the thread takes one
        /// message per acquire. It is null outside a connection, and then AddMessage enqueues
        /// without releasing.
        /// </summary>
        private Semaphore m_messageSemaphore;
        /// <summary>
        /// Pending outgoing messages, locked on itself by AddMessage, the queue thread and
        /// Disconnect.
        /// </summary>
        private Queue<Message> m_queue;
        private Thread m_messageQueueThread;
        /// <summary>
        /// Set true at the start of MessageQueueThread and false in its finally block; only
        /// DebugStatus reads it.
        /// </summary>
        private bool m_messageQueueThreadRunning;
        /// <summary>
        /// Shared by the queue thread, which fills SentMessage and Waiting before sending, and by
        /// ProcessMessage, which stores the reply bytes when the command id matches. The thread
        /// swaps in a fresh instance after each tracked reply.
        /// </summary>
        private class ResponseInfo
        {
            private bool m_waiting;
            private Message m_sentMessage;
            private Object m_receivedMessage;

            public bool Waiting
            {
                get { return m_waiting; }
                set { m_waiting = value; }
            }

            public Message SentMessage
            {
                get { return m_sentMessage; }
                set { m_sentMessage = value; }
            }

            /// <summary>
            /// Holds the raw byte[] body of the matched reply, unparsed.
            /// </summary>
            public Object ReceivedMessage
            {
                get { return m_receivedMessage; }
                set { m_receivedMessage = value; }
            }

            /// <summary>
            /// A fresh instance is not waiting and has no sent or received message, which is the
            /// state the queue thread resets to after each tracked reply.
            /// </summary>
            public ResponseInfo()
            {
                m_waiting = false;
                m_sentMessage = null;
                m_receivedMessage = null;
            }
        }

        /// <summary>
        /// Milliseconds the queue thread waits for an ACK, 15000 by default; READ_BULK_DATA
        /// overrides it with 30000.
        /// </summary>
        private int m_ackTimeout;
        /// <summary>
        /// Null between connections and replaced by a new instance after each tracked reply.
        /// </summary>
        private ResponseInfo m_responseInfo;

        /// <summary>
        /// Accumulated status: each QUERY_STATUS_RESPONSE is merged into this one object with
        /// UpdateStatus.
        /// </summary>
        private ImagerStatus m_status;

        public string Name
        {
            get { return m_name; }
        }

        public Guid Id
        {
            get { return m_id; }
        }

        public bool Online
        {
            get { return m_online; }
        }

        /**
         * Used by UI to turn keep alive messages on/off for diagnostic purposes only.
         */
        public bool EnableKeepAliveMessages
        {
            get { return m_keepAlivesEnabled; }
            set { m_keepAlivesEnabled = value; }
        }

        /// <summary>
        /// Takes effect at the queue thread's next wait, not during a wait already in progress.
        /// </summary>
        public int KeepAlivePeriod
        {
            get { return m_keepAlivePeriod; }
            set { m_keepAlivePeriod = value; }
        }

        public ImagerStatus Status
        {
            get { return m_status; }
        }

        /// <summary>
        /// Stays 0 until a POWER_UP_MSG sets it from FirmwareRevision; IsSupportedByFirmware reads
        /// it to filter commands.
        /// </summary>
        public uint VersionNumber { get; private set; }
        
        /// <summary>
        /// Held by the queue thread for each whole pass, including the send and the ACK wait, and
        /// by Connect while it recreates the thread's handles, so those two never overlap.
        /// </summary>
        private object m_syncRoot = new object();

        /// <summary>
        /// Only stores settings; no socket or thread exists until Connect succeeds.
        /// </summary>
        public Imager(string name, int imagerNumber)
        {
            m_online = false;
            m_name = name;
            m_id = Guid.NewGuid();
            m_imagerNumber = imagerNumber;
            m_keepAlivePeriod = 2500;
            m_receivePort = null;
            m_transmitPort = null;
            m_statusPort = null;
            
            // These threads and queues don't get initialized until we restart the threads
            // in Connect().  But we initialize them to null so that we don't have to worry
            // about it in the destructor, which could get called when we disconnect.
            m_keepAlivesEnabled = true;
            // The queue exists from the start, so AddMessage works before Connect, but Connect
            // clears it and drops anything queued earlier.
            m_queue = new Queue<Message>();
            m_messageSemaphore = null;
            m_hKillThreadEvent = null;
            m_receivedAckEvent = null;
            m_messageQueueThread = null;
            m_ackTimeout = 15000;
            m_receivedResponseEvent = null;
            m_responseInfo = null;

            m_status = new ImagerStatus();
        }

        /// <summary>
        /// Returns true only when both the command and event ports connect; on failure it calls
        /// Disconnect, leaving the handle fields null. The status port is wrapped and wired here
        /// but not connected.
        /// </summary>
        public bool Connect(IPAddress ipAddress, bool useEmulator)
        {
            bool wasSuccessful = false;

            // This is the same monitor Disconnect takes, and Monitor is reentrant, so the
            // Disconnect call on failure below can take it again on this thread.
            lock (this)
            {
                m_online = false;
                m_ipAddress = ipAddress;
                m_useEmulator = useEmulator;

                Port commandsPort;
                Port eventsPort;
                Port uiCommandsPort;

                if (useEmulator)
                {
                    // Emulator ports are spaced by imager number: imager 1 uses 20000 for
                    // commands, 20001 for events and 30001 for status, and imager 2 uses 20002,
                    // 20003 and 30002.
                    commandsPort = new Tsg.Ports.TcpPort(ipAddress, 20000 + 2 * (m_imagerNumber - 1));
                    eventsPort = new Tsg.Ports.TcpPort(ipAddress, 20000 + 2 * m_imagerNumber - 1);
                    uiCommandsPort = new Tsg.Ports.TcpPort(ipAddress, 30000 + m_imagerNumber);
                }
                else
                {
                    // Every imager uses these three port numbers; only the address differs.
                    commandsPort = new Tsg.Ports.TcpPort(ipAddress, 10000);
                    eventsPort = new Tsg.Ports.TcpPort(ipAddress, 10001);
                    uiCommandsPort = new Tsg.Ports.TcpPort(ipAddress, 10002);
                }

                // All three ports share one handler pair, so ProcessMessage receives messages from
                // any of them and gets no indication of which port they came from.
                m_transmitPort = new ImagerPort(commandsPort);
                m_transmitPort.ReceivedMessage += ProcessMessage;
                m_transmitPort.LostConnection += OnLostConnection;

                m_receivePort = new ImagerPort(eventsPort);
                m_receivePort.ReceivedMessage += ProcessMessage;
                m_receivePort.LostConnection += OnLostConnection;

                m_statusPort = new ImagerPort(uiCommandsPort);
                m_statusPort.ReceivedMessage += ProcessMessage;
                m_statusPort.LostConnection += OnLostConnection;

                // The && short-circuits, so the event port is not tried if the command port fails.
                if (commandsPort.Connect(Imager.CONNECT_TIMEOUT)
                    && eventsPort.Connect(Imager.CONNECT_TIMEOUT))
                {
                    m_online = true;
                    // Fresh handles are made on every successful connect because Disconnect closes
                    // and nulls the previous ones.
                    lock (m_syncRoot)
                    {
                        m_queue.Clear();
                        // The initial count of 0 matches the queue that was just cleared.
                        m_messageSemaphore = new Semaphore(0, int.MaxValue);
                        m_hKillThreadEvent = new ManualResetEvent(false);
                        m_receivedAckEvent = new AutoResetEvent(false);
                        m_receivedResponseEvent = new AutoResetEvent(false);
                        m_responseInfo = new ResponseInfo();
                        m_messageQueueThread = new Thread(MessageQueueThread);
                        // As a background thread it does not keep the process alive if Disconnect
                        // is never called.
                        m_messageQueueThread.IsBackground = true;
                        m_messageQueueThread.Priority = ThreadPriority.AboveNormal;
                        m_messageQueueThread.Name = "ImagerMessageQ_" + m_name;
                        m_messageQueueThread.Start();
                    }
                    // Queued right after the thread starts, so it is the first command sent on a
                    // new connection.
                    SendLoggingRequest(ImagerLogLevels.ErrorMessages, ImagerLogLevels.None);
                    wasSuccessful = true;
                }
                if (!wasSuccessful)
                {
                    Disconnect();
                }
                else
                {
                    EventManager.FireEvent(m_id, new ConnectedEvent());
                }
            }
            return wasSuccessful;
        }

        public bool Connect(string ipAddress, bool useEmulator)
        {
            // IPAddress.Parse throws FormatException for a string that is not an address, before
            // any port is touched.
            return Connect(IPAddress.Parse(ipAddress), useEmulator);
        }

        /// <summary>
        /// Each step checks for null, so calling this again after a disconnect or a failed connect
        /// does little more than clear the queue.
        /// </summary>
        public void Disconnect()
        {
            // Have to lock first so that we don't close the sockets from a different thread while we're writing to it.
            lock (this)
            {
                // Cleared first so the queue thread stops sending queued messages and keep-alives
                // before the ports go away.
                m_online = false;

                if (m_receivePort != null)
                {
                    m_receivePort.Disconnect();
                    m_receivePort = null;
                }

                if (m_transmitPort != null)
                {
                    m_transmitPort.Disconnect();
                    m_transmitPort = null;
                }

                // Pending messages are dropped rather than kept for a later connection.
                lock (m_queue)
                {
                    m_queue.Clear();
                }

                if (m_messageQueueThread != null)
                {
                    try
                    {
                        // The kill event wakes the thread's wait with index 0. If the thread is
                        // inside an ACK wait it only notices this after that wait ends, which is
                        // why Join allows 1000 ms before Abort.
                        m_hKillThreadEvent.Set();
                        if (!m_messageQueueThread.Join(1000))
                        {
                            m_messageQueueThread.Abort();
                        }
                    }
                    catch (ThreadAbortException)
                    {
                        // Nothing to do - this means that the thread took too long to terminate..
                    }
                    m_messageQueueThread = null;
                    // Handles are closed only after the thread has ended or been aborted, because
                    // the thread waits on them.
                    m_hKillThreadEvent.Close();
                    m_hKillThreadEvent = null;
                    m_messageSemaphore.Close();
                    m_messageSemaphore = null;
                    m_receivedAckEvent.Close();
                    m_receivedAckEvent = null;
                    m_receivedResponseEvent.Close();
                    m_receivedResponseEvent = null;
                    m_responseInfo = null;
                }
            }
        }

        /// <summary>
        /// Runs on the thread created by Connect until the kill event is set or an exception
        /// escapes. Each pass waits for the kill event, a queued message or the keep-alive timeout,
        /// then handles that one case while holding m_syncRoot.
        /// </summary>
        private void MessageQueueThread()
        {
            m_messageQueueThreadRunning = true;
            // The order of the handles sets the returned index: 0 for the kill event and 1 for the
            // semaphore, and the code treats -1 as the timeout.
            WaitHandle[] waitHandles = new WaitHandle[2];
            bool time_to_die = false;
            waitHandles[0] = m_hKillThreadEvent;
            waitHandles[1] = m_messageSemaphore;
            try
            {
                while (!time_to_die)
                {
                    // The semaphore count persists, so a message queued during a long ACK wait is
                    // picked up on the next pass.
                    int handleIndex = ThreadUtil.WaitAny(waitHandles, m_keepAlivePeriod, false);
                    lock (m_syncRoot)
                    {
                        if (handleIndex == -1)
                        {
                            // KEEP_ALIVE time has elapsed.  We need to send a KEEP_ALIVE message.
                            // Not sure this makes sense any more - we may be able to remove the
                            // keep alive messages altogether and replace them with status requests.
                            if (m_online && m_keepAlivesEnabled)
                            {
                                // Queued like any other command, so the keep-alive goes out on a
                                // later pass, after the semaphore release it causes.
                                AddMessage((byte)MessageID.QUERY_STATUS_REQUEST);
                            }
                        }
                        else if (handleIndex == 0)
                        {
                            // the kill thread event was set.
                            time_to_die = true;
                        }
                        else if ((handleIndex == 1) && m_online)
                        {
                            // The semaphore was released.  We have a message on the queue to process.
                            Message msg = null;
                            // The queue has its own lock, separate from m_syncRoot, because
                            // AddMessage takes only this lock; callers can therefore enqueue while
                            // the thread is blocked in an ACK wait.
                            lock (m_queue)
                            {
                                // Releases can outnumber messages once the queue has been cleared,
                                // so an empty queue just ends the pass.
                                if (m_queue.Count > 0)
                                {
                                    msg = m_queue.Dequeue();
                                }
                            }
                            if (msg != null)
                            {
                                // SentMessage is recorded before sending so that an ACK or reply
                                // handled on another thread can see which message it answers.
                                // Waiting is set only for a nonzero ResponseCommandId; in this
                                // class, SendFpgaReadCommand is the only sender that calls
                                // SetResponseInfo.
                                lock (m_responseInfo)
                                {
                                    m_responseInfo.SentMessage = msg;
                                    if (msg.ResponseCommandId != 0)
                                    {
                                        m_responseInfo.Waiting = true;
                                    }
                                }
                                // Keep-alive status requests and ACKs are left out of this log
                                // line because they recur every period.
                                if (msg.CommandId != (int)MessageID.GUI_ACK_MSG && msg.CommandId != (int)MessageID.QUERY_STATUS_REQUEST)
                                {
                                    Logger.AddLog(LogType.INFO, m_name, "Sending message 0x{0:x} ({1}) to imager", msg.CommandId, V4Messages.V4Messages.GetMessageName((byte)msg.CommandId));
                                }

                                // A failed send is passed over without an ACK wait, and the
                                // message is not queued again.
                                bool successfulSend = m_transmitPort.Send(msg);

                                if (successfulSend)
                                {
                                    // message successfully sent.  Wait until we receive an ack.
                                    int ackTimeout = m_ackTimeout;  // default is 15 seconds
                                    // Example: READ_BULK_DATA waits up to 30000 ms, and every
                                    // other command waits the 15000 ms in m_ackTimeout.
                                    switch ((MessageID)msg.CommandId)
                                    {
                                        case MessageID.READ_BULK_DATA:
                                            ackTimeout = 30000;     // 30 seconds
                                            break;
                                    }

                                    if (msg.CommandId != (int)MessageID.QUERY_STATUS_REQUEST)
                                    {
                                        Logger.AddLog(LogType.INFO, m_name, "Waiting for ack - timeout = {0} MsgID = 0x{1:x}", ackTimeout, msg.CommandId);
                                    }
                                    // An AutoResetEvent that ProcessMessage sets on GUI_ACK_MSG,
                                    // so one ACK releases one wait.
                                    if (m_receivedAckEvent.WaitOne(ackTimeout, false))
                                    {
                                        if (msg.CommandId != (int)MessageID.QUERY_STATUS_REQUEST)
                                        {
                                            Logger.AddLog(LogType.INFO, m_name, "ACK received for 0x{0:x}", msg.CommandId);
                                        }
                                        if (m_responseInfo.Waiting)
                                        {
                                            ResponseInfo localResponseInfo = null;
                                            // A reply that arrived before the ACK has already set
                                            // m_receivedResponseEvent, and the AutoResetEvent
                                            // keeps that signal, so this wait still returns at
                                            // once.
                                            if (m_receivedResponseEvent.WaitOne(msg.ResponseTimeout, false))
                                            {
                                                // Received the response message.
                                                lock (m_responseInfo)
                                                {
                                                    localResponseInfo = m_responseInfo;
                                                    // Replacing the object clears Waiting and
                                                    // SentMessage for the next message, and
                                                    // localResponseInfo keeps the reply bytes. On a
                                                    // timeout, localResponseInfo stays null.
                                                    m_responseInfo = new ResponseInfo();
                                                }
                                            }
                                            else
                                            {
                                                // The catastrophic response timeout - the response never came.  Don't know what to do at this point.
                                                lock (m_responseInfo)
                                                {
                                                    m_responseInfo = new ResponseInfo();
                                                }
                                            }
                                            // ProcessResponse only logs; parsed replies reach
                                            // listeners through ProcessMessage's switch instead.
                                            ProcessResponse(msg, localResponseInfo);
                                        }
                                    }
                                    else
                                    {
                                        Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "(Imager.cs) Timed out waiting for an ACK to 0x{0:x}", msg.CommandId);
                                        // An ACK timeout only logs and raises DisconnectedEvent,
                                        // and the loop then goes on to the next message.
                                        OnLostConnection();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the loop, so no queued message is sent until Disconnect and
                // Connect start a new thread; DebugStatus then reports OFF.
                Logger.AddLog(LogType.ERROR, m_name, "Unhandled exception in message queue {0}: {1}", m_name, e.Message);
                Logger.AddLog(LogType.ERROR, m_name, "Unhandled exception in message queue {0}: {1}", m_name, e.StackTrace);
            }
            finally
            {
                m_messageQueueThreadRunning = false;
            }

        }

        /// <summary>
        /// Fills imagerMessage from the raw body. Read errors are swallowed, so a short or bad body
        /// leaves the object with whatever fields were read before the failure, and callers carry
        /// on with it.
        /// </summary>
        private void ReadObject(byte[] data, IBinaryReadWrite imagerMessage)
        {
            MemoryStream memoryStream = new MemoryStream(data);
            TsgBinaryReader reader = new TsgBinaryReader(memoryStream, true);
            try
            {
                imagerMessage.Read(reader);
            }
            catch (Exception)
            {
                // Empty exception intentional....
            }
            reader.Close();
            memoryStream.Close();
        }

        /// <summary>
        /// Called by all three ports for every message. It first releases a waiting queue thread
        /// when the command id is the expected reply, then parses the body by command id and raises
        /// the matching event.
        /// </summary>
        private void ProcessMessage(int commandId, byte[] data, int partialMessageSequenceNumber, bool endPartialMessage)
        {
            // The reply a sent message waits for (ResponseCommandId) releases the queue thread.
            if (m_responseInfo != null && m_responseInfo.Waiting && m_responseInfo.SentMessage.ResponseCommandId == commandId)
            {
                // The bytes are stored unparsed. The same message still goes through the switch
                // below, so it also raises its usual event.
                m_responseInfo.ReceivedMessage = data;
                m_receivedResponseEvent.Set();
            }
            switch (commandId)
            {
                case (int)MessageID.POWER_UP_MSG:
                    {
                        PowerUpMsg powerUpMsg = new PowerUpMsg();
                        ReadObject(data, powerUpMsg);
                        // From here on, IsSupportedByFirmware judges commands by this value.
                        VersionNumber = powerUpMsg.FirmwareRevision;
                        Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, string.Format("Received POWER_UP_MSG, FW:{0}", powerUpMsg.FirmwareRevision));
                        EventManager.FireEvent(m_id, new PowerUpEvent(powerUpMsg));
                        break;
                    }

                case (int)MessageID.GUI_ACK_MSG:
                    {
                        AcknowledgeMsg ackMsg = new AcknowledgeMsg();
                        ReadObject(data, ackMsg);
                        // An ACK to our own GUI_ACK_MSG is neither logged nor raised as an event,
                        // but it still releases the ACK wait below.
                        if (m_responseInfo.SentMessage.CommandId != (int)MessageID.GUI_ACK_MSG)
                        {
                            if (m_responseInfo.SentMessage.CommandId != (int)MessageID.QUERY_STATUS_REQUEST)
                            {
                                Logger.AddLog(LogType.INFO, m_name, "Received ACK for message 0x{0:x} ({1}) from imager", ackMsg.messageID, V4Messages.V4Messages.GetMessageName(ackMsg.messageID));
                            }
                            // Only READ_ENCODER_COUNT and LOAD_EMBEDDED_DATABASE ACKs become
                            // application events, carrying the response code and encoder count.
                            switch (ackMsg.messageID)
                            {
                                case (int)MessageID.LOAD_EMBEDDED_DATABASE:
                                case (int)MessageID.READ_ENCODER_COUNT:
                                    EventManager.FireEvent(m_id, new ReceivedAckEvent(ackMsg.messageID, ackMsg.responseCode, ackMsg.encoderCount));
                                    break;
                            }
                        }

                        // Set for every ACK, whatever its messageID; this is what lets the queue
                        // thread move on to the next message.
                        m_receivedAckEvent.Set();
                        break;
                    }

                case (int)MessageID.READY_FOR_DATA_MSG:
                    {
                        V4Messages.RasterBufferReadyForData info = new RasterBufferReadyForData();
                        ReadObject(data, info);
                        Logger.AddLog(LogType.INFO, m_name, "Received RASTER_BUFFER_READY_FOR_DATA: bnum({0}), remain({1}), printed({2}), last({3})", info.ucBufferNum, info.ucNumFPGABuffsRemaining, info.pagePrinted, info.uliPageNumber);
                        EventManager.FireEvent(m_id, new RasterBufferReadyForDataEvent(info));
                        break;
                    }

                case (int)MessageID.READY_TO_PRINT_EVENT:
                    {
                        Logger.AddLog(LogType.INFO, m_name, "Received READY_TO_PRINT from imager");
                        EventManager.FireEvent(m_id, new ReadyToPrintEvent());
                        break;
                    }

                case (int)MessageID.LOG_ENTRY_EVENT:
                    {
                        ImagerLogMessage logMessage = new ImagerLogMessage();
                        ReadObject(data, logMessage);
                        try
                        {
                            Logger.AddLog(LogType.DEBUG_INFO, m_name, "Imager log message: " + logMessage.logMessage);
                        }
                        catch (Exception)
                        {
                            // Something wrong with the Logger?  Don't want to crash here...
                        }

                        EventManager.FireEvent(m_id, new ImagerLogEvent(logMessage.logMessage));
                        break;
                    }

                case (int)MessageID.IO_STATES_EVENT:
                    {
                        IoStates info = new IoStates();
                        ReadObject(data, info);
                        Logger.AddLog(LogType.INFO, m_name, "Received IO_STATES from imager");
                        EventManager.FireEvent(m_id, new IoStatesEvent(info.numInputsReported, info.numOutputsReported, info.inputs, info.outputs));
                        break;
                    }

                case (int)MessageID.IMAGER_ERROR_EVENT:
                    {
                        var ie = new ImagerError();
                        ReadObject(data, ie);
                        Logger.AddLog(LogType.FATAL_ERROR, m_name, "Received IMAGER_ERROR : {0} - {1}", ie.ErrorCode, ie.ErrorData);
                        EventManager.FireEvent(m_id, new ImagerErrorEvent(ie));
                        break;
                    }

                case (int)MessageID.IMAGER_WARNING_EVENT:
                    {
                        var iw = new ImagerWarning();
                        ReadObject(data, iw);
                        Logger.AddLog(LogType.WARNING, m_name, "Received IMAGER_WARNING : {0}", iw.ToString());
                        if (iw.warningCode == 3)  // This means the imager doesn't support sub-frame printing (e.g. pre-6.03)
                        {
                            break;
                        }
                        EventManager.FireEvent(m_id, new ImagerWarningEvent(iw));
                        break;
                    }

                case (int)MessageID.INPUT_LEVEL_CHANGED_EVENT:
                    {
                        var inputLevelChanged = new InputLevelChanged();
                        ReadObject(data, inputLevelChanged);

                        // Example: four inputStates in which only entries 1 and 3 have
                        // inputChanged set raise two events, InputIndex 1 and 3, both carrying the
                        // message's encoderTicks.
                        for (int inputNumber = 0; inputNumber < inputLevelChanged.inputStates.Length; inputNumber++)
                        {
                            if (inputLevelChanged.inputStates[inputNumber].inputChanged)
                            {
                                bool state = inputLevelChanged.inputStates[inputNumber].inputstate != 0;
                                EventManager.FireEvent(m_id, new ImagerInputChangedEvent(inputNumber, state, inputLevelChanged.encoderTicks));
                            }
                        }
                        break;
                    }

                case (int)MessageID.QUERY_STATUS_RESPONSE:
                    {
                        ImagerStatus info = new ImagerStatus();
                        ReadObject(data, info);
                        // Merged into the long-lived m_status; the event then carries that object,
                        // not the freshly parsed one.
                        m_status.UpdateStatus(info);
                        EventManager.FireEvent(m_id, new ImagerStatusEvent(m_status));
                        break;
                    }

                case (int)MessageID.PRINT_JOBS_LIST_RETURN:
                    {
                        PrintJobsList info = new PrintJobsList();
                        ReadObject(data, info);
                        EventManager.FireEvent(m_id, new ImagerPrintJobsListEvent(info));
                        break;
                    }

                case (int)MessageID.PURGE_DONE:
                    {
                        Logger.AddLog(LogType.INFO, m_name, "Received PURGE_DONE");
                        // PurgeDone is raised as the event object itself, with no wrapper class.
                        EventManager.FireEvent(m_id, new PurgeDone());
                        break;
                    }

                case (int)MessageID.INK_LEVEL_ALERT:
                    {
                        Logger.AddLog(LogType.INFO, m_name, "Received INK_LEVEL_ALERT");
                        // Logged only; no event is raised.
                        break;
                    }

                case (int)MessageID.PEN_IDS:
                    {
                        Logger.AddLog(LogType.INFO, m_name, "Received PEN_IDS");
                        PenIdsResponse info = new PenIdsResponse();
                        ReadObject(data, info);
                        EventManager.FireEvent(m_id, new ImagerPenIdsEvent(info));
                        break;
                    }

                case (int)MessageID.READ_FPGA_REGISTER_RETURN:
                    {
                        ReadFpgaRegisterResponse info = new ReadFpgaRegisterResponse();
                        ReadObject(data, info);
                        Logger.AddLog(LogType.INFO, m_name, "Received READ_FPGA_REGISTER response from imager:  address=0x{0:x8}, data=0x{1:x8}", info.fpgaAddress, info.fpgaData);
                        EventManager.FireEvent(m_id, new ReadFpgaDataForHostEvent(info));
                        break;
                    }

                case (int)MessageID.EMBEDDED_DATABASE_FILE:
                    {
                        Logger.AddLog(LogType.INFO, m_name, "Received EMBEDDED_DATABASE_FILE");
                        // The sequence number and end flag from the port are given to the message
                        // before it parses the body.
                        RequestEmbeddedDatabaseResponse info = new RequestEmbeddedDatabaseResponse(partialMessageSequenceNumber, endPartialMessage);
                        ReadObject(data, info);
                        Logger.AddLog(LogType.INFO, m_name, "Received EMBEDDED_DATABASE_FILE, Seq: {0}, DataLength: {1}, endOfMessage: {2}", partialMessageSequenceNumber, info.data.Length, endPartialMessage.ToString());
                        // Each chunk is written to disk as it arrives; the event comes from
                        // SaveEmbeddedDataFile after the last chunk.
                        SaveEmbeddedDataFile(info.data, partialMessageSequenceNumber, endPartialMessage);
                        break;
                    }

                case (int)MessageID.PAGE_LOADED_NOTIFICATION_EVENT:
                    {
                        var message = new PageLoadedNotification();
                        ReadObject(data, message);
                        EventManager.FireEvent(m_id, new ImagerPageLoadedNotificationEvent(message.encoderCount, message.ucNumBuffersRemaining, message.uliPageNumber));
                        break;
                    }

                case (int)MessageID.RECORD_COUNT:
                    {
                        Logger.AddLog(LogType.INFO, m_name, "Received RECORD_COUNT");
                        RequestRecordCountResponse info = new RequestRecordCountResponse();
                        ReadObject(data, info);

                        EventManager.FireEvent(m_id, new ImagerRecordCountEvent(info.recordCount));
                        break;
                    }

                case (int)MessageID.READ_BULK_DATA_RETURN:
                    {
                        ReadBulkDataReturn info = new ReadBulkDataReturn();
                        ReadObject(data, info);

                        Logger.AddLog(LogType.INFO, m_name, "Received READ_BULK_DATA_RETURN response from imager:  address=0x{0:x8}, data count = {1}",
                                info.startAddress,
                                info.data.Length);
                        EventManager.FireEvent(m_id, new ReadBulkDataReturnEvent(info));
                        break;
                    }

                case (int)MessageID.IMAGE_PREVIEW_RESPONSE:
                    {
                        ImagePreviewData info = new ImagePreviewData();
                        ReadObject(data, info);

                        Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "Received IMAGE_PREVIEW_DATA response from imager: PageNumber {0}, Image {1}x{2} pixels.",
                                            info.PageNumber,
                                            info.M_Width_Pixels,
                                            info.M_Height_Pixels);
                        // The parsed ImagePreviewData is itself the event payload.
                        EventManager.FireEvent(m_id, info);
                        break;
                    }
                // IMAGE_DATA_RESPONSE shares the default branch, so it is logged as unknown and
                // raises nothing.
                case (int)MessageID.IMAGE_DATA_RESPONSE:
                default:
                    {
                        Logger.AddLog(LogType.INFO, m_name, "Received unknown message 0x{0:x}", commandId);
                        break;
                    }
            }
        }

        /// <summary>
        /// These three overloads only wrap their arguments in a Message and pass it to the overload
        /// that queues it.
        /// </summary>
        private void AddMessage(byte commandId)
        {
            AddMessage(new Message(commandId));
        }

        private void AddMessage(byte commandId, IBinaryReadWrite msg)
        {
            AddMessage(new Message(commandId, msg));
        }

        private void AddMessage(byte commandId, IBinaryReadWrite msg, byte[] dataBuffer)
        {
            AddMessage(new Message(commandId, msg, dataBuffer));
        }

        /// <summary>
        /// Every send method ends here except SendRequestStatus. A command judged unsupported by
        /// the firmware is logged and dropped, so the caller gets no error and no ACK wait takes
        /// place.
        /// </summary>
        private void AddMessage(Message msg)
        {
            if (!IsSupportedByFirmware(msg.CommandId))
            {
                Logger.AddLog(LogType.WARNING, m_name, "Imager {0}(Firmware protocol {1}) does not support command {2}", Name, VersionNumber, msg.CommandId);
                return;
            }
            lock (m_queue)
            {
                m_queue.Enqueue(msg);
            }
            // Before Connect or after Disconnect the semaphore is null: the message stays queued
            // without a release, and the next Connect clears the queue.
            if (m_messageSemaphore != null)
            {
                m_messageSemaphore.Release(1);
            }
        }

        // Messages that the UI should send to the engine.
        public void SendPenConfiguration(SetPenConfiguration penConfig)
        {
            AddMessage((byte)MessageID.SET_PEN_CONFIGURATION, penConfig);
        }

        /// <summary>
        /// The two stitch table senders build identical messages and differ only in command id;
        /// tableLength is sent as given, not taken from table.Length.
        /// </summary>
        public void SendLoadStitchTable(byte penId, uint tableLength, ushort[] table)
        {
            var message = new LoadStitchTable();
            var st = new StitchTable();
            st.penId = penId;
            st.tableLength = tableLength;
            st.table = table;
            message.stitchTable = st;
            AddMessage((byte)MessageID.LOAD_STITCH_TABLE, message);
        }

        public void SendLoadStitchTableZeroOffset(byte penId, uint tableLength, ushort[] table)
        {
            var message = new LoadStitchTable();
            var st = new StitchTable();
            st.penId = penId;
            st.tableLength = tableLength;
            st.table = table;
            message.stitchTable = st;
            AddMessage((byte)MessageID.LOAD_STITCH_TABLE_ZERO_OFFSET, message);
        }

        public void SendImagerConfigurationTips(ImagerConfigurationTips imagerConfigTips)
        {
            AddMessage((byte)MessageID.IMAGER_CONFIGURATION_TIPS, imagerConfigTips);
        }

        public void SendPowerUp()
        {
            AddMessage((byte)MessageID.POWER_UP_REQUEST);
        }

        public void SendClearAllImageBuffers()
        {
            AddMessage((byte)MessageID.CLEAR_ALL_IMAGE_BUFFERS);
        }

        // Note that this msg doesn't appear to do anything.  Or, at least, setting the
        // stopMethod has no affect on the stop action that I can observe.
        public void SendStopPrinting(byte stopMethod)
        {
            var stop = new StopPrinting();
            stop.stop_arg = stopMethod;
            AddMessage((byte)MessageID.STOP_PRINTING, stop);
        }

        public void SendPausePrinting()
        {
            AddMessage((byte)MessageID.PAUSE_PRINTING);
        }

        public void SendResumePrinting()
        {
            AddMessage((byte)MessageID.RESUME_PRINTING);
        }

        /// <summary>
        /// The XML job travels as the raw data buffer, with no message body.
        /// </summary>
        public void SendLoadXmlJob(byte[] jobData)
        {
            AddMessage((byte)MessageID.LOAD_XML_JOB, null, jobData);
        }

        public void SendBiDirectionalConfiguration(BiDirectionalConfiguration config)
        {
            AddMessage((byte)MessageID.BIDIRECTIONAL_CONFIGURATION, config);
        }

        public void SendEnablePrinting()
        {
            AddMessage((byte)MessageID.ENABLE_PRINTING);
        }

        public void SendGuiShutdown()
        {
            AddMessage((byte)MessageID.GUI_SHUTDOWN);
        }

        public void SendClearPrintingSystem()
        {
            AddMessage((byte)MessageID.CLEAR_PRINTING_SYSTEM);
        }

        public void SendSetRtc(uint utcTime)
        {
            var utc = new V4Communications.V4Messages.Utc();
            utc.utcTime = utcTime;
            AddMessage((byte)MessageID.SET_RTC, utc);
        }

        public void SendShiftPenOffset(byte penStallId, int penSensorOffsetShift)
        {
            var penOffset = new ShiftPenOffset();
            penOffset.penStallId = penStallId;
            penOffset.penSensorOffsetShift = penSensorOffsetShift;
            AddMessage((byte)MessageID.SHIFT_PEN_OFFSET, penOffset);
        }

        /// <summary>
        /// The three START_PRINT senders differ in which of fileName and jobRecord is set and in
        /// whether a raw data buffer follows: a file name, an empty name with bytes, or a job
        /// record.
        /// </summary>
        public void SendStartPrintWithFilename(string fileName)
        {
            var startPrint = new StartPrint();
            startPrint.fileName = fileName;
            startPrint.jobRecord = null;
            AddMessage((byte)MessageID.START_PRINT, startPrint);
        }

        public void SendStartPrintWithJobData(byte[] jobData)
        {
            var startPrint = new StartPrint();
            startPrint.fileName = "";
            startPrint.jobRecord = null;
            AddMessage((byte)MessageID.START_PRINT, startPrint, jobData);
        }

        public void SendStartPrintWithJobRecord(V4Messages.JobRecord jobRecord)
        {
            var startPrint = new StartPrint();
            startPrint.fileName = null;
            startPrint.jobRecord = jobRecord;
            AddMessage((byte)MessageID.START_PRINT, startPrint);
        }

        /// <summary>
        /// The two overloads cover the two job forms: a JobRecord as the message body, or raw bytes
        /// with no body.
        /// </summary>
        public void SendStorePrintJob(V4Messages.JobRecord jobRecord)
        {
            AddMessage((byte)MessageID.STORE_PRINT_JOB, jobRecord);
        }

        public void SendStorePrintJob(byte[] jobData)
        {
            AddMessage((byte)MessageID.STORE_PRINT_JOB, null, jobData);
        }

        public void SendStoreInternalRipFont(V4Messages.FontRecord fontRecord)
        {
            AddMessage((byte)MessageID.STORE_INTERNAL_RIP_FONT, fontRecord);
        }

        public void SendStoreInternalRipBitmap(V4Messages.BitmapRecord bitmapRecord)
        {
            AddMessage((byte)MessageID.STORE_INTERNAL_RIP_BITMAP, bitmapRecord);
        }

        public void SendDeletePrintJob(string fileName)
        {
            var message = new Filename();
            message.fileName = fileName;
            AddMessage((byte)MessageID.DELETE_PRINT_JOB, message);
        }

        public void SendDeleteInternalRipFont(string fileName)
        {
            var message = new Filename();
            message.fileName = fileName;
            AddMessage((byte)MessageID.DELETE_INTERNAL_RIP_FONT, message);
        }

        public void SendDeleteInternalRipBitmap(string fileName)
        {
            var message = new Filename();
            message.fileName = fileName;
            AddMessage((byte)MessageID.DELETE_INTERNAL_RIP_BITMAP, message);
        }

        public void SendSetDefaultPrintJob(string fileName)
        {
            var message = new Filename();
            message.fileName = fileName;
            AddMessage((byte)MessageID.SET_DEFAULT_PRINT_JOB, message);
        }

        public void SendSaveConfiguration(bool saveConfigData, bool saveRasterBuffers, bool autoRun)
        {
            var message = new SaveConfiguration();
            message.saveConfigData = saveConfigData;
            message.saveRasterBuffers = saveRasterBuffers;
            message.autoRun = autoRun;
            Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "Sending SAVE_CONFIGURATION");
            AddMessage((byte)MessageID.SAVE_CONFIGURATION, message);
        }

        /// <summary>
        /// uliByteCount is derived from recordData.Length, so a 512-byte record sends 512;
        /// recordData must not be null.
        /// </summary>
        public void SendPrintRecord(byte bufferNum, uint pageNumber, byte generatePulse1, byte generatePulse2, byte[] recordData)
        {
            var printRecord = new PrintRecord();
            printRecord.ucBufferNum = bufferNum;
            printRecord.uliPageNumber = pageNumber;
            printRecord.ucGeneratePulse_1 = generatePulse1;
            printRecord.ucGeneratePulse_2 = generatePulse2;
            printRecord.uliByteCount = (uint)recordData.Length;
            printRecord.recordBytes = recordData;
            AddMessage((byte)MessageID.PRINT_RECORD, printRecord);
        }

        /// <summary>
        /// Connect calls this with ErrorMessages for the network filter and None for stdio right
        /// after starting the queue thread.
        /// </summary>
        public void SendLoggingRequest(ImagerLogLevels ethernetFilter, ImagerLogLevels stdioFilter)
        {
            var info = new LoggingRequest();
            info.ethernetFilter = (uint)ethernetFilter;
            info.standardIoFilter = (uint)stdioFilter;
            AddMessage((byte)MessageID.LOGGING_REQUEST, info);
        }

        /// <summary>
        /// Reads the whole file into a buffer 14 bytes longer, starting at offset 14, so the first
        /// 14 bytes stay zero. For example, a 100-byte file gives a 114-byte buffer with the file's
        /// bytes at 14 through 113. The file is read at call time, and only the buffer is queued.
        /// </summary>
        public void SendJob(string fileName)
        {
            FileStream fileStream = File.Open(fileName, FileMode.Open, FileAccess.Read);
            Byte[] data = new byte[fileStream.Length + 14];
            BinaryReader reader = new BinaryReader(fileStream);
            reader.Read(data, 14, (int)fileStream.Length);
            reader.Close();
            fileStream.Close();
            AddMessage((byte)MessageID.START_PRINT, null, data);
        }

        /// <summary>
        /// The answer arrives as IO_STATES_EVENT and is raised as IoStatesEvent.
        /// </summary>
        public void SendIoStatesRequest()
        {
            AddMessage((byte)MessageID.IO_STATES_REQUEST);
        }

        // 0x8d
        public void SendRequestStatus()
        {
            // Goes straight out on m_statusPort, skipping the queue, the firmware check and the
            // ACK wait. m_statusPort is null before Connect, so a prior Connect is needed. The
            // reply comes back through ProcessMessage as QUERY_STATUS_RESPONSE.
            var msg = new Message((byte)MessageID.QUERY_STATUS_REQUEST);
            m_statusPort.Send(msg);
        }

        public void SendFpgaWriteCommand(uint address, uint data)
        {
            var message = new WriteFpgaRegister();
            message.fpgaAddress = address;
            message.fpgaData = data;
            Logger.AddLog(LogType.INFO, m_name, "Writing to imager:  address=0x{0:x8}, data=0x{1:x8}", message.fpgaAddress, message.fpgaData);
            AddMessage((byte)MessageID.WRITE_FPGA_REGISTER, message);
        }

        /// <summary>
        /// With a positive timeout, the message gets response info naming
        /// READ_FPGA_REGISTER_RETURN, so the queue thread waits for that reply after the ACK. With
        /// 0 or less it waits only for the ACK. Either way, the value reaches listeners as
        /// ReadFpgaDataForHostEvent.
        /// </summary>
        public void SendFpgaReadCommand(uint address, int timeout)
        {
            var message = new ReadFpgaRegister();
            message.fpgaAddress = address;
            Message msg = new Message((byte)MessageID.READ_FPGA_REGISTER, message);
            if (timeout > 0)
            {
                msg.SetResponseInfo((byte)MessageID.READ_FPGA_REGISTER_RETURN, timeout);
            }
            AddMessage(msg);
        }

        /// <summary>
        /// The reply PEN_IDS is raised as ImagerPenIdsEvent.
        /// </summary>
        public void SendGetPenIds()
        {
            AddMessage((byte)MessageID.GET_PEN_IDS);
        }

        private void ProcessResponse(Message msg, ResponseInfo response)
        {
            Logger.AddLog(LogType.INFO, m_name, "ProcessResponse:  message=0x{0:x8}", msg.CommandId);
        }

        /// <summary>
        /// The list arrives as PRINT_JOBS_LIST_RETURN and is raised as ImagerPrintJobsListEvent.
        /// </summary>
        public void SendListPrintJobs()
        {
            AddMessage((byte)MessageID.LIST_PRINT_JOBS);
        }


        /// <summary>
        /// Wired to all three ports and also called on an ACK timeout. It logs and raises
        /// DisconnectedEvent, and leaves the ports and the thread as they are.
        /// </summary>
        private void OnLostConnection()
        {
            Logger.AddLog(LogType.FATAL_ERROR, m_name, "Disconnect Detected!");
            EventManager.FireEvent(m_id, new DisconnectedEvent());
        }

        public void SendTestPurge()
        {
            AddMessage((byte)MessageID.TEST_PURGE);
        }

        public void SendStackLightControl(byte outputSelect, byte requestedState)
        {
            var message = new StackLightControl();
            message.outputSelect = outputSelect;
            message.requestedState = requestedState;
            AddMessage((byte)MessageID.STACK_LIGHT_CONTROL, message);
        }

        public void SendGenerateStitchingTable(StitchTableParams info)
        {
            AddMessage((byte)MessageID.GENERATE_STITCHING_TABLE, info);
        }

        /// <summary>
        /// Reuses the PrintRecord layout with the buffer, page and pulse fields zeroed; only the
        /// bytes and their count vary.
        /// </summary>
        public void SendInitializeStaticRecordData(byte[] recordBytes)
        {
            var message = new PrintRecord();
            message.ucBufferNum = 0;
            message.uliPageNumber = 0;
            message.ucGeneratePulse_1 = 0;
            message.ucGeneratePulse_2 = 0;
            message.uliByteCount = (uint)recordBytes.Length;
            message.recordBytes = recordBytes;
            AddMessage((byte)MessageID.INITIALIZE_STATIC_RECORD_DATA, message);
        }

        public void SendAlphaCodesTable(byte[] alphaCodeData)
        {
            AddMessage((byte)MessageID.ALPHA_CODES_TABLE, null, alphaCodeData);
        }

        public void SendCommunicationsConfiguration(PortConfiguration portCfg)
        {
            Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "Sending LOAD_COMMUNICATIONS_CONFIG");
            AddMessage((byte)MessageID.LOAD_COMMUNICATIONS_CONFIG, portCfg);
        }

        public void SendProgramFPGA(byte[] Data)
        {
            AddMessage((byte)MessageID.PROGRAM_FPGA, null, Data);
        }

        /// <summary>
        /// The ACK for this command is raised as ReceivedAckEvent, carrying the imager's response
        /// code.
        /// </summary>
        public void SendLoadEmbeddedDatabase(string databaseFile)
        {
            var message = new LoadEmbeddedDatabase();
            message.dataFile = databaseFile;
            AddMessage((byte)MessageID.LOAD_EMBEDDED_DATABASE, message);
        }

        /// <summary>
        /// The database comes back as EMBEDDED_DATABASE_FILE chunks, which SaveEmbeddedDataFile
        /// assembles into one file.
        /// </summary>
        public void SendRequestEmbeddedDatabase()
        {
            AddMessage((byte)MessageID.REQUEST_EMBEDDED_DATABASE);
        }

        public void SendClearEmbeddedDatabase()
        {
            AddMessage((byte)MessageID.CLEAR_EMBEDDED_DATABASE);
        }

        /// <summary>
        /// The count arrives later as RECORD_COUNT and is raised as ImagerRecordCountEvent.
        /// </summary>
        public void SendRequestRecordCount()
        {
            AddMessage((byte)MessageID.REQUEST_RECORD_COUNT);
        }

        /// <summary>
        /// A chunk with sequence number 1 creates or truncates the file, and all others append, so
        /// chunks must arrive in order starting at 1. The file sits in Temp under the user storage
        /// folder and is named from this imager's Id.
        /// </summary>
        public void SaveEmbeddedDataFile(byte[] data, int partialMessageSequenceNumber, bool endPartialMessage)
        {
            // The Temp folder is created if it is missing; CreateDirectory also makes any missing
            // parent folders.
            string dataFile = Utils.GetUserStorageFolder();
            dataFile = Path.Combine(dataFile, "Temp");
            if (!Directory.Exists(dataFile))
            {
                Directory.CreateDirectory(dataFile);
            }
            // The name depends only on Id, so successive transfers to the same Imager object reuse
            // one file.
            string fileName = String.Format("DataFile_{0}.ijdb", Id.ToString());
            dataFile = Path.Combine(dataFile, fileName);

            FileStream fileStream = null;
            BinaryWriter writer = null;
            // Stays 0 if opening or writing fails, and the event on the last chunk then reports 0.
            long writerLength = 0;
            try
            {
                // Example: sequence numbers 1, 2 and 3 give one create and two appends, and a
                // later transfer starting again at 1 overwrites the old file.
                if (partialMessageSequenceNumber == 1)
                {
                    fileStream = new FileStream(dataFile, FileMode.Create, FileAccess.Write);
                }
                else
                {
                    fileStream = new FileStream(dataFile, FileMode.Append, FileAccess.Write);
                }

                if (fileStream != null)
                {
                    writer = new BinaryWriter(fileStream);
                    writer.Write(data);
                    // BaseStream.Length is the whole file's size, not this chunk's: chunks of
                    // 1000, 1000 and 500 bytes end with 2500.
                    writerLength = writer.BaseStream.Length;
                }
            }
            catch (Exception e)
            {
                Logger.AddLog(LogType.FATAL_ERROR, m_name, "Error retrieving embedded database file {0}: {1}", dataFile, e.Message);
            }
            finally
            {
                if (writer != null)
                {
                    // Closing the BinaryWriter also closes the FileStream under it.
                    writer.Close();
                }
            }

            // The end flag, not the sequence number, decides the event, so a single chunk with
            // sequence 1 and the end flag both creates the file and raises the event.
            if (endPartialMessage)
            {
                EventManager.FireEvent(m_id, new ImagerEmbeddedDatabaseFileEvent(dataFile, writerLength));
            }
        }

        /// <summary>
        /// outputIndex fills both ucChannelNumber and ucOutputAssign, so each channel is assigned
        /// to the output with the same number.
        /// </summary>
        public void SendOutputControl(int outputIndex, byte delayMode, uint delayDuration, byte delayMultiplier, byte pulseMode,
                    uint pulseDuration, byte pulseMultiplier)
        {
            var outputControl = new PulseOutputConfigOld();
            outputControl.ucChannelNumber = (byte)outputIndex;
            outputControl.ucDelayMode = delayMode;
            outputControl.uliDelayDuration = delayDuration;
            outputControl.ucDelayMultiplier = delayMultiplier; 
            outputControl.ucPulseMode = pulseMode;
            outputControl.uliPulseDuration = pulseDuration;
            outputControl.ucPulseMultiplier = pulseMultiplier;
            outputControl.ucOutputAssign = (byte)outputIndex;
            AddMessage((byte)MessageID.PULSE_OUTPUT_CONFIG, outputControl);
        }

        /// <summary>
        /// outputNumber is one-based here and becomes a zero-based channel: output 1 is sent as
        /// channel 0.
        /// </summary>
        public void SendOutputChannel(int outputNumber, bool value)
        {
            var outputControl = new SetOutputChannel();
            outputControl.outputChannelNum = (byte)(outputNumber - 1);
            outputControl.outputValue = (byte)(value ? 1: 0);
            AddMessage((byte)MessageID.SET_OUTPUT_CHANNEL, outputControl);
        }

        public void SendTriggerPulseGenerator(int outputNumber)
        {
            var triggerPulseGeneratorMessage = new TriggerPulseGenerator();
            // The same one-based to zero-based shift as SendOutputChannel: output 3 is sent as
            // channel 2.
            triggerPulseGeneratorMessage.outputChannelNum = (byte)(outputNumber - 1);
            AddMessage((byte)MessageID.TRIGGER_PULSE_GENERATOR, triggerPulseGeneratorMessage);
        }

        /// <summary>
        /// inputIndex is sent as given, unlike the output senders, and changeType is cast to its
        /// byte value.
        /// </summary>
        public void SendInputControl(int inputIndex, InputChangeNotificationType changeType)
        {
            var inputControl = new InputControl();
            inputControl.inputIndex = (byte)inputIndex;
            inputControl.changeDirection = (byte)changeType; 
            AddMessage((byte)MessageID.INPUT_CONTROL, inputControl);
        }

        public void SendLoadInkManagementTables(LoadInkManagementTables command)
        {
            Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "Sending LOAD_INK_MANAGEMENT_TABLES");
            AddMessage((byte)MessageID.LOAD_INK_MANAGEMENT_TABLES, command);
        }

        /// <summary>
        /// The queue thread allows 30000 ms for this command's ACK instead of the usual 15000.
        /// </summary>
        public void SendReadBulkCommand(uint startAddress, uint readLength, bool incrementAddress)
        {
            Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "Sending READ_BULD_DATA");
            var message = new ReadBulkData();
            message.startAddress = startAddress;
            message.readLength = readLength;
            message.incrementAddress = (byte)(incrementAddress ? 1 : 0);
            AddMessage((byte)MessageID.READ_BULK_DATA, message);
        }

        public void SendLoadInkDatabase(string databaseContents)
        {
            var command = new LoadInkDatabase() {
                                    schemaRevision = 0,
                                    contents = databaseContents
                                };

            Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "Sending LOAD_INK_DATABASE");
            AddMessage((byte)MessageID.LOAD_INK_DATABASE, command);
        }

        /// <summary>
        /// Reports the flag the queue thread sets on entry and clears in finally, so OFF after a
        /// connect means the thread has ended.
        /// </summary>
        public string DebugStatus()
        {
            return string.Format("Message queue thread is {0}",
                                              m_messageQueueThreadRunning ? "ON" : "OFF");
        }

        /// <summary>
        /// Builds the same message as SendImagePreview(true).
        /// </summary>
        public void SendImagePreview()
        {
            var message = new ImagePreview();
            message.Next_Buffer = 1;
            message.SendOnStaticChanges = 1;
            message.BufferFormat = 0;
            message.ImagerPolarity = 0;
            message.FormatData = 0;
            Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "Sending IMAGE_PREVIEW");
            AddMessage((byte)MessageID.IMAGE_PREVIEW, message);
        }

        /// <summary>
        /// enable false asks the imager to stop sending previews.
        /// </summary>
        public void SendImagePreview(bool enable)
        {
            var message = new ImagePreview();
            message.Next_Buffer = (byte)(enable ? 1 : 0);
            message.SendOnStaticChanges = (byte)(enable ? 1 : 0);
            message.BufferFormat = 0;
            message.ImagerPolarity = 0;
            message.FormatData = 0;
            Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "Sending IMAGE_PREVIEW");
            AddMessage((byte)MessageID.IMAGE_PREVIEW, message);
        }

        /// <summary>
        /// The thresholds are strict: 9000001 gives V7Hardware, 9000000 gives V5Hardware, 5000000
        /// gives V4Hardware, and 2000000 or below, including 0 before a POWER_UP_MSG, gives
        /// Unknown.
        /// </summary>
        static public JetEngineHardwareType GetHardwareType(uint firmwareVersion)
        {
            JetEngineHardwareType jetHardwareType = JetEngineHardwareType.Unknown;
            if (firmwareVersion > 9000000)
            {
                jetHardwareType = JetEngineHardwareType.V7Hardware;
            }
            else if (firmwareVersion > 5000000)
            {
                jetHardwareType = JetEngineHardwareType.V5Hardware;
            }
            else if (firmwareVersion > 2000000)
            {
                // V4 Code
                jetHardwareType = JetEngineHardwareType.V4Hardware;
            }
            return jetHardwareType;
        }
        
        /// <summary>
        /// Only IMAGE_PREVIEW is ever refused: on V4 hardware, or when the version is valid with
        /// Minor 17. Every other command passes.
        /// </summary>
        private bool IsSupportedByFirmware(int commandID)
        {
            // Rebuilt from VersionNumber on each call, so a new POWER_UP_MSG changes the result
            // for later commands.
            FW_Version imagerBinVersion = new FW_Version(VersionNumber);
            if (commandID == (int)MessageID.IMAGE_PREVIEW)
            {
                if ((GetHardwareType(VersionNumber) == JetEngineHardwareType.V4Hardware) ||
                    (imagerBinVersion.Valid && (imagerBinVersion.Minor == 17))
                    )
                {
                    return false;
                }
            }
            return true;
        }

        public void SendSetPenInkLevel(byte penID, long count)
        {
            var message = new SetPenInkLevel();
            message.PenID = penID;
            // The long is split into 32-bit halves: 0x100000005 gives Lcount 5 and Ucount 1.
            message.Lcount = (uint)(count & 0xFFFFFFFF);
            message.Ucount = (uint)(count >> 32);
            Logger.AddLog(LogType.VERBOSE_LOG_MESSAGE, m_name, "Sending SET_PEN_INK_LEVEL");
            AddMessage((byte)MessageID.SET_PEN_INK_LEVEL, message);
        }
    }
}
