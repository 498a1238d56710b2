/*
 * Keeps one raw pen ID per pen letter and decodes its bit fields to say whether the cartridge is
 * empty, inkjet or bulk, and which ink type it holds. Add overwrites an existing entry, so each
 * letter keeps only its latest ID. A letter that was never added reads as 0. That is not the empty
 * marker and has neither flag bit, so it counts as a non-empty, non-inkjet cartridge.
 */
using System.Collections.Generic;

namespace TIPSSystem.Configuration
{
    public class PenIds
    {
        private Dictionary<PenLetter, uint> m_penIds;

        public PenIds()
        {
            m_penIds = new Dictionary<PenLetter, uint>(4);
        }

        /// <summary>
        /// Clears the entire pen ID data structure
        /// </summary>
        public void Clear()
        {
            m_penIds.Clear();
        }

        /// <summary>
        /// Add a Pen Id to the data structure
        /// </summary>
        /// <param name="penLetter"></param>
        /// <param name="penId"></param>
        public void Add(PenLetter penLetter, uint penId)
        {
            if (m_penIds.ContainsKey(penLetter))
            {
                m_penIds[penLetter] = penId;
                return;
            }
            m_penIds.Add(penLetter, penId);

        }


        /// <summary>
        /// Gets the Pen ID for a specific Pen Letter
        /// </summary>
        /// <param name="penLetter"></param>
        /// <returns></returns>
        private uint GetPenId(PenLetter penLetter)
        {
            // A letter with no stored ID yields 0, so GetCartridgeName gives "Unknown ink
            // cartridge" and GetCartridgeTypeId gives DefaultNonManaged.
            uint penId = 0;

            if (m_penIds.ContainsKey(penLetter))
                penId = m_penIds[penLetter];

            return penId;
        }

        public bool IsIncjetCartridge(PenLetter penLetter)
        {
            bool retVal = false;

            uint penId = GetPenId(penLetter);

            // 0x3FFFFF means no pen is present.

            if (penId != 0x3FFFFF)
            {
                // 0x3FFFFF is checked first because it also has bit 21 (0x200000) set and would
                // otherwise count as an inkjet cartridge.
                if ((penId & 0x200000u) == 0x200000u)
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        public bool IsBulkInkCartridge(PenLetter penLetter)
        {
            bool retVal = false;

            uint penId = GetPenId(penLetter);

            // 0x3FFFFF means no pen is present.

            if (penId != 0x3FFFFF)
            {
                // Same test on bit 20 (0x100000), which the empty marker also has set.
                if ((penId & 0x100000u) == 0x100000u)
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        public string GetCartridgeName(PenLetter penLetter)
        {
            string name = "";
            string prefix = "";

            if (IsEmpty(penLetter))
            {
                name = "Empty";
            }
            else if(IsIncjetCartridge(penLetter))
            {
                uint penId = GetPenId(penLetter);

                // The ink type is the 11 bits 11–21 of the ID. For example, 0x3A0800 >> 11 gives
                // 0x741.
                int inkTypeId = (int)(penId >> 11) & 0x7FF;

                if(IsBulkInkCartridge(penLetter))
                {
                    prefix = "Bulk - ";
                    // 0x5FF clears field bit 9, which is the bulk flag (ID bit 20). So bulk 0x741
                    // becomes 0x541, the same type as the non-bulk cartridge.
                    inkTypeId &= 0x5FF;
                }
                name = InkTypes.Current.GetCartridgeName(inkTypeId);

                // An ink type the InkTypes table returns no name for falls back to a fixed label;
                // the bulk prefix is still added.
                if (name.Length == 0)
                {
                    name = "Unknown jet.fuel cartridge";
                }

                name = prefix + name;
            }
            else
            {
                name = "Unknown ink cartridge";
            }

            return name;
        }

        public int GetCartridgeTypeId(PenLetter penLetter)
        {
            int inkTypeId = 0;

            if(IsIncjetCartridge(penLetter))
            {
                uint penId = GetPenId(penLetter);

                inkTypeId = (int)(penId >> 11) & 0x7FF;

                if (IsBulkInkCartridge(penLetter))
                {
                    inkTypeId &= 0x5FF;
                }
            }
            else
            {
                // Covers empty pens and unregistered letters too, since neither passes
                // IsIncjetCartridge.
                inkTypeId = (int)PresetInk.DefaultNonManaged;
            }

            return inkTypeId;
        }

        public bool IsEmpty(PenLetter penLetter)
        {
            uint penId = GetPenId(penLetter);
            return (penId == 0x3FFFFF);
        }
    }
}
