/*
 * Loads the table of ink types from an encrypted XML file and serves lookups by integer id.
 * InkTypesBase owns the file path, root tag and dictionary, and runs the load: it decrypts the
 * file, parses it again, passes a Serializer over it to the derived Load(Serializer), then calls
 * the derived Validate. InkTypes is a single shared instance held in a static field, created by
 * CreateInstance and reached through Current. It fills the dictionary from an inkTypes collection,
 * supplies default modes for the two presets, and can emit a user-defined XML document for a fixed
 * set of ids. File-load errors are shown in a message box instead of being thrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

using TIPSSystem.Hardware;

using Tsg.Utilities;

using TSGCompact.UI.CE;
using System.Xml;
using Ips.Interface;

namespace TIPSSystem.Configuration
{
    public abstract class InkTypesBase
    {
        protected readonly string _inkFile;
        protected readonly string _rootTag;
        protected readonly string _folderName;
        /// <summary>
        /// Filled by the derived Load(Serializer), which replaces the whole dictionary. It stays
        /// null after the parameterless constructor.
        /// </summary>
        protected Dictionary<int, InkType> m_inkTypesList;

        protected abstract void Validate();

        public abstract void Load(Serializer serializer);

        /// <summary>
        /// Sets only the root tag. The folder, file name and dictionary stay null, so the
        /// file-based Load needs the other constructor.
        /// </summary>
        public InkTypesBase()
        {
            this._rootTag = "inkParameters";
        }

        protected InkTypesBase(string folderName, string inkFile, string rootTag)
        {
            this._inkFile = inkFile;
            this._rootTag = rootTag;
            this._folderName = folderName;
            this.m_inkTypesList = new Dictionary<int, InkType>();
        }

        public string GetCustomInkTypesFilePath()
        {
            return Path.Combine(this._folderName, this._inkFile);
        }

        public void Load()
        {
            // Cleared first so that a missing file leaves an empty table instead of old entries.
            this.m_inkTypesList.Clear();
            string inkTypeFile = Path.Combine(this._folderName, this._inkFile);
            if (!File.Exists(inkTypeFile))
            {
                CustomMessageBox.Show(string.Format(TIPSSystem.Properties.Resources.LoadingDefaultInkConfig, inkTypeFile) + "\r\n" + "ERROR: File does not exitst.");
                return;
            }
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                // A null XmlResolver stops XmlDocument from fetching external DTDs or entities
                // while it parses the decrypted text.
                xmlDocument.XmlResolver = null;
                XmlHelper xmlHelper = new XmlHelper();
                xmlDocument.LoadXml(xmlHelper.DecryptXml(inkTypeFile, false));
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    xmlDocument.Save((Stream)memoryStream);
                    // The document is written to the stream and then rewound to position 0, so the
                    // Serializer sees the XML from its beginning.
                    memoryStream.Seek(0L, SeekOrigin.Begin);
                    Serializer serializer = new Serializer((Stream)memoryStream, this._rootTag, false);
                    this.Load(serializer);
                }
                // Validate runs only after a successful load. Any exception skips it and is
                // reported in a message box, not rethrown.
                this.Validate();
            }
            catch (Exception ex)
            {
                string text = string.Format(TIPSSystem.Properties.Resources.LoadingDefaultInkConfig, inkTypeFile) + "\r\n" + "ERROR: " + ex.Message;
                CustomMessageBox.Show(text);
            }
        }

        public void Save(Serializer serializer)
        {
        }

        /// <summary>
        /// Reads the given file through Serializer with no decryption step and without calling
        /// Validate. A missing file changes nothing.
        /// </summary>
        public void Load(string inkfile)
        {
            if (File.Exists(inkfile))
            {
                Serializer serializer = new Serializer(inkfile, this._rootTag, false);
                this.Load(serializer);
            }
        }

        /// <summary>
        /// Returns null for an id that is not in the table.
        /// </summary>
        public InkType GetInkType(int cartridgeTypeId)
        {
            InkType result = null;
            if (!this.m_inkTypesList.TryGetValue(cartridgeTypeId, out result))
            {
                result = null;
            }
            return result;
        }

        public InkType GetInkType(PresetInk cartridgeTypeID)
        {
            return GetInkType((int)cartridgeTypeID);
        }

        /// <summary>
        /// Returns an empty string when the id is unknown.
        /// </summary>
        internal string GetCartridgeName(int cartridgeTypeId)
        {
            string name = "";
            InkType inkType = GetInkType(cartridgeTypeId);
            if (inkType != null)
            {
                name = inkType.Description;
            }
            return name;
        }

        /// <summary>
        /// Returns the decrypted XML as serialized again by XmlDocument.OuterXml. If the file is
        /// missing, or cannot be decrypted or parsed, it shows a message and returns an empty
        /// string.
        /// </summary>
        public string ReadContents()
        {
            string result;
            string inkTypeFile = Path.Combine(this._folderName, this._inkFile);
            if (!File.Exists(inkTypeFile))
            {
                CustomMessageBox.Show(string.Format(TIPSSystem.Properties.Resources.LoadingDefaultInkConfig, inkTypeFile) + "\r\n" + "ERROR: File does not exitst.");
                return string.Empty;
            }
            try
            {
                XmlDocument xmlDocument = new XmlDocument();
                xmlDocument.XmlResolver = null;
                XmlHelper xmlHelper = new XmlHelper();
                string xml = xmlHelper.DecryptXml(inkTypeFile, false);
                xmlDocument.LoadXml(xml);
                result = xmlDocument.OuterXml;
            }
            catch (Exception ex)
            {
                string text = string.Format(TIPSSystem.Properties.Resources.LoadingDefaultInkConfig, inkTypeFile) + "\r\n" + "ERROR: " + ex.Message;
                CustomMessageBox.Show(text);
                result = string.Empty;
            }
            return result;
        }
    }

    public class InkTypes : InkTypesBase
    {
        protected static InkTypes m_inkTypes;

        /// <summary>
        /// Only the first call creates and loads the instance. Later calls keep the first instance,
        /// whatever folder they pass.
        /// </summary>
        public static void CreateInstance(string folderName)
        {
            if (m_inkTypes == null)
            {
                m_inkTypes = new InkTypes(folderName);
                m_inkTypes.Load();
            }
        }

        public static InkTypes Current
        {
            get
            {
                if (m_inkTypes == null)
                {
                    // Throws ApplicationException until CreateInstance has run.
                    throw new ApplicationException("InkTypes shold be initialized first");
                }
                return m_inkTypes;
            }
        }

        public string Revision { get; private set; }

        public InkTypes(string folderName)
            : base(folderName, "InkTypes", "inkParameters")
        {
        }

        public override void Load(Serializer serializer)
        {
            this.Revision = serializer.Read("REVISION", string.Empty);
            // Each inkType element becomes one InkType through its own Load. Ids must be unique,
            // because Dictionary.Add throws ArgumentException on a repeat, which the file-based
            // Load then reports.
            ArrayList list = serializer.ReadCollection("inkTypes", "inkType", typeof(InkType));
            this.m_inkTypesList = new Dictionary<int, InkType>(list.Count);
            foreach (InkType inkType in list)
            {
                this.m_inkTypesList.Add(inkType.Id, inkType);
            }
        }
        
        /// <summary>
        /// Fills in only the modes that the file left null: the non-managed default preset gets
        /// both modes true and the managed one gets both false. Explicit values and other ids are
        /// left as they are.
        /// </summary>
        protected override void Validate()
        {
            InkType inkType = GetInkType(PresetInk.DefaultNonManaged);
            if ( inkType != null)
            {
                if (inkType.HighSpeedMode == null)
                    inkType.HighSpeedMode = true;
                if (inkType.SingleColumnMode == null)
                    inkType.SingleColumnMode = true;
            }

            inkType = GetInkType(PresetInk.DefaultManaged);
            if (inkType != null)
            {
                if (inkType.HighSpeedMode == null)
                    inkType.HighSpeedMode = false;
                if (inkType.SingleColumnMode == null)
                    inkType.SingleColumnMode = false;
            }

        }

        public string GenerateDefaultInkTypes4()
        {
            // These are the two default presets and the id 1024, which Save writes as hex 400. Any
            // id missing from the table is skipped.
            int[] cartridgeTypeIds = new int[]
            {
                (int)PresetInk.DefaultManaged,
                (int)PresetInk.DefaultNonManaged,
                1024
            };
            List<InkType> list = new List<InkType>();
            foreach (int cartridgeTypeId in cartridgeTypeIds)
            {
                InkType inkType = GetInkType(cartridgeTypeId);
                if (inkType != null)
                {
                    list.Add(inkType);
                }
            }
            string inkTypesXml;
            // When none of the ids is loaded, the result is an empty string, not an XML document
            // with no types.
            if (list.Count > 0)
            {
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    Serializer serializer = new Serializer(memoryStream, this._rootTag, true);
                    serializer.Write("REVISION", "0.0.0.Default");
                    serializer.BeginSection("inkTypes");
                    foreach (InkType inkType in list)
                    {
                        serializer.BeginSection("inkType");
                        inkType.SaveAsUserDefined(serializer);
                        serializer.EndSection();
                    }
                    serializer.EndSection();
                    serializer.Save();
                    // The bytes are read only after serializer.Save and decoded with
                    // Encoding.Default, whose code page depends on the platform.
                    inkTypesXml = System.Text.Encoding.Default.GetString(memoryStream.ToArray(), 0, (int)memoryStream.Length);
                }
            }
            else
                inkTypesXml = string.Empty;
            return inkTypesXml;
        }
    }
}
