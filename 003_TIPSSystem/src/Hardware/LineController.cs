/*
 * Coordinates one print line: it builds a PrintController for each configured controller, loads
 * and unloads jobs, and runs the start, pause, resume, stop and abort sequences across all
 * controllers. Create rebuilds the controller list and a copy sorted by descending controller
 * Number, and Startup then registers for event-manager events and starts the monitor and
 * controllers. Starting a job first configures every controller, then sends the alphacodes table,
 * the user variable record and the embedded database, and EnablePrinting later releases the
 * controllers with controller 1 last. When the stop event arrives, the page counts are recorded,
 * the embedded database is pulled back and cleared, and the job's lock file is removed. Most
 * sequences lock on this instance, so they do not interleave on one line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using Ips.Interface;
using Ips.Interface.Enums;
using Ips.Variables;
using TIPSSystem.Configuration;
using TIPSSystem.DynamicData;
using TIPSSystem.Jobs;
using TIPSSystem.LineScriptFiles;
using TIPSSystem.Properties;
using TIPSSystem.Utilities;
using Tsg.IO;
using Tsg.Messaging;
using Tsg.Utilities;
using Tsg.XmlSerializer;
using V4Communications;
using V4Communications.V4Messages;

namespace TIPSSystem.Hardware
{
    public class LineController
    {
        #region Parameters
        /// <summary>
        /// Set once from the constructor argument; every event subscription, log entry and saved
        /// path is keyed by its Guid, ShortName or LineNumber.
        /// </summary>
        private LineConfig m_configuration;
        /// <summary>
        /// Controllers in the order of the configuration's PrintControllerConfigs, rebuilt by
        /// Create.
        /// </summary>
        private List<PrintController> m_printControllers;
        /// <summary>
        /// The same controller objects as m_printControllers, sorted by PrintControllerSorter so
        /// the highest Number comes first and controller 1 comes last.
        /// </summary>
        private List<PrintController> m_sortedPCList;
        private LineMonitor m_lineMonitor;
        private LineJob m_currentJob;
        /// <summary>
        /// Most-recently-used job list, newest at index 0, capped at four entries by LoadJob.
        /// </summary>
        private List<JobFileInfo> m_recentJobs;
        /// <summary>
        /// Replaced by LoadLineScript on every call, even when the load fails.
        /// </summary>
        private LineScript m_lineScript;
        #endregion

        #region Properties        
        public LineConfig Configuration { get { return m_configuration; } }
        public List<PrintController> PrintControllers { get { return m_printControllers; } }
        public LineMonitor LineMonitor { get { return m_lineMonitor; } }
        public LineJob CurrentJob { get { return m_currentJob; } }
        public List<JobFileInfo> RecentJobsList { get { return m_recentJobs; } }
        public LineScript LineScript { get { return m_lineScript; } }
        public bool AutoLoadJobOnStartup { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The argument is cast to LineConfig, so passing any other Device type throws
        /// InvalidCastException. No controllers exist until Create runs.
        /// </summary>
        public LineController(Device configuration)
        {
            m_configuration = (LineConfig)configuration;
            m_printControllers = new List<PrintController>();
            m_sortedPCList = new List<PrintController>();
            m_lineMonitor = new LineMonitor(this);
            m_currentJob = new LineJob(this);
            m_recentJobs = new List<JobFileInfo>();
            m_lineScript = new LineScript();
            AutoLoadJobOnStartup = false;
        }
        #endregion


        #region Public Methods

        /// <summary>
        /// Rebuilds the controller lists from the current configuration. Shutdown runs first, so
        /// the old controllers are stopped before they are dropped; Startup must then be called to
        /// register events and start the new ones.
        /// </summary>
        internal void Create()
        {
            Shutdown();

            m_printControllers.Clear();
            foreach (PrintControllerConfig pcConfig in m_configuration.PrintControllerConfigs)
            {
                PrintController printController = new PrintController(pcConfig);
                m_printControllers.Add(printController);
            }
            m_sortedPCList.Clear();
            m_sortedPCList.AddRange(m_printControllers);
            // PrintControllerSorter reverses the Number order, so configs numbered 1, 2, 3 end up
            // in m_sortedPCList as 3, 2, 1.
            if (m_sortedPCList.Count > 1)
                m_sortedPCList.Sort(new PrintControllerSorter());
        }

        /// <summary>
        /// Registers the line under its Guid and subscribes the handlers. The configuration-change
        /// events use Guid.Empty as the first argument, while the job events use the line's own
        /// Guid.
        /// </summary>
        internal void Startup()
        {
            EventManager.Register(this, m_configuration.Guid);
            EventManager.Subscribe(m_configuration.Guid, typeof(PurgePensEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnPurgePens));
            EventManager.Subscribe(m_configuration.Guid, typeof(PrintingStoppedEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnPrintingStopped));
            EventManager.Subscribe(Guid.Empty, typeof(LineConfigChangedEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnLineConfigurationChangedEvent));
            EventManager.Subscribe(Guid.Empty, typeof(DirConfigChangedEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnDirConfigChanged));
            EventManager.Subscribe(m_configuration.Guid, typeof(IO_StartJobEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnIOStartJob));
            EventManager.Subscribe(m_configuration.Guid, typeof(IO_StopJobEvent), m_configuration.Guid, new EventManager.ProcessEventHandler(OnIOStopJob));

            // The monitor starts before the controllers, and Shutdown stops them in the reverse
            // order.
            m_lineMonitor.Startup();

            foreach (PrintController pc in m_printControllers)
            {
                pc.Startup();
            }

            // Fired to Guid.Empty with this line's number once every controller has started.
            EventManager.FireEvent(Guid.Empty, new ComPortConfigurationChangedEvent(Configuration.LineNumber));
        }

        /// <summary>
        /// Removes every subscription this object holds and unregisters its Guid, so no handler can
        /// run while the controllers are shutting down.
        /// </summary>
        internal void Shutdown()
        {
            EventManager.UnSubscribeAll(this);
            EventManager.Unregister(m_configuration.Guid);

            lock (m_printControllers)
            {
                foreach (PrintController pc in m_printControllers)
                {
                    pc.Shutdown();
                }
            }

            m_lineMonitor.Shutdown();
        }

        /// <summary>
        /// The JobFileInfo is captured before unloading, so JobUnloadedEvent carries the job that
        /// was just removed, not whatever the job holds afterwards.
        /// </summary>
        public void UnloadJob()
        {
            JobFileInfo jobFileInfo = m_currentJob.JobFileInfo;
            m_currentJob.UnloadCurrnetJob();
            EventManager.FireEvent(Configuration.Guid, new JobUnloadedEvent(Configuration.Guid, jobFileInfo));
        }

        /// <summary>
        /// Delegates the load to LineJob, and only on success logs it, updates the MRU list, shows
        /// any job notes and fires UpdateStatusEvent and JobLoadedEvent. AutoLoadJobOnStartup is
        /// cleared whether or not the load succeeded.
        /// </summary>
        public bool LoadJob(JobFileInfo jobFileInfo, bool saveMRUList)
        {
            bool jobLoaded = m_currentJob.LoadJob(jobFileInfo);

            if (jobLoaded)
            {
                Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Job Loaded: {0}", m_currentJob.JobName);

                // log job properties
                if (m_currentJob.JobData is List<OnBoardRIPJob>)
                {
                    List<OnBoardRIPJob> jobDataList = m_currentJob.JobData as List<OnBoardRIPJob>;
                    Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Job Properties: Schema ({0})", jobDataList.Count > 0 ? jobDataList[0].JobSchema : -1);
                }

                if (saveMRUList)
                {
                    // Duplicates are not removed: loading job A twice gives [A, A, ...]. The fifth
                    // entry is dropped, so after loading A, B, C, D, E the list is [E, D, C, B].
                    m_recentJobs.Insert(0, jobFileInfo);
                    if (m_recentJobs.Count > 4)
                        m_recentJobs.RemoveAt(m_recentJobs.Count - 1);
                }

                // Non-empty job notes are shown in a message box before the load events fire.
                if (m_currentJob.JobProperties.JobNotes.Length > 0)
                    TSGCompact.UI.CE.CustomMessageBox.Show(m_currentJob.JobProperties.JobNotes, Resources.JobNotes);

                EventManager.FireEvent(m_configuration.Guid, new UpdateStatusEvent());
                EventManager.FireEvent(m_configuration.Guid, new JobLoadedEvent(m_configuration.Guid, jobFileInfo));
            }

            AutoLoadJobOnStartup = false;

            return jobLoaded;
        }

        /// <summary>
        /// Reads jobnotes.txt from the given folder, adding a trailing backslash if needed, and
        /// shows its text. Any read error is swallowed and nothing is shown.
        /// </summary>
        private void DisplayJobNotes(string jobFolder)
        {
            if (!jobFolder.EndsWith("\\"))
                jobFolder += "\\";

            string notesFile = jobFolder + "jobnotes.txt";
            if (File.Exists(notesFile))
            {
                try
                {
                    StreamReader jobNotes = File.OpenText(notesFile);

                    string text = jobNotes.ReadToEnd();
                    TSGCompact.UI.CE.CustomMessageBox.Show(text, Resources.JobNotes);

                    jobNotes.Close();
                }
                catch (Exception) { }
            }
        }

        /// <summary>
        /// Forces a garbage collection before running the start sequence, and returns that
        /// sequence's result.
        /// </summary>
        public bool StartJob(StartJobParams options)
        {
            // Clean Up
            GC.Collect();

            return StartJobVersion2(options);
        }

        /// <summary>
        /// Sends the file "&lt;JobPath&gt;\&lt;JobName&gt;.dtc.bin" to every controller, highest
        /// Number first, when a job is loaded and the file exists. With no file, nothing is sent
        /// and start continues.
        /// </summary>
        private void SendAlphaCodesTable()
        {
            if (m_currentJob.JobLoaded)
            {
                string alphacodes = string.Format("{0}\\{1}.dtc.bin", m_currentJob.JobFileInfo.JobPath, m_currentJob.JobFileInfo.JobName);
                if (File.Exists(alphacodes))
                {
                    Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Sending Alphacodes");
                    FileStream file = null;
                    BinaryReader reader = null;
                    try
                    {
                        file = new FileStream(alphacodes, FileMode.Open, FileAccess.Read);
                        if (file != null)
                        {
                            reader = new BinaryReader(file);
                            // The whole file is read into one buffer, and the same array goes to
                            // each controller.
                            byte[] dataBuffer = reader.ReadBytes((int)file.Length);
                            foreach (PrintController pc in m_sortedPCList)
                            {
                                pc.SendAlphaCodesTable(dataBuffer);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A read or send failure is only logged and does not stop the job from
                        // starting.
                        Logger.AddLog(LogType.Error, m_configuration.ShortName, "Alphacodes.bin load Exception: {0}", e.Message);
                    }
                    finally
                    {
                        if (reader != null)
                            reader.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Issues a StopLegacy stop to each controller in configuration order and sets the line
        /// state to Stopping, not Idle.
        /// </summary>
        public void StopCurrentJob()
        {
            Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Stop Print");
            lock (this)
            {
                foreach (PrintController pc in m_printControllers)
                {
                    pc.StopCurrentJob(StopMethod.StopLegacy);
                }
                LineMonitor.CurrentStatus.State = ControllerState.Stopping;

                EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
            }

        }

        /// <summary>
        /// Pauses each controller in configuration order. Controllers with a stack light enabled
        /// get mode 0x01 with counter 0x01; ResumeCurrentJob sends the same mode with counter 0x00.
        /// </summary>
        public void PauseCurrentJob()
        {
            Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Pause Print");

            lock (this)
            {
                byte stackLightMode;
                byte stackLightCounter;

                foreach (PrintController pc in m_printControllers)
                {
                    pc.PauseCurrentJob();

                    if (pc.Configuration.EnableStackLight)
                    {
                        stackLightMode = 0x01;
                        stackLightCounter = 0x01;
                        pc.SetStackLight(stackLightMode, stackLightCounter);
                    }

                }

                EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
            }
        }

        /// <summary>
        /// Resumes in reverse configuration order, the last controller first, which is the opposite
        /// of the order PauseCurrentJob uses.
        /// </summary>
        public void ResumeCurrentJob()
        {
            Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Resume Print");

            lock (this)
            {
                for (int i = m_printControllers.Count - 1; i >= 0; i--)
                {
                    PrintController pc = m_printControllers[i];
                    pc.ResumeCurrentJob();

                    if (pc.Configuration.EnableStackLight)
                    {
                        byte stackLightMode = 0x01;
                        byte stackLightCounter = 0x00;
                        pc.SetStackLight(stackLightMode, stackLightCounter);
                    }

                }

                EventManager.FireEvent(Configuration.Guid, new UpdateStatusEvent());
            }
        }

        /// <summary>
        /// The break means only the first controller in configuration order is asked; with no
        /// controllers nothing is sent.
        /// </summary>
        public void SendListPrintJobs()
        {
            foreach (PrintController pc in m_printControllers)
            {
                pc.SendListPrintJobs();
                break;
            }
        }

        /// <summary>
        /// The line may be disabled in every state except Configuring, ReadyToPrint, Printing and
        /// Stopping.
        /// </summary>
        public bool CanDisableLine()
        {
            bool result = true;
            switch (m_lineMonitor.CurrentStatus.State)
            {
                case ControllerState.Configuring:
                case ControllerState.ReadyToPrint:
                case ControllerState.Printing:
                case ControllerState.Stopping:
                    result = false;
                    break;
            }
            return result;
        }


        #region Event Handlers
        /// <summary>
        /// The event's LineId is checked again even though the subscription is already keyed to
        /// this line's Guid.
        /// </summary>
        void OnPurgePens(object eventData)
        {
            PurgePensEvent purgeEvent = (PurgePensEvent)eventData;
            if (purgeEvent.LineId == m_configuration.Guid)
            {
                lock (m_printControllers)
                {
                    foreach (PrintController pc in m_printControllers)
                    {
                        pc.PurgePens();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one record holding every editable job variable and sends it to each controller,
        /// highest Number first. Each value is followed by CR LF and the record ends with a form
        /// feed. For example, two text variables "AB" and "7" give the bytes A B \r \n 7 \r \n \f,
        /// seven in all. With no editable variables nothing is sent.
        /// </summary>
        public void SendUserVariableValues(bool clearBuffersFirst)
        {
            if (m_currentJob.EditableJobVariables.Count > 0)
            {
                Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Sending user variables");

                List<byte> recordBytesList = new List<byte>();
                foreach (Variable v in m_currentJob.EditableJobVariables.Values)
                {
                    string variableValue = v.ValueOnJobStart.ToString();
                    Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Name = {0}, variableValue = {1}", v.Name, variableValue);
                    // Bitmap values are converted to a PrintImage byte block and appended raw. The
                    // text value is emptied so only the trailing CR LF follows the image bytes. An
                    // invalid bitmap adds no bytes.
                    if (v.Type == VariableType.Bitmap) // VariableType.Bitmap
                    {
                        variableValue = "";
                        byte[] bitmap = BitmapBytesToPrintImage(v.ValueOnJobStart as byte[]);
                        Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Type Bitmap, length = {0}", bitmap.Length);
                        recordBytesList.AddRange(bitmap);
                    }
                    else if (v.Type == VariableType.BitmapDirect)
                    {
                        string defaultValue = (string)v.DefaultValue;
                        string valueOnJobStart = (string)v.ValueOnJobStart;
                        Logger.AddLog(LogType.Informational, m_configuration.ShortName, "defaultValue = {0}, valueOnJobStart = {1}", defaultValue, valueOnJobStart);
                    }
                    else if (v.Type == VariableType.SubString) // VariableType.SubString
                    {
                        // The variable's DefaultValue is used as the substring formula and is
                        // applied to the SrcVariable of the SubStringVariable.
                        SubStringFunc sub = new SubStringFunc(v.DefaultValue.ToString());
                        variableValue = sub.Run((v as SubStringVariable).SrcVariable);
                        Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Inline SubString: formula = {0}, substring = {1}", v.DefaultValue, variableValue);
                    }



                    if (variableValue.Length > 0)
                    {
                        // A positive PrintingCodePage encodes the text with that Windows code
                        // page. Otherwise each char is cast to a byte, which keeps only its low 8
                        // bits, so characters above U+00FF are altered.
                        if (m_currentJob.JobProperties.PrintingCodePage > 0)
                        {
                            Encoding jobEncoding = Encoding.GetEncoding((int)m_currentJob.JobProperties.PrintingCodePage);
                            byte[] variableBytes = jobEncoding.GetBytes(variableValue);
                            recordBytesList.AddRange(variableBytes);
                        }
                        else
                        {
                            for (int i = 0; i < variableValue.Length; i++)
                            {
                                recordBytesList.Add((byte)variableValue[i]);
                            }
                        }
                    }
                    recordBytesList.Add((byte)'\r');
                    recordBytesList.Add((byte)'\n');
                }
                recordBytesList.Add((byte)'\f');
                Logger.AddLog(LogType.Informational, m_configuration.ShortName, "recordBytes = {0}", recordBytesList.Count);
                Logger.AddLogBytes(LogType.Informational, m_configuration.ShortName, recordBytesList.ToArray());

                foreach (PrintController pc in m_sortedPCList)
                {
                    // When true, each controller is cleared just before it receives the record,
                    // rather than all being cleared up front.
                    if (clearBuffersFirst)
                    {
                        // clear the buffers on all the spittoons as a precaution
                        pc.SendClearPrintingSystem();
                    }
                    // ToArray is called per controller, so each controller gets its own copy of
                    // the record.
                    pc.SendUserVariableValues(recordBytesList.ToArray());
                }
            }
        }

        /// <summary>
        /// The lock file marks a job whose embedded database has not yet been retrieved. If the
        /// file already exists, the previous run did not finish properly, so the user is told and
        /// false is returned whether or not createLock is set.
        /// </summary>
        private bool HandleLockFile(bool createLock)
        {
            bool goodToContinue = true;

            if (File.Exists(m_currentJob.JobFileInfo.JobLockFilePath))
            {
                TSGCompact.UI.CE.CustomMessageBox.Show(Resources.JobTerminatedImproperly, Resources.JobStartErrorTitle);
                goodToContinue = false;
            }
            else if (createLock)
            {
                StreamWriter stream = null;
                try
                {
                    // The lock file holds the job's database name on one line.
                    stream = new StreamWriter(File.Create(m_currentJob.JobFileInfo.JobLockFilePath));
                    stream.WriteLine(m_currentJob.JobProperties.DatabaseName);
                    Logger.AddLog(LogType.Informational, m_configuration.ShortName, string.Format("Lock file created at {0}", m_currentJob.JobFileInfo.JobLockFilePath));
                }
                catch (Exception e)
                {
                    // A failure to create the lock file is shown to the user and stops the start;
                    // EnablePrinting then calls StopCurrentJob.
                    TSGCompact.UI.CE.CustomMessageBox.Show(string.Format(Resources.LockFileException, e.Message));
                    goodToContinue = false;
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }

            return goodToContinue;
        }

        /// <summary>
        /// Removes the current job's lock file when one exists. A delete failure is only shown to
        /// the user, so the file stays and the next HandleLockFile call will refuse to start.
        /// </summary>
        private void DeleteLockFile()
        {
            if (m_currentJob.JobFileInfo != null)
            {
                if (File.Exists(m_currentJob.JobFileInfo.JobLockFilePath))
                {
                    try
                    {
                        Logger.AddLog(LogType.Informational, m_configuration.ShortName, string.Format("Deleting lock file at {0}", m_currentJob.JobFileInfo.JobLockFilePath));
                        File.Delete(m_currentJob.JobFileInfo.JobLockFilePath);
                    }
                    catch (Exception e)
                    {
                        TSGCompact.UI.CE.CustomMessageBox.Show(string.Format(Resources.LockFileException, e.Message));
                    }
                }
            }
        }

        /// <summary>
        /// Sends the embedded database file to every controller, highest Number first. The file is
        /// named by DatabaseName without its extension inside the job folder, so "orders.mdb"
        /// becomes "&lt;JobPath&gt;\orders". Returns false when no job is loaded or the file is
        /// missing.
        /// </summary>
        private bool SendEmbeddedDatabase()
        {
            bool result = false;

            if (m_currentJob.JobLoaded)
            {
                string databaseFile = Path.GetFileNameWithoutExtension(m_currentJob.JobProperties.DatabaseName);
                string databasePath = Path.Combine(m_currentJob.JobFileInfo.JobPath, databaseFile);
                if (File.Exists(databasePath))
                {
                    Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Sending embedded database");

                    #region Use Foreach loop
                    foreach (PrintController pc in m_sortedPCList)
                    {
                        pc.SendLoadEmbeddedDatabase(databasePath);
                    }
                    #endregion

                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Pulls the embedded database back from the controller numbered 1 only, and only while the
        /// lock file exists. It returns true when there is no such controller or no lock file, and
        /// false only when every attempt fails.
        /// </summary>
        private bool RetrieveEmbeddedDatabase()
        {
            bool result = true;
            string databaseFile = Path.GetFileNameWithoutExtension(m_currentJob.JobProperties.DatabaseName);
            string databasePath = Path.Combine(m_currentJob.JobFileInfo.JobPath, databaseFile);

            foreach (PrintController pc in m_printControllers)
            {
                if (pc.Configuration.Number == 1)
                {
                    if (File.Exists(m_currentJob.JobFileInfo.JobLockFilePath))
                    {
                        Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Retrieving embedded database");

                        bool retrieveSucceeded = false;
                        int tryCount = 3;
                        int retryTimeout = 10000;

                        retrieveSucceeded = pc.RetrieveEmbeddedDatabase(databasePath, retryTimeout, false);

                        // Up to three retries follow the first 10 s attempt, each with a doubled
                        // timeout: 20 s, 40 s, 80 s. The post-decrement makes tryCount 0 on the
                        // last retry, so only that final call passes true as its third argument.
                        while (!retrieveSucceeded && tryCount-- > 0)
                        {
                            Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Retrieving embedded database timed out - retrying.");
                            retryTimeout *= 2;
                            retrieveSucceeded = pc.RetrieveEmbeddedDatabase(databasePath, retryTimeout, tryCount > 0 ? false : true);
                        }

                        if (retrieveSucceeded)
                        {
                            // The lock file is removed only after a successful retrieval. A
                            // failure leaves it in place, which blocks the next start in
                            // HandleLockFile.
                            DeleteLockFile();
                        }
                        else
                        {
                            result = false;
                        }
                    }
                    // The loop stops at the first controller numbered 1, even if that controller
                    // had no lock file to act on.
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Asks every controller to clear its embedded database; AbortJob and OnPrintingStopped
        /// call it.
        /// </summary>
        private void ClearEmbeddedDatabase()
        {
            lock (this)
            {
                Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Clear embedded database.");
                foreach (PrintController pc in m_printControllers)
                {
                    pc.ClearEmbeddedDatabase();
                }
            }
        }

        /// <summary>
        /// A start asked by an input or a dynamic-data client starts the loaded job, or first loads
        /// the stored job the client names; a client's pages come from it, so the job's user
        /// variable values are not sent.
        /// </summary>
        void OnIOStartJob(object eventData)
        {
            IO_StartJobEvent ev = (IO_StartJobEvent)eventData;
            if (!string.IsNullOrEmpty(ev.JobName))
            {
                JobFileInfo job = JobFileInfo.FindJob(ev.JobName);
                // An unknown job name or a failed load ends the request silently. Loading here
                // passes false, so the MRU list is not changed.
                if (job == null || !LoadJob(job, false))
                {
                    return;
                }
            }
            // A start from an input runs in normal mode and sends user variables; any other source
            // runs in dynamic-data mode.
            StartJob(new StartJobParams { DynamicDataMode = !ev.FromInput });
        }

        void OnIOStopJob(object eventData)
        {
            StopCurrentJob();
        }

        /// <summary>
        /// Does the after-print bookkeeping for this line: it records counts, brings back and
        /// clears the embedded database, updates the line counter and production record, and
        /// notifies the controllers and monitor.
        /// </summary>
        void OnPrintingStopped(object eventData)
        {
            PrintingStoppedEvent ev = (PrintingStoppedEvent)eventData;

            Logger.AddLog(LogType.Debug, m_configuration.ShortName, "OnPrintingStopped. Line Id= {0}", ev.LineId.ToString());

            lock (this)
            {
                if (ev.LineId == m_configuration.Guid)
                {
                    Logger.AddLog(LogType.Informational, m_configuration.ShortName, "OnPrintingStopped");

                    m_currentJob.StopTime = DateTime.Now;

                    bool goodtoContinue = true;
                    uint pagesPrinted = 0;

                    // In embedded-database mode the counts come from the first controller in
                    // configuration order, and only while the lock file exists. Without the lock
                    // file pagesPrinted stays 0, so neither counter changes.
                    if (m_currentJob.JobProperties.UseEmbeddedDatabase)
                    {
                        if (File.Exists(m_currentJob.JobFileInfo.JobLockFilePath))
                        {
                            // get pages printed
                            if (m_printControllers.Count > 0)
                            {
                                pagesPrinted = m_printControllers[0].RetrieveRecordCount();
                            }
                            if (pagesPrinted > 0)
                            {
                                // Storing the count as LastRecrodPrinted lets CanRunJob refuse a
                                // run once it reaches RecordsExported. JobCounter accumulates, so
                                // 100 then 50 pages add 150.
                                m_currentJob.JobProperties.LastRecrodPrinted = pagesPrinted;
                                m_currentJob.JobProperties.JobCounter += pagesPrinted;

                                m_currentJob.SaveJobProperties();
                            }
                            goodtoContinue = RetrieveEmbeddedDatabase();
                        }

                        // The controllers' database is cleared only when retrieval succeeded or
                        // was not needed; a failed retrieval keeps it on the controller.
                        if (goodtoContinue)
                            ClearEmbeddedDatabase();
                    }
                    else
                    {
                        // Without an embedded database the page count comes from the line monitor,
                        // and JobCounter is saved even when that count is 0.
                        pagesPrinted = LineMonitor.CurrentStatus.PagesPrinted;
                        m_currentJob.JobProperties.JobCounter += pagesPrinted;

                        m_currentJob.SaveJobProperties();
                    }

                    // Hook for line counter variable defined in job
                    List<IVariable> existingUserVariableList = new List<IVariable>(m_currentJob.EditableJobVariables.Values);

                    // The shared line counter advances only when some editable variable's name
                    // contains "@LineCounter"; otherwise only the job counters change.
                    if (existingUserVariableList.Exists(delegate(IVariable var) { return var.Name.IndexOf("@LineCounter") > -1; }))
                    {
                        LineMonitor.LineCounter.Value += pagesPrinted;
                        LineMonitor.SaveLineCounter();
                    }

                    m_lineMonitor.AddProductionRecord(pagesPrinted);

                    // This runs after the counters are saved, so the job's properties are written
                    // before any unload.
                    m_currentJob.UnloadJobIfUnknown();

                    EventManager.FireEvent(m_configuration.Guid, new StackLightControlEvent(m_configuration.Guid, StackLightOutput.GREEN, StackLightState.OFF));

                    // The controllers are told printing has stopped before the line monitor is
                    // told.
                    lock (m_printControllers)
                    {
                        foreach (PrintController pc in m_printControllers)
                        {
                            pc.PrintingStopped();
                        }
                    }
                    m_lineMonitor.PrintingStopped();
                }
            }
        }
        #endregion

        /// <summary>
        /// With a job loaded and an embedded database in use, this returns false once
        /// LastRecrodPrinted &gt;= RecordsExported; for example, 500 of 500 records printed blocks
        /// the run. With no job loaded, it shows a message and returns false.
        /// </summary>
        public bool CanRunJob()
        {
            bool result = true;
            if (m_currentJob.JobLoaded)
            {
                if (m_currentJob.JobProperties.UseEmbeddedDatabase)
                {
                    if (m_currentJob.JobProperties.LastRecrodPrinted >= m_currentJob.JobProperties.RecordsExported)
                    {
                        TSGCompact.UI.CE.CustomMessageBox.Show(Resources.AllRecordPrinted);
                        result = false;
                    }
                }
            }
            else
            {
                TSGCompact.UI.CE.CustomMessageBox.Show(Resources.NoJobLoaded);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Start sequence: the state is set to Configuring, any running job is aborted, the
        /// alphacodes table is sent, cartridges are optionally checked, then each controller starts
        /// its part of the job. Only after a successful start are user variables and the embedded
        /// database sent and the line configuration saved. Any failure, including a
        /// ConfigurationException, puts the line back to Idle. If CanRunJob is false, nothing runs
        /// and the method returns false.
        /// </summary>
        private bool StartJobVersion2(StartJobParams options)
        {
            // Holds the overall result. It is set false by a failed pen check, a job-data count
            // mismatch, a failed embedded-database send, or a ConfigurationException.
            bool goodtoContinue = true;
            try
            {
                if (m_currentJob.CanRunJob())
                {
                    lock (this)
                    {

                        Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Start Print: {0}", m_currentJob.JobName);

                        // Configuring is published before any controller work, so CanDisableLine
                        // refuses while the start runs.
                        this.LineMonitor.CurrentStatus.State = ControllerState.Configuring;
                        EventManager.FireEvent(this.Configuration.Guid, new UpdateStatusEvent());

                        // AbortJob sleeps two seconds and clears each embedded database before any
                        // new data is sent.
                        AbortJob();

                        SendAlphaCodesTable();

                        List<string> pens = new List<string>();
                        // Cartridge IDs are checked only when the system-wide StopOnPenIdMisread
                        // is set. VerifyValidPenIds collects errors from every controller before
                        // the message is shown.
                        if (TipsController.Current.Configuration.StopOnPenIdMisread)
                        {
                            goodtoContinue = VerifyValidPenIds(ref pens);
                            if (goodtoContinue == false)
                            {
                                TSGCompact.UI.CE.CustomMessageBox.Show(Resources.CartridgeIDMisread, "Error");   
                            }
                        }
                        

                        if (goodtoContinue == true)
                        {
                            // A job stored in JetEngineFlash is started from its path on each
                            // controller, with no per-controller job data and no count check.
                            if (m_currentJob.JobFileInfo.Location == JobFileInfo.JobLocation.JetEngineFlash)
                            {
                                foreach (PrintController pc in m_sortedPCList)
                                {
                                    pc.StartJob(m_currentJob.JobFileInfo.JobPath);
                                }
                                goodtoContinue = true;
                            }
                            else
                            {
                                switch (m_currentJob.JobFileInfo.Type)
                                {
                                    case JobFileInfo.JobType.OnBoardRIP:
                                        {
                                            List<OnBoardRIPJob> jobParamList = m_currentJob.JobData as List<OnBoardRIPJob>;
                                            // The job data must hold one entry per controller.
                                            // Each controller takes the entry at index Number - 1,
                                            // so controllers numbered 1 to 3 use entries 0 to 2,
                                            // with controller 3 started first.
                                            if (jobParamList.Count != m_sortedPCList.Count)
                                            {
                                                TSGCompact.UI.CE.CustomMessageBox.Show(Resources.JobDefinitionMistmatchError, Resources.WarningUnableToRunJob);
                                                goodtoContinue = false;
                                            }
                                            else
                                            {
                                                foreach (PrintController pc in m_sortedPCList)
                                                {
                                                    pc.PrintResolution = m_currentJob.JobProperties.VerticalResolution;
                                                    pc.StartJob(jobParamList[pc.Configuration.Number - 1]);
                                                }
                                                goodtoContinue = true;
                                            }
                                        }
                                        break;
                                    case JobFileInfo.JobType.RemoteXML:
                                        {
                                            List<RemoteXmlJob> jobParamList = m_currentJob.JobData as List<RemoteXmlJob>;
                                            if (jobParamList.Count != m_sortedPCList.Count)
                                            {
                                                TSGCompact.UI.CE.CustomMessageBox.Show(Resources.JobDefinitionMistmatchError, Resources.WarningUnableToRunJob);
                                                goodtoContinue = false;
                                            }
                                            else
                                            {
                                                foreach (PrintController pc in m_sortedPCList)
                                                {
                                                    pc.PrintResolution = m_currentJob.JobProperties.VerticalResolution;
                                                    pc.StartJob(jobParamList[pc.Configuration.Number - 1]);
                                                }
                                                goodtoContinue = true;
                                            }
                                        }
                                        break;
                                    // Remote and Producer jobs carry the same OnBoardRIPJob data
                                    // and start the same way as OnBoardRIP.
                                    case JobFileInfo.JobType.Remote:
                                    case JobFileInfo.JobType.Producer:
                                        {
                                            List<OnBoardRIPJob> jobParamList = m_currentJob.JobData as List<OnBoardRIPJob>;
                                            if (jobParamList.Count != m_sortedPCList.Count)
                                            {
                                                TSGCompact.UI.CE.CustomMessageBox.Show(Resources.JobDefinitionMistmatchError, Resources.WarningUnableToRunJob);
                                                goodtoContinue = false;
                                            }
                                            else
                                            {
                                                foreach (PrintController pc in m_sortedPCList)
                                                {
                                                    pc.PrintResolution = m_currentJob.JobProperties.VerticalResolution;
                                                    pc.StartJob(jobParamList[pc.Configuration.Number - 1]);
                                                }
                                                goodtoContinue = true;
                                            }
                                        }
                                        // A job type not listed here starts nothing, yet
                                        // goodtoContinue stays true and the rest of the sequence
                                        // runs.
                                        break;
                                }
                            }
                        }

                        if (goodtoContinue)
                        {
                            // The monitor starts before the user variables and database are sent.
                            m_lineMonitor.StartJob();
                            // send user variables
                            if (!options.DynamicDataMode)
                            {
                                SendUserVariableValues(false);
                            }
                            if (m_currentJob.JobProperties.UseEmbeddedDatabase)
                            {
                                // If the database file is missing, the result becomes false and
                                // the line is set to Idle below, but the configuration save that
                                // follows still runs.
                                goodtoContinue = SendEmbeddedDatabase();
                            }
                            this.m_configuration.LastJobPrinting = this.m_currentJob.JobFileInfo;
                            string path = string.Format("{0}Line{1}.xml", TipsController.Current.ConfigurationsPath, this.m_configuration.LineNumber);
                            this.m_configuration.SystemConfiguration.Save(path);
                        }
                    }
                }
                else
                {
                    goodtoContinue = false;
                }
            }
            catch (ConfigurationException e)
            {
                TSGCompact.UI.CE.CustomMessageBox.Show(e.Message, Resources.JobStartErrorTitle);
                goodtoContinue = false;
            }

            if (!goodtoContinue)
            {
                // go to idle state
                this.LineMonitor.CurrentStatus.State = ControllerState.Idle;
                EventManager.FireEvent(this.Configuration.Guid, new UpdateStatusEvent());
            }
            else
            {
                // Start time and stop reason are set only on success and outside the lock.
                m_currentJob.StartTime = DateTime.Now;
                m_currentJob.StopReason = "";
            }
            return goodtoContinue;
        }

        /// <summary>
        /// Releases the configured controllers. Every controller except number 1 is enabled first,
        /// in descending Number order, and controller 1 is enabled 500 ms later, after a first 500
        /// ms wait. The lock file is then checked, and created when an embedded database is used. A
        /// failed lock check stops the job after the lock is released.
        /// </summary>
        internal bool EnablePrinting()
        {
            bool goodtoContinue = true;

            lock (this)
            {
                Thread.Sleep(500);
                Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Sending Enable Printing");

                PrintController masterPc = null;

                foreach (PrintController pc in m_sortedPCList)
                {
                    if (pc.Configuration.Number == 1)
                    {
                        masterPc = pc;
                    }
                    else
                    {
                        pc.SendEnablePrinting();
                    }
                }

                //have to slow down the timing a little - need to wait for slave to proccess enable printing in order to have proper synchronization
                if (masterPc != null)
                {
                    Thread.Sleep(500);
                    masterPc.SendEnablePrinting();

                    // The existing-lock check runs on every start, but a new lock file is written
                    // only for jobs that use an embedded database.
                    bool lockFile = m_currentJob.JobProperties.UseEmbeddedDatabase;
                    // With no controller numbered 1, the lock file is never checked and the result
                    // stays true.
                    goodtoContinue = HandleLockFile(lockFile);
                }
            }

            if (!goodtoContinue)
            {
                StopCurrentJob();
            }
            else
            {
                Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Start Job Done");
            }
            return goodtoContinue;
        }

        /// <summary>
        /// Aborts each controller, waits two seconds, then clears each controller's embedded
        /// database. StartJobVersion2 calls this while already holding the same lock, which is
        /// allowed because Monitor locks are reentrant.
        /// </summary>
        public void AbortJob()
        {
            lock (this)
            {
                Logger.AddLog(LogType.Informational, m_configuration.ShortName, "Abort Job");
                foreach (PrintController pc in m_printControllers)
                {
                    pc.AbortJob();
                }
                Thread.Sleep(2000);
                ClearEmbeddedDatabase();
            }
        }

        /// <summary>
        /// Resets every pen on every controller to the default drive parameters; nothing is sent to
        /// the hardware here.
        /// </summary>
        public void UpdatePenDriveParameters()
        {
            foreach (PrintController pc in m_printControllers)
            {
                foreach (PenConfig pen in pc.Configuration.PenConfigs)
                {
                    pen.DriveParametersType = DriveParametersType.Default;
                }
            }
        }

        /// <summary>
        /// Reads the installed cartridge IDs from each controller and fills the three caller lists,
        /// which are cleared first, with per-pen mismatch texts. The return value is false only
        /// when an ID read fails or a stall-empty error is reported for the line; mismatches only
        /// fill the lists.
        /// </summary>
        public bool VerifyPenIds(ref List<string> nonJetFuelCartridges, ref List<string> cartridgesMismatch, ref List<string> lockCartridgesMismatch)
        {
            nonJetFuelCartridges.Clear();
            cartridgesMismatch.Clear();
            lockCartridgesMismatch.Clear();
            bool goodtoContinue = true;

            foreach (PrintController pc in m_sortedPCList)
            {
                // increase wait delay, communication is failing on first cathegory
                int timeout = pc.Configuration.EnableCommandLogging ? 30000 : 10000;
                // The first controller whose ID read fails shows an error and ends the loop, so
                // the later controllers are not read.
                if (pc.RetrievePenIds(timeout) == false)
                {
                    TSGCompact.UI.CE.CustomMessageBox.Show(Resources.PenIdsRetrieveError, "ERROR!");
                    goodtoContinue = false;
                    break;
                }
            }

            if ((goodtoContinue) && (ErrorManager.Current.IsErrorReported(Configuration.Guid, ErrorAndWarningCodes.PEN_STALL_INK_EMPTY_ERROR, 0)))
            {
                TSGCompact.UI.CE.CustomMessageBox.Show(Resources.CannotStartJob);
                goodtoContinue = false;
            }

            if (goodtoContinue)
            {
                foreach (PrintController pc in m_sortedPCList)
                {
                    foreach (PenConfig penConfig in pc.Configuration.PenConfigs)
                    {
                        // Only powered pens are checked. A non-zero LockInkCartridgeTypeId that
                        // differs from the installed type is reported first, and the other checks
                        // are skipped for that pen.
                        if (penConfig.PowerEnable)
                        {
                            int cartType = pc.Configuration.PenIds.GetCartridgeTypeId(penConfig.PenLetter);
                            // Configured lock cart type does not match cart type of cart ID.
                            if ((penConfig.LockInkCartridgeTypeId != 0) && ((penConfig.LockInkCartridgeTypeId != cartType)))
                            {
                                string locktype;
                                // When the locked type id is unknown to InkTypes, the raw id is
                                // shown instead, for example "CartridgeTypeId=42".
                                InkType type = InkTypes.Current.GetInkType(penConfig.LockInkCartridgeTypeId);
                                if (type != null)
                                {
                                    locktype = type.Description;
                                }
                                else
                                {
                                    locktype = string.Format("CartridgeTypeId={0}", penConfig.LockInkCartridgeTypeId);
                                }

                                string installtype = "";
                                    installtype = pc.Configuration.PenIds.GetCartridgeName(penConfig.PenLetter);

                                lockCartridgesMismatch.Add(string.Format("{0}.{1}, Configured: {2}, Installed: {3}",
                                    OemSettings.Current.GetJetEngineShortName(pc.Configuration.Number), penConfig.PenLabel,
                                    locktype, installtype));
                            }
                            else if (!pc.IsPenStallEmpty(penConfig))
                            {
                                if (!pc.Configuration.PenIds.IsIncjetCartridge(penConfig.PenLetter))
                                {
                                    nonJetFuelCartridges.Add(string.Format("{0}.{1}", OemSettings.Current.GetJetEngineShortName(pc.Configuration.Number), penConfig.PenLabel));
                                }
                                else
                                {
                                    bool inkTypeBulk = pc.Configuration.PenIds.IsBulkInkCartridge(penConfig.PenLetter);
                                    bool configuredBulk = (penConfig.InkSupplyType == InkSupplyType.Bulk);
                                    if (inkTypeBulk != configuredBulk)
                                    {
                                        string inkTypeName;
                                        if (inkTypeBulk)
                                        {
                                            inkTypeName = InkSupplyType.Bulk.ToString();
                                        }
                                        else
                                        {
                                            inkTypeName = InkSupplyType.Cartridge.ToString();
                                        }
                                        // Mismatch entries read "<controller short name>.<pen
                                        // label>, Configured: X, Installed: Y", for example
                                        // "Cartridge" configured against "Bulk" installed.
                                        cartridgesMismatch.Add(string.Format("{0}.{1}, Configured: {2}, Installed: {3}",
                                            OemSettings.Current.GetJetEngineShortName(pc.Configuration.Number), penConfig.PenLabel,
                                            penConfig.InkSupplyType.ToString(), inkTypeName));
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return goodtoContinue;
        }

        /// <summary>
        /// True as soon as any controller's configuration allows IO control; false when there are
        /// no controllers.
        /// </summary>
        public bool CanEnableIOControl()
        {
            bool result = false;

            foreach (PrintController pc in m_sortedPCList)
            {
                if (pc.Configuration.CanEnableIOControl())
                {
                    result = true;
                    break;
                }
            }
            return result;
        }

        public bool LoadLineScript(string scriptsFolder)
        {
            bool result = false;
            string configFile = string.Format("Line{0}.Script.xml", m_configuration.LineNumber);
            string actualConfigFile = Path.Combine(scriptsFolder, configFile);
            m_lineScript = new LineScript();
            if (m_lineScript.Load(actualConfigFile))
            {
                result = true;
            }
            return result;
        }
        #endregion

        #region Perform Action Methods

        /// <summary>
        /// Turns a BMP file image into a serialized PrintImage. Rows are unpadded and emitted top
        /// to bottom, and the first palette entry decides the invertedPixels flag. Input shorter
        /// than 18 bytes, or any exception while reading, gives an empty array.
        /// </summary>
        byte[] BitmapBytesToPrintImage(byte[] rawBytes)
        {
            if (rawBytes == null || rawBytes.Length < 18)
            {
                Logger.AddLog(LogType.Error, m_configuration.ShortName, "Received invalid bitmap object");
                return new byte[0];
            }

            try
            {
                // read the header to get the necessary image properties
                Int32 offset = BitConverter.ToInt32(rawBytes, 10);
                Int32 bitPixelWidth = BitConverter.ToInt32(rawBytes, 18);
                Int32 bitPixelHeight = Math.Abs(BitConverter.ToInt32(rawBytes, 22));

                // each scan line is padded to a 4 byte boundary
                Int32 scanLineOffset = ((bitPixelWidth + 7) / 8 + 3) & ~0x3;
                Int32 byteWidth = (int)Math.Ceiling((double)bitPixelWidth / 8.0);

                // strip out the padding - assemble a byte array of the image data
                Byte[] imageData = new byte[byteWidth * bitPixelHeight];
                for (int i = 0; i < bitPixelHeight; i++)
                {
                    // Output row i is copied from stored row (height - 1 - i), so the bottom-up
                    // BMP row order becomes top-down. This reversal happens even when the header
                    // height was negative.
                    Array.Copy(rawBytes, (offset + ((bitPixelHeight - 1 - i) * scanLineOffset)), imageData, i * byteWidth, byteWidth);
                }

                // invert the pixels if 0th palette entry is white
                int bitsPerPixel = BitConverter.ToInt32(rawBytes, 14);
                int paletteEntry = BitConverter.ToInt32(rawBytes, 14 + bitsPerPixel);
                int paletteEntrySize = System.Runtime.InteropServices.Marshal.SizeOf(paletteEntry);
                int paletteRGBOffset = 14 + bitsPerPixel + paletteEntrySize;
                int paletteRGB = BitConverter.ToInt32(rawBytes, paletteRGBOffset);

                // build the PrintImage object
                PrintImage bitmap = new PrintImage();
                bitmap.uiBitsWidth = (uint)bitPixelWidth;
                bitmap.uiBytesWidth = (uint)byteWidth;
                bitmap.uiBitsHeight = (uint)bitPixelHeight;
                // When the first palette entry's low 24 bits are all set, meaning white, the
                // printer is told the pixels are inverted.
                if ((paletteEntry & 0xFFFFFF) == 0xFFFFFF) { bitmap.invertedPixels = 1; }
                else { bitmap.invertedPixels = 0; }
                bitmap.rotateImage = 0; // if set to 1 the printer handles the rotation
                bitmap.flipVerticalAxis = 0; // if set to 1 the printer handles the vertical flip
                bitmap.uiDataLength = (uint)imageData.Length;
                bitmap.ucImageData = imageData;

                // pass out the modified bitmap
                MemoryStream outStream = new MemoryStream();
                TsgBinaryWriter writer = new TsgBinaryWriter(outStream, true);
                bitmap.Write(writer);

                // The writer is closed after the stream; ToArray still returns the buffer of a
                // closed MemoryStream.
                outStream.Close();
                writer.Close();

                return outStream.ToArray();
            }
            catch (Exception e)
            {
                Logger.AddLog(LogType.Error, m_configuration.ShortName, "Failed to process a bitmap: " + e.Message);
                return new byte[0];
            }
        }

        /// <summary>
        /// For each controller whose bulk-ink-empty alarm is disabled, or when the line's
        /// monitoring of bulk ink empty is off, this resets the controller's bulk empty volumes and
        /// clears the bulk-empty error.
        /// </summary>
        void OnLineConfigurationChangedEvent(object eventData)
        {
            LineConfigChangedEvent lccEvent = (LineConfigChangedEvent)eventData;

            foreach (PrintController printController in PrintControllers)
            {
                PrintControllerConfig config = printController.Configuration;

                // check to see if this spittoon still has a bulk alarm
                if ((config.EnableBulkInkEmptyAlarm == false) || (m_configuration.GlobalPenConfig.InkTracking.MonitorInkOnBulkEmpty == false))
                {
                    // reset the bulk empty volumes
                    printController.PrintMonitor.ResetBulkEmptyVolumes();

                    // clear the bulk ink empty error
                    EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_ERROR, ErrorType.InkError, config.ShortNameWithLine, m_configuration.Guid, true));
                    // The warning is cleared only when the controller's own alarm is disabled. If
                    // only line-wide monitoring is off, the error is cleared but the warning
                    // stays.
                    if (config.EnableBulkInkEmptyAlarm == false)
                    {
                        // clear the bulk ink empty warning
                        EventManager.FireEvent(Guid.Empty, new ErrorEvent(ErrorAndWarningCodes.BULK_INK_EMPTY_WARNING, ErrorType.InkWarning, config.ShortNameWithLine, m_configuration.Guid, true));
                    }
                }
            }
        }

        /// <summary>
        /// Verification utility calls the PrintController.VerifyValidPenIds method with a list to fill
        /// with error strings.
        /// </summary>
        /// <param name="pens">List containing Pen errors at this line</param>
        /// <returns></returns>
        public bool VerifyValidPenIds(ref List<string> pens)
        {
            bool validpens = true;
            // Every controller is checked even after one fails, so the list collects errors from
            // all controllers.
            foreach (PrintController controller in m_printControllers)
            {
                if (!controller.VerifyValidPenIds(ref pens))
                {
                    validpens = false;
                }
            }

            return validpens;
        }

        /// <summary>
        /// Acts only when the vertical resolution actually changes; it stores the new value and
        /// asks each controller to regenerate its stitching table.
        /// </summary>
        void OnDirConfigChanged(object eventData)
        {
            DirConfigChangedEvent dccEvent = (DirConfigChangedEvent)eventData;
            if (dccEvent.VericalResolution != m_configuration.VerticalResolution)
            {
                Logger.AddLog(LogType.Informational, m_configuration.Name, "OnDirConfigChanged. VerticalResolution = {0}", dccEvent.VericalResolution.ToString());

                m_configuration.VerticalResolution = dccEvent.VericalResolution;
                // set single swath printing
                foreach (PrintController pc in m_printControllers)
                {
                    pc.SendGenerateStitchingTable();
                }
            }
        }

        #endregion

        /// <summary>
        /// Orders controllers by descending configuration Number, so Number 1, the controller
        /// enabled last and the one used for database retrieval, sorts to the end. Equal numbers
        /// compare as 0, and List.Sort does not keep their original order.
        /// </summary>
        internal class PrintControllerSorter : IComparer<PrintController>
        {
            public int Compare(PrintController pc1, PrintController pc2)
            {
                int result = 0;
                if (pc1.Configuration.Number < pc2.Configuration.Number)
                {
                    result = 1;
                }
                else if (pc1.Configuration.Number > pc2.Configuration.Number)
                {
                    result = -1;
                }
                return result;
            }
        }
    }
}
