/*
 * Takes remote XML job records and a set of line numbers, writes the records to disk, checks the
 * director can accept them, then loads and configures the job on each line and optionally starts
 * it and waits for confirmation. ProcessRemoteXmlJobs drives the steps in a fixed order and stops
 * at the first one that fails, returning that step's code from ErrorAndWarningCodes. Files live
 * under RemoteXmlJobsPath in one Line{n} folder per line, and the load step points each line at
 * its folder. During auto start the map of per-line events is shared between the waiting thread
 * and the StartJobCompletedEvent handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Tsg.Utilities;
using TIPSSystem.Hardware;
using TIPSSystem.Jobs;
using Tsg.Threading;
using System.Threading;
using Tsg.Messaging;
using TIPSSystem.Utilities;

namespace TIPSSystem.SimpleIps
{
    public class RemoteXMLJobHelper
    {
        private static string LogName = "RemoteXMLJobHelper";
        /// <summary>
        /// Maps a requested line number to the event that the completion handler sets; it is filled
        /// and emptied within each AutoStartRemoteXmlJobs call.
        /// </summary>
        private Dictionary<int,ManualResetEvent> m_lineEvents;
        public bool ProcessRemoteXmlJobs(List<int> lineNumbers, bool autoStartPrint, int autoStartTimeoutInSeconds, List<XMLJobRecord> xmlJobs, out int errorCode)
        {
            bool success = false;
            errorCode = 0;
            // All records are loaded under the first record's job name; with an empty list the
            // name stays "-Unknown-".
            string jobName = "-Unknown-";
            if (xmlJobs.Count > 0)
            {
                jobName = xmlJobs[0].JobName;
            }

            // Saving comes before validation, so the files are rewritten even when a later check
            // rejects the request. Each following step runs only while the earlier ones succeeded,
            // and errorCode keeps the code of the first failure, or 0.
            success = SaveRemoteXmlJobs(lineNumbers, xmlJobs, out errorCode);
            if (success)
            {
                success = ValidateMissingJobs(lineNumbers, xmlJobs, out errorCode);
            }
            if (success)
            {
                success = ValidatePrinterStatus(lineNumbers, xmlJobs, out errorCode);
            }
            if (success)
            {
                success = LoadRemoteXmlJobs(lineNumbers, jobName, autoStartPrint, out errorCode);
            }

            if (success)
            {
                success = UpdateJobProperties(lineNumbers, xmlJobs, out errorCode);
            }

            if (success)
            {
                // Without auto start, a successful load and property update is the final result
                // and printing is not started here.
                if (autoStartPrint)
                {
                    success = AutoStartRemoteXmlJobs(lineNumbers, jobName, autoStartTimeoutInSeconds, out errorCode);
                }
            }

            return success;
        }

        private bool ValidatePrinterStatus(List<int> lineNumbers, List<XMLJobRecord> xmlJobs, out int errorCode)
        {
            bool success = true;
            errorCode = 0;

            // Every enabled line controller is checked, not only the requested lines; disabled
            // ones are ignored.
            foreach (LineController ctrl in TipsController.Current.LineControllers)
            {
                if (ctrl.Configuration.Enabled)
                {
                    // Offline is tested before busy, so a disconnected line reports
                    // PRINTER_OFFLINE_WARNING, and the loop stops at the first enabled line that
                    // is offline or not Idle.
                    if ((ctrl.LineMonitor.CurrentStatus.State == ControllerState.NotConnected) || 
                        (ctrl.LineMonitor.CurrentStatus.State == ControllerState.NotAvailable))
                    {
                        errorCode = ErrorAndWarningCodes.PRINTER_OFFLINE_WARNING;
                        success = false;
                        break;
                    }
                    if (ctrl.LineMonitor.CurrentStatus.State != ControllerState.Idle)
                    {
                        errorCode = ErrorAndWarningCodes.PRINTER_BUSY_WARNING;
                        success = false;
                        break;
                    }
                }
            }
            return success;
        }

        /// <summary>
        /// Linear search; true when lineNumber appears anywhere in the list, false for an empty
        /// list.
        /// </summary>
        private bool IsLineNumberExists(int lineNumber, List<int> lineNumbers)
        {
            bool found = false;
            foreach (int requestedLineNumber in lineNumbers)
            {
                if (lineNumber == requestedLineNumber)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// True when any record carries this jet engine number; record order and duplicates make no
        /// difference.
        /// </summary>
        private bool IsJetEngineJobExists(int jetEngineNumber, List<XMLJobRecord> xmlJobs)
        {
            bool found = false;
            foreach (XMLJobRecord xmlJob in xmlJobs)
            {
                if (jetEngineNumber == xmlJob.JetEngineNumber)
                {
                    found = true;
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// Requires that every enabled line is among the requested numbers and that each enabled
        /// print controller on those lines has a record with its number. One record list serves all
        /// lines, so with two lines whose heads are numbered 1 and 2, records for 1 and 2 satisfy
        /// both.
        /// </summary>
        private bool ValidateMissingJobs(List<int> lineNumbers, List<XMLJobRecord> xmlJobs, out int errorCode)
        {
            bool success = true;
            errorCode = 0;
            bool missingJob = false;
            foreach (LineController ctrl in TipsController.Current.LineControllers)
            {
                if (ctrl.Configuration.Enabled)
                {
                    if (!IsLineNumberExists(ctrl.Configuration.LineNumber, lineNumbers))
                    {
                        missingJob = true;
                        break;
                    }
                    if (!missingJob)
                    {
                        foreach (PrintController pcCtrl in ctrl.PrintControllers)
                        {
                            if (pcCtrl.Configuration.Enabled)
                            {
                                if (!IsJetEngineJobExists(pcCtrl.Configuration.Number, xmlJobs))
                                {
                                    missingJob = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            // Either kind of gap reports the same MISSING_JOBS_WARNING, without saying which line
            // or head was missing.
            if (missingJob)
            {
                success = false;
                errorCode = ErrorAndWarningCodes.MISSING_JOBS_WARNING;
            }
            return success;
        }


        #region Remote XML Job methods

        private bool SaveRemoteXmlJobs(List<int> lineNumbers, List<XMLJobRecord> xmlJobs, out int errorCode)
        {
            bool success = true;
            errorCode = 0;

            //Delete previous jobs
            PurgeRemoteXmlJobs();

            string pathName = TipsController.Current.RemoteXmlJobsPath;

            try
            {
                if (!Directory.Exists(pathName))
                {
                    Directory.CreateDirectory(pathName);
                }

                foreach (int lineNumber in lineNumbers)
                {
                    string lineFolder = Path.Combine(pathName, string.Format("Line{0}", lineNumber));
                    if (!Directory.Exists(lineFolder))
                    {
                        Directory.CreateDirectory(lineFolder);
                    }

                    foreach (XMLJobRecord xmlJobRecord in xmlJobs)
                    {
                        string fileName = Path.Combine(lineFolder, string.Format("JE{0}.xml", xmlJobRecord.JetEngineNumber));
                        using (StreamWriter fileWriter = new StreamWriter(fileName, false, Encoding.GetEncoding(1252)))
                        {
                            fileWriter.Write(xmlJobRecord.JobRecordText);
                            fileWriter.Flush();
                            fileWriter.Close();
                        }
                    }
                }
            }
            catch (OutOfMemoryException oEx)
            {
                success = false;
                Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. OutOfMemoryException: {0}", oEx.Message);
                // Out-of-memory gets its own code; any other failure, such as an IO or access
                // error, maps to UNEXPECTED_ERROR.
                errorCode = ErrorAndWarningCodes.OUT_OF_MEMORY_ERROR;
            }
            catch (Exception ex)
            {
                success = false;
                Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. Exception: {0}", ex.Message);
                errorCode = ErrorAndWarningCodes.UNEXPECTED_ERROR;
            }

            return success;
        }


        /// <summary>
        /// Deletes the jobs folder recursively; a failure is logged and swallowed, so callers
        /// cannot tell whether the delete happened.
        /// </summary>
        public static void PurgeRemoteXmlJobs()
        {
            string pathName = TipsController.Current.RemoteXmlJobsPath;
            try
            {
                if (Directory.Exists(pathName))
                {
                    Directory.Delete(pathName, true);
                }
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Error, LogName, "PurgeRemoteXmlJobs. Exception: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Copies the text of each saved job file, folder by folder, into the debug log; it reads
        /// what SaveRemoteXmlJobs left behind and does nothing when the folder is absent.
        /// </summary>
        public static void SaveRemoteXmlJobsToLogFile()
        {
            Logger.AddLog(LogType.Trace, LogName, "Saving RemoteXML Jobs");
            string pathName = TipsController.Current.RemoteXmlJobsPath;
            if (Directory.Exists(pathName))
            {
                string[] lineFolders = Directory.GetDirectories(pathName);
                foreach (string lineFolder in lineFolders)
                {
                    string[] fileNames = Directory.GetFiles(lineFolder, "JE?.XML");
                    foreach (string fileName in fileNames)
                    {
                        Logger.AddLog(LogType.Debug, LogName, "Saving RemoteXml Job for Line: {0}, JetEngine: {1}", Path.GetFileName(lineFolder), Path.GetFileNameWithoutExtension(fileName));
                        StreamReader fileReader = new StreamReader(fileName);
                        string xmlJobText = fileReader.ReadToEnd();
                        fileReader.Close();
                        Logger.AddLog(LogType.Debug, LogName, "{0}", xmlJobText);
                    }
                }
            }
        }

        /// <summary>
        /// Line numbers are 1-based: number n selects LineControllers[n-1]. Numbers outside 1 to
        /// the controller count are logged and skipped without failing, and a line that is not Idle
        /// is also skipped, so success can be returned with some lines not loaded. The first
        /// LoadJob that returns false stops the loop with UNABLE_LOAD_JOB.
        /// </summary>
        private bool LoadRemoteXmlJobs(List<int> lineNumbers, string jobName, bool autoStartPrint, out int errorCode)
        {
            bool success = true;
            errorCode = 0;
            try
            {
                string pathName = TipsController.Current.RemoteXmlJobsPath;
                foreach (int lineNumber in lineNumbers)
                {
                    if (lineNumber >= 1 && lineNumber <= TipsController.Current.LineControllers.Count)
                    {
                        LineController currentLineCtrl = TipsController.Current.LineControllers[lineNumber-1];
                        string lineFolder = Path.Combine(pathName, string.Format("Line{0}", lineNumber));

                        if (currentLineCtrl.LineMonitor.CurrentStatus.State == ControllerState.Idle)
                        {
                            // The job points at the line folder that SaveRemoteXmlJobs filled for
                            // this line.
                            JobFileInfo xmlJob = new JobFileInfo(JobFileInfo.JobLocation.CompactFlash, JobFileInfo.JobType.RemoteXML);
                            xmlJob.JobName = jobName;
                            xmlJob.JobPath = lineFolder;
                            bool result = currentLineCtrl.LoadJob(xmlJob, false);
                            if (!result)
                            {
                                errorCode = ErrorAndWarningCodes.UNABLE_LOAD_JOB;
                                success = false;
                                break;
                            }
                        }
                    }
                    else
                    {
                        Logger.AddLog(LogType.Info, LogName, "Line {0} does not exists in the director configuration.", lineNumber);
                    }
                }
            }
            catch (OutOfMemoryException oEx)
            {
                Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. OutOfMemoryException: {0}", oEx.Message);
                errorCode = ErrorAndWarningCodes.OUT_OF_MEMORY_ERROR;
                success = false;
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. Exception: {0}", ex.Message);
                // Other exceptions here report UNABLE_LOAD_JOB rather than UNEXPECTED_ERROR.
                errorCode = ErrorAndWarningCodes.UNABLE_LOAD_JOB;
                success = false;
            }
            return success;
        }

        /// <summary>
        /// Fires one StartRemoteXMLJobEvent per line, then waits for a StartJobCompletedEvent from
        /// each. The handler is subscribed before any start event is fired, so a completion that
        /// arrives quickly still finds a handler to set its line's event.
        /// </summary>
        private bool AutoStartRemoteXmlJobs(List<int> lineNumbers, string jobName, int autoStartTimeoutInSeconds, out int errorCode)
        {
            bool success = false;
            errorCode = 0;

            EventManager.Subscribe(Guid.Empty, typeof(StartJobCompletedEvent), this, OnStartJobCompleted);

            try
            {
                m_lineEvents = new Dictionary<int, ManualResetEvent>();
                // One ManualResetEvent per requested line, held in the map for the handler and in
                // this array for waiting. A repeated line number makes Dictionary.Add throw, which
                // ends in the catch with UNABLE_RUN_JOB.
                WaitHandle[] waitHandles = new WaitHandle[lineNumbers.Count];
                int index = 0;

                foreach (int lineNumber in lineNumbers)
                {
                    var eventWaitHandle = new ManualResetEvent(false);
                    m_lineEvents.Add(lineNumber, eventWaitHandle);
                    waitHandles[index++] = eventWaitHandle;
                }

                foreach (int lineNumber in lineNumbers)
                {
                    EventManager.FireEvent(Guid.Empty, new StartRemoteXMLJobEvent { LineNumber = lineNumber, JobName = jobName });
                }

                // Each line is waited on in turn with the full timeout, and a ManualResetEvent
                // stays set, so lines that completed earlier return at once; with 10 seconds,
                // 10000 ms, and three lines the total wait is at most 30 seconds.
                int timeoutInMilliseconds = autoStartTimeoutInSeconds * 1000;
                success = true;
                foreach (var waitHandle in waitHandles)
                {
                    int waitAny = ThreadUtil.WaitAny(new WaitHandle[] { waitHandle }, timeoutInMilliseconds, false);
                    // A negative result counts as failure of that line, and the remaining lines
                    // are not waited for.
                    if (waitAny < 0)
                    {
                        errorCode = ErrorAndWarningCodes.UNABLE_RUN_JOB;
                        success = false;
                        break;
                    }
                }

                if (success)
                {
                    Logger.AddLog(LogType.Debug, LogName, "AutoStartPrint completed for Job '{0}'", jobName);
                }
            }

            catch (Exception ex)
            {
                Logger.AddLog(LogType.Error, LogName, "AutoStartRemoteXmlJobs. Exception: {0}", ex.Message);
                errorCode = ErrorAndWarningCodes.UNABLE_RUN_JOB;
                success = false;
            }

            // Runs on both the success and the exception path so the handler is detached and the
            // events closed and the map emptied whichever way the wait ended.
            foreach (var lineEvents in m_lineEvents.Values)
            {
                lineEvents.Close();
            }
            m_lineEvents.Clear();
            EventManager.UnSubscribeAll(this);
            EventManager.Unregister(this);

            return success;
        }

        /// <summary>
        /// Sets the event of the completed line; completions for lines outside the current request
        /// find no entry and are ignored.
        /// </summary>
        private void OnStartJobCompleted(object eventData)
        {
            StartJobCompletedEvent evt = (StartJobCompletedEvent)eventData;
            Logger.AddLog(LogType.Debug, LogName, "Job started on Line {0}", evt.LineNumber);

            ManualResetEvent lineEvent;
            if (m_lineEvents.TryGetValue(evt.LineNumber, out lineEvent))
            {
                lineEvent.Set();
            }
        }


        /// <summary>
        /// For each line and record, finds the print controller whose number equals the record's
        /// jet engine number, sets its PrintResolution to the vertical DPI and copies both DPI
        /// values into the line's current job properties. Those properties are shared by all heads
        /// on the line, so the last matching record decides them. It runs after loading and writes
        /// to the line's CurrentJob.
        /// </summary>
        private bool UpdateJobProperties(List<int> lineNumbers, List<XMLJobRecord> xmlJobs, out int errorCode)
        {
            bool success = true;
            errorCode = 0;
            try
            {
                foreach (int lineNumber in lineNumbers)
                {
                    if (lineNumber >= 1 && lineNumber <= TipsController.Current.LineControllers.Count)
                    {
                        LineController currentLineCtrl = TipsController.Current.LineControllers[lineNumber - 1];
                        
                        foreach (XMLJobRecord xmlJobRecord in xmlJobs)
                        {
                            foreach (PrintController pCtrl in currentLineCtrl.PrintControllers)
                            {
                                if (pCtrl.Configuration.Number == xmlJobRecord.JetEngineNumber)
                                {
                                    pCtrl.PrintResolution = xmlJobRecord.VericalDPI;
                                    currentLineCtrl.CurrentJob.JobProperties.VerticalResolution = xmlJobRecord.VericalDPI;
                                    currentLineCtrl.CurrentJob.JobProperties.HorizontalResolution = xmlJobRecord.HorizontalDPI;
                                    // Only the first print controller with a matching number is
                                    // updated for each record.
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        Logger.AddLog(LogType.Info, LogName, "Line {0} does not exists in the director configuration.", lineNumber);
                    }
                }
            }
            catch (OutOfMemoryException oEx)
            {
                Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. OutOfMemoryException: {0}", oEx.Message);
                errorCode = ErrorAndWarningCodes.OUT_OF_MEMORY_ERROR;
                success = false;
            }
            catch (Exception ex)
            {
                Logger.AddLog(LogType.Error, LogName, "SaveRemoteXmlJobs. Exception: {0}", ex.Message);
                errorCode = ErrorAndWarningCodes.UNABLE_LOAD_JOB;
                success = false;
            }
            return success;
        }
        #endregion

    }
}
