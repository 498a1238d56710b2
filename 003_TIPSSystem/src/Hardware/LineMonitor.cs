/*
 * Combines the status of every print controller on one production line into a single line status,
 * and reacts when that line status changes. Status events from the controllers drive UpdateStatus,
 * which works out the line state, the lowest and highest page counts and the encoder rate. On a
 * real change it counts new pages, sets the stack lights, signals job start and stop, and raises
 * count and encoder errors. Error events from the line go into a persisted operations log and may
 * stop the current job. Page-printed events compare encoder counts between controllers to detect
 * page-sync drift. Startup must run first, because it subscribes the handlers and loads the logs
 * and the line counter that Shutdown later saves.
 */
using System;
using System.Collections.Generic;

namespace TIPSSystem.Hardware
{
    public class LineMonitor
    {
        /// <summary>
        /// The line's stored status. UpdateStatus normally replaces it with a freshly built Status,
        /// but while it is in Stopping it is kept until the controllers report NotConnected.
        /// PrintingStopped can also set its State to Idle directly.
        /// </summary>
        private Status m_currentStatus;
        private LineController m_line;
        /// <summary>
        /// A running total of pages printed on the line. UpdateStatus only ever adds to it, using
        /// the growth of the lowest controller page count.
        /// </summary>
        private uint m_pageCounter;
        private Utilities.ProductionLog m_productionLog;
        private Utilities.OperationsLog m_operationsLog;
        /// <summary>
        /// When true, the next page that every controller has printed sets the baseline encoder
        /// deltas rather than being checked against them. It is set by Startup and StartJob and
        /// cleared by the page-printed handler.
        /// </summary>
        private bool m_needToCalculatePageSyncDelta;
        /// <summary>
        /// Makes sure PrintingStoppedEvent fires only once per stop. UpdateStatus sets it when it
        /// fires the event, and only PrintingStopped clears it.
        /// </summary>
        private bool m_waitingForDatabase;
        /// <summary>
        /// Highest page id already handled by the page-sync check. Page events at or below it are
        /// ignored, and StartJob resets it to 0.
        /// </summary>
        private uint LastPageChecked;
        /// <summary>
        /// Lock used only by the page-printed handler. The status, job and enable-printing methods
        /// lock on this instead.
        /// </summary>
        private object _syncRoot = new object();

        public string Name
        {
            // For a line whose ShortName is "L1", this gives "L1.Monitor". It is used as the log
            // source for debug entries.
            get { return string.Format("{0}.Monitor", m_line.Configuration.ShortName); }
        }

        #region public properties
        public Status CurrentStatus
        {
            get { return m_currentStatus; }
        }

        public uint PageCounter
        {
            get { return m_pageCounter;}
            set { m_pageCounter = value; }
        }

        /// <summary>
        /// A counter kept across runs: LoadLineCounter reads it at Startup and SaveLineCounter
        /// writes it at Shutdown.
        /// </summary>
        public SyncCounter LineCounter
        {
            get;
            set;
        }

        public Utilities.ProductionLog ProductionLog
        {
            get { return m_productionLog; }
        }

        public string ProductionLogFilePath
        {
            get { return string.Format("{0}Line{1}.ProductionLog.xml", TipsController.Current.ProductionLogsPath, m_line.Configuration.LineNumber); }
        }

        public Utilities.OperationsLog OperationsLog
        {
            get { return m_operationsLog; }
        }

        public string OperationsLogFilePath
        {
            get { return string.Format("{0}Line{1}.OperationsLog.xml", TipsController.Current.OperationsLogsPath, m_line.Configuration.LineNumber); }
        }
        #endregion public properties

        /// <summary>
        /// Only creates empty objects here. The logs stay empty and nothing is subscribed until
        /// Startup runs.
        /// </summary>
        public LineMonitor(LineController line)
        {
            m_line = line;
            m_currentStatus = new Status();
            m_pageCounter = 0;
            m_productionLog = new Utilities.ProductionLog();
            m_operationsLog = new Utilities.OperationsLog();
            m_waitingForDatabase = false;
            LineCounter = new SyncCounter();
        }

        #region Monitor Lifecycle
        /// <summary>
        /// The stored status is reset before any handler is subscribed, so the first status event
        /// is compared against a clean baseline.
        /// </summary>
        internal void Startup()
        {
            m_currentStatus.Reset();

            // Status, ready-to-print, database-ack and connect events are subscribed per
            // controller Guid, so each handler runs for events from any controller on the line.
            foreach (PrintController printController in m_line.PrintControllers)
            {
                Tsg.Messaging.EventManager.Subscribe(printController.Configuration.Guid, typeof(UpdateStatusEvent), this, OnUpdateStatus);

                Tsg.Messaging.EventManager.Subscribe(printController.Configuration.Guid, typeof(PrintController.ReadyToPrintEvent), this, OnPrintControllerReadyToPrint);
                Tsg.Messaging.EventManager.Subscribe(printController.Configuration.Guid, typeof(PrintController.LoadDatabaseAckReceivedEvent), this, OnPrintControllerDatabaseLoadAckReceived);

                Tsg.Messaging.EventManager.Subscribe(printController.Configuration.Guid, typeof(PrintController.ConnectedEvent), this, OnPrintControllerConnected);
            }

            // Error events are subscribed on the line's Guid, not on a controller's, so only
            // errors routed to this line reach these handlers.
            Tsg.Messaging.EventManager.Subscribe(m_line.Configuration.Guid, typeof(ErrorAddedEvent), this, OnErrorAdded);
            Tsg.Messaging.EventManager.Subscribe(m_line.Configuration.Guid, typeof(ErrorClearedEvent), this, OnErrorCleared);
            Tsg.Messaging.EventManager.Subscribe(m_line.Configuration.Guid, typeof(ErrorPopupEvent), this, OnErrorPopup);
            Tsg.Messaging.EventManager.Subscribe(m_line.Configuration.Guid, typeof(ErrorAcknowledgedEvent), this, OnErrorAcknowledged);

            // The logs are loaded before any record can be added and saved.
            m_productionLog.Load(ProductionLogFilePath);
            m_operationsLog.Load(OperationsLogFilePath);

            // A new baseline is needed after Startup, so the first page printed by every
            // controller sets the deltas instead of raising a sync error.
            m_needToCalculatePageSyncDelta = true;

            LoadLineCounter();
        }

        /// <summary>
        /// The counter is saved before unsubscribing, so it is written even if shutdown stops
        /// partway. UnSubscribeAll also removes any PagePrinted subscriptions that StartJob added.
        /// </summary>
        internal void Shutdown()
        {
            SaveLineCounter();

            Tsg.Messaging.EventManager.UnSubscribeAll(this);
            Tsg.Messaging.EventManager.Unregister(this);
        }
        #endregion Monitor Lifecycle

        #region update
        private void OnUpdateStatus(object eventData)
        {
            UpdateStatus();
        }

        /// <summary>
        /// Builds a new Status from all controllers. It then acts only when that status differs
        /// from the stored one, by Status.Equals. It runs under lock(this), which it shares with
        /// StartJob, PrintingStopped and HandleEnablePrinting.
        /// </summary>
        private void UpdateStatus()
        {
            lock (this)
            {
                Status newStatus = new Status();

                // PagesPrinted is seeded with uint.MaxValue so the Math.Min in the loop picks up
                // the first controller's count. The line's encoder rate is taken from the first
                // controller alone.
                if (m_line.PrintControllers.Count > 0)
                {
                    newStatus.PagesPrinted = uint.MaxValue;
                    newStatus.MaxPagesPrinted = 0;
                    newStatus.EncoderRate = m_line.PrintControllers[0].CurrentStatus.EncoderRate;
                }

                int notAvailableCount = 0;
                int notConnectedCount = 0;
                int idleCount = 0;
                int configuringCount = 0;
                int updatingFwCount = 0;
                int readyToPrintCount = 0;
                int printingCount = 0;
                int stoppingCount = 0;
                int errorCount = 0;

                // For two controllers reporting 120 and 118 pages, PagesPrinted becomes 118 and
                // MaxPagesPrinted becomes 120.
                foreach (PrintController pc in m_line.PrintControllers)
                {
                    newStatus.PagesPrinted = Math.Min(pc.CurrentStatus.PagesPrinted, newStatus.PagesPrinted);
                    newStatus.MaxPagesPrinted = Math.Max(pc.CurrentStatus.PagesPrinted, newStatus.MaxPagesPrinted);

                    switch (pc.CurrentStatus.State)
                    {
                        case ControllerState.NotAvailable:
                            notAvailableCount++;
                            break;
                        case ControllerState.NotConnected:
                            notConnectedCount++;
                            break;
                        case ControllerState.Idle:
                            idleCount++;
                            break;
                        case ControllerState.Configuring:
                            configuringCount++;
                            break;
                        case ControllerState.UpdatingFW:
                            updatingFwCount++;
                            break;
                        case ControllerState.ReadyToPrint:
                            readyToPrintCount++;
                            break;
                        case ControllerState.Printing:
                            printingCount++;
                            break;
                        case ControllerState.Stopping:
                            stoppingCount++;
                            break;
                        case ControllerState.Error:
                            errorCount++;
                            break;
                    }
                }

                // States are ranked from most to least severe: NotAvailable, NotConnected,
                // Configuring, UpdatingFW, Error, Stopping, Idle, ReadyToPrint. Printing is chosen
                // only when every controller is printing. For example, one ReadyToPrint controller
                // and one Printing controller give ReadyToPrint. If no branch matches, the line
                // stays NotAvailable.
                ControllerState newState = ControllerState.NotAvailable;

                if (notAvailableCount > 0)
                    newState = ControllerState.NotAvailable;
                else if (notConnectedCount > 0)
                    newState = ControllerState.NotConnected;
                else if (configuringCount > 0)
                    newState = ControllerState.Configuring;
                else if (updatingFwCount > 0)
                    newState = ControllerState.UpdatingFW;
                else if (errorCount > 0)
                    newState = ControllerState.Error;
                else if (stoppingCount > 0)
                    newState = ControllerState.Stopping;
                else if (idleCount > 0)
                    newState = ControllerState.Idle;
                else if (readyToPrintCount > 0)
                    newState = ControllerState.ReadyToPrint;
                else if (printingCount == m_line.PrintControllers.Count)
                    newState = ControllerState.Printing;

                newStatus.State = newState;

                // This debug update is fired on every call, whether or not the status changed.
                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new DynamicData.DebugUpdateEvent() { Printer = null });

                // The gate uses the stored (previous) state. CheckEncoderCount compares against
                // the stored encoder rate, while the overspeed check uses the new rate.
                if (m_currentStatus.State == ControllerState.ReadyToPrint || m_currentStatus.State == ControllerState.Printing)
                {
                    CheckEncoderCount();
                    CheckOverSpeedError(newStatus.EncoderRate);
                }

                if (!m_currentStatus.Equals(newStatus))
                {
                    // Only growth of the lowest controller count is added. When the count falls,
                    // for example after a new job resets the controllers, nothing is subtracted.
                    // Example: the minimum goes from 120 to 125, so m_pageCounter grows by 5.
                    // The stored count follows, also where the status below is kept, so that
                    // growth is added once.
                    if (m_currentStatus.PagesPrinted < newStatus.PagesPrinted)
                    {
                        m_pageCounter += (newStatus.PagesPrinted - m_currentStatus.PagesPrinted);
                        m_currentStatus.PagesPrinted = newStatus.PagesPrinted;
                    }

                    // Two transitions are not taken up at all: Stopping to Printing or
                    // ReadyToPrint, and Configuring to Idle. The page count above has already been
                    // updated, but the state is left as it was and no events are fired.
                    bool reportUpdate;
                    if (m_currentStatus.State == ControllerState.Stopping
                        && (newStatus.State == ControllerState.Printing || newStatus.State == ControllerState.ReadyToPrint))
                        reportUpdate = false;
                    else if (m_currentStatus.State == ControllerState.Configuring && newStatus.State == ControllerState.Idle)
                        reportUpdate = false;
                    else
                        reportUpdate = true;

                    bool stoppedPrinting = false;
                    if (reportUpdate)
                    {
                        // Everything inside this block depends on the old state still being in
                        // m_currentStatus, so it has to run before the status is replaced below.
                        if (m_currentStatus.State != newStatus.State)
                        {
                            Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName, 
                                string.Format("{0} State changed from {1} to {2}", m_line.Configuration.ShortName, this.m_currentStatus.State.ToString(), newStatus.State.ToString()));

                            // Entering ReadyToPrint or Printing from any other state counts as a
                            // job start. The current job is checked or filled in first, and then
                            // StartJobCompletedEvent is fired.
                            if (m_currentStatus.State != ControllerState.ReadyToPrint
                                && m_currentStatus.State != ControllerState.Printing)
                            {
                                if (newStatus.State == ControllerState.ReadyToPrint || newStatus.State == ControllerState.Printing)
                                {
                                    ValidateCurrentJobOnStartPrint();

                                    Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, 
                                        new TIPSSystem.Utilities.StartJobCompletedEvent() { LineNumber = m_line.Configuration.LineNumber });
                                }
                            }

                            // The green light goes solid when the line enters ReadyToPrint and
                            // flashes when it enters Printing, including the step from
                            // ReadyToPrint to Printing.
                            if ((m_currentStatus.State != ControllerState.ReadyToPrint && newStatus.State == ControllerState.ReadyToPrint)
                                || (m_currentStatus.State != ControllerState.Printing && newStatus.State == ControllerState.Printing))
                            {
                                StackLightState value = newStatus.State == ControllerState.ReadyToPrint ? StackLightState.SOLID : StackLightState.FLASH;
                                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, 
                                    new Utilities.StackLightControlEvent(m_line.Configuration.Guid, Hardware.StackLightOutput.GREEN, value));
                            }

                            // Stopping to Idle, or Printing or ReadyToPrint to Idle, counts as
                            // printing having stopped. Other transitions into Idle do not.
                            if (m_currentStatus.State == ControllerState.Stopping && newStatus.State == ControllerState.Idle)
                            {
                                stoppedPrinting = true;
                            }
                            else if (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint)
                            {
                                if (newStatus.State == ControllerState.Idle)
                                {
                                    stoppedPrinting = true;
                                }
                            }
                        }

                        // While the stored state is Stopping, the new status is dropped unless it
                        // is NotConnected. The line therefore leaves Stopping through
                        // PrintingStopped, which sets Idle directly.
                        if (m_currentStatus.State != ControllerState.Stopping || newStatus.State == ControllerState.NotConnected)
                        {
                            this.m_currentStatus = newStatus;
                        }

                        // Fires PrintingStoppedEvent once and then waits. No further stop event
                        // fires until PrintingStopped clears m_waitingForDatabase.
                        if (stoppedPrinting && !m_waitingForDatabase)
                        {
                            Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Debug, this.Name, "UpdateStatus. Printing Stopped. WaitingForDatabase={0}", m_waitingForDatabase);
                            m_waitingForDatabase = true;
                            Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Debug, this.Name, "Firing PrintingStoppedEvent for line: {0}", m_line.Configuration.Guid);
                            Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new TIPSSystem.Utilities.PrintingStoppedEvent(m_line.Configuration.Guid));
                        }

                        // Checked against the status now stored. For example, min 100 and max 111
                        // differ by 11, which is more than 10, so the mismatch is always logged.
                        // The error event is fired only if the line has not disabled the warning.
                        if (m_currentStatus.State == ControllerState.Printing && m_currentStatus.PagesPrinted > 0
                            && m_currentStatus.MaxPagesPrinted - m_currentStatus.PagesPrinted > 10)
                        {
                            Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Error, m_line.Configuration.ShortName,
                                string.Format("Completed Count Mismatch Error: PagesPrinted {0}, MaxPagesPrinted {1}", m_currentStatus.PagesPrinted, m_currentStatus.MaxPagesPrinted));

                            if (!m_line.Configuration.DisableCounterMismatchWarning)
                            {
                                Tsg.Messaging.EventManager.FireEvent(Guid.Empty, new TIPSSystem.Utilities.ErrorEvent(Utilities.ErrorAndWarningCodes.COMPLETED_COUNT_MISMATCH_ERROR, TIPSSystem.Utilities.ErrorType.Error, m_line.Configuration.ShortName, m_line.Configuration.Guid, false));
                            }
                        }

                        // A pending auto-load waits for the line to settle. If the line is
                        // ReadyToPrint or Printing, a stop is requested and the flag stays set.
                        // Once Idle, the last job is loaded.
                        if (m_line.AutoLoadJobOnStartup)
                        {
                            if (m_currentStatus.State == ControllerState.ReadyToPrint || m_currentStatus.State == ControllerState.Printing)
                            {
                                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new Utilities.AutoLoad_StopJobEvent());
                            }
                            else if (m_currentStatus.State == ControllerState.Idle)
                            {
                                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new Utilities.AutoLoadJobEvent()
                                    {
                                        AutoStartPrint = TipsController.Current.Configuration.AutoStartPrintLastJob,
                                        JobFileInfo = m_line.Configuration.LastJobPrinting,
                                        LineGuid = m_line.Configuration.Guid
                                    });
                                // Cleared so the auto-load fires once. PrintingStopped clears it
                                // the same way.
                                m_line.AutoLoadJobOnStartup = false;
                            }
                        }
                        // Announces the new line status on the line's Guid, and only after a real
                        // change has been taken up.
                        Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new UpdateStatusEvent(m_line.Configuration.Guid));
                    }
                }
            }
        }

        /// <summary>
        /// Counts, for each controller, how many status updates in a row its encoder rate has been
        /// outside a band around the stored line rate. The counter resets once the rate is back
        /// inside the band, and an error fires after more than five misses in a row.
        /// </summary>
        private void CheckEncoderCount()
        {
            if (TipsController.Current.Configuration.DisableEncoderMismatchError)
                return;

            // The band is ±50% of the stored rate, but never narrower than 100. At 1000 the band
            // is 500 to 1500. At 100 it is 0 to 200, because the lower bound is clamped to 0 when
            // the rate does not exceed the margin.
            uint encoderErrorDiff = (uint)(m_currentStatus.EncoderRate * 50 / 100);
            encoderErrorDiff = Math.Max(100, encoderErrorDiff);
            uint maxValue = m_currentStatus.EncoderRate + encoderErrorDiff;
            uint minValue = m_currentStatus.EncoderRate > encoderErrorDiff ? m_currentStatus.EncoderRate - encoderErrorDiff : 0;

            List<PrintController> printControllers = m_line.PrintControllers;

            foreach (PrintController pc in printControllers)
            {
                // Too slow only counts as a mismatch when the line has more than one controller.
                // Too fast counts even when there is only one.
                if (pc.CurrentStatus.EncoderRate > maxValue || (pc.CurrentStatus.EncoderRate < minValue && m_line.PrintControllers.Count > 1))
                {
                    pc.CurrentStatus.EncoderMismatchCounter++;

                    Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Warning, m_line.Configuration.ShortName, string.Format("EncoderMismatch: PC({0}), MinEnc({1}), 1stEnc({2}), MaxEnc({3}), CurrentEnc({4}), Counter({5})",
                                                                                                        pc.Configuration.ShortName, minValue, m_currentStatus.EncoderRate, maxValue, pc.CurrentStatus.EncoderRate, pc.CurrentStatus.EncoderMismatchCounter));

                    // The sixth miss in a row fires ENCODER_MISMATCH_ERROR, named by the
                    // controller with its line. The counter then restarts from 0, so a persistent
                    // mismatch raises the error again every six updates.
                    if (pc.CurrentStatus.EncoderMismatchCounter > 5)
                    {
                        Tsg.Messaging.EventManager.FireEvent(Guid.Empty, new TIPSSystem.Utilities.ErrorEvent(Utilities.ErrorAndWarningCodes.ENCODER_MISMATCH_ERROR, TIPSSystem.Utilities.ErrorType.Error, pc.Configuration.ShortNameWithLine, m_line.Configuration.Guid, false));
                        pc.CurrentStatus.EncoderMismatchCounter = 0;
                    }
                }
                else
                {
                    pc.CurrentStatus.EncoderMismatchCounter = 0;
                }
            }
        }
        #endregion update

        #region Status Changed Event Handlers
        /// <summary>
        /// Reads job name, times and stop reason from the line's current job, so the job must exist
        /// when this is called. The whole log is saved after each record, and
        /// ProductionRecoredAddedEvent is then fired.
        /// </summary>
        internal void AddProductionRecord(uint pagesPrinted)
        {
            TIPSSystem.Jobs.LineJob job = m_line.CurrentJob;

            Utilities.ProductionRecord record = m_productionLog.AddRecord(job.JobName, pagesPrinted, job.StartTime, job.StopTime, job.StopReason, TipsController.Current.CurrentUserID);
            m_productionLog.Save(this.ProductionLogFilePath);

            Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new TIPSSystem.Utilities.ProductionRecoredAddedEvent(record));
        }

        /// <summary>
        /// Each record is saved at once to OperationsLogFilePath, and then
        /// OperationsRecoredAddedEvent is fired.
        /// </summary>
        public void AddOperationsRecord(DateTime time, string source, string description, Utilities.ErrorAction action)
        {
            Utilities.OperationsRecord record = m_operationsLog.AddRecrod(time, source, description, action, TipsController.Current.CurrentUserID);
            m_operationsLog.Save(this.OperationsLogFilePath);

            Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new Utilities.OperationsRecoredAddedEvent(record));
        }

        /// <summary>
        /// Every added error is logged and its light set to flash before any job-stopping decision,
        /// so those steps run whatever the line's state is.
        /// </summary>
        private void OnErrorAdded(object eventData)
        {
            ErrorAddedEvent evnt = (ErrorAddedEvent)eventData;

            HandleErrorsAndWarnings(evnt.ErrorRecord);
            HandleStackLightsOnError(evnt.ErrorRecord.ErrorType, Hardware.StackLightState.FLASH, Hardware.StackLightState.FLASH);

            string CustomMsg = "";
            // Only some firmware codes act, and only in the states tested below. Buffer out of
            // sync and partial underrun stop a running job and show a message. Communications
            // overflow stops the job only while Configuring.
            if (evnt.ErrorRecord.Code == Utilities.ErrorAndWarningCodes.FIRMWARE_ERROR_CODE)
            {
                if (evnt.ErrorRecord.FirmwareErrorCode == (uint)V4Communications.ImagerErrors.PEN_BUFFER_OUT_OF_SYNC || evnt.ErrorRecord.FirmwareErrorCode == (uint)V4Communications.ImagerErrors.PARTIAL_PEN_UNDERRUN)
                {
                    if (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint)
                    {
                        m_line.StopCurrentJob();
                        CustomMsg = string.Format(Properties.Resources.JobAbortMessage, Properties.Resources.ErrorPenBufferOutOfSync);
                    }
                }
                else if (evnt.ErrorRecord.FirmwareErrorCode == (uint)V4Communications.ImagerErrors.COMMUNICATIONS_BUFFER_OVERFLOW && m_currentStatus.State == ControllerState.Configuring)
                {
                    m_line.StopCurrentJob();
                }
                else if (evnt.ErrorRecord.FirmwareErrorCode == (uint)V4Communications.ImagerErrors.COMMAND_EXECUTION_ERROR && m_currentStatus.State == ControllerState.Configuring)
                {
                    // A command execution error while Configuring goes straight to
                    // PrintingStopped, which unsubscribes page events and sets the line Idle,
                    // instead of stopping the job.
                    PrintingStopped();
                }
                else if (evnt.ErrorRecord.FirmwareErrorCode == (uint)V4Communications.ImagerErrors.PEN_UNDERRUN)
                {
                    if ((m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint)
                        && TipsController.Current.Configuration.StopOnDataUnderrun)
                    {
                        m_line.StopCurrentJob();
                    }
                }
            }

            else if (evnt.ErrorRecord.Code == Utilities.ErrorAndWarningCodes.PAGE_SYNCHRONIZATION_ERROR)
            {
                // A page-sync error also stops the job during Configuring, not just while
                // printing, and shows the page-sync abort message.
                if (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint || m_currentStatus.State == ControllerState.Configuring)
                {
                    m_line.StopCurrentJob();
                    CustomMsg = string.Format(Properties.Resources.JobAbortMessage, Properties.Resources.ErrorPageSynchronization);
                }
            }
            else if (evnt.ErrorRecord.Code == Utilities.ErrorAndWarningCodes.ENCODER_OVERSPEED_ERROR)
            {
                if (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint)
                {
                    m_line.StopCurrentJob();
                    CustomMsg = string.Format(Properties.Resources.JobAbortMessage, Properties.Resources.ErrorOverSpeed);
                }
            }
            else if (evnt.ErrorRecord.Code == Utilities.ErrorAndWarningCodes.BULK_INK_EMPTY_ERROR
                || evnt.ErrorRecord.Code == Utilities.ErrorAndWarningCodes.CARTRIDGE_ID_MISREAD
                || (evnt.ErrorRecord.Code == Utilities.ErrorAndWarningCodes.PEN_STALL_INK_EMPTY_ERROR && m_line.Configuration.GlobalPenConfig.InkTracking.MonitorInkOnCartridgeEmpty))
            {
                // Ink-empty and cartridge misread errors stop a running job without a message. A
                // pen stall with empty ink only counts when ink monitoring on cartridge empty is
                // enabled.
                if (m_currentStatus.State == ControllerState.Printing || m_currentStatus.State == ControllerState.ReadyToPrint)
                {
                    m_line.StopCurrentJob();
                }
            }

            // The job-stopped dialog is shown only for the cases that set a custom message.
            if (CustomMsg.Length > 0)
                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new Utilities.ErrorManager.DisplayMessageEvent(Properties.Resources.JobStoppedTitle, CustomMsg));
        }

        /// <summary>
        /// The lights are turned off by what is left, not by the cleared record. Red goes off only
        /// when the line has no errors left and yellow only when no warnings are left, according to
        /// ErrorManager.
        /// </summary>
        private void OnErrorCleared(object eventData)
        {
            ErrorClearedEvent evnt = (ErrorClearedEvent)eventData;

            HandleErrorsAndWarnings(evnt.ErrorRecord);

            Utilities.ErrorCounts counts = Utilities.ErrorManager.Current.GetErrorCounts(m_line.Configuration.Guid);
            if (counts.Errors == 0)
            {
                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new Utilities.StackLightControlEvent(m_line.Configuration.Guid, Hardware.StackLightOutput.RED, Hardware.StackLightState.OFF, evnt.ErrorRecord.ErrorType));
                
            }
            if (counts.Warnings == 0)
            {
                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new Utilities.StackLightControlEvent(m_line.Configuration.Guid, Hardware.StackLightOutput.YELLOW, Hardware.StackLightState.OFF, evnt.ErrorRecord.ErrorType));
            }
        }

        private void OnErrorPopup(object eventData)
        {
        }

        /// <summary>
        /// Acknowledging leaves the colour light on solid but silences the alarm.
        /// </summary>
        private void OnErrorAcknowledged(object eventData)
        {
            ErrorAcknowledgedEvent evnt = (ErrorAcknowledgedEvent)eventData;

            HandleErrorsAndWarnings(evnt.ErrorRecord);
            HandleStackLightsOnError(evnt.ErrorRecord.ErrorType, Hardware.StackLightState.SOLID, Hardware.StackLightState.OFF);
        }

        /// <summary>
        /// Only records whose LineId is this line are written to this line's operations log.
        /// </summary>
        private void HandleErrorsAndWarnings(TIPSSystem.Utilities.ErrorRecord record)
        {
            if (m_line.Configuration.Guid == record.LineId)
            {
                AddOperationsRecord(record.Time, record.Source, record.Description, record.Action);
            }
        }
        #endregion Status Changed Event Handlers

        /// <summary>
        /// Runs when the line enters ReadyToPrint or Printing. If no job is loaded, one is created
        /// from the raw job name and start time reported by the first controller's imager, so the
        /// line always has a current job while printing.
        /// </summary>
        internal void ValidateCurrentJobOnStartPrint()
        {
            PrintController pc = m_line.PrintControllers[0];

            string imagedJobName = pc.ImagerStatus.GetRawJobName(pc.Configuration.Number);

            if (!m_line.CurrentJob.JobLoaded)
            {
                m_line.CurrentJob.LoadUnknownJob(imagedJobName, pc.ImagerStatus.JobStartTime);
            }
        }

        /// <summary>
        /// errorState drives the colour light and alarmState drives the alarm output. Both are
        /// fired with the error type.
        /// </summary>
        private void HandleStackLightsOnError(Utilities.ErrorType errorType, StackLightState errorState, StackLightState alarmState)
        {
            StackLightOutput lightSelection = StackLightOutput.NONE;

            // Errors and ink errors map to red, and warnings and ink warnings map to yellow. Any
            // other type maps to NONE.
            switch (errorType)
            {
                case Utilities.ErrorType.Error:
                case Utilities.ErrorType.InkError:
                    lightSelection = StackLightOutput.RED;
                    break;
                case Utilities.ErrorType.Warning:
                case Utilities.ErrorType.InkWarning:
                    lightSelection = StackLightOutput.YELLOW;
                    break;
            }

            // For a type that maps to NONE, neither the colour light nor the alarm is changed.
            if (lightSelection != StackLightOutput.NONE)
            {
                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, 
                    new Utilities.StackLightControlEvent(m_line.Configuration.Guid, lightSelection, errorState, errorType));

                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, 
                    new Utilities.StackLightControlEvent(m_line.Configuration.Guid, StackLightOutput.ALARM, alarmState, errorType));
            }
        }

        #region public interface
        /// <summary>
        /// Readiness events and database-ack events both end in HandleEnablePrinting, so whichever
        /// arrives last can turn printing on.
        /// </summary>
        private void OnPrintControllerReadyToPrint(object eventData)
        {
            Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Debug, this.Name, "Received OnPrintControllerReadyToPrint event");
            HandleEnablePrinting((eventData as PrintController.ReadyToPrintEvent).PrintController);
        }

        /// <summary>
        /// Prepares a new job under lock(this). When page-sync checking is on, it asks for a new
        /// baseline, forgets checked pages and subscribes to PagePrinted on each controller.
        /// </summary>
        public void StartJob()
        {
            lock (this)
            {
                if (m_line.Configuration.IsPageSyncCheckingEnabled())
                {
                    m_needToCalculatePageSyncDelta = true;
                    LastPageChecked = 0;

                    foreach (PrintController pc in m_line.PrintControllers)
                    {
                        Tsg.Messaging.EventManager.Subscribe(pc.Configuration.Guid, 
                                                             typeof(PrintController.PagePrintedEvent), 
                                                             this, 
                                                             OnPrintControllerPagePrinted);
                    }
                }

                // Fires ENCODER_OVERSPEED_ERROR with a final argument of true. Every other place
                // in this class passes false.
                Tsg.Messaging.EventManager.FireEvent(Guid.Empty, 
                                                     new Utilities.ErrorEvent(Utilities.ErrorAndWarningCodes.ENCODER_OVERSPEED_ERROR,
                                                                              Utilities.ErrorType.Error,
                                                                              m_line.Configuration.ShortName,
                                                                              m_line.Configuration.Guid, 
                                                                              true));
            }
        }

        /// <summary>
        /// The only place that clears m_waitingForDatabase. It sets Idle on the stored status
        /// directly, which is how the line leaves the Stopping state that UpdateStatus holds.
        /// </summary>
        public void PrintingStopped()
        {
            lock (this)
            {
                // Mirrors the subscriptions made by StartJob. The same configuration check decides
                // whether there is anything to unsubscribe.
                if (m_line.Configuration.IsPageSyncCheckingEnabled())
                {
                    foreach (PrintController pc in m_line.PrintControllers)
                    {
                        Tsg.Messaging.EventManager.UnSubscribe(pc.Configuration.Guid, typeof(PrintController.PagePrintedEvent), this);
                    }
                }

                Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Debug, this.Name, "PrintingStopped. Setting current state to Idle");
                m_waitingForDatabase = false;
                m_currentStatus.State = ControllerState.Idle;
                Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new UpdateStatusEvent(m_line.Configuration.Guid));

                // The same auto-load as in UpdateStatus, fired here because the line has just
                // become Idle. The flag is cleared so it happens once.
                if (m_line.AutoLoadJobOnStartup)
                {
                    Tsg.Messaging.EventManager.FireEvent(m_line.Configuration.Guid, new Utilities.AutoLoadJobEvent()
                        {
                            AutoStartPrint = TipsController.Current.Configuration.AutoStartPrintLastJob,
                            JobFileInfo = m_line.Configuration.LastJobPrinting,
                            LineGuid = m_line.Configuration.Guid
                        });
                    m_line.AutoLoadJobOnStartup = false;
                }
            }
        }
        #endregion public interface

        #region Page Synchronization
        /// <summary>
        /// Acts on a page only once every controller reports having printed it. The first such page
        /// sets the baseline deltas, and later pages are checked against them. Runs under
        /// _syncRoot.
        /// </summary>
        private void OnPrintControllerPagePrinted(object eventData) 
        {
            PrintController.PagePrintedEvent evnt = (PrintController.PagePrintedEvent)eventData;

            // it is possible that GetPagePrintedStatus() did not complete.
            // in such a case, this event will be sent with an invalid pageNumber
            if (!evnt.PagePrinted) 
                return;

            // Pages at or below the last checked id are ignored.
            lock (_syncRoot)
            {
                // Because LastPageChecked only moves forward, each page id is handled at most
                // once. Late or repeated events for older pages are dropped.
                if (evnt.PageId > LastPageChecked)
                {
                    bool areAllPrinted = true;

                    // Check if all of the PC have printed this page
                    foreach (PrintController pc in m_line.PrintControllers)
                    {
                        // if at least one has not printed it yet we must wait for all of them.
                        if (!pc.PrintMonitor.HasPrintedPage(evnt.PageId))
                        {
                            areAllPrinted = false;
                            break;
                        }
                    }

                    // LastPageChecked advances only when all controllers have the page and
                    // checking is on. A page not yet printed by everyone can therefore be handled
                    // again when the next controller reports it.
                    if (areAllPrinted && m_line.Configuration.IsPageSyncCheckingEnabled())
                    {
                        if (m_needToCalculatePageSyncDelta)
                        {
                            // First time must be calculated delta between print controllers
                            m_needToCalculatePageSyncDelta = false;
                            CalculatePageSyncDelta();
                        }
                        else
                        {
                            Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName, string.Format("LineMonitor.PagePrintedEvent: all printed pageNumber:{0}", evnt.PageId));

                            // All PC have printed this page
                            CheckPageSynchronization(evnt.PageId);
                        }

                        LastPageChecked = evnt.PageId;
                    }
                }
            }
        }

        /// <summary>
        /// Stores, for each controller after the first, the distance in encoder counts from the
        /// controller before it. This is a chain: PC2 is measured against PC1, PC3 against PC2, and
        /// so on. CheckPageSynchronization later compares with these values.
        /// </summary>
        private void CalculatePageSyncDelta()
        {
            Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName, "Page Synchronization Checking Enabled");

            // PC1 is the reference 0
            ulong encoderCountRef = m_line.PrintControllers[0].PrintMonitor.GetLastPageEncoderCount();

            for (int pcNumber = 1; pcNumber < m_line.PrintControllers.Count; pcNumber++)
            {
                PrintMonitor pm = m_line.PrintControllers[pcNumber].PrintMonitor;

                // PC2 . PC3 . PC4 . EtcPC . EncoderCount
                ulong encoderCount = pm.GetLastPageEncoderCount();

                // The ulong difference wraps when this count is below the reference. In the
                // default unchecked context the int cast turns it negative, and Abs then gives the
                // distance. For example, 990 against 1000 gives 10.
                int diff = Math.Abs((int)(encoderCount - encoderCountRef));

                pm.PageSyncDelta = diff;

                Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName, string.Format("PC {0}: PageSyncDelta: {1}", pcNumber + 1, diff));

                // Comparing print controller to print controller
                encoderCountRef = encoderCount;
            }
        }

        /// <summary>
        /// Recomputes the same chained distances and compares each with the stored baseline, plus
        /// or minus the configured tolerance.
        /// </summary>
        private void CheckPageSynchronization(uint pageId)
        {
            int tolerance = m_line.Configuration.PageSyncTolerance;

            // PC1 is the reference 0
            ulong encoderCountRef = m_line.PrintControllers[0].PrintMonitor.GetLastPageEncoderCount();

            for (int pcNumber = 1; pcNumber < m_line.PrintControllers.Count; pcNumber++)
            {
                // Printer x
                PrintMonitor pm = m_line.PrintControllers[pcNumber].PrintMonitor;

                // PC2 . PC3 . PC4 . EtcPC . EncoderCount
                ulong encoderCount = pm.GetLastPageEncoderCount();

                int diff = Math.Abs((int)(encoderCount - encoderCountRef));

                // For a delta of 40 and a tolerance of 5, distances from 35 to 45 pass, and 47
                // fails because 40 < 42. In the log, pcNumber and pcNumber + 1 are the 1-based
                // numbers of the pair being compared.
                if ((pm.PageSyncDelta > (diff + tolerance)) || (pm.PageSyncDelta < (diff - tolerance)))
                {
                    Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Error, m_line.Configuration.ShortName, 
                        string.Format("PageSyncError: PC:{0} to PC:{1}, PageId:{2}, PageSyncDelta:{3}, CurrentDelta:{4}, Tolerance:{5}",
                                                                         pcNumber, pcNumber + 1, pageId, pm.PageSyncDelta, diff, tolerance));

                    // Every controller dumps its queue, not only the two that drifted.
                    m_line.PrintControllers.ForEach(delegate (PrintController pc) { pc.PrintMonitor.DumpQ(); });

                    // Out of tolerance
                    Tsg.Messaging.EventManager.FireEvent(Guid.Empty, 
                        new TIPSSystem.Utilities.ErrorEvent(Utilities.ErrorAndWarningCodes.PAGE_SYNCHRONIZATION_ERROR, 
                                                            TIPSSystem.Utilities.ErrorType.Error, 
                                                            m_line.Configuration.ShortName, 
                                                            m_line.Configuration.Guid, 
                                                            false));

                    // Stops at the first pair out of tolerance, so each page raises at most one
                    // sync error.
                    return;
                }

                encoderCountRef = encoderCount;
            }
        }

        /// <summary>
        /// Converts the rate to kHz by dividing by 1000, so 25000 becomes 25.0, and compares it
        /// with the OEM maximum. The error fires on every status update while the speed stays above
        /// that maximum.
        /// </summary>
        private void CheckOverSpeedError(uint encoderRate)
        {
            double khz = (double)encoderRate / 1000;

            if (khz > Configuration.OemSettings.Current.MaxEncoderSpeedAllowed)
            {
                // Error: OverSpeed
                Tsg.Messaging.EventManager.FireEvent(Guid.Empty,
                    new TIPSSystem.Utilities.ErrorEvent(Utilities.ErrorAndWarningCodes.ENCODER_OVERSPEED_ERROR,
                        TIPSSystem.Utilities.ErrorType.Error, 
                        m_line.Configuration.ShortName, 
                        m_line.Configuration.Guid, 
                        false));

                Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Error, m_line.Configuration.ShortName, 
                    string.Format("{0}. Current Speed: {1:0.000} KHz, Max Allowed: {2:0.000}", 
                        Properties.Resources.ErrorOverSpeed, khz, Configuration.OemSettings.Current.MaxEncoderSpeedAllowed));
            }
        }

        /// <summary>
        /// Does nothing until every controller is Idle, ReadyToPrint or Printing. It only acts when
        /// a loaded job uses the embedded database.
        /// </summary>
        private void OnPrintControllerConnected(object eventData)
        {
            int readyToPrintCount = 0;
            int printingCount = 0;
            int idleCount = 0;

            foreach (PrintController printController in m_line.PrintControllers)
            {
                switch (printController.CurrentStatus.State)
                {
                    case ControllerState.Idle:
                        idleCount++;
                        break;
                    case ControllerState.ReadyToPrint:
                        readyToPrintCount++;
                        break;
                    case ControllerState.Printing:
                        printingCount++;
                        break;
                }
            }

            if ((idleCount + readyToPrintCount + printingCount) != m_line.PrintControllers.Count) return;

            Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName, "Connected to all PCs");

            if (m_line.CurrentJob.JobLoaded && m_line.CurrentJob.JobProperties.UseEmbeddedDatabase)
            {
                Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName,"Job already loaded. Using database");

                // With the lock file present, the job carries on only if all controllers are
                // printing or all are ready to print. Any mix, including all Idle, stops the job.
                if (System.IO.File.Exists(m_line.CurrentJob.JobFileInfo.JobLockFilePath))
                {
                    Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName,"Lock file exists.");
                    if (printingCount == m_line.PrintControllers.Count)
                    {
                        Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName,"All PCs printing. No Action.");
                    }
                    else if (readyToPrintCount == m_line.PrintControllers.Count)
                    {
                        Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName,"All PCs readyToPrint. No Action.");
                    }
                    else
                    {
                        Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName,"Not all PCs printing. Stopping job.");
                        m_line.StopCurrentJob();
                    }
                }
                else
                {
                    Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName,"Lock file does not exists.");
                    // Without the lock file, the job is aborted if any controller is ready to
                    // print or printing. If all are Idle, nothing happens.
                    if (readyToPrintCount > 0 || printingCount > 0)
                    {
                        Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.Traffic, m_line.Configuration.ShortName,"Not all PCs Idle. Aborting job.");
                        m_line.AbortJob();
                    }
                }
            }
        }

        private void OnPrintControllerDatabaseLoadAckReceived(object eventData)
        {
            HandleEnablePrinting((eventData as PrintController.LoadDatabaseAckReceivedEvent).PrintController);
        }

        /// <summary>
        /// Tells DDProcessor about each ready controller, if one exists, and then enables printing
        /// once the whole line is ready, under lock(this).
        /// </summary>
        private void HandleEnablePrinting(PrintController printController)
        {
            lock (this)
            {
                if (TipsController.Current.DDProcessor != null)
                {
                    TipsController.Current.DDProcessor.ReceivedReadyToPrint(m_line.Configuration.LineNumber, printController);
                }

                // Both flags are read from every controller, whatever controller fired the event.
                bool allReadyToPrint = true;
                bool allDatabaseLoadAck = true;
                foreach (PrintController pc in m_line.PrintControllers)
                {
                    if (!pc.ReadyToPrint)
                        allReadyToPrint = false;

                    if (!pc.DatabaseLoadAckReceived)
                        allDatabaseLoadAck = false;
                }

                // With the embedded database, every controller must also have acknowledged its
                // database load. Without it, readiness alone is enough.
                bool enaablePrinting = false;
                if (m_line.CurrentJob.JobProperties.UseEmbeddedDatabase)
                {
                    enaablePrinting = allReadyToPrint && allDatabaseLoadAck;
                }
                else
                {
                    enaablePrinting = allReadyToPrint;
                }

                if (enaablePrinting)
                {
                    m_line.EnablePrinting();
                }
            }
        }

        #endregion Page Synchronization

        #region Line Counter
        /// <summary>
        /// A missing cache file leaves LineCounter at its current value. Only XML errors are caught
        /// and shown, so other exceptions reach the caller.
        /// </summary>
        private void LoadLineCounter()
        {
            try
            {
                String filePath = string.Format("{0}\\line{1}_cache.xml", TipsController.Current.ApplicationPath, m_line.Configuration.LineNumber);

                if (System.IO.File.Exists(filePath))
                {
                    Tsg.Utilities.Serializer serializer = new Tsg.Utilities.Serializer(filePath, "ips.BuiltInVariables", false);
                    // The value is read as uint with 0 as the default.
                    this.LineCounter.Value = serializer.Read("LineCounter", (uint)0);
                }
            }
            catch (System.Xml.XmlException ex)
            {
                TSGCompact.UI.CE.CustomMessageBox.Show(string.Format("Line {0} Counter load error: {1}", m_line.Configuration.LineNumber, ex.Message));
            }
        }

        /// <summary>
        /// Returns at once when there is no current controller, because the path depends on its
        /// ApplicationPath. Any save failure is shown in a message box rather than thrown.
        /// </summary>
        public void SaveLineCounter()
        {
            if (TipsController.Current == null)
                return;

            try
            {
                string filePath = string.Format("{0}\\line{1}_cache.xml", TipsController.Current.ApplicationPath, m_line.Configuration.LineNumber);

                Tsg.Utilities.Serializer serializer = new Tsg.Utilities.Serializer(filePath, "ips.BuiltInVariables", true);
                // The count is written as a double and read back in LoadLineCounter as a uint.
                serializer.Write("LineCounter", (double)this.LineCounter.Value);
                serializer.Save();
            }
            catch (Exception ex)
            {
                TSGCompact.UI.CE.CustomMessageBox.Show(string.Format("Line {0} Counter save error: {1}", m_line.Configuration.LineNumber, ex.Message));
            }
        }

        #endregion Line Counter
    }
}
