/*
 * Holds the single process-wide dictionary of pen stall types, keyed by PenStallIDs, and seeds it
 * with built-in HP defaults when the type is first used. MergeWithFile then works with
 * PenStallTypes.xml in the given folder. If the file is absent, the current table is written out
 * to create it. If it exists, its delay and spacing values overwrite the matching built-in
 * entries. The file can only tune stalls that already exist; an unknown stall ID in it is treated
 * as a corrupt database. GetDefaultID chooses a stall type for a given jet engine hardware type.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Tsg.Utilities;
using TIPSSystem.Drivers;
using V4Communications;

namespace TIPSSystem.Configuration
{
	public class PenStallTypes : Dictionary<PenStallIDs, PenStallType>, ISerializer
	{
		/// <summary>
		/// The static initializer runs the private constructor, so the defaults exist before any
		/// caller reads Current.
		/// </summary>
		private static PenStallTypes instance = new PenStallTypes();
		/// <summary>
		/// Written as the "Version" element on Save; Load does not read it.
		/// </summary>
		private static readonly string Version = "2.1";

		public static PenStallTypes Current
		{
			get { return instance; }
		}

		private PenStallTypes()
		{
			this.GenerateDefaults();
		}

		/// <summary>
		/// Works on Current, which is the only instance because the constructor is private. Because
		/// Load only updates existing keys, merging can never add or remove stall types.
		/// </summary>
		public void MergeWithFile(string folder)
		{
			string file = Path.Combine(folder, "PenStallTypes.xml");
			if (!File.Exists(file))
			{
				// Creates the file from the in-memory defaults, so the next run takes the load
				// branch.
				Serializer serializer = new Serializer(file, "root", true);
				Current.Save(serializer);
				serializer.Save();
				return;
			}
			Serializer dbSerializer = new Serializer(file, "root", false);
			Current.Load(dbSerializer);
		}

		private void GenerateDefaults()
		{
			this[PenStallIDs.HP_OEM_Plastic] = new PenStallType(PenStallIDs.HP_OEM_Plastic, HardwareType.HP, "OEM Plastic") { LeadingEdgeDelay = 0.428f, PenSpacing = 1.008f };
			this[PenStallIDs.HP_Industrial] = new PenStallType(PenStallIDs.HP_Industrial, HardwareType.HP, "Industrial") { LeadingEdgeDelay = 0.71f, PenSpacing = 1.563f };
			this[PenStallIDs.HP_Low_Profile] = new PenStallType(PenStallIDs.HP_Low_Profile, HardwareType.HP, "Low Profile") { LeadingEdgeDelay = 0.705f, PenSpacing = 1.563f };
			this[PenStallIDs.HP_All_Metal] = new PenStallType(PenStallIDs.HP_All_Metal, HardwareType.HP, "All Metal") { LeadingEdgeDelay = 0.544f, PenSpacing = 1.0f };
			this[PenStallIDs.HP_Imager] = new PenStallType(PenStallIDs.HP_Imager, HardwareType.HP, "Imager (HP)") { LeadingEdgeDelay = 0.539f, PenSpacing = 0.93f };
			// Imager and Afterburner are marked not browsable, so their saved entries carry no
			// Browsable element.
			this[PenStallIDs.HP_Imager].Browsable = false;
			this[PenStallIDs.HP_Afterburner] = new PenStallType(PenStallIDs.HP_Afterburner, HardwareType.HP, "Afterburner (HP)") { LeadingEdgeDelay = 3.682f, PenSpacing = 1.325f };
			this[PenStallIDs.HP_Afterburner].Browsable = false;
		}

		#region ISerializer Members

		public void Save(Serializer serializer)
		{
			serializer.Write("Version", Version);
			// Entries are written in the dictionary's enumeration order.
			serializer.WriteCollection("PenStallTypes", "PenStall", this.Values.GetEnumerator());
		}

		public void Load(Serializer serializer)
		{
			// Each element is built by PenStallType.Load, so only its ID, delay and spacing are
			// filled.
			System.Collections.ArrayList items = serializer.ReadCollection("PenStallTypes", "PenStall", typeof(PenStallType));
			foreach (PenStallType item in items)
			{
				if (this.ContainsKey(item.ID))
				{
					this[item.ID].LeadingEdgeDelay = item.LeadingEdgeDelay;
					this[item.ID].PenSpacing = item.PenSpacing;
				}
				else
				{
					// Items processed before the bad one have already been applied, so the table
					// can be left partly updated when this throws.
					throw new InvalidProgramException("Printer Types database is invalid: pen stall collection does not contain pen stall " + item.ID);
				}
			}
		}

		#endregion

		/// <summary>
		/// Any hardware type other than Unknown maps to OEM Plastic. Unknown maps to
		/// PenStallIDs.Unknown, for which SetDefaultPenDistances does nothing.
		/// </summary>
		internal PenStallIDs GetDefaultID(JetEngineHardwareType jetEngineHardwareType)
		{
			if (jetEngineHardwareType == JetEngineHardwareType.Unknown)
			{
				return PenStallIDs.Unknown;
			}
			else
			{
				return PenStallIDs.HP_OEM_Plastic;
			}
		}
	}
}
