/*
 * Receives commands from the dynamic data connections, queues them, and handles them one at a time
 * on a background thread that polls the queue every 20 ms. Each line has one DDBuffer, created in
 * the same order as the line controllers, so a line index selects both. Page data is added to that
 * buffer and fed to the line's print controllers as long as each has a free buffer. Page-printed
 * notices from print controllers free a buffer, remove the page and send the next pages. Purge
 * completions, errors and status changes become replies sent to every Ethernet and serial client
 * of the line. A line must be activated through ReceivedReadyToPrint before pages are accepted,
 * and a stop-job command deactivates it again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

using TIPSSystem.Hardware;
using TIPSSystem.Utilities;

using Tsg.Communications;
using Tsg.Messaging;
using Tsg.Utilities;


namespace TIPSSystem.DynamicData
{
    public class DynamicDataProcessor : IDisposable
    {
        /// <summary>
        /// Source name for the log entries written by SendCommand and LogCommandInfo.
        /// </summary>
        private static string LogName = "DDProcessor";

        private Thread m_ddThread;
        /// <summary>
        /// Loop flag for DDThread. The thread sets it true when it starts and false when it ends,
        /// and Dispose clears it to make the thread leave its loop.
        /// </summary>
        private bool m_ddThreadRunning;

        /// <summary>
        /// Incoming commands waiting for DDThread. OnDDEvent enqueues and DDThread dequeues, each
        /// under _syncRoot.
        /// </summary>
        private Queue<ddEvent> m_ddQueue = new Queue<ddEvent>();

        /// <summary>
        /// Purge tally keyed by print controller number minus one. OnPurgeDone compares its count
        /// with the line's number of print controllers to tell when every controller has finished.
        /// </summary>
        private Dictionary<int, bool> _purgeResult = new Dictionary<int, bool>();

        /// <summary>
        /// One buffer per line, in the order of the line controllers passed to the constructor.
        /// Several methods lock the buffer object itself around changes.
        /// </summary>
        private List<DDBuffer> _queues = new List<DDBuffer>();

        /// <summary>
        /// Guards m_ddQueue, _purgeResult and the page-sending loops.
        /// </summary>
        private object _syncRoot = new object();

        /// <summary>
        /// Last ready state reported per line index, null until GetSystemStatus or OnUpdateStatus
        /// first sets it. The constructor creates four entries, so it covers line indexes 0 to 3.
        /// </summary>
        private Nullable<bool>[] _readyStatus;

        /// <summary>
        /// Returns the buffer for a line index, or null when the index is at or past the number of
        /// buffers.
        /// </summary>
        public DDBuffer GetLineQ(int lineIndex)
        {
            if (_queues != null && lineIndex < _queues.Count)
                return _queues[lineIndex];

            return null;
        }

        #region Construction/Destruction
        /// <summary>
        /// Builds a buffer for each line controller and starts the command thread. It then
        /// subscribes to incoming commands, to purge completions for this configuration's Guid, to
        /// errors and to page-printed events.
        /// </summary>
        public DynamicDataProcessor(List<LineController> lineControllers)
        {
            foreach (LineController lc in lineControllers)
            {
                _queues.Add(new DDBuffer(lc));
            }

            if (m_ddThread == null || !m_ddThreadRunning)
            {
                m_ddThread = new Thread(DDThread);
                m_ddThread.Name = "DynamicData";
                // As a background thread it does not keep the process alive; Dispose stops it
                // explicitly.
                m_ddThread.IsBackground = true;
                m_ddThread.Priority = ThreadPriority.AboveNormal;
                m_ddThread.Start();
            }

            EventManager.Subscribe(Guid.Empty, typeof(ddEvent), this, OnDDEvent);
            EventManager.Subscribe(TipsController.Current.Configuration.Guid, typeof(PurgeDoneEvent), this, OnPurgeDone);
            EventManager.Subscribe(Guid.Empty, typeof(ErrorEvent), this, OnErrorEvent);
            EventManager.Subscribe(Guid.Empty, typeof(PrintController.PagePrintedEvent), this, OnPrintControllerReadyToPrint);

            // All entries start null, so the first comparison in OnUpdateStatus always sees a
            // change, for example null != true.
            _readyStatus = new Nullable<bool>[4];
        }
        // Track whether Dispose has been called.
        private bool _disposed;

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue 
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                // If disposing equals true, dispose all managed 
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    // Unsubscribe from the EventManager
                    EventManager.UnSubscribeAll(this);
                    EventManager.Unregister(this);

                    // Clearing the flag lets DDThread leave its loop after at most one 20 ms
                    // sleep. If the thread has not ended within 500 ms, it is aborted.
                    m_ddThreadRunning = false;
                    if (m_ddThread != null)
                    {
                        if (!m_ddThread.Join(500))
                        {
                            try
                            {
                                m_ddThread.Abort();
                            }
                            catch (ThreadAbortException) { }
                        }

                        m_ddThread = null;
                    }
                }
            }
            // Reset checks this flag and throws once it is set, and a second Dispose finds it set
            // and does nothing.
            _disposed = true;
        }
        #endregion

        /// <summary>
        /// Empties the purge tally for every line, resets the given line's buffer and logs the
        /// clear. It is called by ClearPrintSystem, by OnUpdateStatus when a line is configuring,
        /// and by ReceivedReadyToPrint before activation.
        /// </summary>
        public void Reset(int lineIndex)
        {
            if (_disposed)
                throw new ObjectDisposedException("DynamicDataProcessor");

            lock (_syncRoot)
            {
                _purgeResult.Clear();
            }

            // The buffer object is the lock here, matching the lock taken around Add in
            // ProcessDD_PrintDynamicData.
            lock (_queues[lineIndex])
            {
                _queues[lineIndex].Reset();
            }

            LineController lc = TipsController.Current.LineControllers[lineIndex];
            
            Logger.AddLog(LogType.Debug, lc.Configuration.ShortName,
                "DD_Clear: LineIndex({0}), AutoRefill(0)",
                new object[] { lineIndex });
        }

        /// <summary>
        /// Queues only ddEvents whose message implements IToDirector and drops the rest. It runs on
        /// the caller's thread, so the work reaches DDThread through the queue.
        /// </summary>
        private void OnDDEvent(object eventData)
        {
            if (eventData is ddEvent && (eventData as ddEvent).Message is IToDirector)
            {
                ddEvent receivedEvent = (ddEvent)eventData;
                lock (_syncRoot)
                {
                    m_ddQueue.Enqueue(receivedEvent);
                }
            }
        }

        /// <summary>
        /// Takes one queued event per pass, makes sure the line's status updates are subscribed,
        /// and dispatches by message ID when the line is enabled. Events for disabled lines are
        /// dequeued and dropped, and message IDs that match no case are ignored.
        /// </summary>
        private void DDThread()
        {
            try
            {
                m_ddThreadRunning = true;
                while (m_ddThreadRunning)
                {
                    if (m_ddQueue.Count > 0)
                    {
                        ddEvent info;
                        lock (_syncRoot)
                        {
                            info = m_ddQueue.Dequeue();
                        }
                        // The proxy records which line the command arrived on; this index selects
                        // both the line controller and the buffer.
                        int lineIndex = info.Proxy.LineIndex;

                        // Subscribes only the first time a line is seen, so OnUpdateStatus starts
                        // reporting status changes for a line once it has sent a command.
                        SubscribeToLineEvents(lineIndex);

                        if (TipsController.Current.LineControllers[lineIndex].Configuration.Enabled)
                        {
                            try
                            {
                                switch (info.Message.MessageID)
                                {
                                    case (byte)ddCommand.Get_System_Status:
                                        ProcessDD_GetSystemStatus(lineIndex, info);
                                        break;

                                    case (byte)ddCommand.Execute_Purge:
                                        ProcessDD_ExecutePurge(lineIndex, info);
                                        break;

                                    case (byte)ddCommand.Clear_Print_System:
                                        ProcessDD_ClearPrintSystem(lineIndex);
                                        break;

                                    case (byte)ddCommand.PrintDynamicData:
                                        ProcessDD_PrintDynamicData(lineIndex, info);
                                        break;

                                    case (byte)ddCommand.StopJob:
                                        ProcessDD_StopJob(lineIndex, info);
                                        break;

                                    case (byte)ddCommand.StartJob:
                                        ProcessDD_StartJob(lineIndex, info);
                                        break;

                                    case (byte)ddCommand.Initialize_Static_Record_Data:
                                        ProcessDD_InitializeStaticRecordData(lineIndex, info);
                                        break;
                                }
                            }
                            catch (ddException)
                            {
                                info.SendMessageBack(lineIndex, false, ErrorType.Error, ErrorAndWarningCodes.UNEXPECTED_ERROR, string.Empty);
                            }
                            catch (Exception)
                            {
                                FireErrorEvent(ErrorAndWarningCodes.UNEXPECTED_ERROR);
                            }
                        }
                    }

                    // Sleeps after every pass, so at most one command is handled per 20 ms.
                    System.Threading.Thread.Sleep(20);
                }
            }
            catch (ThreadAbortException) { }
            catch (Exception)
            {
                // Exceptions outside the per-command handlers end the thread after an error is
                // reported; the loop is not restarted.
                FireErrorEvent(ErrorAndWarningCodes.UNEXPECTED_ERROR);
            }
            finally
            {
                m_ddThreadRunning = false;
            }
        }

        /// <summary>
        /// Forwards user variable values to every print controller of the line. Null or empty data
        /// is ignored with no reply, and a line that is not ReadyToPrint or Printing gets
        /// INCOMPATIBLE_IMAGER_STATE back.
        /// </summary>
        private void ProcessDD_InitializeStaticRecordData(int lineIndex, ddEvent info)
        {
            InitializeStaticRecordData cmd = info.Message as InitializeStaticRecordData;
            if (cmd.Data == null || cmd.Data.Length == 0)
                return;

            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            if ( 
                (lineController.LineMonitor.CurrentStatus.State != ControllerState.ReadyToPrint) &&
                (lineController.LineMonitor.CurrentStatus.State != ControllerState.Printing)
               )
            {
                info.SendMessageBack(lineIndex, false, ErrorType.Error, ErrorAndWarningCodes.INCOMPATIBLE_IMAGER_STATE, string.Empty);
                return ;
            }

            lineController.PrintControllers.ForEach((pc) => pc.SendUserVariableValues(cmd.Data));
        }

        /// <summary>
        /// Raises a start-job event on the line's Guid that carries the job name and the original
        /// ddEvent.
        /// </summary>
        private void ProcessDD_StartJob(int lineIndex, ddEvent info)
        {
            StartJob cmd = info.Message as StartJob;
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            EventManager.FireEvent(lineController.Configuration.Guid,
                new IO_StartJobEvent(false, info) { JobName = cmd.JobName });
        }

        /// <summary>
        /// Raises a stop-job event on the line, then deactivates its buffer. Until
        /// ReceivedReadyToPrint activates it again, new pages are refused and SendPrintRecord sends
        /// nothing.
        /// </summary>
        private void ProcessDD_StopJob(int lineIndex, ddEvent info)
        {
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            EventManager.FireEvent(lineController.Configuration.Guid, new IO_StopJobEvent());
            _queues[lineIndex].Deactivate();
        }

        /// <summary>
        /// Accepts a page only when the line is ReadyToPrint or Printing and its buffer is active;
        /// otherwise it replies INCOMPATIBLE_IMAGER_STATE. The page is appended under the buffer's
        /// lock, then, under _syncRoot, pushed to each print controller while that controller has a
        /// page waiting and a free buffer.
        /// </summary>
        private void ProcessDD_PrintDynamicData(int lineIndex, ddEvent info)
        {
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            if (
                (lineController.LineMonitor.CurrentStatus.State != ControllerState.ReadyToPrint && lineController.LineMonitor.CurrentStatus.State != ControllerState.Printing) ||
                (!_queues[lineIndex].IsActivated)
               )
            {
                info.SendMessageBack(lineIndex, false, ErrorType.Error, ErrorAndWarningCodes.INCOMPATIBLE_IMAGER_STATE, string.Empty);
                return;
            }

            DDQueueItem item = new DDQueueItem();
            item.Data = (info.Message as PrintDynamicData).Data;

            lock (_queues[lineIndex])
            {
                _queues[lineIndex].Add(item);

                // NumBuffersRemaining is copied only to be logged joined with colons, for example
                // 2:3 for two print controllers.
                List<int> numBuffersAvailable = new List<int>(_queues[lineIndex].NumBuffersRemaining);

                List<string> numBuffers = numBuffersAvailable.ConvertAll<string>((num) => { return num.ToString(); });

                // PageNum is NextPageNumber minus one, the number just before the next one to be
                // handed out.
                Logger.AddLog(LogType.Debug, lineController.Configuration.ShortName,
                    "DD_NewPage: LineIndex({0}), QSize({1}), PageNum({2}), AutoRefill({3})",
                    new object[] { lineIndex, _queues[lineIndex].Count, _queues[lineIndex].NextPageNumber - 1u, string.Join(":", numBuffers.ToArray()) });
            }

            lock (_syncRoot)
            {
                foreach (PrintController pc in lineController.PrintControllers)
                {
                    // Repeats for one controller until it has no page waiting or no free buffer,
                    // so a single command can fill several buffers.
                    while((_queues[lineIndex].HasAvailablePage(pc)) &&
                          (_queues[lineIndex].GetNumBuffersAvailable(pc) > 0))
                    {
                        SendPrintRecord(lineIndex, pc);
                    }
                }
            }
            
        }

        /// <summary>
        /// Clears every print controller and its print monitor on the line, then empties the buffer
        /// and the purge tally through Reset.
        /// </summary>
        private void ProcessDD_ClearPrintSystem(int lineIndex)
        {
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            lineController.PrintControllers.ForEach((pc) => 
                { pc.ClearPrintSystem(); pc.PrintMonitor.Reset(); });

            Reset(lineIndex);
        }

        // See if the line is ready to print and answer with the
        // ready or not ready response accordingly
        private void ProcessDD_GetSystemStatus(int lineIndex, ddEvent info)
        {
            // Only ReadyToPrint counts as ready here, while OnUpdateStatus also treats Printing as
            // ready. The value stored below is what OnUpdateStatus later compares against.
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            if(lineController.LineMonitor.CurrentStatus.State == ControllerState.ReadyToPrint)
            {
                IddCommand response = new SystemReady();

                this.LogCommandInfo(response, info.Proxy);

                info.Proxy.SendMessage(response);
            }
            else
            {
                IddCommand response = new SystemNotReady();

                this.LogCommandInfo(response, info.Proxy);

                info.Proxy.SendMessage(response);
            }

            _readyStatus[lineIndex] = lineController.LineMonitor.CurrentStatus.State == ControllerState.ReadyToPrint;

        }

        /// <summary>
        /// Clears the tally before purging each print controller of the line, so OnPurgeDone counts
        /// completions afresh.
        /// </summary>
        private void ProcessDD_ExecutePurge(int lineIndex, ddEvent info)
        {
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            lock (_syncRoot)
            {
                _purgeResult.Clear();
            }
            lineController.PrintControllers.ForEach((pc) => pc.PurgePens());
        }

        /// <summary>
        /// Marks the reporting print controller as done. Once the tally has as many entries as the
        /// line has print controllers, it sends PurgeCycleCompleted to the line's clients and
        /// clears the tally. With controllers numbered 1 and 2, keys 0 and 1 bring the count to 2
        /// and trigger the reply. A repeated notice from the same controller rewrites its key and
        /// does not raise the count.
        /// </summary>
        private void OnPurgeDone(object eventData)
        {
            PurgeDoneEvent pde = eventData as PurgeDoneEvent;
            lock (_syncRoot)
            {
                _purgeResult[pde.PrintController.Configuration.Number - 1] = true;

                int lineNumber = pde.PrintController.Configuration.LineConfig.LineNumber;
                // The line is found by its configured line number rather than by its position in
                // the list.
                int lineIndex = TipsController.Current.LineControllers.FindIndex((lc) => lc.Configuration.LineNumber == lineNumber);
                
                if (_purgeResult.Count == TipsController.Current.LineControllers[lineIndex].PrintControllers.Count)
                {
                    IddCommand msg = new PurgeCycleCompleted();
                    SendCommand(msg, lineNumber);

                    _purgeResult.Clear();
                }
            }
        }

        /// <summary>
        /// Forwards uncleared errors of a known, enabled line to its clients. An Error with
        /// FIRMWARE_ERROR_CODE becomes ImagerError with the firmware code, and a Warning with
        /// FIRMWARE_WARNING_CODE becomes ImagerWarning with the firmware code. The cartridge
        /// mismatch and jet fuel cartridge warnings become ImagerWarning carrying the error code
        /// itself, and anything else sends nothing.
        /// </summary>
        private void OnErrorEvent(object eventData)
        {
            ErrorEvent info = eventData as ErrorEvent;
            int lineIndex = TipsController.Current.LineControllers.FindIndex((lc) => lc.Configuration.Guid == info.LineId);
            if (lineIndex == -1 || !TipsController.Current.LineControllers[lineIndex].Configuration.Enabled )
            {
                return;
            }

            if (!info.Clear)
            {
                LineController lineController = TipsController.Current.LineControllers.Find( (lc) => lc.Configuration.Guid == info.LineId );

                IddCommand error = null;
                if (info.ErrorType == ErrorType.Error && info.ErrorCode == ErrorAndWarningCodes.FIRMWARE_ERROR_CODE)
                    error = new ImagerError(info.FirmwareErrorCode);
                else if (info.ErrorType == ErrorType.Warning)
                {
                    if (info.ErrorCode == ErrorAndWarningCodes.FIRMWARE_WARNING_CODE)
                        error = new ImagerWarning(info.FirmwareErrorCode);
                    else if (info.ErrorCode == ErrorAndWarningCodes.CARTRIDGE_MISMATCH_WARNING || info.ErrorCode == ErrorAndWarningCodes.JET_FUEL_CARTRIDGE_WARNING)
                        error = new ImagerWarning((uint)info.ErrorCode);

                }

                if (error != null)
                    SendCommand(error, lineController.Configuration.LineNumber);
            }
        }

        /// <summary>
        /// Handles a page-printed notice from one print controller. A printed page may trigger
        /// PagePrinted for the line; then the controller gets a buffer back, the page is marked for
        /// that controller and purged where possible, and more pages are sent while it has one
        /// waiting and a free buffer. It all runs under _syncRoot, so it does not interleave with
        /// the sending loop in ProcessDD_PrintDynamicData.
        /// </summary>
        private void OnPrintControllerReadyToPrint(object eventData)
        {
            lock (_syncRoot)
            {
                PrintController.PagePrintedEvent info = (PrintController.PagePrintedEvent)eventData;

                int lineIndex = info.LineNumber - 1;
                if (!TipsController.Current.LineControllers[lineIndex].Configuration.Enabled ||
                    !_queues[lineIndex].IsActivated
                    )
                    return;

                PrintController printController = 
                    TipsController.Current.LineControllers[lineIndex].PrintControllers.Find((pc) => pc.Configuration.Guid == info.PrintControllerGuid);

                // Configuration numbers are also one-based, so controller 2 uses slot 1.
                int printControllerIndex = printController.Configuration.Number - 1;

                if (info.PagePrinted)
                {
                    SendResponseIfAllPrinted(info, lineIndex);
                }

                _queues[lineIndex].IncrementNumBuffersAvailable(printControllerIndex);

                if (_queues[lineIndex].Count > 0)
                {
                    // The removal is logged only when this call returns true.
                    bool pageMarkedSent = _queues[lineIndex].MarkPrintedAndPurge(printControllerIndex, info.PageId);
                    if (pageMarkedSent)
                    {
                        Logger.AddLog(LogType.Debug, printController.Configuration.ShortName,
                            "DD_RemovePage: LineIndex({0}), QSize({1}), PageNum({2})",
                            new object[] { lineIndex, _queues[lineIndex].Count, info.PageId });
                    }
                }

                while (_queues[lineIndex].HasAvailablePage(printController) && _queues[lineIndex].GetNumBuffersAvailable(printController) > 0)
                {
                    _queues[lineIndex].SendNextPage(printController);
                }
            }
        }

        /// <summary>
        /// Logs the code through the firmware error description and, unless HideDDErrors is set,
        /// raises an ErrorEvent with Guid.Empty as the line id. OnErrorEvent here acts on it only
        /// if some line's Guid equals Guid.Empty.
        /// </summary>
        private static void FireErrorEvent(int errorCode)
        {
            Logger.AddLog(LogType.Error, "DD", ErrorAndWarningCodes.GetDescription(ErrorAndWarningCodes.FIRMWARE_ERROR_CODE, (uint)errorCode), new object[] { });

            if (!TipsController.Current.Configuration.HideDDErrors)
            {
                EventManager.FireEvent(Guid.Empty,
                new ErrorEvent(errorCode, ErrorType.Error, TipsController.Current.Configuration.Name, Guid.Empty, false ));
            }
        }

        /// <summary>
        /// Sends at most one page to one print controller. It sends nothing when the line is
        /// disabled or its buffer is inactive or empty, so callers loop to send more.
        /// </summary>
        internal void SendPrintRecord(int lineIndex, PrintController printController)
        {
            LineController lc = TipsController.Current.LineControllers[lineIndex];

            if (!lc.Configuration.Enabled || !_queues[lineIndex].IsActivated)
                return;

            if (_queues[lineIndex].Count > 0)
            {
                _queues[lineIndex].SendNextPage(printController);
            }

        }

        /// <summary>
        /// A line entering Configuring is reset. SystemReady or SystemNotReady goes to all the
        /// line's clients only when readiness, meaning ReadyToPrint or Printing, differs from the
        /// stored value; a null entry counts as different, so the first update is always sent.
        /// </summary>
        private void OnUpdateStatus(object eventData)
        {
            UpdateStatusEvent info = eventData as UpdateStatusEvent;
            LineController lineController = TipsController.Current.LineControllers.Find((lc) => lc.Configuration.Guid == info.Guid);

            if (lineController != null && lineController.Configuration.Enabled)
            {
                // The index comes from the line number, so line number 2 uses index 1 in both
                // _readyStatus and the buffers.
                int lineIndex = lineController.Configuration.LineNumber - 1;
                if (lineController.LineMonitor.CurrentStatus.State == ControllerState.Configuring)
                {
                    Reset(lineIndex);
                }

                bool currentStatus = (
                    (lineController.LineMonitor.CurrentStatus.State == ControllerState.ReadyToPrint) ||
                    (lineController.LineMonitor.CurrentStatus.State == ControllerState.Printing)
                  );

                if ((_readyStatus[lineIndex] != currentStatus))
                {
                    IddCommand response = currentStatus ? new SystemReady() as IddCommand : new SystemNotReady() as IddCommand;

                    SendCommand(response, lineController.Configuration.LineNumber);
                    _readyStatus[lineIndex] = currentStatus;

                }
            }

        }

        /// <summary>
        /// IsSubscribed keeps later commands on the same line from adding a second handler.
        /// </summary>
        private void SubscribeToLineEvents(int lineIndex)
        {
            LineController lc = TipsController.Current.LineControllers[lineIndex];
            if (!EventManager.IsSubscribed(lc.Configuration.Guid, typeof(UpdateStatusEvent), this))
            {
                EventManager.Subscribe(lc.Configuration.Guid, typeof(UpdateStatusEvent), this, OnUpdateStatus);
            }
        }

        /// <summary>
        /// The line is reset, its buffer is activated for the line's print controller count, and
        /// one page is sent to the reporting controller if the buffer holds any.
        /// </summary>
        internal void ReceivedReadyToPrint(int lineNumber, PrintController printController)
        {   
            int lineIndex = lineNumber - 1;
            LineController lc = TipsController.Current.LineControllers[lineIndex];

            Reset(lineIndex);
            _queues[lineIndex].Activate(lc.PrintControllers.Count);

            SendPrintRecord(lineIndex, printController);
        }

        /// <summary>
        /// Sends PagePrinted to the line's clients only when every print controller's monitor
        /// reports the page id as printed; the first controller still missing it stops the check.
        /// With two controllers, the first notice finds the second missing and sends nothing, and
        /// the second notice sends the reply.
        /// </summary>
        private static void SendResponseIfAllPrinted(PrintController.PagePrintedEvent info, int lineIndex)
        {
            bool allPrintersPrinted = true;
            LineController lineController = TipsController.Current.LineControllers[lineIndex];
            foreach (PrintController pc in lineController.PrintControllers)
            {
                if (!pc.PrintMonitor.HasPrintedPage(info.PageId))
                {
                    allPrintersPrinted = false;
                    break;
                }
            }

            if (allPrintersPrinted)
            {
                IddCommand pagePrinted = new PagePrinted();
                SendCommand( pagePrinted, lineController.Configuration.LineNumber );
            }
        }
        
        /// <summary>
        /// Sends to every Ethernet connection of the line's socket server, found at line number
        /// minus one. It then sends to the serial client registered under the line number itself,
        /// if that client is connected. GetConnections returns a copy, so clients can come and go
        /// during the loop.
        /// </summary>
        private static void SendCommand(IddCommand msg, int lineNumber)
        {
            // Transmit out to the Ethernet Port
            //
            foreach (ISocketClient connection in ddSocketManager.Current.SocketServers[lineNumber - 1].GetConnections())
            {
                ddSocketClient client = (ddSocketClient)connection;

                Logger.AddLog(LogType.Debug, LogName,
                        "Sending {0} to {1}:{2} ethernet connection. LineNumber:{3}.",
                        new object[] { msg.Name, client.ServerIpAddress, client.ServerPortNumber, lineNumber });

                client.SendMessage(msg);
            }

            // Transmit out the Serial Port
            //
            ComPortClient connComPort = ComPortManager.Current[lineNumber];            
            if (connComPort != null && connComPort.IsConnected())
            {                
                Logger.AddLog(LogType.Debug, LogName,
                        "Sending {0} to {1} serial connection. LineNumber:{2}.",
                        new object[] { msg.Name, connComPort.Port.PortName, lineNumber });

                connComPort.SendMessage(msg);
            }          
        }

        /// <summary>
        /// Logs the channel a reply goes to: the port name or IP end point when connected, and a
        /// not-connected note otherwise. Proxies of neither type get an empty description.
        /// </summary>
        private void LogCommandInfo(IddCommand cmd, IDDProxy proxy)
        {
            string sProxyInfo = "";

            if (proxy is ComPortClient)
            {
                ComPortClient com = (ComPortClient)proxy;

                if (com.IsConnected())
                {
                    sProxyInfo = string.Format("Serial Port: {0}", com.Port.PortName);
                }
                else
                {
                    sProxyInfo = string.Format("Serial Port: NotConnected");
                }
            }

            if (proxy is ddSocket)
            {
                ddSocket socket = (ddSocket)proxy;

                if (socket.IsConnected())
                {
                    sProxyInfo = string.Format("Ethernet IP Address: {0}", socket.IPEndPoint);
                }
                else
                {
                    sProxyInfo = string.Format("Ethernet NotConnected");
                }
            }

            Logger.AddLog(LogType.Debug, LogName,
                "Sending {0} to {1}", new object[] { cmd.Name, sProxyInfo });
        }

    }
}
