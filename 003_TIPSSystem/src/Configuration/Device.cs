/*
 * Defines the abstract base for configured devices: a Guid identity, an optional parent Guid, a
 * display name, an enabled flag, an edit timestamp and a link to the owning SystemConfiguration.
 * Every constructor first resets all fields through Init and then fills in what it knows; only the
 * parameterless constructor gives a new Guid. Load and Save persist the five scalar fields by key,
 * and Save also writes the concrete type name. The SystemConfiguration link is not persisted and
 * is set again through BuildDependencies. Load, Save, Validate and Clone are virtual so derived
 * devices can extend them.
 */
using System;

using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
    public abstract class Device : ISerializer
    {
        /// <summary>
        /// Devices uses this as its lookup key. It stays Guid.Empty for a device built from a
        /// configuration alone until Load or the copy constructor sets it.
        /// </summary>
        private Guid m_guid;
        /// <summary>
        /// Holds another device's Guid; Devices.GetChildDevices filters on this value.
        /// </summary>
        private Guid m_parentId;
        private bool m_enabled;
        private string m_name;
        private DateTime m_editDate;
        /// <summary>
        /// Not saved. It is set only by the two configuration constructors or by BuildDependencies,
        /// and has no public setter.
        /// </summary>
        private SystemConfiguration m_systemConfiguration;

        #region Properties
        //----------------------------------------------------
        // Device Guid
        //----------------------------------------------------
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("System unique Id of the device.")]
        public Guid Guid
        {
            get
            {
                return m_guid;
            }
            set
            {
                m_guid = value;
            }
        }

        //----------------------------------------------------
        // Device ParentId
        //----------------------------------------------------
        [System.ComponentModel.Browsable(false)]
        [System.ComponentModel.Description("Parent Id of the device.")]
        public Guid ParentId
        {
            get
            {
                return m_parentId;
            }
            set
            {
                m_parentId = value;
            }
        }

        //------------------------------------------------
        // Device Name
        //------------------------------------------------
        [System.ComponentModel.Category("Display")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Name of system object.")]
        public string Name
        {
            get
            {
                return m_name;
            }
            set
            {
                // Null is rejected only here. Load and the constructors assign m_name directly, so
                // this check applies only to callers of the property.
                if (value == null)
                {
                    throw new ArgumentNullException("Name", "Name cannot be null");
                }

                if (m_name != value)
                {
                    m_name = value;
                }
            }
        }

        //------------------------------------------------
        // Device EditDate
        //------------------------------------------------
        [System.ComponentModel.Browsable(false)]
        public DateTime EditDate
        {
            get
            {
                return m_editDate;
            }
            set
            {
                m_editDate = value;
            }
        }

        //----------------------------------------------------
        // Device SystemConfiguration
        //----------------------------------------------------
        [System.ComponentModel.Browsable(false)]
        public SystemConfiguration SystemConfiguration
        {
            get
            {
                return m_systemConfiguration;
            }
        }

        //------------------------------------------------
        // Enabled & Disabled
        //------------------------------------------------
        [System.ComponentModel.Browsable(true)]
        public bool Enabled
        {
            get
            {
                return m_enabled;
            }
            set
            {
                m_enabled = value;
            }
        }
        #endregion

        //----------------------------------------------------
        // Device Constructor
        //----------------------------------------------------
        public Device()
        {
            // Init runs first so that every field the constructor does not set still gets a
            // defined value: enabled true, empty name, edit date now.
            Init();

            m_guid = Guid.NewGuid();
        }
        //----------------------------------------------------
        // Device Constructor
        //----------------------------------------------------
        public Device(SystemConfiguration configuration)
        {
            Init();

            m_systemConfiguration = configuration;
        }
        //----------------------------------------------------
        // Device Constructor
        //----------------------------------------------------
        public Device(SystemConfiguration configuration, Device device)
        {
            // Copies only the Guid, name and enabled flag from the source, which must not be null.
            // ParentId and EditDate come from Init, so the copy has an empty parent and its edit
            // date is the time of copying.
            Init();

            m_guid = device.m_guid;
            m_name = device.Name;
            m_systemConfiguration = configuration;
            m_enabled = device.m_enabled;
        }
        //----------------------------------------------------
        // Init
        //----------------------------------------------------
        private void Init()
        {
            m_guid = Guid.Empty;
            m_parentId = Guid.Empty;
            m_enabled = true;
            m_name = "";
            m_editDate = DateTime.Now;
            m_systemConfiguration = null;
        }

        #region ISerializer Members
        //----------------------------------------------------
        // Load
        //----------------------------------------------------
        public virtual void Load(Serializer serializer)
        {
            // A missing guid key gives a fresh Guid on every load, so the same stored device gets
            // a different key each time it is read. A missing editDate becomes DateTime.MinValue,
            // not the current time that Init uses.
            m_guid = serializer.Read("guid", Guid.NewGuid());
            m_parentId = serializer.Read("parentId", Guid.Empty);
            m_name = (string)serializer.Read("name", "");
            m_enabled = serializer.Read("enabled", true);
            m_editDate = serializer.Read("editDate", DateTime.MinValue);
        }

        //----------------------------------------------------
        // Save
        //----------------------------------------------------
        public virtual void Save(Serializer serializer)
        {
            // GetType().ToString() gives the namespace-qualified name of the runtime type, so
            // renaming or moving a derived class changes the stored text.
            serializer.Write("_type", GetType().ToString());
            serializer.Write("guid", m_guid);
            serializer.Write("parentId", m_parentId);
            serializer.Write("name", m_name);
            serializer.Write("enabled", m_enabled);
            serializer.Write("editDate", m_editDate);
        }
        #endregion

        //----------------------------------------------------
        // BuildDependencies
        //----------------------------------------------------
        public virtual void BuildDependencies(SystemConfiguration systemConfiguration)
        {
            // Resets the owning configuration link, which Load leaves unchanged from construction.
            // Overrides can also resolve further references once the whole configuration exists.
            m_systemConfiguration = systemConfiguration;
        }

        //----------------------------------------------------
        // Validate
        //----------------------------------------------------
        public virtual void Validate(CallContext context)
        {
        }

        //----------------------------------------------------
        // Clone
        //----------------------------------------------------
        public virtual Object Clone()
        {
            return (null);
        }
    }
}
