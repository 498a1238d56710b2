/*
 * Holds a pen group's range of pens, given as a first pen index and a count, plus its stall ID. It
 * persists these through the Serializer and, once every device is loaded, attaches itself to its
 * parent print controller. Load pairs each key with a default, so missing firstPen or numberOfPens
 * read as 0 and a missing stall type reads as Unknown. Save writes the same keys, with the stall
 * ID as its enum name.
 */
using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
	/// <summary>
	/// This class holds the configuration for a pen group
	/// </summary>
	public class PenGroupConfig : Device
	{
		private int		m_firstPen;
		private int		m_numberOfPens;
        public PenStallIDs PenStallID { get; set; }

		public int FirstPen
		{
			get { return m_firstPen; }
			set { m_firstPen = value; }
		}

		public int NumberOfPens
		{
			get { return m_numberOfPens; }
			set { m_numberOfPens = value; }
		}

		/// <summary>
		/// The constructor
		/// </summary>
		public PenGroupConfig()
		{
			m_firstPen			= 0;
			m_numberOfPens		= 0;
		}

        public override void Load(Serializer serializer)
        {
            base.Load(serializer);

            m_firstPen = (int)serializer.Read("firstPen", 0);
            m_numberOfPens = (int)serializer.Read("numberOfPens", 0);
            // The stored key is "PenStallType", not the property name, and Save must write the
            // same key for a round trip to keep the value.
            PenStallID = (PenStallIDs)serializer.Read("PenStallType", PenStallIDs.Unknown, typeof(PenStallIDs));
        }

        public override void Save(Serializer serializer)
        {
            base.Save(serializer);

            serializer.Write("firstPen", m_firstPen);
            serializer.Write("numberOfPens", m_numberOfPens);
            serializer.Write("PenStallType", PenStallID.ToString());
        }

		/// <summary>
		/// Build the dependencies of this object with respect to other Device objects
		/// </summary>
		/// <param name="systemConfiguration"></param>
        public override void BuildDependencies(SystemConfiguration systemConfiguration)
		{
			base.BuildDependencies(systemConfiguration);

			// The parent is found by ParentId among all devices, so it has to be in
			// systemConfiguration.Devices already.
			Device parentDevice = systemConfiguration.Devices.Find(ParentId);

			// If the parent is missing or is not a PrintControllerConfig, the group is not added
			// to any controller and no error is raised.
			if((parentDevice != null) && (parentDevice is PrintControllerConfig))
			{
				PrintControllerConfig printController = (PrintControllerConfig)parentDevice;

				printController.PenGroupConfigs.Add(this);
			}
		}
    }
}
