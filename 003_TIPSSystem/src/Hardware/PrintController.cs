/*
 * Drives one Imager connection on behalf of a PrintControllerConfig device. Startup subscribes the
 * handlers to Imager and system events through EventManager, starts a background connect thread
 * and signals its first connection attempt; Shutdown reverses all of that. Each imager status is
 * mapped onto a ControllerState and compared with the previous snapshot to raise or clear error,
 * warning, pen and bulk-ink events. The first status after a connection triggers IO, clock and
 * pen-ID initialization. Before each job the pen, stitching, encoder, sensor, IO-event and
 * bi-directional settings are rebuilt from configuration and sent. Pen-ID, record-count and
 * embedded-database requests block the caller on the shared m_imagerEvent, which the matching
 * reply handlers set once they have stored the reply.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

using Tsg.Messaging;
using Tsg.Utilities;
using Tsg.Threading;
using Tsg.XmlCommunication;

using TIPSSystem.Configuration;
using TIPSSystem.Jobs;
using TIPSSystem.Properties;
using TIPSSystem.Utilities;

using V4Communications;
using V4Communications.V4Messages;
using TIPSSystem.OEM.DXM;
using V4Communications.ImagerMessages;

using System.Net;
using TSGCompact.UI.CE;

namespace TIPSSystem.Hardware
{
    /// <summary>
    /// Controls communication and configuration of an Imager.
    /// </summary>
    /// <remarks>Thread Safety Requirements:
    /// It is to coordinate the operation of up to four pens.
    /// Therefore, the class must make sure that the four pens are always in
    /// the correct state.  However, due to multi-threading issues, the state
    /// may change in between any two statements.  This means that any method
    /// changing the internal status of the objects should lock the object, 
    /// check the current state, and then processing the request if valid state.</remarks>
    public class PrintController
    {
        /// <summary>
        /// Length of m_inputValues. OnImagerIOSates caches at most this many inputs from the first
        /// IO-states reply, and OnImagerInputChanged leaves the cache alone for any InputIndex at
        /// or beyond it.
        /// </summary>
        private const int NUM_IMAGER_INPUTS = 7;
        private const int NUM_IMAGER_OUTPUTS = 2;

        /// <summary>
        /// First argument of every SendLoggingRequest call here. This level is chosen when the
        /// configuration's EnableCommandLogging is set, and the 64-byte one below otherwise; both
        /// are always paired with LOG_OFF_ALL as the second argument.
        /// </summary>
        private const ImagerLogLevels COMMAND_LOGGING_64KBYTES = (ImagerLogLevels)0x8001;
        private const ImagerLogLevels COMMAND_LOGGING_64BYTES = (ImagerLogLevels)0x8000;
        private const ImagerLogLevels LOG_OFF_ALL = ImagerLogLevels.None;
        /// <summary>
        /// Message ID that OnImagerReceivedAck compares against. Acknowledgements for any other
        /// message are only logged and change no state.
        /// </summary>
        private const int LOAD_EMBEDDED_DATABASE_MESSAGE_ID = (int)MessageID.LOAD_EMBEDDED_DATABASE;

        #region Members

        /// <summary>
        /// Set once in the constructor by casting the Device argument, so a Device of any other
        /// type makes the constructor throw InvalidCastException. This class also changes PenIds,
        /// PenConfigs and IOConfig inside it at run time.
        /// </summary>
        private PrintControllerConfig m_configuration;
        /// <summary>
        /// Created with a back-reference to this controller. It is started in Startup and stopped
        /// in Shutdown, and it is fed page and bulk-ink data by the status and raster-buffer
        /// handlers.
        /// </summary>
        private PrintMonitor m_printMonitor;
        private Imager m_imager;
        /// <summary>
        /// Controller-side view of the imager state. OnImagerStatus replaces the whole object when
        /// the mapped status changes. Requests, the disconnect handler, the connect thread and the
        /// firmware path overwrite only its State field.
        /// </summary>
        private Status m_currentStatus;
        /// <summary>
        /// Snapshot of the last imager status, used by CheckforErrorsAndWarnings to detect edges.
        /// OnImagerStatus copies each new status into it after all checks have run.
        /// </summary>
        private ImagerStatus m_previousImagerStatus;
        /// <summary>
        /// Filled by OnImagerPowerUp and read through FirmwareVersion, ProtocolRevision and the
        /// ink-database properties. UpdateFirmwareIfRequired replaces it with a fresh instance when
        /// an update starts.
        /// </summary>
        private PowerUpMsg m_powerUpMsg;
        /// <summary>
        /// Auto-reset signal telling ConnectThread to attempt a connection. It is set once by
        /// Startup, again on disconnect, after a firmware update finishes, and when a firmware
        /// image has no data.
        /// </summary>
        private AutoResetEvent m_connectEvent;
        /// <summary>
        /// Slot 0 of the connect thread's wait array. Being manual-reset, it stays signalled after
        /// Shutdown sets it, so the thread sees termination on its next wait.
        /// </summary>
        private ManualResetEvent m_killThreadEvent;
        /// <summary>
        /// Shared reply signal for the blocking request helpers. Each helper resets it and clears
        /// m_imagerEventData before sending; the pen-ID, record-count and embedded-database
        /// handlers set it. It is null until Startup and again after Shutdown.
        /// </summary>
        private ManualResetEvent m_imagerEvent;
        private Thread m_connectThread;
        /// <summary>
        /// True while ConnectThread is inside its loop; only DebugStatus reports it.
        /// </summary>
        private bool m_connectThreadRunning;
        /// <summary>
        /// Reply object stored by the record-count and embedded-database handlers before they set
        /// m_imagerEvent. Waiters check its type because several different replies set the same
        /// event.
        /// </summary>
        private object m_imagerEventData;
        /// <summary>
        /// Loader for a firmware update in progress. It is subscribed to its completion event when
        /// created, and a later UpdateFirmwareIfRequired call disposes it once the state is no
        /// longer UpdatingFW.
        /// </summary>
        private V4FirmwareLoader m_firmwareLoader;
        /// <summary>
        /// Set only by OnImagerReadyToPrint. Job start, stop, abort, disconnect and
        /// SendEnablePrinting clear it, so ReadyToPrint is true only between a ready message and
        /// the next of those.
        /// </summary>
        private bool m_readyToPrint;
        /// <summary>
        /// Set only by a zero-response ack to the embedded-database load. It is cleared before each
        /// load request, by SendEnablePrinting and by Startup.
        /// </summary>
        private bool m_databaseLoadAckReceived;
        /// <summary>
        /// Horizontal print resolution, used for stitching tables and to scale first-image pixels
        /// against a 300 baseline. PrintingStopped restores 300.
        /// </summary>
        private int m_printResolution;
        /// <summary>
        /// True after construction and after each new connection, so the first IO-states reply only
        /// seeds m_inputValues and publishes no event.
        /// </summary>
        private bool m_firstIoStates;
        /// <summary>
        /// Last known level of each imager input, indexed from 0. The first IO-states reply seeds
        /// it and input-change events update it.
        /// </summary>
        private bool[] m_inputValues;

        /// <summary>
        /// Set at the end of Startup and cleared at the end of Shutdown.
        /// </summary>
        private bool m_running;
        private bool m_outputChannelIsDisabledByPausingJob;
        #endregion Members

        #region Properties
        public string ImagerName
        {
            get { return m_imager.Name; }
        }

        public PrintControllerConfig Configuration
        {
            get { return m_configuration; }
        }

        public PrintMonitor PrintMonitor
        {
            get { return m_printMonitor; }
        }

        /// <summary>
        /// The setter replaces the Status object outright. OnImagerStatus may later replace it
        /// again with a freshly mapped one.
        /// </summary>
        public Status CurrentStatus
        {
            get { return m_currentStatus; }
            set { m_currentStatus = value; }
        }

        /// <summary>
        /// Reads the Imager's live status, not the m_previousImagerStatus snapshot.
        /// </summary>
        public ImagerStatus ImagerStatus
        {
            get { return m_imager.Status; }
        }

        /// <summary>
        /// Comes from the last power-up message. UpdateFirmwareIfRequired treats 0 as not yet known
        /// and skips updating.
        /// </summary>
        public uint FirmwareVersion
        {
            get { return m_powerUpMsg.FirmwareRevision; }
        }

        public string ProtocolRevision
        {
            get { return m_powerUpMsg.ProtocolRevision; }
        }

        public string InternalInkDB
        {
            get { return m_powerUpMsg.InternalInkDB; }
        }

        public string ExternalInkDB
        {
            get { return m_powerUpMsg.ExternalInkDB; }
        }

        /// <summary>
        /// Returns true if printer is online and ready to print.
        /// </summary>
        public bool ReadyToPrint
        {
            // Combines the link state with the ready flag, so it reads false whenever the Imager
            // is offline, whatever the flag holds.
            get { return (m_imager.Online && m_readyToPrint); }
        }

        public bool DatabaseLoadAckReceived
        {
            // Like ReadyToPrint, this reads false whenever the Imager is offline, even if the ack
            // flag is still set.
            get { return (m_imager.Online && m_databaseLoadAckReceived); }
        }

        public int PrintResolution
        {
            // Write-only. The value takes effect at the next stitching-table generation, which
            // happens inside SendHardwareConfiguration.
            set { m_printResolution = value; }
        }

        public bool OutputChannelIsDisabledByPausingJob
        {
            get { return m_outputChannelIsDisabledByPausingJob; }
            set { m_outputChannelIsDisabledByPausingJob = value; }
        }
        #endregion Properties

        #region Constructors

        /// <summary>
        /// Only builds objects. No connection, thread or subscription exists until Startup runs, so
        /// request methods that use m_imagerEvent or m_connectEvent need Startup first.
        /// </summary>
        public PrintController(Device configuration)
        {
            m_configuration = (PrintControllerConfig)configuration;
            m_printMonitor = new PrintMonitor(this);
            m_imager = new Imager(m_configuration.ShortNameWithLine, m_configuration.Number);
            // The Imager's keep-alive period follows the configured status polling period.
            // RetrieveEmbeddedDatabase switches keep-alive messages off while it waits.
            m_imager.KeepAlivePeriod = m_configuration.StatusPollingPeriod;
            m_currentStatus = new Status();
            m_previousImagerStatus = new ImagerStatus();
            m_powerUpMsg = new PowerUpMsg();
            m_connectEvent = null;
            m_killThreadEvent = null;
            m_imagerEvent = null;
            m_connectThread = null;
            m_firmwareLoader = null;
            m_readyToPrint = false;
            m_databaseLoadAckReceived = false;
            // 300 is the baseline against which first-image pixels are scaled, so this default
            // gives a scale factor of 1.0.
            m_printResolution = 300;
            m_firstIoStates = true;
            m_inputValues = new bool[NUM_IMAGER_INPUTS];
        }

        #endregion Constructors

        /// <summary>
        /// Null-safe check of the Imager link. Unlike ReadyToPrint, it ignores the ready flag.
        /// </summary>
        public bool IsOnline()
        {
            bool onlinePC = false;
            if (m_imager != null && m_imager.Online)
                onlinePC = true;
            return onlinePC;
        }

        #region Startup and Shutdown
        internal void Startup()
        {
            // Registers this controller under its configuration Guid, then subscribes each
            // handler. Subscriptions whose source is the Imager Id receive only this imager's
            // messages. Those with System.Guid.Empty receive broadcast events, and their handlers
            // filter by Id themselves.
            EventManager.Register(this, Configuration.Guid);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ImagerStatusEvent),
                                   Configuration.Guid,
                                   OnImagerStatus);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ImagerPrintJobsListEvent),
                                   Configuration.Guid,
                                   OnImagerPrintJobsList);
            EventManager.Subscribe(m_imager.Id,
                                    typeof(Imager.DisconnectedEvent),
                                    Configuration.Guid,
                                    OnImagerDisconnected);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.PowerUpEvent),
                                   Configuration.Guid,
                                   OnImagerPowerUp);
            EventManager.Subscribe(System.Guid.Empty,
                                   typeof(SendHardwareConfigurationEvent),
                                   Configuration.Guid,
                                   OnSendHardwareConfiguration);
            EventManager.Subscribe(System.Guid.Empty,
                                   typeof(SendLoggingInformationEvent),
                                   Configuration.Guid,
                                   OnSendLoggingInformationEvent);
            EventManager.Subscribe(System.Guid.Empty,
                                   typeof(SystemTimeChangedEvent),
                                   Configuration.Guid,
                                   OnSystemTimeChanged);
            EventManager.Subscribe(Configuration.LineConfig.Guid,
                                   typeof(AdjustPenOffsetEvent),
                                   Configuration.Guid,
                                   OnAdjustPenOffset);
            // This subscription, like the preview and purge ones below, uses the object itself
            // rather than the configuration Guid as the subscriber.
            EventManager.Subscribe(Configuration.LineConfig.Guid,
                                   typeof(ErrorClearedEvent),
                                   this,
                                   OnErrorCleared);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ImagerPenIdsEvent),
                                   Configuration.Guid,
                                   OnImagerPenIds);
            EventManager.Subscribe(Configuration.LineConfig.Guid,
                                   typeof(StackLightControlEvent),
                                   Configuration.Guid,
                                   OnStackLightControl);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ImagerLogEvent),
                                   Configuration.Guid,
                                   OnImagerLog);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ImagerErrorEvent),
                                   Configuration.Guid,
                                   OnImagerError);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ImagerWarningEvent),
                                   Configuration.Guid,
                                   OnImagerWarning);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ReadyToPrintEvent),
                                   Configuration.Guid,
                                   OnImagerReadyToPrint);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ImagerEmbeddedDatabaseFileEvent),
                                   Configuration.Guid,
                                   OnImagerEmbeddedDatabaseFileEvent);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ImagerRecordCountEvent),
                                   Configuration.Guid,
                                   OnImagerRecordCountEvent);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ReceivedAckEvent),
                                   Configuration.Guid,
                                   OnImagerReceivedAck);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.IoStatesEvent),
                                   Configuration.Guid,
                                   OnImagerIOSates);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.ImagerInputChangedEvent),
                                   Configuration.Guid,
                                   OnImagerInputChanged);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(ImagePreviewData),
                                   this,
                                   OnImagePreview);
            EventManager.Subscribe(m_imager.Id,
                                   typeof(PurgeDone),
                                   this,
                                   OnPurgeDone);

            EventManager.Subscribe(m_configuration.Guid,
                                   typeof(IOConfigurationChangedEvent),
                                   Configuration.Guid,
                                   OnIOConfigurationChanged);
            EventManager.Subscribe(Configuration.Guid,
                                   typeof(GetPenIds),
                                   Configuration.Guid,
                                   OnGetPenIds);

            // State is forced to NotConnected before the thread starts. The first imager status
            // seen by OnImagerStatus then counts as a new connection and runs
            // InitializeImagerOnConnection.
            m_printMonitor.Startup();
            m_currentStatus.State = ControllerState.NotConnected;
            m_readyToPrint = false;
            m_databaseLoadAckReceived = false;
            EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
            // All three events must exist before the thread starts, because ConnectThread copies
            // m_killThreadEvent and m_connectEvent into its wait array once, on entry.
            m_imagerEvent = new ManualResetEvent(false);
            m_imagerEventData = null;
            m_connectEvent = new AutoResetEvent(false);
            m_killThreadEvent = new ManualResetEvent(false);
            m_connectThread = new Thread(ConnectThread);
            m_connectThread.Name = "ConnectThread_" + m_imager.Name;
            // Background thread, so it does not keep the process alive if Shutdown is never
            // called.
            m_connectThread.IsBackground = true;
            m_connectThread.Start();
            // An auto-reset event stays signalled until a waiter consumes it. Setting it after
            // Start therefore still triggers the first connection attempt, whether or not the
            // thread has reached its wait yet.
            m_connectEvent.Set();
            m_running = true;
        }

        internal void Shutdown()
        {
            // Holds the object lock for the whole teardown. Handlers are unsubscribed first so
            // imager messages stop arriving while the thread and events are disposed.
            lock (this)
            {
                EventManager.UnSubscribeAll(this);
                EventManager.Unregister(Configuration.Guid);
                m_printMonitor.Shutdown();
                // Null when Startup never ran or Shutdown already ran; then only the unsubscribe,
                // the monitor shutdown and Disconnect happen.
                if (m_killThreadEvent != null)
                {
                    m_killThreadEvent.Set();
                    // Gives ConnectThread 2000 ms to see the kill event and leave its loop. A
                    // thread still busy after that is aborted, and its own ThreadAbortException
                    // catch absorbs the abort.
                    if (!m_connectThread.Join(2000))
                    {
                        try
                        {
                            m_connectThread.Abort();
                        }
                        catch (ThreadAbortException)
                        {
                        }
                    }
                    m_connectThread = null;
                    // Closed only after the thread is gone, because its wait array still
                    // references these handles.
                    m_killThreadEvent.Close();
                    m_killThreadEvent = null;
                }
                if (m_connectEvent != null)
                {
                    m_connectEvent.Close();
                    m_connectEvent = null;
                }
                if (m_imagerEvent != null)
                {
                    m_imagerEvent.Close();
                    m_imagerEvent = null;
                }
                
                m_imagerEventData = null;
                // Disconnect runs last, once no connect thread remains that could reconnect.
                m_imager.Disconnect();
                m_running = false;
            }
        }
        #endregion Startup and Shutdown

        #region Requests

        /// <summary>
        /// Each StartJob overload first runs InitializeToStartJob, which sends the full
        /// configuration and saves it. It then sends its own start command: a stored file name,
        /// on-board RIP job data, or an XML job to load.
        /// </summary>
        internal void StartJob(string filename)
        {
            InitializeToStartJob();
            m_imager.SendStartPrintWithFilename(filename);
        }

        internal void StartJob(OnBoardRIPJob job)
        {
            InitializeToStartJob();
            m_imager.SendStartPrintWithJobData(job.JobData);
        }

        internal void StartJob(RemoteXmlJob job)
        {
            InitializeToStartJob();
            m_imager.SendLoadXmlJob(job.JobData);
        }

        private void InitializeToStartJob()
        {
            // Clearing the ready flag here means ReadyToPrint only becomes true from a ready
            // message that follows this job's configuration.
            m_readyToPrint = false;
            m_currentStatus.State = ControllerState.Configuring;
            m_printMonitor.InitializeToStartJob();
            // Raster buffer events are needed only while printing; PrintingStopped removes this
            // subscription.
            EventManager.Subscribe(m_imager.Id,
                                   typeof(Imager.RasterBufferReadyForDataEvent),
                                   Configuration.Guid,
                                   OnImagerRasterBufferReadyForData);
            // Sends pen, stitching, imager and ink configuration and asks the imager to save it
            // (true), followed by the reverse-direction sensor delays.
            SendHardwareConfiguration(true);
            SendBiDirectionalConfiguration();
        }

        /// <summary>
        /// Send a stop printing request
        /// </summary>
        internal void StopCurrentJob(StopMethod stopMethod)
        {
            // State becomes Stopping before the command is sent, and the next imager status that
            // maps to a different state replaces it. The StopMethod value is sent as a byte.
            m_currentStatus.State = ControllerState.Stopping;
            m_imager.SendStopPrinting((byte)stopMethod);
            m_readyToPrint = false;
        }

        internal void PauseCurrentJob()
        {
            m_imager.SendPausePrinting();
        }

        internal void ResumeCurrentJob()
        {
            m_imager.SendResumePrinting();
        }

        internal void SetStackLight(byte outputSelect, byte requestedState)
        {
            m_imager.SendStackLightControl(outputSelect, requestedState);
        }

        internal void AbortJob()
        {
            // Sends the same stop command with the Abort method, but unlike StopCurrentJob it
            // leaves the controller state unchanged.
            m_imager.SendStopPrinting((byte)TIPSSystem.Configuration.StopMethod.Abort);
            m_readyToPrint = false;
        }

        #endregion Requests
        #region Status

        /// <summary>
        /// Handles imager status events.
        /// </summary>
        /// <param name="eventData">ImagerStatusEvent</param>
        private void OnImagerStatus(object eventData)
        {
            // Runs for every status message in this order: check errors against the previous
            // snapshot, map the imager state, publish UpdateStatusEvent, then store the new
            // snapshot. The copy comes last so CheckforErrorsAndWarnings always compares against
            // the previous message.
            var ev = (Imager.ImagerStatusEvent)eventData;
            // While the snapshot still has State Unknown, it is seeded from the incoming status,
            // so the change tests in CheckforErrorsAndWarnings compare the first status with
            // itself. Level conditions such as a nonzero error code still fire.
            if( m_previousImagerStatus.State == ImagerState.Unknown)
            {
                m_previousImagerStatus.CopyStatus(ev.Status);
            }

            // Check for errors and warnings
            CheckforErrorsAndWarnings(ev.Status);

            // Only Idle, ReadyToPrint, Printing and Error are mapped. Any other imager state
            // leaves State at whatever a new Status holds.
            Status currentStatus = new Status();
            switch (ev.Status.State)
            {
                case ImagerState.Idle:
                    currentStatus.State = ControllerState.Idle;
                    break;
                case ImagerState.ReadyToPrint:
                    currentStatus.State = ControllerState.ReadyToPrint;
                    break;
                case ImagerState.Printing:
                    currentStatus.State = ControllerState.Printing;
                    break;
                case ImagerState.Error:
                    currentStatus.State = ControllerState.Error;
                    break;
            }

            currentStatus.EncoderRate = ev.Status.EncoderRate;
            currentStatus.PagesPrinted = ev.Status.PagesPrinted;

            // The stored status is replaced only when the mapped values differ from it. An
            // unchanged state, encoder rate and page count therefore run none of the connection
            // logic.
            if (!m_currentStatus.Equals(currentStatus))
            {
                bool newToActive = false;
                // A change seen while the stored state is NotConnected is the first status after a
                // connection. The connect thread and the disconnect handler set NotConnected, and
                // only this path leaves it.
                if (m_currentStatus.State == ControllerState.NotConnected)
                    newToActive = true;

                // The mismatch counter is not part of the imager message, so it is carried over
                // from the previous Status object.
                currentStatus.EncoderMismatchCounter = m_currentStatus.EncoderMismatchCounter;

                m_currentStatus = currentStatus;

                if (newToActive == true)
                {
                    // Runs once per connection, before ConnectedEvent is published; the newly
                    // mapped state decides which initialization is sent.
                    InitializeImagerOnConnection(currentStatus.State);
                    EventManager.FireEvent(Configuration.Guid, new ConnectedEvent(Configuration.Guid));
                }
            }
            // Published for every status message, whether or not anything changed.
            EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
            m_previousImagerStatus.CopyStatus(ev.Status);

        }

        private void InitializeImagerOnConnection(ControllerState state)
        {
            // Re-arming m_firstIoStates before the request makes the reply only seed the input
            // cache. Example: after a reconnect, the first IoStates reply fills m_inputValues and
            // publishes nothing; later replies publish PrintControllerIOStatesEvent.
            m_firstIoStates = true;
            SendIoStatesRequest();
            switch (state)
            {
                case ControllerState.Idle:
                case ControllerState.Configuring:
                case ControllerState.ReadyToPrint:
                case ControllerState.Printing:
                    // Only these states receive the communications configuration, the clock, a
                    // pen-ID request and a hardware-configuration broadcast. A first status of
                    // Error receives only the IO-states request. SendGetPenIds itself sends
                    // nothing unless the state is Idle.
                    m_imager.SendCommunicationsConfiguration(m_configuration.CommunicationConfig.PortConfiguration);
                    SubsribeToInputChangeEvents();
                    SetJetEngineTime();
                    SendGetPenIds();
                    // Send Hardware Config event so that the highest machine state 
                    // thread can be informed of the connection status change.
                    EventManager.FireEvent(System.Guid.Empty, new SendHardwareConfigurationEvent(Configuration.Guid));
                    break;
                default:
                    break;
            }
        }

        private void CheckforErrorsAndWarnings(ImagerStatus newImagerStatus)
        {
            // Error and warning codes fire on a level-or-edge rule: an event goes out for every
            // status whose code is nonzero, and once more when the code returns to zero. Example:
            // codes 0, 5, 5, 0 fire twice for 5, then once for 0 with the final argument true, the
            // value this class passes when clearing elsewhere. Error code 24 is never forwarded.
            var prevImagerStatus = m_previousImagerStatus;

            // Fire error events for new errors 
            if (newImagerStatus.ErrorCode > 0 || 
                newImagerStatus.ErrorCode != prevImagerStatus.ErrorCode)
            {
                if( newImagerStatus.ErrorCode != 24)  // 0x18 -- Error Unit not connected - data unprintable
                {
                    bool newError = (newImagerStatus.ErrorCode == 0) ? true : false;
                    EventManager.FireEvent(System.Guid.Empty,
                                           new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_ERROR_CODE,
                                                          newImagerStatus.ErrorCode,
                                                          ErrorType.Error,
                                                          m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, newError));
                }
            }

            // Fire warning events for new warnings
            if (newImagerStatus.WarningCode > 0 || 
                newImagerStatus.WarningCode != prevImagerStatus.WarningCode)
            {
                // Same rule as for errors, but no code is excluded. IsPermanentlySuppressedWarning
                // does not filter this path; it applies only to the separate warning messages.
                bool newWarning = (newImagerStatus.WarningCode == 0) ? true : false;
                EventManager.FireEvent(System.Guid.Empty,
                                           new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_WARNING_CODE,
                                                          newImagerStatus.WarningCode,
                                                          ErrorType.Warning,
                                                          m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, newWarning));
            }

            if (m_configuration.EnableBulkInkEmptyAlarm)
            {
                // Bulk-empty state is compared between the previous and the new snapshot.
                // raiseBulkAlarm and raiseBulkError stay null when no action is needed, become
                // true to raise and false to clear.
                bool prevBulkEmpty = prevImagerStatus.IsBulkInkEmpty();
                bool bulkEmpty = newImagerStatus.IsBulkInkEmpty();

                bool? raiseBulkAlarm = null;
                bool? raiseBulkError = null;

                // Entered on every status while bulk ink reports empty, and once on the transition
                // back.
                if (bulkEmpty || prevBulkEmpty != bulkEmpty)
                {
                    // The warning is raised only when a powered pen holds a bulk cartridge
                    // according to the current PenIds.
                    if (bulkEmpty && BulkPenExists())
                        raiseBulkAlarm = true;

                    // Entering the empty state restarts the accumulated volumes from zero. Leaving
                    // it also restarts them and schedules clearing of both the warning and the
                    // error.
                    if (bulkEmpty && prevBulkEmpty != bulkEmpty)
                    {
                        PrintMonitor.ResetBulkEmptyVolumes();
                    }
                    else if (!bulkEmpty && prevBulkEmpty != bulkEmpty)
                    {
                        PrintMonitor.ResetBulkEmptyVolumes();
                        raiseBulkAlarm = false;
                        raiseBulkError = false;
                    }
                }

                if (m_configuration.GlobalPenConfig.InkTracking.MonitorInkOnBulkEmpty)
                {
                    // While bulk ink is empty, each status adds each pen's ink used since the
                    // previous snapshot to the print monitor's running totals.
                    if (bulkEmpty)
                    {
                        // convert pixelsToM^2
                        double inkUsed = m_configuration.GlobalPenConfig.InkTracking.PixelSize / 1000000000000.0;


                        // PixelSize divided by 10^12 gives the per-pixel factor, and each pen's
                        // value is factor × pixels × 1000. Example: PixelSize 1000 and 1,000,000
                        // new pixels give 1000 / 10^12 × 10^6 × 1000 = 1.0.
                        List<double> penValues = new List<double>();
                        for (int i = 0; i < newImagerStatus.PenStatusList.Count; i++)
                        {
                            // Pens with an empty ID still get a 0 entry, so list positions keep
                            // matching pens A, B, C and so on.
                            if (Configuration.PenIds.IsEmpty((PenLetter)('A' + i)) == true)
                            {
                                penValues.Add(0);
                                continue;
                            }
                            ulong pixelsPrinted;
                            // Subtracting the smaller count from the larger keeps the unsigned
                            // subtraction from wrapping. A counter that went down, for example
                            // after a reset, still contributes the size of its change.
                            if (newImagerStatus.PenStatusList[i].PixelsPrinted > prevImagerStatus.PenStatusList[i].PixelsPrinted)
                            {
                                pixelsPrinted = newImagerStatus.PenStatusList[i].PixelsPrinted - prevImagerStatus.PenStatusList[i].PixelsPrinted;
                            }
                            else
                            {
                                pixelsPrinted = prevImagerStatus.PenStatusList[i].PixelsPrinted - newImagerStatus.PenStatusList[i].PixelsPrinted;
                            }
                            penValues.Add(inkUsed * pixelsPrinted * 1000);  // l -> ml
                        }
                        if (penValues != null)
                        {
                            PrintMonitor.AddInkUsed(penValues);

                            // Once the largest per-pen total since bulk ink ran empty exceeds 20,
                            // the warning gives way to the error, which is raised only if a
                            // powered bulk pen exists. Example: 1.0 per status passes 20 at the
                            // 21st status message.
                            if (PrintMonitor.MostInkUsed() > 20)
                            {
                                raiseBulkAlarm = false;
                                if (BulkPenExists())
                                    raiseBulkError = true;
                            }
                        }
                    }
                }

                if (raiseBulkError != null)
                {
                    // Raising the error also sends the warning event with true, so the warning
                    // clears while the error is raised with false.
                    if ((bool)raiseBulkError == true)  // raise error
                    {
                        Logger.AddLog(LogType.SystemAlarm,
                            Configuration.LineConfig.ShortName,
                            string.Format("Bulk Ink Empty Error. One of the pens used {0} ml of ink", PrintMonitor.MostInkUsed()));
                        EventManager.FireEvent(System.Guid.Empty,
                                new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, ErrorType.InkWarning,
                                m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, true));
                        EventManager.FireEvent(System.Guid.Empty,
                                new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_ERROR, ErrorType.InkError,
                                m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
                    }
                    else if (raiseBulkAlarm == false)  // clear error
                    {
                        // Reached when raiseBulkError is false. The pair is cleared only if
                        // raiseBulkAlarm is also false, which is the combination set on leaving
                        // the empty state.
                        EventManager.FireEvent(System.Guid.Empty,
                                new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, ErrorType.InkWarning,
                                m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, true));
                        EventManager.FireEvent(System.Guid.Empty,
                                new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_ERROR, ErrorType.InkError,
                                m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, true));
                    }
                }
                else if (raiseBulkAlarm != null)
                {
                    // Only a true alarm is acted on. A false alarm with no error value sends
                    // nothing; that happens when the ink limit is exceeded but no bulk pen exists.
                    if ((bool)raiseBulkAlarm == true)
                    {
                        Logger.AddLog(LogType.Warning,
                            Configuration.LineConfig.ShortName,
                            string.Format("Bulk Ink Empty Warning."));
                        EventManager.FireEvent(System.Guid.Empty, 
                                new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, ErrorType.InkWarning,
                                m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
                    }
                    // no need to handle clear error; done when for bulk not empty clear     
                }
            }

            // Pens are walked by position in both snapshots, only up to the shorter list; position
            // 0 is pen A, 1 is B, and so on.
            for (int penIndex = 0; penIndex < prevImagerStatus.PenStatusList.Count && penIndex < newImagerStatus.PenStatusList.Count; ++penIndex)
            {
                PenLetter penLetter = (PenLetter)('A' + penIndex);
                PenConfig penConfig = m_configuration.GetPenConfig(penLetter);

                // Pens with no configuration, or with power disabled, raise or clear no pen
                // events.
                if (penConfig != null && penConfig.PowerEnable)
                {
                    // short for old and new pen statuses
                    var prevPenStatus = prevImagerStatus.PenStatusList[penIndex];
                    var penStatus = newImagerStatus.PenStatusList[penIndex];

                    // The line-wide ink-tracking settings decide both the computed ink bits and
                    // whether ink-level events are sent.
                    InkTracking inkTracking = m_configuration.LineConfig.GlobalPenConfig.InkTracking;

                    // Calculate InkLevelLow and InkLevelEmpty status bits

                    // while printing we will calculate the InkLevelLow and InkLevelEmpty bits
                    // the jet engine does not do this
                    if (newImagerStatus.State != ImagerState.Printing && penStatus.TestStatusOK == true && inkTracking.Enable)
                    {
                        // Thresholds depend on the pen's ink supply type. The empty bit is tested
                        // first, and the low bit only when empty was not just set. Example:
                        // warning 800, error 1000 and 1200 pixels printed with neither bit set
                        // gives InkLevelEmpty only, while 900 pixels gives InkLevelLow.
                        ulong warningThreshold = inkTracking.GetWarningThresholdInPixels(penConfig.InkSupplyType);
                        ulong errorThreshold = inkTracking.GetErrorThresholdInPixels(penConfig.InkSupplyType);

                        if(penStatus.InkLevelEmpty == false && penStatus.PixelsPrinted >= errorThreshold)
                        {
                            penStatus.InkLevelEmpty = true;
                        }
                        else if(penStatus.InkLevelLow == false && penStatus.PixelsPrinted >= warningThreshold)
                        {
                            penStatus.InkLevelLow = true;
                        }
                    }

                    // Fire error events for new pen errors or warnings
                    string deviceName = string.Format("{0}.Pen{1}", m_configuration.ShortNameWithLine, penLetter.ToString());

                    // Pen test events follow the same level-or-edge rule: the block is entered
                    // when TestStatusOK changed or is still false. Device names take the form
                    // ShortNameWithLine.PenX.
                    if (prevPenStatus.TestStatusOK != penStatus.TestStatusOK ||
                        penStatus.TestStatusOK == false)
                    {
                        // A changed or zero good-nozzle count goes to the test error. Otherwise
                        // the test warning is updated with TestStatusOK.
                        if (prevPenStatus.GoodNozzles != penStatus.GoodNozzles ||
                            penStatus.GoodNozzles == 0)
                        {
                            // The final argument is true when some nozzles are good and false at
                            // zero. DisablePenTestErrors suppresses only the false case; the true
                            // case is still sent. Example: 0 good nozzles with errors disabled
                            // sends nothing, while 250 sends the event with true.
                            bool CreateAlarm = (penStatus.GoodNozzles > 0) ? true : false;
                            if (TipsController.Current.Configuration.DisablePenTestErrors == false || CreateAlarm)
                            {
                                EventManager.FireEvent(System.Guid.Empty,
                                    new ErrorEvent(ErrorAndWarningCodes.PEN_TEST_ERROR, ErrorType.Error,
                                    deviceName, m_configuration.LineConfig.Guid, CreateAlarm));
                            }

                            // A passing test also sends the test warning with true.
                            if (penStatus.TestStatusOK == true)
                            {
                                EventManager.FireEvent(System.Guid.Empty,
                                    new ErrorEvent(ErrorAndWarningCodes.PEN_TEST_WARNING, ErrorType.Warning,
                                    deviceName, m_configuration.LineConfig.Guid, true));
                            }
                        }
                        else if (TipsController.Current.Configuration.DisablePenTestWarnings == false ||
                            penStatus.TestStatusOK == true)
                        {
                            // Sent with TestStatusOK as the final argument; DisablePenTestWarnings
                            // suppresses it only while the test is failing.
                            EventManager.FireEvent(System.Guid.Empty,
                                new ErrorEvent(ErrorAndWarningCodes.PEN_TEST_WARNING, ErrorType.Warning,
                                deviceName, m_configuration.LineConfig.Guid, penStatus.TestStatusOK));
                        }
                    }

                    // The final argument is the inverse of DriverNotResponding. A stuck driver
                    // re-sends false with each status, and recovery sends true once.
                    if (prevPenStatus.DriverNotResponding != penStatus.DriverNotResponding ||
                            penStatus.DriverNotResponding == true)
                    {
                        EventManager.FireEvent(System.Guid.Empty,
                            new ErrorEvent(ErrorAndWarningCodes.PEN_DRIVER_ERROR, ErrorType.Error,
                            deviceName, m_configuration.LineConfig.Guid, (penStatus.DriverNotResponding ? false : true)));
                    }

                    // Ink low and empty events use the bits, possibly set above, and are skipped
                    // entirely when ink tracking is off.
                    if (inkTracking.Enable)
                    {
                        if (prevPenStatus.InkLevelLow != penStatus.InkLevelLow ||
                            penStatus.InkLevelLow == true)
                        {
                            EventManager.FireEvent(System.Guid.Empty,
                                new ErrorEvent(ErrorAndWarningCodes.PEN_STALL_INK_LOW_WARNING, ErrorType.InkWarning,
                                deviceName, m_configuration.LineConfig.Guid, (penStatus.InkLevelLow ? false : true)));
                        }

                        if (prevPenStatus.InkLevelEmpty != penStatus.InkLevelEmpty ||
                            penStatus.InkLevelEmpty == true)
                        {
                            EventManager.FireEvent(System.Guid.Empty,
                                new ErrorEvent(ErrorAndWarningCodes.PEN_STALL_INK_EMPTY_ERROR, ErrorType.InkError,
                                deviceName, m_configuration.LineConfig.Guid, (penStatus.InkLevelEmpty ? false : true)));
                        }

                    }

                    // Add/Remove error Controlled by Config value
                    if (TipsController.Current.Configuration.StopOnPenIdMisread == true)
                    {
                        // createError becomes the final argument. It starts true and turns false
                        // for an empty stall, judged from the Imager's live status. Otherwise,
                        // when the good-nozzle count changed or is below 286, it is true only at
                        // exactly 300. Example: 300 gives true, an unchanged 290 keeps true, 285
                        // gives false, and 0 gives false through the empty-stall test. 286 equals
                        // 300 minus the 14 used in VerifyValidPenIds.
                        bool createError = true;

                        if (IsPenStallEmpty(penConfig))
                        {
                            createError = false;
                        }
                        else if (prevPenStatus.GoodNozzles != penStatus.GoodNozzles ||
                                 penStatus.GoodNozzles < 286)
                        {
                            createError = penStatus.GoodNozzles == 300;
                        }

                        EventManager.FireEvent(System.Guid.Empty,
                            new ErrorEvent(ErrorAndWarningCodes.CARTRIDGE_ID_MISREAD, ErrorType.Error,
                            deviceName, m_configuration.LineConfig.Guid, createError));
                    }
                }
            }
        }

        public void SendListPrintJobs()
        {
            // The reply arrives through OnImagerPrintJobsList and is republished as
            // PrintJobsListEvent.
            m_imager.SendListPrintJobs();
        }

        /// <summary>
        /// Requests the pen IDs from the imager when it is idle.
        /// </summary>
        public void SendGetPenIds()
        {
            // Sends nothing in any state other than Idle; OnImagerPenIds handles the reply.
            if (m_currentStatus.State == ControllerState.Idle)
            {
                Logger.AddLog(LogType.DebugLog, m_configuration.ShortNameWithLine, "Sending GET_PEN_IDS");
                m_imager.SendGetPenIds();
            }
        }

        /// <summary>
        /// Handles print jobs list event.
        /// </summary>
        /// <param name="eventData">ImagerPrintJobsListEvent</param>
        private void OnImagerPrintJobsList(object eventData)
        {
            // Copies the file name, size and job name of each entry in reply order, and publishes
            // the list under this controller's Guid.
            Imager.ImagerPrintJobsListEvent ev = (Imager.ImagerPrintJobsListEvent)eventData;
            List<PrintJobsListEvent.PrintJobInfo> myJobList = new List<PrintJobsListEvent.PrintJobInfo>();
            foreach (V4Communications.V4Messages.PrintJobsList.PrintJobId printJobs in ev.PrintJobs)
            {
                myJobList.Add(new PrintJobsListEvent.PrintJobInfo(printJobs.fileName, printJobs.fileSize, printJobs.printJobName));
            }

            EventManager.FireEvent(Configuration.Guid, 
                                   new PrintJobsListEvent(myJobList));
        }

        /// <summary>
        /// Handle imager disconnected event.
        /// </summary>
        /// <param name="eventData"></param>
        private void OnImagerDisconnected(object eventData)
        {
            // Always clears the ready flag and closes the Imager link. During a firmware update,
            // state and reconnection are left to the firmware path. Otherwise the state drops to
            // NotConnected, the disconnect warning is raised with false, and ConnectThread is
            // signalled to reconnect.
            Logger.AddLog(LogType.DebugLog, m_configuration.ShortNameWithLine, "Disconnected");
            m_readyToPrint = false;
            m_imager.Disconnect();

            if (m_currentStatus.State != ControllerState.UpdatingFW)
            {
                m_currentStatus.State = ControllerState.NotConnected;
                EventManager.FireEvent(m_configuration.Guid,
                                       new UpdateStatusEvent());
                EventManager.FireEvent(m_configuration.Guid,
                                       new ErrorEvent(ErrorAndWarningCodes.JET_ENGINE_DISCONNECT,
                                       ErrorType.Warning,
                                       m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));

                m_connectEvent.Set();
            }
        }

        /// <summary>
        /// Configures the controller
        /// </summary>
        /// <param name="sendSaveConfigData">True of a save configuration request should follow</param>
        private void SendHardwareConfiguration(bool sendSaveConfigData)
        {
            // Sends, in order: one pen configuration per configured pen, the stitching table, the
            // imager configuration, the ink database and the image-preview flag, then optionally a
            // save request. InitializeToStartJob passes true; OnSendHardwareConfiguration passes
            // false.
            EncoderConfig encoder = m_configuration.Encoder;
            SensorConfig sensor = m_configuration.Sensor;

            // Configure the pens
            GlobalPenConfig globalPenConfig = m_configuration.LineConfig.GlobalPenConfig;
            int penCount = 0;
            // One SetPenConfiguration message per configured pen, sent in PenConfigs order.
            foreach (PenConfig pen in m_configuration.PenConfigs)
            {
                bool isIncjetCartridge = m_configuration.PenIds.IsIncjetCartridge(pen.PenLetter);
                
                SetPenConfiguration setPenConfig = new SetPenConfiguration();
                setPenConfig.penId = (byte)(pen.PenLetter);

                ulong warningThreshold = globalPenConfig.InkTracking.GetWarningThresholdInPixels(pen.InkSupplyType);
                // The 64-bit pixel thresholds are split into two 32-bit halves. Example:
                // 0x100000005 gives H = 1 and L = 5.
                setPenConfig.warningThreshold_H = (uint)(warningThreshold >> 32);
                setPenConfig.warningThreshold_L = (uint)(warningThreshold);
                ulong errorThreshold = globalPenConfig.InkTracking.GetErrorThresholdInPixels(pen.InkSupplyType);
                setPenConfig.errorThreshold_H = (uint)(errorThreshold >> 32);
                setPenConfig.errorThreshold_L = (uint)(errorThreshold);

                setPenConfig.autoReset = globalPenConfig.InkTracking.AutoReset;
                setPenConfig.autoCal = pen.AutoCal;
                // applying power will exercise the jets.
                setPenConfig.powerEnable = pen.PowerEnable;
                setPenConfig.purgeEnable = pen.PurgeEnable;
                setPenConfig.sparseSpitEnable = pen.SparseSpitEnable;
                setPenConfig.pixelCountEnable = pen.PixelCounterEnable;
                // Ink tracking is sent only for Incjet cartridges; other cartridges get tracking
                // and warming switched off here. warmingPulseEnable is assigned again below from
                // the ink type, and that later value is the one sent.
                if (isIncjetCartridge)
                {
                    setPenConfig.trackInk = globalPenConfig.InkTracking.Enable;
                    setPenConfig.warmingPulseEnable = pen.WarmingPulseEnable;
                }
                else
                {
                    setPenConfig.trackInk = false;
                    setPenConfig.warmingPulseEnable = false;
                }
                InkType inkType = PenToInkType(pen);
                // Rounds (DriveVoltage − 5) / 0.2 + 0.5 down to a whole number. Example: 10.6
                // gives 5.6 / 0.2 = 28, plus 0.5, truncated to 28.
                setPenConfig.regulatorTrim = (uint)((inkType.DriveVoltage - 5) / .2f + .5);
                // Example: a WarmingTemperature of 35 gives 175.
                setPenConfig.temperatureA2DThreshold = 5 * inkType.WarmingTemperature;
                // FirePulseLength × 10^-6 divided by 46.875 × 10^-9, truncated, minus 1. Example:
                // 1.9 gives about 40.53, truncated to 40, then 39.
                setPenConfig.firePulseLength = (uint)(inkType.FirePulseLength * Math.Pow(10, -6) / (46.875 * Math.Pow(10, -9))) - 1;
                // Example: 750 / 46.875 = 16, minus 1 gives 15.
                setPenConfig.warmingPulseLength = (uint)(inkType.WarmingPulseLength / 46.875) - 1;
                setPenConfig.warmingPulseEnable = inkType.EnablePulseWarming == PulseWarmEnum.pulseWarmEnable;
                // Fire pulse lengths above 29 give the length minus 29, others give 0, which keeps
                // the unsigned result from wrapping. Example: a fire pulse length of 39 gives 10.
                setPenConfig.subFireInterval = setPenConfig.firePulseLength > 29 ?
                    setPenConfig.firePulseLength - 29 : 0;
                setPenConfig.encoderSubTick = 0;
                // (DistanceFromSensor × encoder Dpi × 2 + 0.5) divided by ResolutionSelect + 1,
                // truncated, plus AlignmentAdjustment. Example: distance 1.0, 300 dpi,
                // ResolutionSelect 1 and adjustment 0 give 600.5 / 2 = 300.25, so 300. A zero
                // result is raised to 1 below.
                setPenConfig.sensorTriggerOffset = (uint)(((pen.DistanceFromSensor * encoder.Dpi * 2) + 0.5) / (sensor.ResolutionSelect + 1)) + (uint)pen.AlignmentAdjustment;
                if (setPenConfig.sensorTriggerOffset == 0)
                {
                    setPenConfig.sensorTriggerOffset = 1;
                }
                setPenConfig.printMode = 0; // constant-rate mode
                //printDirection - 0 Left to Right, 1 Right to Left
                if (m_configuration.LineConfig.ConveyorDirection == ConveyorDirection.RightToLeft)
                {
                    // With a right-to-left conveyor the pen's PrintDirection is sent as
                    // configured; otherwise it is inverted. SendGenerateStitchingTable applies the
                    // same rule.
                    setPenConfig.printDirection = pen.PrintDirection;
                }
                else
                {
                    setPenConfig.printDirection = !pen.PrintDirection;
                }

                // magic numbers Column offset for imageSelect == pixel_location
                setPenConfig.columnOffset = (uint)((pen.PenLetter == PenLetter.A) ? 4 : 0);
                // Only pen A gets a column offset of 4 (set just above); all others get 0. The
                // global PowerUpDelay switch sends 5 or 0.
                setPenConfig.powerUpDelay = (uint)(globalPenConfig.PowerUpDelay ? 5 : 0); 
                setPenConfig.penVoltageReprogram = pen.EnableAutomaticPenVoltageReprogramming ? (byte)1 : (byte)0;


                m_imager.SendPenConfiguration(setPenConfig);
                penCount++;
            }

            // Sent after all pen configurations. Generating the table also rewrites each pen's
            // FirstImagePixel and FirstImageSubPixel in the configuration.
            SendGenerateStitchingTable();

            ImagerConfigurationTips imagerConfigTips = new ImagerConfigurationTips();

            // The builders write into this one ImagerConfigurationTips through ref parameters.
            // BuildEventConfig runs last and sees the fields set before it.
            BuildEncoderConfig(ref imagerConfigTips, encoder);
            BuildSensorConfig(ref imagerConfigTips, sensor);
            BuildIOConfig(ref imagerConfigTips);

            // Page termination follows the sensor's TrackPageSize setting.
            imagerConfigTips.earlyPageTermination = sensor.TrackPageSize;

            imagerConfigTips.synchClockToHost = false;

            // OBR Driver Imager Config now has hardcoded enum values
            // Default should be PC_ImagingEngine
            switch((JetHW)m_configuration.JetEngineType)
            {
                // Jet-engine types map to systemType 1, 2 or 3, and any type not listed sends 0.
                case JetHW.PrintController:
                case JetHW.SatelliteController:
                case JetHW.OEM:
                case JetHW.HP_LowProfile:
                case JetHW.HP_Core2:
                case JetHW.HP_Core1:
                    imagerConfigTips.systemType = 1;
                    break;
                case JetHW.MC_Imager:
                    imagerConfigTips.systemType = 2;
                    break;
                case JetHW.AC_Imager:
                    imagerConfigTips.systemType = 3;
                    break;
                default:
                    imagerConfigTips.systemType = 0;
                    break;
            }

            BuildEventConfig(ref imagerConfigTips, m_configuration.IOEventsConfig);

            m_imager.SendImagerConfigurationTips(imagerConfigTips);


            StringVersion version;
            // Parsed only for the log line; a revision that fails to parse leaves version at its
            // default.
            StringVersion.TryParse(InkTypes.Current.Revision, out version);
            Logger.AddLog(LogType.DebugLog,
                m_configuration.ShortNameWithLine,
                string.Format("Attempting to Upload Ink Database {0} to {1}", version, m_configuration.IPAddress));
            // Only the first configured pen decides. Custom drive parameters on it send a
            // generated default ink table; anything else, including having no pens, sends the
            // stored ink database contents.
            if (m_configuration.PenConfigs.Count > 0 && m_configuration.PenConfigs[0].DriveParametersType == DriveParametersType.Custom)
            {
                m_imager.SendLoadInkDatabase(InkTypes.Current.GenerateDefaultInkTypes4());
            }
            else
            {
                m_imager.SendLoadInkDatabase(InkTypes.Current.ReadContents());
            }

            //
            // Image preview configuration
            //
            m_imager.SendImagePreview(TipsController.Current.Configuration.EnableImagePreview);

            if (sendSaveConfigData)
            {
                SendSaveConfiguration();
            }
        }

        private void BuildEventConfig(ref ImagerConfigurationTips imagerConfigTips, 
                                      IOEventsConfig iOEventsConfig)
        {
            // pause input: pause printing on the leading edge
            imagerConfigTips.inputEvtCfgs[2].low_high_action[0] = 1;

            // Before the loop, input 2's first leading-edge action is preset to 1. A configured
            // input 2 replaces that preset: an enabled one overwrites slots from its action list,
            // and a disabled one zeroes every slot.
            foreach(var inputConfig in iOEventsConfig.InputEventConfigs.Values)
            {
                // skip any inputs beyond the Imager's input events config..
                if (inputConfig.InputIndex >= imagerConfigTips.inputEvtCfgs.Count)
                    continue;

                // Solo uses Start Job input (4), but firmware uses Clear Count input (3)
                if (OemSettings.Current.IpsSolo &&
                    inputConfig.InputIndex == 3)
                    continue;

                // Inputs past the imager's table are skipped. When OemSettings.Current.IpsSolo is
                // set, configured input 3 is dropped and configured input 4 is written into
                // firmware slot 3. Example: with IpsSolo and inputs 3 and 4 enabled, only input
                // 4's actions are sent, in slot 3.
                int firmwareIndex = inputConfig.InputIndex;

                if (OemSettings.Current.IpsSolo &&
                    inputConfig.InputIndex == 4)
                {
                    firmwareIndex = 3;
                }

                if (inputConfig.Enable == true)
                {
                    int leadingEdgeIndex = 0;
                    // Actions are copied in list order starting at slot 0. Slots beyond the list
                    // length keep whatever they held, such as the preset above.
                    foreach(var inputAction in inputConfig.LeadingEdgeActions)
                    {
                        imagerConfigTips.inputEvtCfgs[firmwareIndex].low_high_action[leadingEdgeIndex] = (byte)inputAction;
                        leadingEdgeIndex++;
                    }

                    int trailingEdgeIndex = 0;
                    foreach (var inputAction in inputConfig.TrailingEdgeActions)
                    {
                        imagerConfigTips.inputEvtCfgs[firmwareIndex].high_low_action[trailingEdgeIndex] = (byte)inputAction;
                        trailingEdgeIndex++;
                    }
                }
                else
                {
                    // A disabled input clears every leading-edge and trailing-edge action slot.
                    for (int i = 0; i < imagerConfigTips.inputEvtCfgs[firmwareIndex].low_high_action.Length; i++)
                    {
                        imagerConfigTips.inputEvtCfgs[firmwareIndex].low_high_action[i] = 0;
                    }
                    for (int i = 0; i < imagerConfigTips.inputEvtCfgs[firmwareIndex].high_low_action.Length; i++)
                    {
                        imagerConfigTips.inputEvtCfgs[firmwareIndex].high_low_action[i] = 0;
                    }
                }
            }

            foreach (var outputConfig in iOEventsConfig.OutputEventConfigs.Values)
            {
                // skip any outputs beyond the Imager's input events config..
                if (outputConfig.OutputIndex >= imagerConfigTips.outputEvtCfgs.Count)
                    continue;

                // Enabled outputs get their action code, and pulsed ones also get pulse timing in
                // the matching outputPulseCfgs slot. A disabled output only has its action set to
                // 0, so its pulse settings stay as they were.
                if (outputConfig.Enable == true)
                {
                    imagerConfigTips.outputEvtCfgs[outputConfig.OutputIndex].output_event = (byte)outputConfig.Action;
                    if (outputConfig.Pulse == true)
                    {
                        imagerConfigTips.outputEvtCfgs[outputConfig.OutputIndex].pulse = 1;

                        uint delayDuration;
                        byte delayUnit;
                        uint pulseDuration;
                        byte pulseUnit;
                        // CalculatePulseOutputParameters supplies the durations and multipliers.
                        // The mode fields below come straight from the configured DelayUnit and
                        // PulseUnit enums.
                        outputConfig.CalculatePulseOutputParameters(out delayDuration, out delayUnit, out pulseDuration, out pulseUnit);

                        imagerConfigTips.outputPulseCfgs[outputConfig.OutputIndex].ucOutputAssign = (byte)outputConfig.OutputIndex;
                        imagerConfigTips.outputPulseCfgs[outputConfig.OutputIndex].ucDelayMode = (byte)outputConfig.DelayUnit;
                        imagerConfigTips.outputPulseCfgs[outputConfig.OutputIndex].ucDelayMultiplier = delayUnit;
                        imagerConfigTips.outputPulseCfgs[outputConfig.OutputIndex].uliDelayDuration = delayDuration;
                        imagerConfigTips.outputPulseCfgs[outputConfig.OutputIndex].ucPulseMode = (byte)outputConfig.PulseUnit;
                        imagerConfigTips.outputPulseCfgs[outputConfig.OutputIndex].ucPulseMultiplier = pulseUnit;
                        imagerConfigTips.outputPulseCfgs[outputConfig.OutputIndex].uliPulseDuration = pulseDuration;
                    }
                    else
                    {
                        imagerConfigTips.outputEvtCfgs[outputConfig.OutputIndex].pulse = 0;
                    }
                }
                else
                {
                    imagerConfigTips.outputEvtCfgs[outputConfig.OutputIndex].output_event = 0;
                }
            }
        }

        private void BuildIOConfig(ref ImagerConfigurationTips imagerConfigTips)
        {
            // magic numbers ioConfig
            int inputCtr = 0;
            // Six debounce selections are read from positions 0 to 5 in order, so
            // InputsDebounceSelect needs at least six entries. Relay enables, sparse-spit
            // increment and external IO come from configuration; lockout and debug bits are always
            // 0.
            imagerConfigTips.ioConfig.input_0_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputCtr++];
            imagerConfigTips.ioConfig.input_1_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputCtr++];
            imagerConfigTips.ioConfig.input_2_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputCtr++];
            imagerConfigTips.ioConfig.input_3_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputCtr++];
            imagerConfigTips.ioConfig.input_4_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputCtr++];
            imagerConfigTips.ioConfig.input_5_DebounceSelect = (byte)m_configuration.IOConfig.InputsDebounceSelect[inputCtr++];
            imagerConfigTips.ioConfig.output_1_RelayEnable = m_configuration.IOConfig.Output1RelayEnable;
            imagerConfigTips.ioConfig.output_2_RelayEnable = m_configuration.IOConfig.Output2RelayEnable;
            imagerConfigTips.ioConfig.sparseSpitIncrement = (byte)m_configuration.LineConfig.GlobalPenConfig.SparseSpitIncrement;
            imagerConfigTips.ioConfig.lockout = 0;
            imagerConfigTips.ioConfig.hardwareDebugBits = 0;
            imagerConfigTips.ioConfig.externalIO = (byte)m_configuration.IOConfig.ExternalIO;
        }

        private void BuildSensorConfig(ref ImagerConfigurationTips imagerConfigTips, 
                                       SensorConfig sensor)
        {
            imagerConfigTips.sensorConfig.resolutionSelect = (byte)sensor.ResolutionSelect;

            // The daisy-chained sensor setting is used when the device Number is above 1 and
            // encoder and sensor are not independent system-wide, or when the sensor input itself
            // is DaisyChain. It selects input 5 with no inversion and leading edge off. Otherwise
            // the configured values are sent, with leadingEdgeSelect taking TriggerOnTrailingEdge.
            if ((TipsController.Current.Configuration.IndependentEncoderAndSensor == false && m_configuration.Number > 1) ||
                 sensor.InputSelect == SensorConfig.SensorInput.DaisyChain)
            {
                imagerConfigTips.sensorConfig.inputInvert = false;
                imagerConfigTips.sensorConfig.leadingEdgeSelect = false;
                imagerConfigTips.sensorConfig.sensorInputSelect = 5;
            }
            else
            {
                imagerConfigTips.sensorConfig.inputInvert = sensor.DarkON;
                imagerConfigTips.sensorConfig.leadingEdgeSelect = sensor.TriggerOnTrailingEdge;
                imagerConfigTips.sensorConfig.sensorInputSelect = (byte)sensor.InputSelect;
            }
            imagerConfigTips.sensorConfig.sensorFreeRunLoopCount = sensor.FreeRunLoopCount;
        }

        private void BuildEncoderConfig(ref ImagerConfigurationTips imagerConfigTips, 
                                        EncoderConfig encoder)
        {
            // Resampling starts off, and the configured divider is sent unless a mode below
            // overrides it.
            imagerConfigTips.encoderConfig.encoderDPI = (ushort)encoder.Dpi;
            imagerConfigTips.encoderConfig.encoder_B_InputSelect = (byte)encoder.BInputSelect;
            imagerConfigTips.encoderConfig.encoderFreeRunDivider = encoder.FreeRunDivider;
            imagerConfigTips.encoderResampleModeSelect = 0;
            imagerConfigTips.encoderResampleMode = 0;

            // Same daisy-chain rule as for the sensor; here it means encoder A input 5 and mode 0.
            if ((TipsController.Current.Configuration.IndependentEncoderAndSensor == false && m_configuration.Number > 1) ||
                 encoder.ModeSelect == EncoderConfig.Mode.DaisyChain)
            {
                imagerConfigTips.encoderConfig.encoder_A_InputSelect = 5;
                imagerConfigTips.encoderConfig.modeSelect = 0;
            }
            else
            {
                imagerConfigTips.encoderConfig.encoder_A_InputSelect = (byte)encoder.AInputSelect;
                imagerConfigTips.encoderConfig.modeSelect = (byte)encoder.ModeSelect;

                // The configured mode is sent as modeSelect, except where a case below overrides
                // it.
                switch (encoder.ModeSelect)
                {
                    case EncoderConfig.Mode.OneChannel:
                        // Resampling sets the divider to ResampleDpi / Dpi × 8192, truncated.
                        // Example: 600 over 300 dpi gives 16384.
                        if (encoder.EnableResample == true)
                        {
                            imagerConfigTips.encoderResampleModeSelect = 1;
                            imagerConfigTips.encoderResampleMode = 0;
                            imagerConfigTips.encoderConfig.encoderFreeRunDivider = (uint)((double)encoder.ResampleDpi / (double)encoder.Dpi * 8192.0);  //force resample dpi
                        }
                        break;

                    case EncoderConfig.Mode.TwoChannel:
                        // Reversed inputs swap the configured A and B input selections.
                        if (encoder.EnableIputsReversed == true)
                        {
                            imagerConfigTips.encoderConfig.encoder_A_InputSelect = (byte)encoder.BInputSelect;
                            imagerConfigTips.encoderConfig.encoder_B_InputSelect = (byte)encoder.AInputSelect;
                        }
                        if (encoder.EnableResample == true)
                        {
                            // Both settings need to be set to get the resample engine turned on:
                            // software controlled, U mode.
                            imagerConfigTips.encoderResampleModeSelect = 1;
                            imagerConfigTips.encoderResampleMode = 0;

                            imagerConfigTips.encoderConfig.encoderFreeRunDivider = (uint) ((double) encoder.ResampleDpi / (double) encoder.Dpi * 8192.0);  //force resample dpi
                        }
                        break;

                    case EncoderConfig.Mode.SensorSensor:
                        // resample using two sensors
                        imagerConfigTips.encoderConfig.modeSelect = 1;
                        // Two-sensor mode forces modeSelect 1 (set just above), input B 2,
                        // resample mode 1 and a divider of 2097152 / Dpi / DistanceBetweenSensors,
                        // truncated. Example: 300 dpi and a distance of 4 give 1747.
                        imagerConfigTips.encoderConfig.encoder_B_InputSelect = 2;
                        imagerConfigTips.encoderConfig.encoderFreeRunDivider = (uint)(2097152.0 / encoder.Dpi / encoder.DistanceBetweenSensors);
                        imagerConfigTips.encoderResampleModeSelect = 1;
                        imagerConfigTips.encoderResampleMode = 1;
                        break;

                    case EncoderConfig.Mode.AutoEncoder:
                        // AutoEncoder keeps the configured A input but sends mode 0.
                        imagerConfigTips.encoderConfig.modeSelect = 0;
                        break;
                }
            }
        }

        /// <summary>
        /// Handle the power up message from the imager.  
        /// </summary>
        /// <param name="eventData"></param>
        private void OnImagerPowerUp(object eventData)
        {
            // Stores the power-up message before anything reads FirmwareVersion. With automatic
            // updates on and a stored image whose version differs, only FirmwareUpgradeEvent is
            // published, and no update starts here; UpdateFirmwareIfRequired is the method that
            // starts one. Otherwise the stack light is refreshed.
            Imager.PowerUpEvent eventObject = (Imager.PowerUpEvent)eventData;
            m_powerUpMsg = eventObject.PowerUpMsg;

            Logger.AddLog(LogType.DebugLog, m_configuration.ShortNameWithLine,
                string.Format("PowerUp, Firmware Version: {0}", FirmwareVersion));

            // The hardware type is derived here from the reported firmware version, whereas
            // UpdateFirmwareIfRequired takes it from configuration.
            JetEngineHardwareType engineType = Configuration.ExtractHardwareType(FirmwareVersion);
            bool updateFirmware = false;
            FirmwareImage image = null;

            if (TipsController.Current.Configuration.AutomaticFirmwareUpdate)
            {
                image = TipsController.Current.GetFirmwareImage(engineType);
                if ((image != null) && (FirmwareVersion != image.Version))
                {
                    updateFirmware = true;
                }
            }

            if (updateFirmware == true && image != null)
            {
                EventManager.FireEvent(Configuration.Guid,
                    new FirmwareUpgradeEvent
                    {
                        PrintController = this,
                        PrinterFirmwareVersion = FirmwareVersion,
                        DirectorFirmwareVersion = image.Version
                    });
            }
            else
            {
                OnUpdateFirmwareNotRequired();
            }
        }

        private void UpdateInkDatabase(PowerUpMsg powerUpMsg)
        {
            // uploadInk is fixed at true, so the database contents are always sent, under the
            // object lock.
            bool uploadInk = true;

            StringVersion version;
            StringVersion.TryParse(InkTypes.Current.Revision, out version);
            if (uploadInk == true)
            {
                lock (this)
                {
                    Logger.AddLog(LogType.DebugLog,
                        m_configuration.ShortNameWithLine,
                        string.Format("Attempting to Upload Ink Database {0} to {1}", version, m_configuration.IPAddress));
                    m_imager.SendLoadInkDatabase(InkTypes.Current.ReadContents());
                }
            }
        }

        /// <summary>
        /// Updates hardware firmware if required.
        /// </summary>
        /// <remarks>Assumes that client has locked "this" object</remarks>
        public void UpdateFirmwareIfRequired()
        {
            // Expects the caller to hold the lock, as the remarks say. An update starts only when
            // the version is known (nonzero), an image exists, the versions differ and no update
            // is already running.
            if (TipsController.Current.Configuration.AutomaticFirmwareUpdate)
            {
                JetEngineHardwareType engineType = m_configuration.GetHardwareType();
                FirmwareImage image = TipsController.Current.GetFirmwareImage(engineType);

                // If the firmware on the printer does not match the director, and the firmware is not currently updating,
                // send the updated firmware.
                if (FirmwareVersion != 0 && image != null && 
                    FirmwareVersion != image.Version && 
                    m_currentStatus.State != ControllerState.UpdatingFW)
                {
                    // The link is closed and the state set to UpdatingFW first, so
                    // OnImagerDisconnected neither reconnects nor overwrites the state while the
                    // loader runs. The fresh PowerUpMsg replaces the old version figures.
                    m_imager.Disconnect();
                    m_powerUpMsg = new PowerUpMsg();
                    m_currentStatus.State = ControllerState.UpdatingFW;
                    EventManager.FireEvent(Configuration.Guid, 
                                           new UpdateStatusEvent());
                    if (image.ImageReady == false)
                    {
                        // Image data is loaded lazily. If no data results, the state returns to
                        // NotConnected and ConnectThread is signalled, so normal operation resumes
                        // without an update.
                        image.LoadImageData();
                    }
                    if (image.ImageData != null)
                    {
                        Logger.AddLog(LogType.DebugLog,
                            m_configuration.ShortNameWithLine,
                            string.Format("Attempting to Update Firmware {0} to {1}. Hardware Type {2}. MACAddress {3}",
                                image.Version, m_configuration.IPAddress, engineType.ToString(), m_configuration.MACAddress.ToString()));
                        // OnFirmwareUpdateDone receives the completion. The loader stays assigned
                        // until a later call reaches the disposal branch below.
                        m_firmwareLoader = new V4FirmwareLoader(image);
                        EventManager.Subscribe(m_firmwareLoader.Id, typeof(V4FirmwareLoader.FirmwareUpdateDoneEvent), Configuration.Guid, OnFirmwareUpdateDone);
                        m_firmwareLoader.BeginFirmwareUpdate(m_configuration.IPAddress);
                    }
                    else
                    {
                        m_currentStatus.State = ControllerState.NotConnected;
                        EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
                        m_connectEvent.Set();
                    }
                }
                else
                {
                    // The conditions do not match to write the firmware.  
                    // Dispose the firmware loader.
                    // Critical: Don't mess with the state.  This function gets called in 
                    // OnImagerStatus during a state transition.
                    if ((m_currentStatus.State != ControllerState.UpdatingFW) && m_firmwareLoader != null)
                    {
                        // A loader left over from a finished update is unsubscribed and disposed
                        // here, never while the state is UpdatingFW.
                        EventManager.UnSubscribe(m_firmwareLoader.Id,
                                                 typeof(V4FirmwareLoader.FirmwareUpdateDoneEvent),
                                                 Configuration.Guid);
                        m_firmwareLoader.Dispose();
                        m_firmwareLoader = null;
                    }
                }
            }
        }

        private void OnFirmwareUpdateDone(object eventData)
        {
            // Success and failure end the same way. After logging, the thread that delivered the
            // event sleeps 15000 ms; then the state returns to NotConnected and ConnectThread is
            // signalled to reconnect. The loader stays assigned until UpdateFirmwareIfRequired
            // disposes it.
            V4FirmwareLoader.FirmwareUpdateDoneEvent ev = (V4FirmwareLoader.FirmwareUpdateDoneEvent)eventData;
            if (ev.ErrorOccurred)
            {
                // If we don't have the correct firmware we can't run 
                Logger.AddLog(LogType.SystemAlarm,
                    m_configuration.ShortNameWithLine,
                    Resources.FirmwareUpdateErrorMessage,
                    ev.ErrorMessage);
            }
            else
            {
                Logger.AddLog(LogType.DebugLog,
                    m_configuration.ShortNameWithLine,
                    string.Format("Successfully updated firmware to {0}", m_configuration.IPAddress));
            }
            // Allow printer some time to come back up after a firmware update
            Thread.Sleep(15000);

            m_currentStatus.State = ControllerState.NotConnected;
            EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
            m_connectEvent.Set();
        }

        #endregion Status

        #region Thread
        /// <summary>
        /// Verifies connectivity to controller.
        /// </summary>
        private void ConnectThread()
        {
            // Waits on kill (index 0) and connect (index 1). With no reconnect pending it waits
            // indefinitely. Once one is pending, each wait times out after 10000 ms and the
            // attempt repeats, so a failing connection is retried about every 10 seconds until it
            // succeeds or the kill event arrives.
            m_connectThreadRunning = true;

            WaitHandle[] waitHandles = new WaitHandle[]
                {
                    m_killThreadEvent,
                    m_connectEvent,
                };

            bool terminate = false;
            bool reconnect = false;
            try
            {
                while (!terminate)
                {
                    int waitIndex;

                    if (reconnect)
                    {
                        waitIndex = ThreadUtil.WaitAny(waitHandles, 10000, false);
                    }
                    else
                    {
                        waitIndex = ThreadUtil.WaitAny(waitHandles);
                    }

                    // A wait that ends on neither handle leaves reconnect unchanged, so a pending
                    // reconnect is simply retried.
                    if (waitIndex == 0)
                    {
                        terminate = true;
                    }
                    else if (waitIndex == 1)
                    {
                        reconnect = true;
                    }
                    if (!terminate)
                    {
                        if (reconnect)
                        {
                            if(m_configuration.IPAddress.ToString() != "0.0.0.0")
                            {
                                // On success the reconnect is cleared and the disconnect warning
                                // is sent with true. The state is not changed here; the first
                                // status message moves it out of NotConnected in OnImagerStatus.
                                if (m_imager.Connect(m_configuration.IPAddress, m_configuration.UseEmulator) == true)
                                {
                                    Logger.AddLog(LogType.DebugLog, m_configuration.ShortNameWithLine, "Connected");
                                    reconnect = false;
                                    if (m_currentStatus.State != ControllerState.UpdatingFW)
                                    {
                                        // The large command-logging level is requested on connect
                                        // only when it is enabled and no firmware update is
                                        // running.
                                        if (m_configuration.EnableCommandLogging)
                                        {
                                            m_imager.SendLoggingRequest(COMMAND_LOGGING_64KBYTES, LOG_OFF_ALL);
                                        }

                                    }
                                    EventManager.FireEvent(m_configuration.Guid, new ErrorEvent(ErrorAndWarningCodes.JET_ENGINE_DISCONNECT, ErrorType.Warning, m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, true));
                                }
                                else
                                {
                                    // A failed attempt reports NotConnected and leaves reconnect
                                    // true for the next timeout.
                                    m_currentStatus.State = ControllerState.NotConnected;
                                    EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
                                }
                            }
                        }
                    }
                }
            }
            catch (ThreadAbortException)
            {
            }
            finally
            {
                m_connectThreadRunning = false;
            }
        }
        #endregion Thread

        #region Event Handlers

        /// <summary>
        /// Sends hardware configuration to printer and requests to save it if requested.
        /// </summary>
        /// <param name="eventData"></param>
        private void OnSendHardwareConfiguration(object eventData)
        {
            // Broadcast handler that acts when the event names this device or its line. The
            // logging level is chosen from EnableCommandLogging, then the hardware configuration
            // is sent without a save request.
            SendHardwareConfigurationEvent sendConfigEvent = (SendHardwareConfigurationEvent)eventData;
            if (sendConfigEvent.Id == m_configuration.Guid ||
                sendConfigEvent.Id == m_configuration.LineConfig.Guid)
            {
                if (m_configuration.EnableCommandLogging)
                {
                    m_imager.SendLoggingRequest(COMMAND_LOGGING_64KBYTES, LOG_OFF_ALL);
                }
                else
                {
                    m_imager.SendLoggingRequest(COMMAND_LOGGING_64BYTES, LOG_OFF_ALL);
                }
                SendHardwareConfiguration(false);
            }
        }

        /// <summary>
        /// Notifies printcontroller the change and updates the time on all pens
        /// </summary>
        /// <param name="eventData">SystemTimeChangedEvent</param>
        private void OnSystemTimeChanged(object eventData)
        {
            SystemTimeChangedEvent changedEvent = (SystemTimeChangedEvent)eventData;
            // Each system time change re-sends the Imager clock.
            SetJetEngineTime();
        }

        /// <summary>
        /// Update jet engine real time clock with local time to use with pen time logging
        /// </summary>
        private void SetJetEngineTime()
        {
            // Subtracting DateTime values ignores their Kind, so local wall-clock time is counted
            // from the epoch start built above and sent as whole seconds. Example: one minute of
            // local time past that start gives 60.
            DateTime epochStartTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            TimeSpan timeSinceEpoch = DateTime.Now - epochStartTime;
            m_imager.SendSetRtc((uint)timeSinceEpoch.TotalSeconds);
        }

        /// <summary>
        /// Purges the pens by priming and wiping them.
        /// </summary>
        internal void PurgePens()
        {
            // Completion arrives as a PurgeDone message, which OnPurgeDone republishes.
            m_imager.SendTestPurge();
        }

        private void OnAdjustPenOffset(object eventData)
        {
            // Acts only for this device's Guid. Each nonzero ShiftSensorOffset is sent once and
            // then reset to 0 in the configuration, so repeated events do not shift a pen twice.
            // SendShiftPenOffsets does the same without the Guid check.
            AdjustPenOffsetEvent penOffsetEvent = (AdjustPenOffsetEvent)eventData;
            if (penOffsetEvent.Id == m_configuration.Guid)
            {
                foreach (PenConfig config in m_configuration.PenConfigs)
                {
                    if (config.ShiftSensorOffset != 0)
                    {
                        m_imager.SendShiftPenOffset(config.GetPenStallId(), config.ShiftSensorOffset);
                        config.ShiftSensorOffset = 0;
                    }
                }
            }
        }

        private void OnStackLightControl(object eventData)
        {
            // The first part drives the stack light itself and the second part the digital
            // outputs; events for other lines are ignored.
            StackLightControlEvent stackLightControlEvent = (StackLightControlEvent)eventData;
            if (stackLightControlEvent.LineId != m_configuration.LineConfig.Guid)
            {
                return;
            }

            // check if alarm light is enabled.
            bool enabled;
            // With the stack light enabled, every request is sent except that the ALARM output is
            // gated by error type. Errors and ink errors need EnableStackLightAlarmOnErrors,
            // warnings and ink warnings need EnableStackLightAlarmOnWarnings, and any other type
            // is always sent.
            if (m_configuration.EnableStackLight)
            {
                // check if alarms should flash based on warnings or errors
                enabled = true;
                if (stackLightControlEvent.OutputSelect == StackLightOutput.ALARM)
                {
                    switch (stackLightControlEvent.ErrorType)
                    {
                        case ErrorType.Error:
                        case ErrorType.InkError:
                            enabled = m_configuration.EnableStackLightAlarmOnErrors;
                            break;

                        case ErrorType.Warning:
                        case ErrorType.InkWarning:
                            enabled = m_configuration.EnableStackLightAlarmOnWarnings;
                            break;
                    }
                }

                if (enabled)
                {
                    m_imager.SendStackLightControl(
                        (byte)stackLightControlEvent.OutputSelect,
                        (byte)stackLightControlEvent.RequestedState);
                }
            }

            // send alarm here, set alarm has nothing to do with stack light output.
            if (stackLightControlEvent.OutputSelect == StackLightOutput.ALARM)
            {
                // ALARM requests stop here. The output-channel logic below runs for the other
                // colours whether or not the stack light is enabled.
                return;
            }

            // turn on/off output channel(s) based on this event.
            foreach (var outputEvent in m_configuration.IOEventsConfig.OutputEventConfigs.Values)
            {
                // For each enabled output event, a SystemReady GREEN request switches the output
                // on whatever its action. Otherwise SOLID or FLASH means on and any other state
                // means off. RED drives outputs whose action is Error or InkError with the
                // matching error type; YELLOW drives those with WarningFromImager or InkWarning.
                // Outputs 1 and 2, when driven, also record the value as their relay-enable
                // setting.
                if (outputEvent.Enable == true)
                {
                    if (stackLightControlEvent.ErrorType == ErrorType.SystemReady &&
                        stackLightControlEvent.OutputSelect == StackLightOutput.GREEN)
                    {
                        SetOutputValue(outputEvent.OutputNumber, true);
                    }
                    else
                    {
                        bool enable = (stackLightControlEvent.RequestedState == StackLightState.SOLID ||
                            stackLightControlEvent.RequestedState == StackLightState.FLASH);

                        if (stackLightControlEvent.OutputSelect == StackLightOutput.RED)
                        {
                            if ((outputEvent.Action == OutputEventConfig.OutputAction.Error &&
                                stackLightControlEvent.ErrorType == ErrorType.Error) ||
                                (outputEvent.Action == OutputEventConfig.OutputAction.InkError &&
                                stackLightControlEvent.ErrorType == ErrorType.InkError))
                            {
                                SetOutputValue(outputEvent.OutputNumber, enable);

                                // update the output parameters if the setting is changed from the GUI
                                if (outputEvent.OutputNumber == 1)
                                    m_configuration.IOConfig.Output1RelayEnable = enable;
                                else if (outputEvent.OutputNumber == 2)
                                    m_configuration.IOConfig.Output2RelayEnable = enable;
                            }
                        }

                        if (stackLightControlEvent.OutputSelect == StackLightOutput.YELLOW)
                        {
                            if ((outputEvent.Action == OutputEventConfig.OutputAction.WarningFromImager &&
                                stackLightControlEvent.ErrorType == ErrorType.Warning) ||
                                (outputEvent.Action == OutputEventConfig.OutputAction.InkWarning &&
                                stackLightControlEvent.ErrorType == ErrorType.InkWarning))
                            {
                                SetOutputValue(outputEvent.OutputNumber, enable);
                                // update the output parameters if the setting is changed from the GUI
                                if (outputEvent.OutputNumber == 1)
                                    m_configuration.IOConfig.Output1RelayEnable = enable;
                                else if (outputEvent.OutputNumber == 2)
                                    m_configuration.IOConfig.Output2RelayEnable = enable;
                            }
                        }
                    }
                }
            }
        }

        private void OnErrorCleared(object eventData)
        {
            ErrorClearedEvent errorClearedEvent = (ErrorClearedEvent)eventData;
            // Matches on the ShortNameWithLine prefix, so pen errors named ShortNameWithLine.PenX
            // also trigger the request. The pen IDs are only requested when the controller is
            // Idle.
            if (errorClearedEvent.ErrorRecord.Source.StartsWith(m_configuration.ShortNameWithLine))
            {
                // When an error of this printer is cleared, request the pen IDs again.
                SendGetPenIds();
            }
        }

        private void OnImagerPenIds(object eventData)
        {
            // handle response GET_PEN_IDS
            Imager.ImagerPenIdsEvent penIdsEvent = (Imager.ImagerPenIdsEvent)eventData;

            // Cleared errors for this device are removed, then PenIds is rebuilt from scratch with
            // letters assigned from A in reply order. Example: three IDs in the reply fill A, B
            // and C.
            TIPSSystem.Utilities.ErrorManager.Current.RemoveClearedErrors(m_configuration.ShortNameWithLine);
            m_configuration.PenIds.Clear();
            PenLetter penLetter = PenLetter.A;

            foreach (PenIdsResponse.PenCartridgeId penid in penIdsEvent.PenIds)
            {
                m_configuration.PenIds.Add(penLetter++, penid.penId);
            }
            // With no powered bulk cartridge, the bulk volumes are reset and both bulk-ink events
            // cleared, so a bulk alarm does not stay raised without a bulk cartridge.
            if(!BulkPenExists())
            {
                this.PrintMonitor.ResetBulkEmptyVolumes();
                EventManager.FireEvent(System.Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, ErrorType.InkWarning, this.Configuration.ShortNameWithLine, this.Configuration.LineConfig.Guid, true));
                EventManager.FireEvent(System.Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_ERROR, ErrorType.InkError, this.Configuration.ShortNameWithLine, this.Configuration.LineConfig.Guid, true));
            }
            EventManager.FireEvent(Configuration.Guid,
                       new UpdateStatusEvent());

            // Published with false here; OnGetPenIds publishes true when no reply arrives in time.
            EventManager.FireEvent(Configuration.Guid,
                       new GetPenIdsResult(Configuration.Guid, false));
            // Releases a waiting RetrievePenIds caller. m_imagerEventData is not set, so that
            // caller relies on the signal alone.
            if (m_imagerEvent != null)
            {
                m_imagerEvent.Set();
            }
        }

        private Dictionary<PenLetter, uint> GetDefaultFirstImagePixels()
        {
            // Builds each pen's first image pixel from the hardware table, scaled by
            // m_printResolution / 300. Example: 600 dpi gives 2.0, so a table value of 10 becomes
            // 20.
            PenLetter[] ipsPenOrder = this.m_configuration.GetPenOrder();
            Dictionary<PenLetter, uint> penImages = new Dictionary<PenLetter, uint>();

            double scale = m_printResolution / 300.0;

            int[] fip = Constants.FirstImagePixels(GetHardwareType());
            if (m_configuration.JetEngineType.IsPrintControllerDerivative())
            {
                // Print-controller derivatives use the table reversed and assign it in GetPenOrder
                // order, so the table needs at least as many entries as that order has pens.
                int[] fip2 = Constants.FirstImagePixels(GetHardwareType());
                Array.Reverse(fip2);

                int j = 0;

                foreach (PenLetter penLetter in ipsPenOrder)
                {
                    penImages.Add(penLetter, (uint)(scale * fip2[j]));
                    j++;
                }
            }
            else
            {
                // Other hardware maps letters directly: A uses entry 0, D entry 2, and B and C
                // swap entries 1 and 3 under BottomOnTop mounting. Example: table {10, 20, 30, 40}
                // with BottomOnTop gives B 40 and C 20; otherwise B 20 and C 40. Letters other
                // than A to D get no entry.
                foreach (PenLetter penLetter in ipsPenOrder)
                {
                    switch (penLetter)
                    {
                        case PenLetter.A:
                            penImages.Add(penLetter, (uint)(scale * fip[0]));
                            break;

                        case PenLetter.B:
                            if (this.m_configuration.LineConfig.DefaultPenMounting == PenMounting.BottomOnTop)
                                penImages.Add(penLetter, (uint)(scale * fip[3]));
                            else
                                penImages.Add(penLetter, (uint)(scale * fip[1]));
                            break;

                        case PenLetter.C:
                            if (this.m_configuration.LineConfig.DefaultPenMounting == PenMounting.BottomOnTop)
                                penImages.Add(penLetter, (uint)(scale * fip[1]));
                            else
                                penImages.Add(penLetter, (uint)(scale * fip[3]));
                            break;

                        case PenLetter.D:
                            penImages.Add(penLetter, (uint)(scale * fip[2]));
                            break;
                    }
                }
            }
            return penImages;
        }

        /// <summary>
        /// Request the Digital Director to reposition the pen image sensor trigger offset
        /// </summary>
        public void SendShiftPenOffsets()
        {
            // Same per-pen send-and-reset as OnAdjustPenOffset, without checking any event Guid.
            foreach (PenConfig config in m_configuration.PenConfigs)
            {
                if (config.ShiftSensorOffset != 0)
                {
                    m_imager.SendShiftPenOffset(config.GetPenStallId(), config.ShiftSensorOffset);
                    config.ShiftSensorOffset = 0;
                }
            }
        }

        /// <summary>
        /// Request the Digital Director to generate stitching tables and store them into the printhead controller board
        /// </summary>
        public void SendGenerateStitchingTable()
        {
            // First image pixels are recomputed into PenConfigs before the table is built, so the
            // table reflects the current resolution and disable counts. Only pens A to D get table
            // entries; other letters are skipped.
            StitchTableParams stitchTableParams = new StitchTableParams();

            SetFirstImagePixelAndSubPixelForPens();

            int ctr = 0;
            foreach (PenConfig penConfig in m_configuration.PenConfigs)
            {
                bool printDirection;
                // Same direction rule as the pen configuration: right-to-left uses PrintDirection
                // as configured, otherwise it is inverted.
                if (m_configuration.LineConfig.ConveyorDirection == ConveyorDirection.RightToLeft)
                {
                    printDirection = penConfig.PrintDirection;
                }
                else
                {
                    printDirection = !penConfig.PrintDirection;
                }
                StitchTableParams.StitchTableVariables stitchTableVariables = null;
                switch (penConfig.PenLetter)
                {
                    case PenLetter.A:
                        stitchTableVariables = stitchTableParams.penA;
                        break;

                    case PenLetter.B:
                        stitchTableVariables = stitchTableParams.penB;
                        break;

                    case PenLetter.C:
                        stitchTableVariables = stitchTableParams.penC;
                        break;

                    case PenLetter.D:
                        stitchTableVariables = stitchTableParams.penD;
                        break;
                }

                if (stitchTableVariables != null)
                {
                    // For an Up pen, a true direction gives printDirection and columnSelect 0 with
                    // normal pixel order. For other pens it gives 1 with reversed order. A false
                    // direction swaps the 0 and 1.
                    if(penConfig.PenDirection == PenDirection.Up)
                    {
                        stitchTableVariables.printDirection = (byte) (printDirection ? 0 : 1);
                        stitchTableVariables.columnSelect = (byte) (printDirection ? 0 : 1);
                        stitchTableVariables.pixelOrdering = 0;  // normal
                    }
                    else
                    {
                        stitchTableVariables.printDirection = (byte)(printDirection ? 1 : 0);
                        stitchTableVariables.columnSelect = (byte)(printDirection ? 1 : 0);
                        stitchTableVariables.pixelOrdering = 1;  // reverse
                    }

                    stitchTableVariables.leadingJetsToDisable = 0;
                    // Disabled jets are taken from the trailing end only; the leading end is
                    // always 0.
                    stitchTableVariables.trailingJetsToDisable = (uint)penConfig.PixelsToDisable;

                    stitchTableVariables.firstImagePixel   = penConfig.FirstImagePixel;
                    stitchTableVariables.firstImageSubPixel = penConfig.FirstImageSubPixel;

                    stitchTableVariables.horizontalResolution = (uint)(m_printResolution);

                    // Column count follows the line's vertical resolution: 10 for 150 dpi, 1 for
                    // 300 dpi, and 2 for 600 dpi or any other value.
                    switch (m_configuration.LineConfig.VerticalResolution)
                    {
                        case VerticalResolution.DPI_150:
                            stitchTableVariables.numOfColumns = 10;
                            break;
                        case VerticalResolution.DPI_300:
                            stitchTableVariables.numOfColumns = 1;
                            break;
                        case VerticalResolution.DPI_600:
                        default:
                            stitchTableVariables.numOfColumns = 2;
                            break;
                    }

                    // flags becomes 1 through double-speed printing or through an ink type whose
                    // HighSpeedMode is true; either source alone is enough.
                    stitchTableVariables.flags = (byte)(m_configuration.LineConfig.EnableDoubleSpeedPrinting ? 
                        1 : 0);

                    InkType inkType = PenToInkType(penConfig);
                    if (inkType.HighSpeedMode != null)
                    {
                        stitchTableVariables.flags |= (byte)(inkType.HighSpeedMode.Value ? 1 : 0);
                    }
                    // A SingleColumnMode of true forces one column whatever the vertical
                    // resolution. PenToInkType sets it true for custom drive parameters on
                    // non-Incjet cartridges.
                    if (inkType.SingleColumnMode != null)
                    {
                        if (inkType.SingleColumnMode.Value == true)
                            stitchTableVariables.numOfColumns = 1;
                    }
                }
                ctr++;
            }

            m_imager.SendGenerateStitchingTable(stitchTableParams);
        }

        /// <summary>
        /// Sets the first image pixel and subpixel for the penconfigurations
        /// Uses the value of the printresolution to properly set those parameters
        /// </summary>
        private void SetFirstImagePixelAndSubPixelForPens()
        {
            // set initial starting pens, Get defaults for UI Pens
            Dictionary<PenLetter, uint> imagePixels = GetDefaultFirstImagePixels();
            // Every pen starts at its default pixel with subpixel 0. Within each pen group the
            // PixelsToDisable values accumulate. Half the running total, by integer division and
            // scaled by printScale, is added to the pixel, and an odd total sets subpixel 1.
            double printScale = m_printResolution / 300.0;  // firstImagePixel are measured at a 300 printResolution

            foreach (var penConfig in this.m_configuration.PenConfigs)
            {
                // Every configured pen letter must appear in GetPenOrder, because the dictionary
                // indexer throws KeyNotFoundException for a missing key.
                penConfig.FirstImagePixel = imagePixels[(PenLetter)penConfig.PenLetter];
                penConfig.FirstImageSubPixel = 0;
            }

            // Non-derivative hardware on a right-to-left conveyor accumulates from the group's
            // last pen back to its first; all other cases go from first to last. Example at 600
            // dpi (scale 2) with pens disabling 3 then 2: forward gives +2 with subpixel 1, then
            // +4 with subpixel 1. Backward gives the second pen +2 with subpixel 0, then the first
            // +4 with subpixel 1.
            if( this.m_configuration.JetEngineType.IsPrintControllerDerivative() == false &&
                this.m_configuration.LineConfig.ConveyorDirection == ConveyorDirection.RightToLeft)
            {
                foreach (var penGroup in this.m_configuration.PenGroupConfigs)
                {
                    int accumulatedPixelsToDisable = 0;
                    var penGroupPens = this.m_configuration.GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
                    for (int i = penGroupPens.Count - 1; i >= 0; i--)
                    {
                        PenConfig penConfig = penGroupPens[i];
                        accumulatedPixelsToDisable += penConfig.PixelsToDisable;

                        penConfig.FirstImagePixel += (uint)((accumulatedPixelsToDisable / 2) * printScale);
                        penConfig.FirstImageSubPixel = (accumulatedPixelsToDisable % 2) > 0 ? (byte)1 : (byte)0;
                    }
                }
            }
            else
            {
                foreach (var penGroup in this.m_configuration.PenGroupConfigs)
                {
                    int accumulatedPixelsToDisable = 0;
                    var penGroupPens = this.m_configuration.GetPens(penGroup.FirstPen, penGroup.NumberOfPens);
                    foreach (PenConfig penConfig in penGroupPens)
                    {
                        accumulatedPixelsToDisable += penConfig.PixelsToDisable;
                        penConfig.FirstImagePixel += (uint)((accumulatedPixelsToDisable / 2) * printScale);
                        penConfig.FirstImageSubPixel = (accumulatedPixelsToDisable % 2) > 0 ? (byte)1 : (byte)0;
                    }
                }
            }
        }

        internal void SendUserVariableValues(byte[] recordBytes)
        {
            Logger.AddLog(LogType.DebugLog, Configuration.ShortName, "Sending INITIALIZE_STATIC_RECORD_DATA");
            m_imager.SendInitializeStaticRecordData(recordBytes);
        }

        internal void SendAlphaCodesTable(byte[] alphaCodeData)
        {
            m_imager.SendAlphaCodesTable(alphaCodeData);
        }

        private void OnImagerLog(object eventData)
        {
            Imager.ImagerLogEvent logEvent = (Imager.ImagerLogEvent)eventData;
            // The imager reports a job record tag it does not recognize.
            if (logEvent.LogMessage.IndexOf("Unsupported job record schema") >= 0)
            {
                // Only log messages containing that text raise a popup, which shows everything
                // after the first '='. Without an '=' the index is -1, so the whole message is
                // shown.
                EventManager.FireEvent(System.Guid.Empty,
                    new AlertPopupEvent(Resources.ResourceManager.GetString("UnsupportedJobSchemaTitle"),
                    string.Format(Resources.ResourceManager.GetString("UnsupportedJobSchema"),
                        logEvent.LogMessage.Substring(logEvent.LogMessage.IndexOf('=') + 1))))
                    ;
            }
        }

        private void OnImagerError(object eventData)
        {
            Imager.ImagerErrorEvent errorEvent = (Imager.ImagerErrorEvent)eventData;
            // Error messages are only ever raised, with false; this handler never sends a clear.
            if (errorEvent.ErrorCode != 24)  // 0x18 -- Error Unit not connected
            {
                EventManager.FireEvent(System.Guid.Empty,
                                       new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_ERROR_CODE,
                                                      errorEvent.ErrorCode,
                                                      ErrorType.Error,
                                                      m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
            }
        }

        private void OnImagerWarning(object eventData)
        {
            Imager.ImagerWarningEvent warningEvent = (Imager.ImagerWarningEvent)eventData;
            // Codes accepted by IsPermanentlySuppressedWarning are dropped, and all others are
            // raised with false.
            if(!IsPermanentlySuppressedWarning(warningEvent.ImagerWarning.warningCode))
            {
                EventManager.FireEvent(System.Guid.Empty,
                                       new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_WARNING_CODE,
                                                      warningEvent.ImagerWarning.warningCode,
                                                      ErrorType.Warning,
                                                      m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
            }
        }

        private void OnImagerReadyToPrint(object eventData)
        {
            Logger.AddLog(LogType.DebugLog,
                          "PrintController",
                          "Received OnImagerReadyToPrint event");
            // The flag is set under the lock. Then the green stack light is requested as SOLID
            // with SystemReady, which OnStackLightControl also turns into switching on enabled
            // output channels. Finally ReadyToPrintEvent is published to this controller's
            // subscribers.
            lock (this)
            {
                Imager.ReadyToPrintEvent readyToPrintEvent = (Imager.ReadyToPrintEvent)eventData;
                m_readyToPrint = true;
                Logger.AddLog(LogType.DebugLog,
                              "PrintController",
                              "Firing PrintController.ReadyToPrintEvent");
                EventManager.FireEvent(Configuration.LineConfig.Guid, 
                    new StackLightControlEvent(Configuration.LineConfig.Guid, StackLightOutput.GREEN, 
                    StackLightState.SOLID, ErrorType.SystemReady));

                EventManager.FireEvent(Configuration.Guid, 
                                       new ReadyToPrintEvent(this));
            }
        }

        public void SendEnablePrinting()
        {
            lock (this)
            {
                // Both flags are cleared after the enable command is sent, so readiness and the
                // database ack must be reported again for the next job.
                m_imager.SendEnablePrinting();
                m_readyToPrint = false;
                m_databaseLoadAckReceived = false;
            }
        }


        public void SendLoadEmbeddedDatabase(string dataFilePath)
        {
            // The flag is cleared before sending, and both steps happen under the lock. An ack
            // handled by OnImagerReceivedAck, which takes the same lock, therefore cannot be
            // erased by this method.
            lock (this)
            {
                m_databaseLoadAckReceived = false;
                m_imager.SendLoadEmbeddedDatabase(dataFilePath);
            }
        }

        public bool RetrieveEmbeddedDatabase(string databaseFile, int timeout, bool throwException)
        {
            bool success = false;
            // Keep-alive messages stay off for the whole exchange and are turned back on at every
            // exit below. The wait happens without the object lock, so handlers that lock can
            // still run.
            m_imager.EnableKeepAliveMessages = false;

            // We don't need to lock this object here, the waitOne would freeze the main thread.
            {
                // We need to make sure to clear out the event data and eventHandle BEFORE sending the
                // request, as the embedDatabase event (from the imager) will be processed too quickly.
                m_imagerEventData = null;
                // Resetting here also discards any earlier signal. The type check after the wait
                // rejects a reply to a different request that set the same shared event.
                m_imagerEvent.Reset();
                m_imager.SendRequestEmbeddedDatabase();

                // Wait for the reply from the imager.
                if (WaitForResult(timeout) && 
                    (m_imagerEventData is Imager.ImagerEmbeddedDatabaseFileEvent))
                {
                    // The received file is used only when it exists and its reported TotalLength
                    // is above 0. databaseFile is deleted and replaced by a copy, then the
                    // received file is deleted. A zero length leaves success false.
                    Imager.ImagerEmbeddedDatabaseFileEvent myEvent = (Imager.ImagerEmbeddedDatabaseFileEvent)m_imagerEventData;

                    if (myEvent != null && File.Exists(myEvent.DataFilePath) == true)
                    {
                        Logger.AddLog(LogType.DebugLog,
                                      m_configuration.ShortName,
                                      string.Format("Retrieved embedded database, total length={0}", myEvent.TotalLength));

                        try
                        {
                            if (myEvent.TotalLength > 0)
                            {
                                if (System.IO.File.Exists(databaseFile) == true)
                                {
                                    System.IO.File.Delete(databaseFile);
                                }
                                System.IO.File.Copy(myEvent.DataFilePath, databaseFile);
                                System.IO.File.Delete(myEvent.DataFilePath);
                                success = true;
                            }
                        }
                        catch (Exception e)
                        {
                            // throwException shows a message box rather than throwing; either way
                            // the method returns false.
                            if (throwException)
                            {
                                CustomMessageBox.Show(string.Format(Resources.DatabaseFileException, e.Message));
                            }
                            success = false;
                        }
                    }
                }
            }

            if (success == false)
            {
                try
                {
                    // If even logging the failure throws, keep-alive is restored and false is
                    // returned without a message box.
                    Logger.AddLog(LogType.SystemAlarm,
                                  m_configuration.ShortNameWithLine,
                                  Resources.DatabaseRetrieveError);
                }
                catch
                {
                    m_imager.EnableKeepAliveMessages = true;
                    return success;
                }

                if (throwException)
                {
                    CustomMessageBox.Show(string.Format(Resources.DatabaseRetrieveError, m_configuration.ShortNameWithLine));
                }
            }
            m_imager.EnableKeepAliveMessages = true;
            return success;
        }

        private void OnImagerEmbeddedDatabaseFileEvent(object eventData)
        {
            // The reply is stored before the event is set, so a waiter released by the signal
            // already sees it. Nothing is stored until Startup has created the event.
            Imager.ImagerEmbeddedDatabaseFileEvent readyEvent = (Imager.ImagerEmbeddedDatabaseFileEvent)eventData;
            if (m_imagerEvent != null)
            {
                m_imagerEventData = eventData;
                m_imagerEvent.Set();
            }
        }

        /// <summary>
        /// Waits for a reply from the imager.
        /// </summary>
        /// <param name="timeout"></param>
        /// <returns>True if the imager replied before the timeout.  False otherwise.</returns>
        public bool WaitForResult(int timeout)
        {
            // The timeout is in milliseconds, and m_imagerEvent must exist, so this needs Startup.
            // Pen-ID, record-count and embedded-database replies all set the same event, so true
            // only means that some reply arrived.
            bool success = true;
            if (!m_imagerEvent.WaitOne(timeout, false))
            {
                success = false;
            }
            return success;
        }


        public uint RetrieveRecordCount()
        {
            uint recordCount = 0;

            // We don't need to lock this object here.  The problem
            // with locking it while we wait is it freezes the main thread (on line change).
            m_imagerEventData = null;
            // Waits 5000 ms. A timeout or a different reply type returns 0, which cannot be told
            // apart from an actual count of 0.
            m_imagerEvent.Reset();
            m_imager.SendRequestRecordCount();

            // Wait for the reply from the imager.
            if (WaitForResult(5000) && (m_imagerEventData is Imager.ImagerRecordCountEvent))
            {
                Imager.ImagerRecordCountEvent myEvent = (Imager.ImagerRecordCountEvent)m_imagerEventData;
                if (myEvent != null)
                {
                    recordCount = (uint)myEvent.RecordCount;
                }
            }

            return recordCount;
        }

        private void OnImagerRecordCountEvent(object eventData)
        {
            Imager.ImagerRecordCountEvent readyEvent = (Imager.ImagerRecordCountEvent)eventData;
            // Same store-then-signal order as the embedded-database handler.
            if (m_imagerEvent != null)
            {
                m_imagerEventData = eventData;
                m_imagerEvent.Set();
            }
        }

        public void ClearEmbeddedDatabase()
        {
            m_imager.SendClearEmbeddedDatabase();
        }

        private void OnImagerRasterBufferReadyForData(object eventData)
        {
            // Under the lock, the page is recorded in the print monitor, then republished as
            // PagePrintedEvent with the page flag, page number, buffer number and remaining FPGA
            // buffer count.
            lock (this)
            {
                Imager.RasterBufferReadyForDataEvent readyForDataEvent = (Imager.RasterBufferReadyForDataEvent)eventData;
                m_printMonitor.PrintedPage(readyForDataEvent.PagePrinted, readyForDataEvent.PageNumber, readyForDataEvent.EncoderCount);
                EventManager.FireEvent(m_configuration.Guid,
                                       new PagePrintedEvent(m_configuration.LineConfig.LineNumber,
                                                            m_configuration.Guid,
                                                            readyForDataEvent.PagePrinted,
                                                            readyForDataEvent.PageNumber,
                                                            readyForDataEvent.BufferNum,
                                                            readyForDataEvent.NumFPGABuffersRemaining));
            }
        }

        public void PrintingStopped()
        {
            // Undoes the raster-buffer subscription added in InitializeToStartJob and restores the
            // 300 default, so the next job starts from the baseline unless PrintResolution is set
            // again.
            EventManager.UnSubscribe(m_imager.Id,
                                     typeof(Imager.RasterBufferReadyForDataEvent),
                                     Configuration.Guid);
            m_printResolution = 300;
        }

        private void OnSendLoggingInformationEvent(object eventData)
        {

            SendLoggingInformationEvent sendLoggingEvent = (SendLoggingInformationEvent)eventData;
            // Same filter and logging-level choice as OnSendHardwareConfiguration, without sending
            // the configuration.
            if (sendLoggingEvent.Id == m_configuration.Guid ||
                sendLoggingEvent.Id == m_configuration.LineConfig.Guid)
            {
                if (m_configuration.EnableCommandLogging)
                {
                    m_imager.SendLoggingRequest(COMMAND_LOGGING_64KBYTES, LOG_OFF_ALL);
                }
                else
                {
                    m_imager.SendLoggingRequest(COMMAND_LOGGING_64BYTES, LOG_OFF_ALL);
                }
            }
        }

        private void OnImagerReceivedAck(object eventData)
        {
            Imager.ReceivedAckEvent ackEvent = (Imager.ReceivedAckEvent)eventData;
            // Every ack is logged with its message name. Only the embedded-database load changes
            // state: response 0 sets the flag and publishes LoadDatabaseAckReceivedEvent, and any
            // other response is raised as a firmware error carrying that code.
            Logger.AddLog(LogType.DebugLog,
                m_configuration.ShortNameWithLine,
                "Received ACK for message 0x{0:x} ({1}) from imager, responseCode= {2}",
                ackEvent.messageID, V4Communications.V4Messages.V4Messages.GetMessageName(ackEvent.messageID), ackEvent.responseCode);
            lock (this)
            {
                if (ackEvent.messageID == LOAD_EMBEDDED_DATABASE_MESSAGE_ID)
                {
                    // Only the embedded database message counts. A nonzero response code is raised as
                    // error 1000 with that code.
                    if (ackEvent.responseCode == 00)
                    {
                        m_databaseLoadAckReceived = true;
                        EventManager.FireEvent(Configuration.Guid,
                                               new LoadDatabaseAckReceivedEvent(this));
                    }
                    else
                    {
                        EventManager.FireEvent(System.Guid.Empty,
                            new ErrorEvent(ErrorAndWarningCodes.FIRMWARE_ERROR_CODE,
                                           ackEvent.responseCode,
                                           ErrorType.Error,
                                           m_configuration.ShortNameWithLine, m_configuration.LineConfig.Guid, false));
                    }
                }
            }
        }

        #endregion Event Handlers

        /// <summary>
        /// Retrieves the Pen Ids form the jet engine
        /// </summary>
        /// <param name="timeout">Number of milliseconds to wait for a result from the printcontroller.  Typically 10000</param>
        /// <returns></returns>
        public bool RetrievePenIds(int timeout)
        {
            // Runs only when Idle; in any other state it returns false without sending or logging.
            // Success means some reply set m_imagerEvent within the timeout, while OnImagerPenIds
            // stores the pen IDs themselves. Exceptions are logged and give false.
            bool success = false;
            try
            {
                {
                    if (this.m_currentStatus.State == ControllerState.Idle)
                    {
                        // We need to make sure to clear out the event data and eventHandle BEFORE sending the
                        // request, as the reply (from the imager) may be processed too quickly.
                        m_imagerEventData = null;
                        m_imagerEvent.Reset();
                        m_imager.SendGetPenIds();
                        // Wait for the reply from the imager.
                        if (WaitForResult(timeout))
                        {
                            success = true;
                        }
                        if (!success)
                        {
                            Logger.AddLog(LogType.SystemAlarm, m_configuration.ShortNameWithLine, Resources.PenIdsRetrieveError);
                        }

                    }
                }
            }
            catch (Exception)
            {
                Logger.AddLog(LogType.SystemAlarm, m_configuration.ShortNameWithLine, Resources.PenIdsRetrieveError);
            }
            return success;
        }

        /// <summary>
        /// Set the state of an output channel
        /// </summary>
        /// <param name="outputNumber">Output channel number</param>
        /// <param name="value">If true, turns the output channel on.  Otherwise, turns it off.</param>
        public void SetOutputValue(int outputNumber, bool value)
        {
            m_imager.SendOutputChannel(outputNumber, value);
        }

        /// <summary>
        /// Triggers the pulse generator to start generating the output pulse configured for a digital output channel
        /// </summary>
        /// <param name="outputNumber">Output channel number</param>
        public void SendTriggerPulseGenerator(int outputNumber)
        {
            m_imager.SendTriggerPulseGenerator(outputNumber);
        }

        public void SendIoStatesRequest()
        {
            m_imager.SendIoStatesRequest();
        }

        private void OnImagerIOSates(object eventData)
        {
            // The first reply after a connection only seeds m_inputValues, up to NUM_IMAGER_INPUTS
            // entries. Later replies publish every input and output, numbered from 1, and leave
            // the cache untouched. Any nonzero value counts as on.
            Imager.IoStatesEvent ev = (Imager.IoStatesEvent)eventData;
            // For the first message, save the state
            if (m_firstIoStates)
            {
                m_firstIoStates = false;
                int inputCtr = 0;
                foreach (var input in ev.Inputs)
                {
                    if (inputCtr < m_inputValues.Length)
                    {
                        m_inputValues[inputCtr] = (input == 0) ? false : true;
                    }
                    inputCtr++;
                }
            }
            else
            {
                PrintControllerIOStatesEvent myEvent = new PrintControllerIOStatesEvent(Configuration.Guid);

                int inputNumber = 1;

                foreach (var input in ev.Inputs)
                {
                    myEvent.AddInputValue(inputNumber, (input == 0) ? false : true);
                    inputNumber++;
                }
                int outputNumber = 1;
                foreach (var output in ev.Outputs)
                {
                    myEvent.AddOutputValue(outputNumber, (output == 0) ? false : true);
                    outputNumber++;
                }
                EventManager.FireEvent(Configuration.Guid, myEvent);
            }
        }

        private void SubsribeToInputChangeEvents()
        {
        }

        private void OnIOConfigurationChanged(object eventData)
        {
            var configEvent = (IOConfigurationChangedEvent)eventData;
            // Acts only for this device's Guid and only while Idle; in any other state the change
            // is not sent.
            if (configEvent.Id == m_configuration.Guid)
            {
                // only write the I/O event configuration to the machine if the current state is idle.
                ControllerState controllerState = m_currentStatus.State;
                if (controllerState != ControllerState.Idle)
                {
                    return;
                }
                m_imager.SendCommunicationsConfiguration(m_configuration.CommunicationConfig.PortConfiguration);
                SubsribeToInputChangeEvents();
            }
        }

        private void OnImagerInputChanged(object eventData)
        {
            // update the cache of NEW input values when they change so that we know what the 
            // state of the inputs are
            Imager.ImagerInputChangedEvent ev = (Imager.ImagerInputChangedEvent)eventData;
            // The cache is updated only for indexes within its length. The configuration is then
            // looked up through InputEventConfig.IndexToNumber, and nothing more happens for a
            // missing or disabled input.
            if (ev.InputIndex < m_inputValues.Length && ev.NewValue != m_inputValues[ev.InputIndex])
            {
                m_inputValues[ev.InputIndex] = ev.NewValue;
            }

            InputEventConfig inputEvent = null;

            // our configuration starts at 1, with 7 being the highest input.
            int inputNumber = ev.InputIndex;
            m_configuration.IOEventsConfig.InputEventConfigs.TryGetValue(
                InputEventConfig.IndexToNumber(inputNumber), 
                out inputEvent);

            if(inputEvent != null && inputEvent.Enable == true)
            {
                // raise event in logs and insert environment variable for plc script.
                if (ev.NewValue == true)
                {
                    // A rising edge walks the leading-edge actions and a falling edge the trailing
                    // ones. Only the first Alert action is handled, then the loop stops. Its alert
                    // text selects a start-job, stop-job or clear-errors event on the line, and
                    // any other text becomes a popup.
                    foreach (var action in inputEvent.LeadingEdgeActions)
                    {
                        if (action == InputEventConfig.InputAction.Alert)
                        {
                            string msg = string.Format("{0} - Leading Edge Alert", inputEvent.GetInputName());
                            Logger.AddLog(LogType.DebugLog, m_configuration.Name, "{0}. {1}", msg, inputEvent.LeadingEdgeAlertText);

                            // fire event for alert message box to appear
                            if(inputEvent.LeadingEdgeAlertText == InputEventConfig.StartJobAlert)
                            {
                                EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_StartJobEvent(true, null));
                            }
                            else if(inputEvent.LeadingEdgeAlertText == InputEventConfig.StopJobAlert)
                            {
                                EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_StopJobEvent());
                            }
                            else if(inputEvent.LeadingEdgeAlertText == InputEventConfig.ClearSystemErrorsAlert)
                            {
                                EventManager.FireEvent(m_configuration.LineConfig.Guid, 
                                    new IO_ClearSystemErrorsAndWarningsEvent {Source = inputEvent.GetInputName()});
                            }
                            else
                            {
                                EventManager.FireEvent(Guid.Empty, 
                                    new AlertPopupEvent(msg, inputEvent.LeadingEdgeAlertText));
                            }
                            break;
                        }
                    }
                }
                else
                {
                    // Same handling for the trailing edge, using the trailing-edge alert text.
                    foreach (var action in inputEvent.TrailingEdgeActions)
                    {
                        if (action == InputEventConfig.InputAction.Alert)
                        {
                            string msg = string.Format("{0} - Trailing Edge Alert", inputEvent.GetInputName());
                            Logger.AddLog(LogType.DebugLog, m_configuration.ShortName, "{0}. {1}", msg, inputEvent.TrailingEdgeAlertText);

                            if (inputEvent.TrailingEdgeAlertText == InputEventConfig.StartJobAlert)
                            {
                                EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_StartJobEvent(true, null));
                            }
                            else if (inputEvent.TrailingEdgeAlertText == InputEventConfig.StopJobAlert)
                            {
                                EventManager.FireEvent(m_configuration.LineConfig.Guid, new IO_StopJobEvent());
                            }
                            else if (inputEvent.TrailingEdgeAlertText == InputEventConfig.ClearSystemErrorsAlert)
                            {
                                EventManager.FireEvent(m_configuration.LineConfig.Guid,
                                    new IO_ClearSystemErrorsAndWarningsEvent { Source = inputEvent.GetInputName() });
                            }
                            else
                            {
                                EventManager.FireEvent(Guid.Empty,
                                    new AlertPopupEvent(msg, inputEvent.TrailingEdgeAlertText));
                            }
                            break;
                        }
                    }
                }
            }
        }

        internal void ClearPrintSystem()
        {
            m_imager.SendClearPrintingSystem();
        }

        internal void SendPrintRecord(byte bufferNumber, uint pageNumber, byte[] data)
        {
            // Each record is sent with fixed 0 values for the two arguments between the page
            // number and the data.
            m_imager.SendPrintRecord(bufferNumber, pageNumber, 0x00, (byte)0, data);
        }

        public void SendSetPenInkLevel(PenLetter penLetter, long count)
        {
            // The pen letter's enum value is sent as the byte that identifies the pen.
            m_imager.SendSetPenInkLevel((byte)penLetter, count);
        }

        /// <summary>
        /// Determines if a pen stall is empty based on the IpsStatus
        /// </summary>
        /// <returns></returns>
        public bool IsPenStallEmpty(PenConfig pen)
        {
            // Reads the Imager's live status, with pen A at position 0. A stall counts as empty
            // only at exactly 0 good nozzles.
            int index = (int)pen.PenLetter - (int)PenLetter.A;
            var penStatus = ImagerStatus.PenStatusList[index];
            if (penStatus.GoodNozzles == 0)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// determines parameters for configuring Jet Head
        /// </summary>
        /// <param name="pen"></param>
        /// <returns>A Configured version of the Ink Table</returns>
        private InkType PenToInkType(PenConfig pen)
        {
            // The result is never null. Custom drive parameters build an InkType from the pen's
            // own settings. Otherwise the cartridge type from PenIds is looked up, falling back to
            // the managed or non-managed default, and to a hardcoded set when neither exists.
            InkType inkType;
            if (pen.DriveParametersType == DriveParametersType.Custom)
            {
                inkType = new InkType();
                inkType.DriveVoltage = pen.DriveVoltage;
                inkType.WarmingTemperature = pen.TempA2DThreshold;
                inkType.FirePulseLength = pen.FirePulseLength;
                inkType.WarmingPulseLength = pen.WarmingPulseLength;
                inkType.EnablePulseWarming = pen.WarmingPulseEnable ? PulseWarmEnum.pulseWarmEnable : PulseWarmEnum.pulseWarmDisable;
                // following fields don't have a mapping or not used for host controlled drives
                inkType.VTrimOffset = 0;
                // Fields with no mapping are zeroed. High-speed and single-column modes are on
                // except for Incjet cartridges, and these two decide the stitching flags and
                // column count.
                inkType.PagePrintThreshold = 0;
                inkType.PenIdleTimeout = 0;
                inkType.HighSpeedMode = true;
                inkType.SingleColumnMode = true;

                if (m_configuration.PenIds.IsIncjetCartridge(pen.PenLetter))
                {
                    inkType.HighSpeedMode = false;
                    inkType.SingleColumnMode = false;
                }
            }
            else
            {
                int penDriveTypeFromPenID = m_configuration.PenIds.GetCartridgeTypeId(pen.PenLetter);
                inkType = InkTypes.Current.GetInkType(penDriveTypeFromPenID);
                // if we don't know the pen defer to generic values.
                InkType defaultInkType;
                // The default depends on cartridge kind: Incjet cartridges take DefaultManaged,
                // all others DefaultNonManaged.
                if (m_configuration.PenIds.IsIncjetCartridge(pen.PenLetter))
                {
                    defaultInkType = InkTypes.Current.GetInkType(PresetInk.DefaultManaged);
                }
                else
                {
                    defaultInkType = InkTypes.Current.GetInkType(PresetInk.DefaultNonManaged);
                }
                if(defaultInkType == null && inkType == null)
                {
                    inkType = new InkType();

                    // With these values SendHardwareConfiguration sends regulator trim 28,
                    // temperature threshold 175, fire pulse length 39, sub-fire interval 10 and
                    // warming pulse length 15.
                    inkType.Id = 1000000;
                    inkType.Description = "Default Hardcoded";
                    inkType.DriveVoltage = 10.6f;
                    inkType.WarmingTemperature = 35;
                    inkType.FirePulseLength = 1.9f;
                    inkType.WarmingPulseLength = 750;
                    inkType.VTrimOffset = 0;
                    inkType.PagePrintThreshold = 0;
                    inkType.PenIdleTimeout = 0;
                    inkType.EnablePulseWarming = PulseWarmEnum.pulseWarmDisable;
                    inkType.HighSpeedMode = true;
                    inkType.SingleColumnMode = true;

                    if (m_configuration.PenIds.IsIncjetCartridge(pen.PenLetter))
                    {
                        inkType.HighSpeedMode = false;
                        inkType.SingleColumnMode = false;
                    }
                }
                if (inkType == null)
                {
                    inkType = defaultInkType;
                }
            }
            return inkType;
        }

        public JetEngineHardwareType GetHardwareType()
        {
            return m_configuration.GetHardwareType();
        }

        /// <summary>
        /// Returns debug status of connection threat and imager
        /// </summary>
        /// <returns>String with thread and client information</returns>
        public string DebugStatus()
        {
            // Reports whether ConnectThread is inside its loop, together with the Imager's own
            // debug text.
            return string.Format("DebugStatus: ConnectThread is {0}, {1}",
                m_connectThreadRunning == true ? "ON" : "OFF",
                m_imager.DebugStatus()
                );
        }

        private void OnImagePreview(object eventData)
        {
            // The as cast yields null for an unexpected payload, which is then wrapped as it is.
            // The device Number identifies the source on the line.
            ImagePreviewDataEvent iEvent = new ImagePreviewDataEvent(eventData as ImagePreviewData, Configuration.Number);
            EventManager.FireEvent(Configuration.LineConfig.Guid, iEvent);
        }

        private void OnPurgeDone(object eventData)
        {
            PurgeDoneEvent purgeDoneEvent = new PurgeDoneEvent(eventData as PurgeDone, this);
            // Republished under the system controller's Guid, together with this controller.
            EventManager.FireEvent(TipsController.Current.Configuration.Guid, purgeDoneEvent);
        }

        internal void SendClearImageBuffer()
        {
            m_imager.SendClearAllImageBuffers();
        }

        internal void SendClearPrintingSystem()
        {
            m_imager.SendClearPrintingSystem();
        }

        private bool IsPermanentlySuppressedWarning(uint code)
        {
            // Applies only to the separate warning messages handled in OnImagerWarning. The same
            // codes in the status word still go through CheckforErrorsAndWarnings.
            switch (code)
            {
                case 7: // V4Communications.V4Messages.GeneralStatus.WarningCode.PENS_AVAILABLE_FOR_PRINTING:
                case 0xF: // V4Communications.V4Messages.GeneralStatus.WarningCode.GENERAL_HOST_AUXILIARY_ERROR:
                case 0x10: // V4Communications.V4Messages.GeneralStatus.WarningCode.SENSOR_AUXILIARY_ERROR:
                case 0x14: // V4Communications.V4Messages.GeneralStatus.WarningCode.ERROR_UNIT_CONFIG_FAILED:
                case 0x04: // V4Communications.V4Messages.GeneralStatus.WarningCode.NO_WARNINGS:
                    return true;

                default:
                    break;
            }
            return false;
        }

        public void SendSaveConfiguration()
        {
            m_imager.SendSaveConfiguration(true, false, false);
        }
        
        public bool BulkPenExists()
        {
            // True when any powered pen holds a bulk cartridge according to PenIds, so the answer
            // follows the last pen-ID reply.
            bool found = this.Configuration.PenConfigs.Exists(delegate(PenConfig pc)
                {
                    return pc.PowerEnable && this.Configuration.PenIds.IsBulkInkCartridge(pc.PenLetter);
                });
            return found;
        }

        public bool VerifyValidPenIds(ref List<string> pens)
        {
            // Checks only powered pens and appends the labels of failing ones to the caller's list
            // without clearing it. A pen fails when its stall is empty or it reports fewer than
            // 286 good nozzles (300 minus 14). Each failure is logged as a system alarm. Returns
            // true only when none fail, including when no pen is powered.
            bool allValid = true;
            int MAX_STATUS_COUNT = 14;

            foreach (PenConfig penConfig in Configuration.PenConfigs)
            {
                if (penConfig.PowerEnable == true)
                {
                    //If the pen Stall is empty, then it returns TRUE
                    if (IsPenStallEmpty(penConfig) == true)
                    {
                        pens.Add(penConfig.PenLabel);
                        Logger.AddLog(LogType.SystemAlarm, Configuration.ShortNameWithLine, "Pen stall {0} is empty", penConfig.PenLetter);
                        allValid = false;
                        continue;
                    }
                    else
                    {
                        int i = (int)penConfig.PenLetter - (int)PenLetter.A;
                        if (ImagerStatus.PenStatusList[i].GoodNozzles < 300 - MAX_STATUS_COUNT)
                        {
                            pens.Add(penConfig.PenLabel);
                            Logger.AddLog(LogType.SystemAlarm, Configuration.ShortNameWithLine, "Unable to read Cartridge ID from pen {0}", penConfig.PenLetter);
                            allValid = false;
                            continue;
                        }
                    }
                }
            }
            return allValid;
        }

        public void OnUpdateFirmwareNotRequired()
        {
            // Only refreshes the line's stack light, and only when the stack light is enabled.
            if (m_configuration.EnableStackLight)
            {
                TIPSSystem.Utilities.ErrorManager.Current.UpdateStackLightForCurrentState(Configuration.LineConfig.Guid);
            }
        }

        /// <summary>
        /// Handles the pen ID retrieval request event
        /// </summary>
        private void OnGetPenIds(object eventData)
        {
            GetPenIds requestEvent = (GetPenIds)eventData;
            if (requestEvent.Guid == m_configuration.Guid)
            {
                // Allows 30000 ms with command logging on and 10000 ms otherwise. Only a failure
                // publishes a result here; OnImagerPenIds publishes the success result.
                int timeout = Configuration.EnableCommandLogging ? 30000 : 10000;
                if (!RetrievePenIds(timeout))
                {
                    EventManager.FireEvent(Configuration.Guid,
                        new GetPenIdsResult(Configuration.Guid, true));
                }
            }
        }

        public void SendBiDirectionalConfiguration()
        {
            BiDirectionalConfiguration config = new BiDirectionalConfiguration();
            // Mode, reverse polarity and input come from the line's bi-directional settings.
            config.modeEnable = (m_configuration.LineConfig.BiDirectionalPrintConfig.Enabled == true) ? true : false;
            config.reverseStateSelect = 
                (m_configuration.LineConfig.BiDirectionalPrintConfig.ReverseState == BiDirectionalPrintReverseState.ActiveHigh ? true : false);
            config.inputSelect = (ushort)m_configuration.LineConfig.BiDirectionalPrintConfig.Input;

            uint reverseSensorDelayInPixels;
            foreach (PenConfig pen in m_configuration.PenConfigs)
            {
                // Same formula as sensorTriggerOffset, but with ReverseDistanceFromSensor and
                // ReverseAlignmentAdjustment and without raising zero to 1. Pens other than A to D
                // are ignored, and absent pens leave their delay fields as constructed.
                reverseSensorDelayInPixels = (uint)(((pen.ReverseDistanceFromSensor * m_configuration.Encoder.Dpi * 2) + 0.5) /
                    (m_configuration.Sensor.ResolutionSelect + 1)) + (uint)pen.ReverseAlignmentAdjustment;
                switch (pen.PenLetter)
                {
                    case PenLetter.A:
                        config.Pen_A_SensorDelay = reverseSensorDelayInPixels;
                        break;
                    case PenLetter.B:
                        config.Pen_B_SensorDelay = reverseSensorDelayInPixels;
                        break;
                    case PenLetter.C:
                        config.Pen_C_SensorDelay = reverseSensorDelayInPixels;
                        break;
                    case PenLetter.D:
                        config.Pen_D_SensorDelay = reverseSensorDelayInPixels;
                        break;
                }
            }

            m_imager.SendBiDirectionalConfiguration(config);
        }
        
        /// <summary>
        /// Published by OnImagerReadyToPrint under this controller's Guid.
        /// </summary>
        public class ReadyToPrintEvent
        {
            /// <summary>
            /// PrintController that fired the ready event.
            /// </summary>
            public PrintController PrintController { get; private set; }

            public ReadyToPrintEvent(PrintController pc)
            {
                this.PrintController = pc;
            }
        }
        /// <summary>
        /// Published by OnImagerReceivedAck after a zero response to the embedded-database load.
        /// </summary>
        public class LoadDatabaseAckReceivedEvent
        {
            /// <summary>
            /// PrintController that received the acknowledgement
            /// </summary>
            public PrintController PrintController { get; private set; }

            public LoadDatabaseAckReceivedEvent(PrintController pc)
            {
                this.PrintController = pc;
            }
        }
        /// <summary>
        /// Built by OnImagerRasterBufferReadyForData; PageId carries the imager's page number.
        /// </summary>
        public class PagePrintedEvent
        {
            public int LineNumber { get; private set; }
            public Guid PrintControllerGuid { get; set; }
            public uint PageId { get; private set; }
            public byte BufferNumber { get; private set; }
            public bool PagePrinted { get; private set; }
            public byte NumBuffersRemaining { get; private set; }

            public PagePrintedEvent(int lineNumber, Guid id, 
                bool pagePrinted, uint pageId, byte bufferNumber, byte numBufferRemaining)
            {
                LineNumber = lineNumber;
                PrintControllerGuid = id;
                BufferNumber = bufferNumber;
                PageId = pageId;
                PagePrinted = pagePrinted;
                NumBuffersRemaining = numBufferRemaining;
            }

            /// <summary>
            /// Only the line number and the controller Guid appear in the text.
            /// </summary>
            public override string ToString()
            {
                return string.Format("PagePrintedEvent: Line({0}), Printer({1})", 
                    LineNumber, PrintControllerGuid);
            }
        }
        /// <summary>
        /// Published once per connection, when the first status after NotConnected arrives.
        /// </summary>
        public class ConnectedEvent
        {
            private Guid m_id;
            public Guid PrintControllerId { get { return m_id; } }

            public ConnectedEvent(Guid id)
            {
                m_id = id;
            }

        }
        /// <summary>
        /// Published by OnImagerPowerUp when the stored image version differs from the running
        /// firmware, carrying both versions.
        /// </summary>
        public class FirmwareUpgradeEvent
        {
            public PrintController PrintController { get; set; }
            public uint PrinterFirmwareVersion { get; set; }
            public uint DirectorFirmwareVersion { get; set; }
        }
    }
}
