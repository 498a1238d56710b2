using System;
using System.Collections.Generic;
using System.IO;
using TSGCompact.UI.CE;
using TIPSSystem.Properties;
using Ips.Interface;
using Ips.Variables;
using Tsg.Utilities;
using TIPSSystem.Hardware;
using Ips.Interface.Enums;
using System.Windows.Forms;

namespace TIPSSystem.Jobs
{
    #region LineJob

    /// --------------------------------------------------------------------------------
    /// <summary>
    /// Information about a loaded job
    /// </summary>
    /// --------------------------------------------------------------------------------
    public class LineJob
    {
        /// <summary>
        /// This object holds one loaded job for a line. Reset returns it to the unloaded state, and
        /// every failed load ends in Reset.
        /// </summary>
        LineController m_line;
        object m_jobData;
        string m_jobName;
        JobFileInfo m_jobFileInfo;
        bool m_jobLoaded;
        DateTime m_startTime;
        DateTime m_stopTime;
        string m_stopReason;
        SortedList<int, IVariable> m_editableJobVariables;
        List<Ips.Variables.Variable> m_directorVariables;
        DateTime m_jobCompileTime;
        private JobProperties m_jobProperties;
        private Dictionary<string, string> _remoteVariables;

        /// <summary>
        /// Job specific properties that are stored in XML file.
        /// </summary>
        public JobProperties JobProperties
        {
            get
            {
                return m_jobProperties;
            }
        }

        /// <summary>
        /// Object containing the loaded job data. May be null
        /// if there is no job loaded or the job type for JetEngine
        /// which runes from Director memory.
        /// </summary>
        public object JobData
        {
            get
            {
                return m_jobData;
            }
        }

        /// <summary>
        /// The loaded job name.
        /// </summary>
        public string JobName
        {
            get
            {
                return m_jobName;
            }
        }

        /// <summary>
        /// Gets the job file info for the job loaded.
        /// </summary>
        public JobFileInfo JobFileInfo
        {
            get 
            { 
                return m_jobFileInfo;
            }
        }

        /// <summary>
        /// Gets bool indicating if a job has been loaded.
        /// </summary>
        public bool JobLoaded
        {
            get
            {
                return m_jobLoaded;
            }
        }

        /// <summary>
        /// Gets or sets the start time of the job.
        /// </summary>
        /// <value>The start time.</value>
        public DateTime StartTime
        {
            get { return m_startTime; }
            set { m_startTime = value; }
        }

        /// <summary>
        /// Gets or sets the stop time of the job.
        /// </summary>
        /// <value>The stop time.</value>
        public DateTime StopTime
        {
            get { return m_stopTime; }
            set { m_stopTime = value; }
        }

        /// <summary>
        /// Gets or sets the reason a job was stopped.
        /// </summary>
        /// <value>The stop reason.</value>
        public string StopReason
        {
            get { return m_stopReason; }
            set { m_stopReason = value; }
        }

        /// <summary>
        /// Gets a copy of a job's variables
        /// </summary>
        public SortedList<int, IVariable> EditableJobVariables
        {
            get { return m_editableJobVariables; }
        }

        /// <summary>
        /// Remote variables
        /// </summary>
        public Dictionary<string, string> RemoteVariables
        {
            get 
            { 
                return _remoteVariables; 
            }
            private set 
            { 
                _remoteVariables = value; 
            }
        }

        /// <summary>
        /// Gets the date and time that the job was compiled.
        /// </summary>
        public DateTime JobCompileTime
        {
            get
            {
                return m_jobCompileTime;
            }
        }

        /// <summary>
        /// Gets or sets the pages to print.  This is a count of the
        /// number of times the entire job repeats when printed.
        /// </summary>
        public int PagesToPrintLimit { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="LineJob"/> class.
        /// </summary>
        /// <param name="line">The line.</param>
        public LineJob(LineController line)
        {
            m_line = line;
            Reset();
        }

        /// <summary>
        /// Unloads the current job
        /// </summary>
        private void Reset()
        {
            // The collections are replaced with new instances rather than cleared, so references
            // handed out earlier keep their old contents.
            m_jobData = null;
            m_jobName = "";
            m_jobFileInfo = null;
            m_jobLoaded = false;
            m_stopReason = "";
            m_editableJobVariables = new SortedList<int, IVariable>();
            m_directorVariables = new List<Ips.Variables.Variable>();
            m_jobCompileTime = DateTime.MinValue;
            m_jobProperties = new JobProperties();
            _remoteVariables = new Dictionary<string, string>();
            this.PagesToPrintLimit = 0;
        }

        /// <summary>
        /// Determines if a job's associated files exist
        /// </summary>
        /// <param name="jobInfo">Contains job's info</param>
        /// <returns></returns>
        public bool IsValidJob(JobFileInfo jobInfo)
        {
            bool result = true;

            // JetEngineFlash jobs always count as valid, since there is nothing to check on disk.
            if (jobInfo.Location != JobFileInfo.JobLocation.JetEngineFlash)		// Exclude jetEngine jobs as they don't have files
            {
                switch (jobInfo.Type)
                {
                    case JobFileInfo.JobType.TIPS:		// Single job file
                        if (!File.Exists(jobInfo.JobPath))
                        {
                            CustomMessageBox.Show(string.Format(Resources.UnableToFindJobFile, jobInfo.JobPath), Resources.LoadJobError);
                            result = false;
                        }
                        break;

                    // These types need one file per print engine, named <JobName>_<engine
                    // number>.ijs inside the job folder. For example, folder "...\Foo", job "Foo"
                    // and engine 2 give "...\Foo\Foo_2.ijs". The check stops at the first missing
                    // file and shows a single message.
                    case JobFileInfo.JobType.OnBoardRIP:		// One job file for each print engine
                    case JobFileInfo.JobType.Remote:
                    case JobFileInfo.JobType.Producer:
                        if (Directory.Exists(jobInfo.JobPath))
                        {
                            string jobFilePath;
                            foreach (PrintController printer in m_line.PrintControllers)
                            {
                                jobFilePath = string.Format("{0}\\{1}_{2}.ijs", jobInfo.JobPath, jobInfo.JobName, printer.Configuration.Number);
                                if (!File.Exists(jobFilePath))
                                {
                                    CustomMessageBox.Show(
                                        string.Format(
                                            Resources.UnableToFindJobFileForJetEngine, 
                                            jobFilePath, 
                                            Configuration.OemSettings.Current.JetEngineLabel,
                                            printer.Configuration.Number),
                                        Resources.LoadJobError);
                                    result = false;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            CustomMessageBox.Show(string.Format(Resources.UnableToFindJobFile, jobInfo.JobPath), Resources.LoadJobError);
                            result = false;
                        }
                        break;

                    // RemoteXML files are not checked here. A missing per-engine file shows up
                    // only when the job is loaded.
                    case JobFileInfo.JobType.RemoteXML:     // One job file for each print engine
                        result = true;
                        break;

                    // Unknown types are invalid, which rejects jobs created by LoadUnknownJob.
                    default:
                        result = false;
                        break;
                }				
            }
            return result;
        }

        /// <summary>
        /// Unloads the current job
        /// </summary>
        public void UnloadCurrnetJob()
        {
            Reset();
        }

        /// <summary>
        /// Load job
        /// </summary>
        /// <param name="jobFileInfo"></param>
        /// <returns></returns>
        public bool LoadJob(JobFileInfo jobFileInfo)
        {
            // Validation runs before Reset, so an invalid job leaves the currently loaded job in
            // place.
            if (IsValidJob(jobFileInfo) == false)
            {
                return false;
            }

            Reset();

            try
            {
                // No job data is read for JetEngineFlash, so JobData stays null and properties and
                // variables are not loaded.
                if (jobFileInfo.Location == JobFileInfo.JobLocation.JetEngineFlash)
                {
                    m_jobName = jobFileInfo.JobName;
                    m_jobFileInfo = jobFileInfo;
                    m_jobLoaded = true;
                }
                else
                {
                    switch (jobFileInfo.Type)
                    {
                        case JobFileInfo.JobType.TIPS:		// Single job file
                            // JobData stays null for TIPS, so the job is reported as not loaded
                            // and reset below.
                            CustomMessageBox.Show("Unable to load TIPS job. Function not implemented!");
                            break;

                        case JobFileInfo.JobType.OnBoardRIP:		// One job file per print engine
                        case JobFileInfo.JobType.Remote:
                        case JobFileInfo.JobType.Producer:
                            {
                                List<OnBoardRIPJob> jobs = new List<OnBoardRIPJob>();

                                string jobFilePath;
                                OnBoardRIPJob job;
                                // The list follows the order of PrintControllers, so each entry
                                // belongs to the engine at the same position.
                                foreach (PrintController printer in m_line.PrintControllers)
                                {
                                    jobFilePath = string.Format("{0}\\{1}_{2}.ijs", jobFileInfo.JobPath, jobFileInfo.JobName, printer.Configuration.Number);
                                    job = new OnBoardRIPJob(jobFilePath);						// Job file
                                    job.Load();
                                    jobs.Add(job);
                                }
                                m_jobData = jobs;
                            }
                            break;

                        case JobFileInfo.JobType.RemoteXML:     // One job file per print engine
                            {
                                List<RemoteXmlJob> jobs = new List<RemoteXmlJob>();

                                string jobsPath = jobFileInfo.JobPath;

                                string jobFilePath;
                                RemoteXmlJob job;
                                foreach (PrintController printer in m_line.PrintControllers)
                                {
                                    // RemoteXML files are named only by engine number, for example
                                    // "JE1.xml", and not by job name.
                                    jobFilePath = string.Format(@"{0}\JE{1}.xml", jobsPath, printer.Configuration.Number);
                                    job = new RemoteXmlJob();
                                    job.Load(jobFilePath);
                                    jobs.Add(job);
                                }

                                m_jobData = jobs;
                            }
                            break;
                    }
                    if (m_jobData != null)
                    {
                        m_jobName = jobFileInfo.JobName;
                        m_jobFileInfo = jobFileInfo;
                        m_jobLoaded = true;

                        // Load job properties

                        string jobPropertiesPath = string.Format("{0}\\JobProperties.xml", jobFileInfo.JobPath);
                        // The properties file is optional. Without it the defaults from Reset
                        // remain.
                        if (File.Exists(jobPropertiesPath))
                        {
                            m_jobProperties.Load(jobPropertiesPath);
                        }

                        // Load job variables

                        string jobVariablesPath = string.Format("{0}\\JobVariables.xml", jobFileInfo.JobPath);

                        if ( File.Exists(jobVariablesPath) )
                        {
                            // A failure in the variables file unloads the whole job, not just its
                            // variables.
                            m_jobLoaded = LoadJobVariables(jobVariablesPath);
                        }

                        // REMOTE JOB

                        this.RemoteVariables = jobFileInfo.RemoteVariables;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception thrown while reading files or variables ends here, and the Reset
                // below then discards whatever was partly loaded.
                CustomMessageBox.Show(string.Format(Resources.LoadJobException, e.Message), Resources.LoadJobError);
                m_jobLoaded = false;
            }

            if (m_jobLoaded == false)
            {
                Reset();
            }

            return m_jobLoaded;
        }

        /// <summary>
        /// Called when a line starts to specify the job that
        /// is loaded on the line is known.
        /// </summary>
        /// <param name="jobName"></param>
        /// <param name="startTime"></param>
        internal void LoadUnknownJob(string jobName, DateTime startTime)
        {
            // The job is marked loaded so the running line has a job name, but it has no files
            // behind it.
            Reset();
            m_jobName = jobName;
            m_jobFileInfo = new JobFileInfo();
            m_jobFileInfo.Location = JobFileInfo.JobLocation.Unknown;
            m_jobLoaded = true;
            m_startTime = startTime;
            // MaxValue stands for a stop time that has not happened yet.
            m_stopTime = DateTime.MaxValue;
        }

        /// <summary>
        /// Called when the line stops.
        /// </summary>
        internal void UnloadJobIfUnknown()
        {
            // Jobs loaded from storage stay loaded when the line stops. Only jobs created by
            // LoadUnknownJob are cleared.
            if (m_jobLoaded && m_jobFileInfo != null && m_jobFileInfo.Location == JobFileInfo.JobLocation.Unknown)
            {
                Reset();
            }
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// Load the job variables from the job variables file.  The job 
        /// variables file contains the complete set of variables for the job
        /// so we must be carefull to put the correct elements into the editable
        /// job variable collection.
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        // -------------------------------------------------------------------
        private bool LoadJobVariables(string filePath)
        {
            bool bResult = true;

            Serializer serializer = new Serializer(filePath, "ips.jobVariables", false);

            m_jobCompileTime = serializer.Read("jobCompileTime", DateTime.MinValue);

            // The cache holds every variable in the file. Only variables used in the job are
            // copied into the editable list.
            VariableCollection jobVariableChache = new VariableCollection();

            jobVariableChache.Load(serializer);		// Read all job variables

            m_directorVariables.Clear();
            m_editableJobVariables.Clear();

            //
            // Place job variables into the appropriate collections or bail out if
            // we find a problem.
            //

            foreach (Ips.Variables.Variable var in jobVariableChache)
            {
                if (var.UsedInJob)		// If used in the job, place variable in the appropriate collection
                {
                    // Is it mapped to a director variable?
                    if (IsMappedToDirectorVariable(var))
                    {
                        // Director-scope variables are added even when not editable on job start.
                        // A repeated StaticFieldNumber makes SortedList.Add throw, which LoadJob
                        // catches.
                        m_editableJobVariables.Add(var.StaticFieldNumber, var);
                    }
                    else if (var.EditableOnJobStart)
                    {
                        // Field number 0 or a duplicate number rejects the file. Entries already
                        // added are discarded by LoadJob's Reset.
                        if (var.StaticFieldNumber == 0 || m_editableJobVariables.ContainsKey(var.StaticFieldNumber))
                        {
                            CustomMessageBox.Show(Resources.LoadJobVariablesError, Resources.LoadJobError, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            bResult = false;
                            break;
                        }

                        if (var.Type == VariableType.SubString)
                        {
                            // For a SubString variable, the default value holds the function text
                            // that names its source variable. That source must exist in the same
                            // file.
                            SubStringFunc subString = new SubStringFunc(var.DefaultValue.ToString());

                            IVariable srcVar = jobVariableChache.Find(subString.SrcVariable);
                            if (srcVar == null)
                            {
                                CustomMessageBox.Show(Resources.LoadJobVariablesError2, Resources.LoadJobError, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                                bResult = false;
                                break;
                            }

                            // The wrapper is stored in place of the raw variable so edits can take
                            // effect through the source variable.
                            SubStringVariable ssVar = new SubStringVariable(var, srcVar);

                            m_editableJobVariables.Add(ssVar.StaticFieldNumber, ssVar);
                        }
                        else
                        {
                            m_editableJobVariables.Add(var.StaticFieldNumber, var);
                        }
                    }
                }
            }

            return bResult;
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// Determines if variable is mapped to a director variable.
        /// </summary>
        /// <param name="var">The var.</param>
        /// <returns>
        ///   <c>true</c> if the variable is mapped to a director variable; otherwise, <c>false</c>.
        /// </returns>
        // -------------------------------------------------------------------
        private bool IsMappedToDirectorVariable(Ips.Variables.Variable var)
        {
            UInt32 startValue = 0;

            // This method also rewrites the variable, so calling it changes the variable even
            // though its name suggests a plain test.
            if (var.Global == VariableScope.Director)
            {
                // The editor depends on these starting values.

                var.MinValue = 0;
                // These are fixed settings for director variables: UInt32 from 0 to 4000000,
                // starting at 0, and never prompted on job start.
                var.MaxValue = 4000000;
                var.EditableOnJobStart = false;
                var.Prompt = "";
                var.UsedInJob = true;
                var.Type = VariableType.UInt32;
                var.DefaultValue = startValue;
                var.CompiledDefaultValue = startValue;
                var.ValueOnJobStart = startValue;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Saves the job properties.
        /// </summary>
        public void SaveJobProperties()
        {
            if (m_jobLoaded)
            {
                // Properties are written back into the job's own folder as JobProperties.xml.
                string jobPropertiesPath = string.Format("{0}\\JobProperties.xml", m_jobFileInfo.JobPath);
                m_jobProperties.Save(jobPropertiesPath);
            }
        }

        /// <summary>
        /// Determines if the job can be run
        /// </summary>
        /// <returns></returns>
        internal bool CanRunJob()
        {
            bool result = false;
            if (!m_jobLoaded)
            {
                CustomMessageBox.Show(Resources.NoJobLoaded);
            }
            else
            {
                if (IsValidJob(m_jobFileInfo))
                {
                    // A leftover lock file means an earlier run did not finish. Starting is
                    // refused until the file is removed.
                    if (File.Exists(m_jobFileInfo.JobLockFilePath))
                    {
                        CustomMessageBox.Show(Resources.JobTerminatedImproperly, Resources.JobStartErrorTitle);
                    }
                    else
                    {
                        result = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fill in a director variable value
        /// </summary>
        /// <param name="var"></param>
        public void FillDirectorVariableValue(Ips.Variables.Variable var)
        {
            string jobcounterVarName = "@JobCounter";
            string linecounterVarName = "@LineCounter";
            uint value = 0;

            // Only director-scope variables are changed. A director variable with any other name
            // gets 0.
            if ( var.Global == VariableScope.Director )
            {
                if (m_line != null)
                {
                    if (var.Name == jobcounterVarName)
                    {
                        value = this.JobProperties.JobCounter;
                    }
                    else if ( var.Name == linecounterVarName )
                    {
                        value = m_line.LineMonitor.LineCounter.Value;
                    }
                }
                // The same value goes into all three fields so the variable starts with it however
                // it is read.
                var.DefaultValue = value;
                var.CompiledDefaultValue = value;
                var.ValueOnJobStart = value;
            }
        }

        /// <summary>
        /// Save a job variable whose value was changed when the job was loaded.
        /// It is unfortunate the variable can't be stored in the original file
        /// but this doesn't appear to be a negative in the user's workflow.
        /// </summary>
        public void SaveJobVariable(Ips.Variables.Variable variable)
        {
            string filePath = string.Format(@"{0}\JobVariables.xml", this.JobFileInfo.JobPath);

            System.Xml.XmlDocument document = new System.Xml.XmlDocument();
            // A null resolver stops the document from fetching any external resources while
            // loading.
            document.XmlResolver = null;
            document.Load(filePath);

            System.Xml.XmlNodeList nodes = document.SelectNodes("/ips.jobVariables/variables/variable");
            // Only the first node whose name matches is updated. A node that lacks the name,
            // defaultValue or lastEditTime text throws NullReferenceException.
            for ( int i = 0; i < nodes.Count; ++i )
            {
                if ( nodes[i].SelectSingleNode("name").FirstChild.Value == variable.Name )
                {
                    nodes[i].SelectSingleNode("defaultValue").FirstChild.Value = variable.DefaultValue.ToString();

                    // The "O" format writes a round-trip timestamp that keeps the time zone
                    // offset.
                    nodes[i].SelectSingleNode("lastEditTime").FirstChild.Value = DateTime.Now.ToString("O");
                    break;
                }
            }

            // The whole file is rewritten in place.
            document.Save(filePath);
        }

        /// <summary>
        /// support for batch operation
        /// </summary>
        /// <param name="batchJob"></param>
        public void ReuseForBatchOperation(LineJob batchJob)
        {
            // Get the values out of the job variables in case of batch printing

            this.EditableJobVariables.Clear();
            // The variable objects are shared with batchJob, not copied.
            foreach (int key in batchJob.EditableJobVariables.Keys)
            {
                this.EditableJobVariables.Add(key, (batchJob.EditableJobVariables[key] as Ips.Variables.Variable));
            }
        }

        /// <summary>
        /// Set the global pages to print limit.
        /// </summary>
        /// <param name="pagesToPrintLimit"></param>
        public bool UpdatePagesToPrintLimit(int pagesToPrintLimit)
        {
            bool result = true;
            // The limit is stored and logged before any engine data changes, so the property holds
            // the new value even when the result is false.
            this.PagesToPrintLimit = pagesToPrintLimit;
            Logger.AddLog(LogType.Informational, this.JobName, "PagesToPrint={0}", pagesToPrintLimit);
            try
            {
                if (m_jobFileInfo.Location != JobFileInfo.JobLocation.JetEngineFlash)
                {
                    switch (m_jobFileInfo.Type)
                    {
                        case JobFileInfo.JobType.TIPS:		// Single job file
                            break;

                        case JobFileInfo.JobType.OnBoardRIP:		// One job file per print engine
                        case JobFileInfo.JobType.Producer:
                        case JobFileInfo.JobType.Remote:
                            if (m_jobData is List<OnBoardRIPJob>)
                            {
                                List<OnBoardRIPJob> jobs = (List<OnBoardRIPJob>)m_jobData;
                                foreach (OnBoardRIPJob job in jobs)
                                {
                                    // Because of short-circuit evaluation, once one job fails the
                                    // remaining jobs are not updated.
                                    result = result && job.UpdatePagesToPrintLimit(pagesToPrintLimit);
                                }
                            }
                            break;

                        case JobFileInfo.JobType.RemoteXML:     // One job file per print engine
                            // RemoteXML data is not changed, and the result stays true.
                            if (m_jobData is List<RemoteXmlJob>)
                            {
                                List<RemoteXmlJob> jobs = (List<RemoteXmlJob>)m_jobData;
                                foreach (RemoteXmlJob job in jobs)
                                {
                                }
                            }
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (Exception e)
            {
                CustomMessageBox.Show(e.Message);
                result = false;
            }
            return result;
        }
    }

    #endregion // JobInfo
}
