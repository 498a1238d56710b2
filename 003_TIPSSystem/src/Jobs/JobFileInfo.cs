/*
 * JobFileInfo describes one job on disk: where it is stored, its job type, its path and name, and
 * any remote variables. The static GetJobLocationInfo turns a location and type pair into a base
 * folder, a search pattern and a display label. GetAllJobs runs through a fixed set of location
 * and type pairs, lists the folders or files under each folder, and wraps each entry in a new
 * JobFileInfo. FindJob then searches that list by name. ExpandableObjectConverter lets a property
 * grid expand an instance to show its members.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TSGCompact.UI.CE;
using System.ComponentModel;
using TIPSSystem.Hardware;

namespace TIPSSystem.Jobs
{
    #region JobFileInfo

    /// --------------------------------------------------------------------------------
    /// <summary>
    /// Information about a job file
    /// </summary>
    /// --------------------------------------------------------------------------------
    [TypeConverter(typeof(ExpandableObjectConverter))]
    [Description("Expand to see something")]
    public class JobFileInfo
    {
        /// <summary>
        /// JetEngineFlash has a label in GetNameForRecentJobList but no folder in
        /// GetJobLocationInfo, so GetAllJobs never returns a job with that location.
        /// </summary>
        public enum JobLocation { Unknown, TipsInternal, CompactFlash, JetEngineFlash };
        public enum JobType { Unknown, TIPS, OnBoardRIP, Remote, Producer, RemoteXML };

        /// <summary>
        /// Appended directly after the job name in JobLockFilePath.
        /// </summary>
        public const string LOCK_FILE_EXT = ".lock";

        private JobLocation m_jobLocation;
        private JobType m_jobType;
        private string m_jobPath;
        private string m_jobName;
        /// <summary>
        /// Starts as an empty dictionary, so the getter returns null only if the setter is given
        /// null.
        /// </summary>
        private Dictionary<string, string> m_remoteVariables = new Dictionary<string, string>();

        public JobLocation Location
        {
            get
            {
                return m_jobLocation;
            }
            set
            {
                m_jobLocation = value;
            }
        }

        public JobType Type
        {
            get
            {
                return m_jobType;
            }
            set
            {
                m_jobType = value;
            }
        }

        public string JobPath
        {
            get
            {
                return m_jobPath;
            }
            set
            {
                m_jobPath = value;
            }
        }

        public string JobName
        {
            get
            {
                return m_jobName;
            }
            set
            {
                m_jobName = value;
            }
        }

        public string JobLockFilePath
        {
            get 
            {
                // A backslash goes between path and name, and the extension follows the name
                // directly. For example, path "D:\Jobs\Box" and name "Box" give
                // "D:\Jobs\Box\Box.lock".
                return string.Format("{0}\\{1}{2}", m_jobPath, m_jobName, LOCK_FILE_EXT);
            }
        }

        public Dictionary<string, string> RemoteVariables
        {
            get
            {
                return m_remoteVariables;
            }
            set
            {
                m_remoteVariables = value;
            }
        }

        /// <summary>
        /// Set only through SetRemoteVariablesXML. It is not rebuilt when the RemoteVariables
        /// dictionary changes.
        /// </summary>
        [Description("Displays the RemoteVariables collection as XML string.")]
        public string RemoteVariablesXML { get; private set; }

        public JobFileInfo()
        {
            m_jobLocation = JobLocation.Unknown;
            m_jobType = JobType.Unknown;
            m_jobPath = "";
            m_jobName = "";
            // The two-argument constructor does not set this, so there it stays null.
            RemoteVariablesXML = "";
        }

        public JobFileInfo(JobLocation location, JobType type)
        {
            m_jobLocation = location;
            m_jobType = type;
            m_jobPath = "";
            m_jobName = "";
        }

        #region GetJobLocationInfo

        // -------------------------------------------------------------------
        /// <summary>
        /// Gets the job location info.
        /// </summary>
        /// <param name="jobLocation"></param>
        /// <param name="jobType"></param>
        /// <param name="jobsPath"></param>
        /// <param name="searchPattern"></param>
        /// <param name="label"></param>
        // -------------------------------------------------------------------
        public static void GetJobLocationInfo(JobLocation jobLocation, JobType jobType, out string jobsPath, out string searchPattern, out string label)
        {
            // All outputs start empty, so a location or type with no case below leaves that output
            // empty.
            jobsPath = "";
            label = "";
            searchPattern = "";

            // Unknown and JetEngineFlash have no case, so jobsPath stays empty and the type
            // subfolder below becomes a relative path.
            switch (jobLocation)
            {
                case JobLocation.TipsInternal:
                    jobsPath = TipsController.Current.JobsPath;
                    label = Properties.Resources.InternalFlash;
                    break;

                case JobLocation.CompactFlash:
                    jobsPath = TipsController.Current.UserStorageJobsPath;
                    label = Properties.Resources.UserStorage;
                    break;

            }

            // The subfolder is joined with no separator, so the result is a proper path only when
            // the base path ends in a backslash.
            switch (jobType)
            {
                case JobType.TIPS:
                    jobsPath = jobsPath + @"TIPS Internal\";
                    // A non-empty pattern makes GetAllJobs list matching files. An empty pattern
                    // makes it list subfolders instead.
                    searchPattern = "*.xml";
                    break;

                case JobType.OnBoardRIP:
                    jobsPath = jobsPath + @"OnBoard RIP\";
                    searchPattern = "";
                    break;

                case JobType.Remote:
                    jobsPath = jobsPath + @"Remote\";
                    searchPattern = "";
                    break;

                case JobType.Producer:
                    jobsPath = jobsPath + @"Producer\";
                    // Producer replaces the location label, so its label is the same whichever
                    // location was passed in.
                    label = "Producer";
                    searchPattern = "";		// Will only return directories
                    break;

                case JobType.RemoteXML:
                    jobsPath = jobsPath + @"RemoteXML\";
                    searchPattern = "*.xml";		// Will return only xml files
                    break;
            }
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// Gets the job location info.
        /// </summary>
        /// <param name="jobsPath"></param>
        /// <param name="searchPattern"></param>
        /// <param name="label"></param>
        // -------------------------------------------------------------------
        public void GetJobLocationInfo(out string jobsPath, out string searchPattern, out string label)
        {
            // Uses this object's own location and type.
            GetJobLocationInfo(m_jobLocation, m_jobType, out jobsPath, out searchPattern, out label);
        }

        #endregion

        // -------------------------------------------------------------------
        /// <summary>
        /// Gets the display name for the recent job list.
        /// </summary>
        /// <returns></returns>
        // -------------------------------------------------------------------
        public string GetNameForRecentJobList()
        {
            string label = "";

            // For Unknown the label stays empty, so a job named "Box" is shown as "Box ()".
            switch (m_jobLocation)
            {
                case JobLocation.TipsInternal:
                    label = Properties.Resources.InternalFlash;
                    break;

                case JobLocation.CompactFlash:
                    label = Properties.Resources.UserStorage;
                    break;

                case JobLocation.JetEngineFlash:
                    label = Properties.Resources.JetEngineFlash;
                    break;
            }

            string s = string.Format("{0} ({1})", m_jobName, label);
            return s;
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// Gets the valid job of that name, or null.
        /// </summary>
        // -------------------------------------------------------------------
        public static JobFileInfo FindJob(string jobName)
        {
            // Compares names exactly and case-sensitively, and returns null when nothing matches.
            // If a name exists in both places, the CompactFlash entry wins, because GetAllJobs
            // lists that location first.
            return GetAllJobs().Find(j => j.JobName == jobName);
        }

        // -------------------------------------------------------------------
        /// <summary>
        /// Gets all valid jobs.
        /// </summary>
        /// <returns></returns>
        // -------------------------------------------------------------------
        public static List<JobFileInfo> GetAllJobs()
        {
            List<JobFileInfo> jobs = new List<JobFileInfo>();
            JobFileInfo info;
            string jobsPath, searchPattern, label;

            // These arrays fix both which pairs are scanned and in what order. Producer and
            // RemoteXML folders are never scanned here.
            JobLocation[] jobLocations = new JobLocation[] { JobLocation.CompactFlash, JobLocation.TipsInternal };
            JobType[] jobTypes = new JobType[] { JobType.Remote, JobType.OnBoardRIP, JobType.TIPS };

            foreach (JobLocation jobLocation in jobLocations)
            {
                // Neither array holds Unknown, so these two checks always pass.
                if (jobLocation != JobLocation.Unknown)
                {
                    foreach (JobType jobType in jobTypes)
                    {
                        if (jobType != JobType.Unknown)
                        {
                            // A template used only to work out the folder and pattern. Each job
                            // found gets its own instance below.
                            info = new JobFileInfo(jobLocation, jobType);
                            info.GetJobLocationInfo(out jobsPath, out searchPattern, out label);

                            string[] files = null;

                            // A folder that does not exist is skipped without an error.
                            if (Directory.Exists(jobsPath))
                            {
                                try
                                {
                                    if (searchPattern == "")
                                        files = Directory.GetDirectories(jobsPath);		// Get the directories
                                    else
                                        files = Directory.GetFiles(jobsPath, searchPattern);				// Get the files matching the search pattern
                                }
                                catch (Exception)
                                {
                                }

                                // If listing threw, files is still null, so that folder adds no
                                // jobs.
                                if (files != null)
                                {
                                    foreach (string filePath in files)
                                    {
                                        // JobPath holds the full path of the subfolder or file.
                                        JobFileInfo jfi = new JobFileInfo(info.Location, info.Type);
                                        jfi.JobPath = filePath;
                                        // Only the last extension is dropped. A file "Label.xml"
                                        // gives "Label", and a folder "Job.v2" gives "Job".
                                        jfi.JobName = Path.GetFileNameWithoutExtension(jfi.JobPath);
                                        jobs.Add(jfi);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return jobs;
        }

        /// <summary>
        /// Reads the public static fields, which are the enum members, in declaration order. The
        /// (int) unboxing works only for enums whose underlying type is int.
        /// </summary>
        static int[] GetValues(Type enumType)
        {
            // Any type whose base type is not System.Enum is rejected with an ArgumentException.
            if (enumType.BaseType == typeof(System.Enum))
            {
                FieldInfo[] fi = enumType.GetFields(BindingFlags.Static | BindingFlags.Public);

                int[] result = new int[fi.Length];

                for (int i = 0; i < fi.Length; i++)
                    result[i] = (int)fi[i].GetValue(null);

                return result;
            }
            else
            {
                throw new ArgumentException("enumType parameter is not a System.Enum");
            }
        }

        /// <summary>
        /// Sets the remote variables XML string.
        /// </summary>
        /// <param name="value"></param>
        public void SetRemoteVariablesXML(string value)
        {
            // Stores the string as given. RemoteVariables is not updated from it.
            RemoteVariablesXML = value;
        }

    }

    #endregion // JobFileInfo
}
