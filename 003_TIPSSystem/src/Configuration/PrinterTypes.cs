/*
 * Keeps one shared table of printer types, keyed by the integer value of a JetHW hardware id. The
 * private constructor fills it with built-in entries through GenerateDefaults. Load then copies
 * only the stall lists from the file onto those existing entries, and it rejects any id that was
 * not seeded. Validate checks that every stall in every entry belongs to the same hardware family
 * as its printer, using PenStallTypes.Current. That lookup is also used while the defaults are
 * built, so PenStallTypes must be usable when this type is first touched.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Collections;
using Tsg.Utilities;

#endregion

namespace TIPSSystem.Configuration
{
    public class PrinterTypes : ISerializer
    {
        /// <summary>
        /// Keyed by (int)JetHW. Assigning to an existing key replaces the whole PrinterType object.
        /// </summary>
        public Dictionary<int, PrinterType> _dict = new Dictionary<int, PrinterType>();

        public static readonly string Version = "1.2";
        /// <summary>
        /// Created eagerly at type initialization, so GenerateDefaults runs on first use of
        /// PrinterTypes, before any Load.
        /// </summary>
        private static PrinterTypes instance = new PrinterTypes();

        public static PrinterTypes Current
        {
            get { return instance; }
        }

        private PrinterTypes()
        {
            GenerateDefaults();
        }

        /// <summary>
        /// Public, so it can be called again. Each call replaces every seeded entry with a fresh
        /// object, and any stall info copied in by Load is lost. The Print Controller, Satellite
        /// Controller and OEM entries get no stalls and are not set ReadOnly here.
        /// </summary>
        public void GenerateDefaults()
        {
            PrinterType type;

            type = new PrinterType((int)JetHW.AC_Imager, "AC Imager", HardwareType.HP);
            type.AddStall(PenStallIDs.HP_Imager, 3);
            type.AddStall(PenStallIDs.HP_Afterburner, 1);
            type.ReadOnly = true;
            _dict[type.ID] = type;

            type = new PrinterType((int)JetHW.MC_Imager, "MC Imager", HardwareType.HP);
            type.AddStall(PenStallIDs.HP_Imager, 3);
            type.AddStall(PenStallIDs.HP_Afterburner, 1);
            type.ReadOnly = true;
            _dict[type.ID] = type;

            _dict[(int)JetHW.PrintController] = new PrinterType((int)JetHW.PrintController, "Print Controller", HardwareType.HP);

            _dict[(int)JetHW.SatelliteController] = new PrinterType((int)JetHW.SatelliteController, "Satellite Controller", HardwareType.HP);

            _dict[(int)JetHW.OEM] = new PrinterType((int)JetHW.OEM, "OEM", HardwareType.HP);

            // Unlike the imagers, these entries pass a stall type from PenStallTypes.Current and a
            // number straight to the constructor instead of calling AddStall. The indexer on
            // PenStallTypes.Current must know each of these ids.
            _dict[(int)JetHW.HP_LowProfile] = new PrinterType((int)JetHW.HP_LowProfile, "HP Low Profile", HardwareType.HP, PenStallTypes.Current[PenStallIDs.HP_Low_Profile], 4);
            _dict[(int)JetHW.HP_LowProfile].ReadOnly = true;

            _dict[(int)JetHW.HP_Core2] = new PrinterType((int)JetHW.HP_Core2, "HP Core - 2\"", HardwareType.HP, PenStallTypes.Current[PenStallIDs.HP_OEM_Plastic], 4);
            _dict[(int)JetHW.HP_Core2].ReadOnly = true;

            _dict[(int)JetHW.HP_Core1] = new PrinterType((int)JetHW.HP_Core1, "HP Core - 1\"", HardwareType.HP, PenStallTypes.Current[PenStallIDs.HP_OEM_Plastic], 2);
            _dict[(int)JetHW.HP_Core1].ReadOnly = true;
        }


        #region Public

        /// <summary>
        /// Throws KeyNotFoundException for an id that was never seeded; check with Contains first.
        /// </summary>
        public PrinterType this[JetHW jetHardwareType]
        {
            get
            {
                return _dict[(int)jetHardwareType];
            }
        }

        public bool Contains(JetHW jetHardwareType)
        {
            PrinterType result = null;
            // The out value is discarded; only the presence of the key matters.
            return _dict.TryGetValue((int)jetHardwareType, out result);
        }


        //----------------------------------------------------------------------
        //
        //    Load & Save
        //
        //----------------------------------------------------------------------
        public void Save(Serializer serializer)
        {
            // The version is written, but Load never reads it back.
            serializer.Write("Version", Version);
            serializer.WriteCollection("PrinterTypes", "PrinterType", _dict.Values.GetEnumerator());
        }

        public void Load(Serializer serializer)
        {
            // The file's entries are built as separate PrinterType objects. Only their StallInfo
            // is kept, so name, hardware and ReadOnly in the file have no effect.
            ArrayList printerTypes = serializer.ReadCollection("PrinterTypes", "PrinterType", typeof(PrinterType));
            foreach (PrinterType pt in printerTypes)
            {
                // Throws on the first unknown id. Entries updated earlier in the loop keep their
                // loaded stall info, so a failed load leaves the table partly changed.
                if (!_dict.ContainsKey(pt.ID))
                {
                    //it is already created in PrinterTypes constructor
                    throw new InvalidProgramException("Printer Types database is invalid: collection does not contain printer type " + pt.ID);
                }

                _dict[pt.ID].StallInfo = pt.StallInfo;
            }
        }

        /// <summary>
        /// Stops with ApplicationException at the first stall whose registered hardware differs
        /// from its printer's Hardware.
        /// </summary>
        public void Validate()
        {
            foreach (PrinterType pt in _dict.Values)
            {
                foreach (PenStallAssemlby psa in pt.StallInfo)
                {
                    if (PenStallTypes.Current[psa.StallID].Hardware != pt.Hardware)
                        throw new ApplicationException("PrinterTypes configuration file is invalid. Please review it");
                }
            }
        }

        #endregion Public
    }
}
