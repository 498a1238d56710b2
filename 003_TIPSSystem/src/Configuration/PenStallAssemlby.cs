/*
 * Pairs a pen stall type ID with a count of pens and writes or reads that pair through the
 * Serializer. Load accepts only stall IDs that PenStallTypes.Current already holds, so the stall
 * database must be built before any assembly is loaded.
 */
using System;

using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
	
    public class PenStallAssemlby : ISerializer
    {
		public PenStallIDs StallID { get; set; }
		public int NumberOfPens { get; set; }

		public PenStallAssemlby()
        {
        }

		public PenStallAssemlby(PenStallIDs stallID, int numberOfPens)
        {
            StallID = stallID;
            NumberOfPens = numberOfPens;
        }

		public PenStallAssemlby(PenStallType stall, int numberOfPens)
        {
			StallID = stall.ID;
            NumberOfPens = numberOfPens;
        }

        #region ISerializer Members

        public void Save(Serializer serializer)
        {
			serializer.Write("ID", StallID.ToString());
			serializer.Write("NumberOfPens", NumberOfPens);
        }

        public void Load(Serializer serializer)
        {
			// A missing "ID" element reads as PenStallIDs.Unknown. The generated defaults hold no
			// Unknown entry, so that case reaches the throw below.
			PenStallIDs stallID = (PenStallIDs)serializer.Read("ID", PenStallIDs.Unknown, typeof(PenStallIDs));
			if (PenStallTypes.Current.ContainsKey(stallID))
            {
                StallID = stallID;
                }
                else
                {
					throw new InvalidProgramException("Printer Types database is invalid: pen stall collection does not contain type" + stallID);
                }
			// A missing count reads as 0, which gives a stall with no pens.
			NumberOfPens = serializer.Read("NumberOfPens", 0);
        }

        #endregion
    }
}
