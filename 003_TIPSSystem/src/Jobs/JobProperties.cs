using System;
using Tsg.Utilities;

namespace TIPSSystem.Jobs
{
    #region JobProperties

    /// --------------------------------------------------------------------------------
    /// <summary>
    /// Contains job specific properties in an XML file.
    /// </summary>
    /// --------------------------------------------------------------------------------
    public class JobProperties : ISerializer
    {
        /// <summary>
        /// These fields are persisted by Save(Serializer) and restored by Load(Serializer). The key
        /// names in both methods must match.
        /// </summary>
        private bool m_useEmbeddedDatabase;
        private string m_databaseName;
        private string m_originalJobName;
        private string m_exportedJobName;
        private uint m_startRecordNumber;
        private uint m_endRecordNumber;
        private uint m_lastRecrodPrinted;

        private int m_verticalResolution;		// Line vertical (cross-field) resolution in DPI.
        private int m_horizontalResolution;		// Line horizontal (in-field) resolution in DPI.
        private Guid m_directorId;

        private string m_jobNotes;

        /// <summary>
        /// Gets or sets a value indicating whether [use embedded database].
        /// </summary>
        public bool UseEmbeddedDatabase
        {
            get { return m_useEmbeddedDatabase; }
            set { m_useEmbeddedDatabase = value; }
        }

        /// <summary>
        /// Gets or sets the database file.
        /// </summary>
        public string DatabaseName
        {
            get { return m_databaseName; }
            set { m_databaseName = value; }
        }

        /// <summary>
        /// Gets or sets the original name of the job.
        /// </summary>
        /// <value>The name of the original job.</value>
        public string OriginalJobName
        {
            get { return m_originalJobName; }
            set { m_originalJobName = value; }
        }

        /// <summary>
        /// Gets or sets the name of the exported job.
        /// </summary>
        /// <value>The name of the exported job.</value>
        public string ExportedJobName
        {
            get { return m_exportedJobName; }
            set { m_exportedJobName = value; }
        }

        /// <summary>
        /// Gets the records exported.
        /// </summary>
        public uint RecordsExported
        {
            get
            {
                // The count includes both ends, so start 10 and end 19 give 10 records, and 0/0
                // gives 1. An end below the start wraps around to a large value because uint
                // arithmetic is unchecked by default.
                return m_endRecordNumber - m_startRecordNumber + 1;
            }
        }

        /// <summary>
        /// Gets or sets the last recrod printed.
        /// </summary>
        /// <value>The last recrod printed.</value>
        public uint LastRecrodPrinted
        {
            get { return m_lastRecrodPrinted; }
            set { m_lastRecrodPrinted = value; }
        }

        /// <summary>
        /// Vertical resolution in DPI.
        /// </summary>
        public int VerticalResolution
        {
            get
            {
                return m_verticalResolution;
            }
            set
            {
                m_verticalResolution = value;
            }
        }

        /// <summary>
        /// Horizontal resolution in DPI.
        /// </summary>
        public int HorizontalResolution
        {
            get
            {
                return m_horizontalResolution;
            }
            set
            {
                m_horizontalResolution = value;
            }
        }

        /// <summary>
        /// Job Width in inches.
        /// </summary>
        public float JobWidth { get; set; }

        /// <summary>
        /// Job Height in inches.
        /// </summary>
        public float JobHeight { get; set; }

        /// <summary>
        /// Stores the Director ID when using DirB.
        /// </summary>
        public Guid DirectorId
        {
            get
            {
                return m_directorId;
            }
            set
            {
                m_directorId = value;
            }
        }

        /// <summary>
        /// Gets or sets the job notes.
        /// </summary>
        /// <value>The job notes.</value>
        public string JobNotes
        {
            get { return m_jobNotes; }
            set { m_jobNotes = value; }
        }

        /// <summary>
        /// Stores the job counter for the next job.
        /// </summary>
        public uint JobCounter { get; set; }

        /// <summary>
        /// Setting this property to zero disables the feaure.
        /// </summary>
        public uint PrintingCodePage { get; set; }

        /// <summary>
        /// Initializes a new instance of the JobProperties class.
        /// </summary>
        public JobProperties()
        {
            m_useEmbeddedDatabase = false;
            m_databaseName = "";
            m_originalJobName = "";
            m_exportedJobName = "";
            m_startRecordNumber = 0;
            m_endRecordNumber = 0;
            m_lastRecrodPrinted = 0;
            // 300 DPI is also the fallback that Load uses when the file has no resolution.
            m_verticalResolution = 300;
            m_horizontalResolution = 300;
            m_directorId = Guid.Empty;
            m_jobNotes = "";
            this.JobCounter = 0;
            this.PrintingCodePage = 0;
        }

        /// <summary>
        /// Sets the export job info.
        /// </summary>
        /// <param name="exportedJobName">Name of the exported job.</param>
        /// <param name="startRecordNumber">The start record number.</param>
        /// <param name="endRecordNumber">The last record number.</param>
        public void SetExportJobInfo(string exportedJobName, uint startRecordNumber, uint endRecordNumber)
        {
            m_exportedJobName = exportedJobName;
            m_startRecordNumber = startRecordNumber;
            // This is the only place the start and end record numbers are set outside of loading.
            m_endRecordNumber = endRecordNumber;
        }

        /// <summary>
        /// Loads the specified filename.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public void Load(string filename)
        {

            // The false flag opens the file for reading. The root name must match the one Save
            // writes.
            Serializer serializer = new Serializer(filename, "ips.jobProperties", false);
            serializer.ReadObject("jobProperties", this);
        }

        /// <summary>
        /// Saves the specified filename.
        /// </summary>
        /// <param name="filename">The filename.</param>
        public void Save(string filename)
        {
            // The true flag creates a new document. Nothing is written to disk until Save is
            // called.
            Serializer serializer = new Serializer(filename, "ips.jobProperties", true);
            serializer.WriteObject("jobProperties", this);
            serializer.Save();
        }

        /// <summary>
        /// Save the object
        /// </summary>
        /// <param name="serializer"></param>
        public void Save(Serializer serializer)
        {
            serializer.Write("useEmbeddedDatabase", m_useEmbeddedDatabase);
            serializer.Write("databaseName", m_databaseName);
            serializer.Write("originalJobName", m_originalJobName);
            serializer.Write("exportedJobName", m_exportedJobName);

            // The record range is stored even though only RecordsExported exposes it.
            serializer.Write("startRecordNumber", m_startRecordNumber);
            serializer.Write("endRecordNumber", m_endRecordNumber);
            serializer.Write("lastRecrodPrinted", m_lastRecrodPrinted);

            serializer.Write("verticalResolution", m_verticalResolution);
            serializer.Write("horizontalResolution", m_horizontalResolution);

            serializer.Write("directorId", m_directorId);
            serializer.Write("jobNotes", m_jobNotes);

            serializer.Write("jobCounter", this.JobCounter);
            serializer.Write("jobWidth", this.JobWidth);
            serializer.Write("jobHeight", this.JobHeight);

            serializer.Write("printingCodePage", this.PrintingCodePage);
        }

        /// <summary>
        /// Load the object
        /// </summary>
        /// <param name="serializer"></param>
        public void Load(Serializer serializer)
        {
            m_useEmbeddedDatabase = serializer.Read("useEmbeddedDatabase", false);
            m_databaseName = serializer.Read("databaseName", "");
            m_originalJobName = serializer.Read("originalJobName", "");
            m_exportedJobName = serializer.Read("exportedJobName", "");

            m_startRecordNumber = serializer.Read("startRecordNumber", (uint) 0);
            m_endRecordNumber = serializer.Read("endRecordNumber", (uint)0);
            m_lastRecrodPrinted = serializer.Read("lastRecrodPrinted", (uint)0);

            // -1 marks a missing entry. Both missing gives 300x300. Only horizontal present
            // applies that value to both axes, so a file with only horizontalResolution=600 loads
            // as 600x600. Only vertical present keeps it and sets horizontal to 300.
            int vResolution = serializer.Read("verticalResolution", -1);
            int hResolution = serializer.Read("horizontalResolution", -1);
            if (vResolution == -1 && hResolution == -1)
            {
                m_verticalResolution = 300;
                m_horizontalResolution = 300;
            }
            else if (vResolution == -1 && hResolution != -1)
            {
                m_verticalResolution = hResolution;
                m_horizontalResolution = hResolution;
            }
            else
            {
                m_verticalResolution = vResolution;
                m_horizontalResolution = hResolution != -1 ? hResolution : 300;
            }

            m_directorId = serializer.Read("directorId", Guid.Empty);
            m_jobNotes = serializer.Read("jobNotes", "");

            this.JobCounter = serializer.Read("jobCounter", (uint)0);

            // Missing sizes load as -1, unlike a new instance, which starts at 0. The stored value
            // is read as a double and narrowed to float.
            this.JobWidth = (float) serializer.Read("jobWidth", -1.0);
            this.JobHeight = (float) serializer.Read("jobHeight", -1.0);

            // A value of 0 leaves the feature disabled.
            this.PrintingCodePage = serializer.Read("printingCodePage", (uint) 0);
        }
    }

    #endregion // JobProperties
}
