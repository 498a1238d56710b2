/*
 * Holds a device's I/O settings: a debounce choice for each of six inputs, two relay-enable flags
 * and an external I/O module choice. It reads and writes them through a Serializer under fixed
 * keys. The constructor creates the debounce list and calls Init to fill the defaults. Save and
 * Load then read and write that list by index 0 to 5, so it must already hold six entries before
 * either runs. Save writes each debounce value as an int under "input{i}DebounceSelect", and Load
 * reads the same keys back.
 */
using System.Collections.Generic;
using Tsg.Utilities;

namespace TIPSSystem.Configuration
{
    public class IOConfig : ISerializer
    {        
        /// <summary>
        /// Save and Load index this list directly from 0 to 5, so it must hold exactly six entries,
        /// one per input, in input order.
        /// </summary>
        List<InputDebounce> m_inputsDebounceSelect;//six elements
        bool m_output1RelayEnable;
        bool m_output2RelayEnable;
        ExternalIOModule m_externalIO;

        #region Properties
        public List<InputDebounce> InputsDebounceSelect
        {
            // Returns the live list, not a copy, so callers can change entries in place; there is
            // no setter to swap the list.
            get { return m_inputsDebounceSelect; }
        }
                
        public bool Output1RelayEnable
        {
            get { return m_output1RelayEnable; }
            set { m_output1RelayEnable = value; }
        }

        public bool Output2RelayEnable
        {
            get { return m_output2RelayEnable; }
            set { m_output2RelayEnable = value; }
        }
        public ExternalIOModule ExternalIO
        {
            get { return m_externalIO; }
            set { m_externalIO = value; }
        }
        #endregion

        public IOConfig()
        {
            m_inputsDebounceSelect = new List<InputDebounce>();
            Init();
        }

        public void Init()
        {
            // Clearing first keeps a repeated Init call at six entries instead of appending six
            // more.
            m_inputsDebounceSelect.Clear();
            
            for (int i = 0; i < 6 ; i++)
            {
                string inputDebounceKeyName = string.Format("input{0}DebounceSelect", i);
                
                // Input index 3 gets ms_65 and index 2 gets µs_16; indices 0, 1, 4 and 5 fall to
                // the default and get µs_1_5.
                switch (i)
                {
                    case 3:
                        m_inputsDebounceSelect.Add(InputDebounce.ms_65);
                        break;
                    case 2:
                        m_inputsDebounceSelect.Add(InputDebounce.µs_16);
                        break;
                    default:
                        m_inputsDebounceSelect.Add(InputDebounce.µs_1_5);
                        break;
                }
            }

            m_output1RelayEnable = false;
            m_output2RelayEnable = false;

            m_externalIO = ExternalIOModule.None;
        }

        public void Save(Serializer serializer)
        {
            for (int i = 0; i < 6; i++)
            {
                string inputKeyName = string.Format("input{0}DebounceSelect", i);
                // The enum is stored as its integer value, so renaming an InputDebounce member
                // keeps saved files readable, but renumbering it does not.
                serializer.Write(inputKeyName, (int)m_inputsDebounceSelect[i]);

            }
            serializer.Write("output1RelayEnable",m_output1RelayEnable);
            serializer.Write("output2RelayEnable", m_output2RelayEnable);

            serializer.Write("externalIO", (int)m_externalIO);
        }


        public void Load(Serializer serializer)
        {
            for (int i = 0; i < 6; i++)
            {
                string inputKeyName = string.Format("input{0}DebounceSelect", i);
                // The current entry is passed as the fallback, so a key missing from the file
                // leaves the Init default for that input.
                m_inputsDebounceSelect[i] = (InputDebounce)serializer.Read(inputKeyName, (int)m_inputsDebounceSelect[i]);
                
            }

            // Unlike the debounce values, the relay flags fall back to false rather than to their
            // current values.
            m_output1RelayEnable = serializer.Read("output1RelayEnable", false);
            m_output2RelayEnable = serializer.Read("output2RelayEnable", false);

            m_externalIO = (ExternalIOModule)serializer.Read("externalIO", 0);

        }
    }
}
