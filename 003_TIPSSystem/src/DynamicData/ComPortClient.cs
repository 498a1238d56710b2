using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using Tsg.Messaging;
using Tsg.Threading;
using Tsg.Utilities;

namespace TIPSSystem.DynamicData
{
    public class ComPortClient : IDDProxy 
    {
        /// <summary>
        /// Upper bound for one received frame; OnDataAvailable discards a partial frame once it
        /// fills 51,200 bytes.
        /// </summary>
        private const int MAX_BUFFER_SIZE = 1024 * 50; // 50 KB

        private Queue<byte> m_receivedData = new Queue<byte>(); 
        /// <summary>
        /// OnReceivedMessage sets this on a command acknowledgement, and the writer thread waits on
        /// it after sending an IToDirector command. Being auto-reset, one signal releases one wait.
        /// A signal that arrives with no waiter stays set until the next wait.
        /// </summary>
        private AutoResetEvent m_receivedAckEvent;
        /// <summary>
        /// Same pattern as the command-ack event, but for data acknowledgements to
        /// PrintDynamicData.
        /// </summary>
        private AutoResetEvent m_receivedDAckEvent;
        /// <summary>
        /// Manual-reset, so once Disconnect sets it the writer thread sees it on every wait until
        /// it leaves its loop.
        /// </summary>
        private ManualResetEvent m_killThreadEvent;
        private AutoResetEvent m_receivedResponseEvent;
        private Thread m_writerThread;
        private ddMessageResponse m_messageResponse;
        /// <summary>
        /// Counts commands in m_messageQueue: SendMessage releases once per enqueue and the writer
        /// takes one per wake-up.
        /// </summary>
        private Semaphore m_messageSemaphore;
        private Queue<IddCommand> m_messageQueue;

        /// <summary>
        /// Framing state carried across OnDataAvailable calls: true until a 0x02 byte has been seen
        /// in the current frame, while m_readBufferPos is the next free slot in m_readBuffer.
        /// </summary>
        bool m_readingHeader;
        byte[] m_readBuffer;
        int m_readBufferPos;


        public event EventHandler<EventArgs> SentMessage;

        /// <summary>
        /// Gets the serial port for this connection
        /// </summary>
        public SerialPort Port { get; private set; }

        /// <summary>
        /// Gets the line index
        /// </summary>
        public int LineIndex { get; private set; }

        /// <summary>
        /// Initializes a new instance of the ComPortClient class
        /// </summary>
        /// <param name="config"></param>
        public ComPortClient(int lineIndex, ComPortConfig config)
        {
            // Taken as given; ComPortManager passes the line number minus one.
            LineIndex = lineIndex;
            m_receivedAckEvent = new AutoResetEvent(false);
            m_receivedDAckEvent = new AutoResetEvent(false);
            m_killThreadEvent = new ManualResetEvent(false);
            m_receivedResponseEvent = new AutoResetEvent(false);
            m_messageResponse = new ddMessageResponse();
            m_messageSemaphore = new Semaphore(0, int.MaxValue);
            m_messageQueue = new Queue<IddCommand>();

            m_readBuffer = new byte[MAX_BUFFER_SIZE];
            ResetState();

            // A port that fails to open is only logged, and the object is still built and the
            // writer thread still starts. Port stays null if the SerialPort was never created, or
            // closed if Open threw. The connection event fires only after a successful open.
            try
            {
                SerialPortFixer.Execute(config.PortName);
                Port = new SerialPort(config.PortName, config.BaudRate, config.Parity, config.DataBits, config.StopBits);
                Port.DataReceived += Port_DataReceived;
                Port.Open();
                if (Port.IsOpen)
                {
                    Logger.AddLog(LogType.Debug, "ComPortClient", "Serial port {0} is open. BaudRate={1}, Parity={2}, DataBits={3}, StopBits={4}",
                        Port.PortName, config.BaudRate, config.Parity, config.DataBits, config.StopBits);
                    EventManager.FireEvent(Guid.Empty, new ComPortClientConnectionEvent(this, true));
                }
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Error, "ComPortClient", "Serial port {0}: {1}", config.PortName, ex.Message);
            }

            // Background, so it does not keep the process alive; AboveNormal priority favours
            // queued writes over ordinary work.
            m_writerThread = new Thread(WriterThread);
            m_writerThread.Name = "ComPortClient.WriterThred";
            m_writerThread.IsBackground = true;
            m_writerThread.Priority = ThreadPriority.AboveNormal;
            m_writerThread.Start();
        }

        /// <summary>
        /// Resets inner-state variables
        /// </summary>
        private void ResetState()
        {
            // Returns the framer to header mode at position 0; old bytes in m_readBuffer are
            // simply overwritten by the next frame.
            m_readingHeader = true;
            m_readBufferPos = 0;
        }

        /// <summary>
        /// Closes connection
        /// </summary>
        public void Disconnect()
        {
            // Closing the port first makes the writer drop any command it dequeues from now on,
            // since it only sends while the port is open.
            if ((Port != null) && (Port.IsOpen == true))
            {
                Port.Close();
            }

            // Wake up the writer thread and kill it.
            if (m_killThreadEvent != null)
            {
                m_killThreadEvent.Set();
            }
            // Gives the writer thread a short window to see the kill event and leave its loop
            // before Abort is used.
            Thread.Sleep(150);
            if (m_writerThread != null)
            {
                try
                {
                    m_writerThread.Abort();
                }
                catch (ThreadAbortException)
                {
                }
                m_writerThread = null;
            }

            // Clean up...
            if (m_killThreadEvent != null)
            {
                m_killThreadEvent.Close();
                m_killThreadEvent = null;
            }
            if (m_receivedResponseEvent != null)
            {
                m_receivedResponseEvent.Close();
                m_receivedResponseEvent = null;
            }
            // After this the queue and semaphore are null, and SendMessage relies on both.
            if (m_messageQueue != null)
            {
                lock (m_messageQueue)
                {
                    m_messageQueue.Clear();
                    m_messageQueue = null;
                }
            }
            if (m_messageSemaphore != null)
            {
                m_messageSemaphore.Close();
                m_messageSemaphore = null;
            }
        }

        /// <summary>
        /// Determins if device connection is complete and valid
        /// </summary>
        public bool IsConnected()
        {
            return ((Port != null) && (Port.IsOpen == true));
        }

        /// <summary>
        /// (Re)connects to device
        /// </summary>
        public bool Connect()
        {
            // A null Port left by the constructor also lands in the catch, so Connect returns
            // false rather than throwing.
            try
            {
                Port.Open();
                return IsConnected();
            }
            catch(Exception e)
            {
                Logger.AddLog(e, "SerialDD", "Cannot open COM port {0}", (Port != null) ? Port.PortName : "Unknown");
                return false;
            }
        }


        /// <summary>
        /// Entry point for writer thread. This thread sends messages through the
        /// serial port.
        /// </summary>
        private void WriterThread()
        {
            // Slot 0 is the kill event and slot 1 the semaphore, matching the case labels below.
            WaitHandle[] waitHandles = new WaitHandle[2];
            bool exitLoop = false;
            waitHandles[0] = m_killThreadEvent;
            waitHandles[1] = m_messageSemaphore;
            while (exitLoop == false)
            {
                // Block until stuff is ready
                int i = ThreadUtil.WaitAny(waitHandles, 5000, false);
                // A result of -1 is ignored and the loop waits again.
                if (i != -1)
                {
                    switch (i)
                    {
                        // We have been signaled to quit
                        case 0:
                            exitLoop = true;
                            break;

                        // New message to send
                        case 1:
                            // One message is taken for each count, so the two stay in step; while
                            // the port is closed it is dropped unsent.
                            IddCommand msg = null;
                            lock (m_messageQueue)
                            {
                                if (m_messageQueue.Count > 0)
                                    msg = m_messageQueue.Dequeue();
                            }
                            if ((Port != null) && (Port.IsOpen == true))
                            {
                                if (null != msg)
                                {
                                    try
                                    {
                                        // Send has already reported the disconnect when it returns
                                        // false, so only a successful write leads to an
                                        // acknowledgement wait.
                                        if (Send(msg) == true)
                                        {
                                            // PrintDynamicData expects a data acknowledgement and
                                            // other IToDirector commands a command
                                            // acknowledgement, each within 10 seconds; any other
                                            // command is sent without waiting. A timeout reports a
                                            // disconnect, but the loop keeps running and takes the
                                            // next command.
                                            if (msg.MessageID == (byte)ddCommand.PrintDynamicData)
                                            {

                                                if (m_receivedDAckEvent.WaitOne(10000, false) == false)
                                                {
                                                    // Timed out waiting for a reply, so disconnect.
                                                    Logger.AddLog(LogType.Info, "ddSocketClient", "Timed out waiting for an DataACK to message 0x{0:x}", msg.MessageID);
                                                    OnDisconnected();
                                                }
                                            }
                                            else if ((msg is IToDirector) && (m_receivedAckEvent.WaitOne(10000, false) == false))
                                            {
                                                // Timed out waiting for a reply, so disconnect.
                                                Logger.AddLog(LogType.Info, "ddSocketClient", "Timed out waiting for an ACK to message 0x{0:x}", msg.MessageID);
                                                OnDisconnected();
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Sending failed, so disconnect.
                                        Logger.AddLog(LogType.Info, "ddSocketClient", "Lost socket connection due to exception");
                                        // Catches, for example, an exception from BuildMessage,
                                        // which Send calls outside its own try block.
                                        OnDisconnected();
                                    }
                                }
                            }
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Sends a message.
        /// </summary>
        private bool Send(IddCommand msg)
        {
            // BuildMessage runs outside the try, so its exceptions reach the caller instead of
            // becoming a false result.
            byte[] bytesSend = msg.BuildMessage();
            bool success = true;

            try
            {
                // Called from the writer thread and also from the DataReceived path for
                // acknowledgements and error replies, so writes come from either thread.
                Port.Write(bytesSend, 0, bytesSend.Length);
                // The outgoing command is published as a ddEvent, the same event type used for
                // received commands.
                EventManager.FireEvent(Guid.Empty, new ddEvent(msg, this));
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Info, "ComPortClient", "Send Exception ({0})!", ex.Message);
                success = false;
            }

            if (success == false)
            {
                Logger.AddLog(LogType.Info, "ComPortClient (Send)", "Lost connection!");
                OnDisconnected();
            }

            return success;
        }


        /// <summary>
        /// Adds a message to the message queue
        /// </summary>
        public void SendMessage(IddCommand msg)
        {
            // The writer thread dequeues from this queue, so both sides lock on the queue object
            // itself.
            lock (m_messageQueue)
            {
                m_messageQueue.Enqueue(msg);
            }

            // Increase semaphore so that writer thread knows we have a new message
            m_messageSemaphore.Release();
        }


        /// <summary>
        /// Only logs and raises a ComPortClientConnectionEvent with false. The port and writer
        /// thread are left as they are, so the writer loop keeps running after a timeout.
        /// </summary>
        internal void OnDisconnected()
        {
            Logger.AddLog(LogType.Error, "ComPortClient (OnDisconnected)", "Lost connection!");
            EventManager.FireEvent(Guid.Empty, new ComPortClientConnectionEvent(this, false));
        }


        #region Receiving portion
        /// <summary>
        /// Event handler for when data is received
        /// </summary>
        void Port_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            // Runs on the thread SerialPort uses for its DataReceived event, not on the writer
            // thread.
            SerialPort sp = sender as SerialPort;
            byte[] data;

            try
            {
                // Read data from COM port
                data = new byte[sp.BytesToRead];
                // Reads exactly the bytes reported as available. A frame may span several events,
                // and the framing fields carry it across them.
                sp.Read(data, 0, data.Length);

                OnDataAvailable(sp.PortName, data);
            }
            catch (ddUnknownCommandException unknownException)
            {
                // Send a request for retransmission
                ImagerError returnMsg = new ImagerError((uint)DD_Errors.ILLEGAL_COMMAND, unknownException);
                // The error reply is written directly with Send, bypassing the queue and the
                // acknowledgement waits. Other ddException types are swallowed, and any other
                // exception is not caught here.
                Send(returnMsg);
            }
            catch (ddException)
            {
            }
        }


        /// <summary>
        /// Splits the byte stream into frames. In header mode every byte is stored; 0x02 switches
        /// to body mode, and byte 12 ends a frame at once. In body mode 0x03 or 12 ends the frame.
        /// A finished frame holds everything stored since the last reset, so for input 0x41 0x02
        /// 0x10 0x03 the parser receives all four bytes, the leading 0x41 included.
        /// </summary>
        private void OnDataAvailable(string portName, byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                bool message = false;

                // Checked before storing, so with a full buffer the current byte becomes the first
                // byte of a fresh header.
                if (m_readBufferPos >= m_readBuffer.Length)
                {
                    // Frame does not fit in the receive buffer; drop it and start over
                    Logger.AddLog(LogType.Info, "ComPortClient", "Serial port {0}: frame exceeds receive buffer, discarding {1} bytes", portName, m_readBufferPos);
                    ResetState();
                }

                if (m_readingHeader == true)
                {
                    m_readBuffer[m_readBufferPos++] = data[i];
                    if (data[i] == 0x02)
                    {
                        m_readingHeader = false;
                    }
                    else if (data[i] == 12)
                    {
                        // DC2 message
                        message = true;
                    }
                }
                else
                {
                    m_readBuffer[m_readBufferPos++] = data[i];
                    if ((data[i] == 0x03) || (data[i] == 12))
                    {
                        message = true;
                    }
                }

                if (message == true)
                {
                    // The frame is copied out so m_readBuffer can be reused at once for the next
                    // frame.
                    byte[] tempBuff = new byte[m_readBufferPos];
                    Array.Copy(m_readBuffer, 0, tempBuff, 0, m_readBufferPos);
                    IddCommand command = null;

                    // Ready for the next frame, also when this one fails to parse.
                    m_readingHeader = true;
                    m_readBufferPos = 0;

                    // An exception from parsing or from OnReceivedMessage leaves this loop, so
                    // later bytes of the same chunk are not framed; Port_DataReceived handles it.
                    ddCommandFactory.ReadBytes(tempBuff, out command);

                    command.Source = portName;
                    OnReceivedMessage(command);
                }
            }
        }

        /// <summary>
        /// Reads byte array from client
        /// </summary>
        private byte[] ProcessData()
        {
            if ((m_receivedData.Contains(0x02) && m_receivedData.Contains(0x03)) || m_receivedData.Contains(12))
            {
                // We have an entire message
                byte[] receivedData = m_receivedData.ToArray();
                m_receivedData.Clear();
                return receivedData;
            }

            // No messages
            return (null);
        }

        
        /// <summary>
        /// Acknowledgements wake the waiting writer thread. PrintDynamicData is answered with a
        /// DataAcknowledge, and other IToDirector commands get a CommandAcknowledge carrying their
        /// MessageID, both written immediately. Every command, acknowledgements included, is then
        /// published as a ddEvent.
        /// </summary>
        internal void OnReceivedMessage(IddCommand command)
        {
            if (command.MessageID == (byte)ddCommand.Command_Acknowledge)
            {
                m_receivedAckEvent.Set();
            }
            else if (command.MessageID == (byte)ddCommand.Data_Acknowledge)
            {
                m_receivedDAckEvent.Set();
            }
            else if (command.MessageID == (byte)ddCommand.PrintDynamicData)
            {
                DataAcknowledge ack = new DataAcknowledge();
                Send(ack);

            }
            else if (command is IToDirector)
            {
                CommandAcknowledge ack = new CommandAcknowledge(command.MessageID);
                Send(ack);
            }

            // Fire the actual event that someone may be interested in.
            EventManager.FireEvent(Guid.Empty, new ddEvent(command, this));

            // See if we are looking for this response from the serial device
            if ((command.MessageID != (byte)ddCommand.KeepAlive)
             && (m_messageResponse.Waiting == true)
             && (command.MessageID == m_messageResponse.ResponseMessageID))
            {
                // KeepAlive never counts as a response. The command is stored before the event is
                // set, so a woken waiter finds ResponseData filled in.
                m_messageResponse.ResponseData = command;
                m_receivedResponseEvent.Set();
            }
        }
        #endregion
    }
}
