/*
 * Describes one pen stall type: its ID, display name, hardware family, a browsable flag, and the
 * physical leading-edge delay and pen spacing used to compute default pen alignment. Save writes
 * every field. Load restores only the ID, the delay and the spacing, which are the only values
 * PenStallTypes.Load copies onto its existing entries.
 */
using Tsg.Utilities;
using TIPSSystem.Drivers;

namespace TIPSSystem.Configuration
{
    public class PenStallType : ISerializer
    {
        public PenStallIDs ID { get; set; }
        public string Name { get; set; }
        public HardwareType Hardware { get; set; }
        public bool Browsable { get; set; }
        public float LeadingEdgeDelay { get; set; }
        public float PenSpacing { get; set; }

        public PenStallType()
        {
            // Browsable starts true in both constructors. A type becomes hidden only when code
            // clears it afterwards, as GenerateDefaults does.
            Browsable = true;
        }

        public PenStallType(PenStallIDs id, HardwareType hardware, string name)
        {
            ID = id;
            Hardware = hardware;
            Name = name;
            Browsable = true;
        }

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
			serializer.Write("ID", ID.ToString());
			serializer.Write("Name", Name);
			serializer.Write("Hardware", Hardware.ToString());
            // The Browsable element is written only when it is true, so hidden stall types leave
            // it out of the file.
            if (Browsable)
            {
				serializer.Write("Browsable", Browsable);
			}
			// "F03" writes three decimals. For example, 1.0 is saved as "1.000".
			serializer.Write("LeadingEdgeDelay", LeadingEdgeDelay.ToString("F03"));
			serializer.Write("PenSpacing", PenSpacing.ToString("F03"));
        }

        public void Load(Serializer serializer)
        {
			// Name, Hardware and Browsable are not read back here. A loaded item carries only what
			// the merge in PenStallTypes needs.
			ID = (PenStallIDs)serializer.Read("ID", PenStallIDs.Unknown, typeof(PenStallIDs));
			LeadingEdgeDelay = (float)serializer.Read("LeadingEdgeDelay", 0.0);
			PenSpacing = (float)serializer.Read("PenSpacing", 0.0);
        }

        #endregion
    }
}
