/*
 * Describes a printer model: an ID, name and hardware family plus an ordered list of pen stall
 * assemblies. PrintControllerConfig.SetupDefaultPenGroups turns that list into pen groups on
 * consecutive pen ranges. Save writes every field. Load reads back only the ID and the stall list,
 * and replaces the stall list instead of appending to it.
 */
using System.Collections.Generic;

using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
    public class PrinterType : ISerializer
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public HardwareType Hardware { get; set; }
        public bool ReadOnly { get; set; }
        public List<PenStallAssemlby> StallInfo { get; set; }

        public PrinterType()
        {
            // The default constructor leaves ID at -1 and Hardware at Unknown until a caller or
            // Load sets them. Load uses 0 when "ID" is missing.
            ID = -1;
            Hardware = HardwareType.Unknown;
            StallInfo = new List<PenStallAssemlby>();
        }

        public PrinterType(int id, string name, HardwareType hardware, PenStallType stall, int numberOfPens)
        {
            ID = id;
            Name = name;
            Hardware = hardware;
            StallInfo = new List<PenStallAssemlby>();
            StallInfo.Add(new PenStallAssemlby(stall, numberOfPens));
        }

        public PrinterType(int id, string name, HardwareType hardware)
        {
            ID = id;
            Name = name;
            Hardware = hardware;
            StallInfo = new List<PenStallAssemlby>();
        }

		/// <summary>
		/// The order of calls sets pen numbering, because each stall's first pen follows the stalls
		/// added before it.
		/// </summary>
		public void AddStall(PenStallIDs stallID, int numberOfPens)
        {
            StallInfo.Add(new PenStallAssemlby(stallID, numberOfPens));
        }

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
            serializer.Write("ID", ID);
            serializer.Write("Name", Name);
            serializer.Write("Hardware", Hardware.ToString());
            // ReadOnly is written only when it is true, and Load does not read it back.
            if (ReadOnly)
            {
                serializer.Write("ReadOnly", ReadOnly);
            }
            serializer.WriteCollection("Stalls", "Stall", StallInfo.GetEnumerator());
        }

        public void Load(Serializer serializer)
        {
            ID = serializer.Read("ID", 0);
            // Clearing first makes a repeated Load replace the stall list rather than extend it.
            StallInfo.Clear();
            // Each stall is read through PenStallAssemlby.Load, which throws if its stall ID is
            // not in PenStallTypes.Current.
            System.Collections.ArrayList items = serializer.ReadCollection("Stalls", "Stall", typeof(PenStallAssemlby));
            foreach (PenStallAssemlby item in items)
            {
                StallInfo.Add(item);
            }
        }

        #endregion
    }
}
