/*
 * Keeps the event settings of one device's inputs and outputs in two dictionaries keyed by input
 * or output number. It saves them as two collections inside an "ioEventsConfig" section.
 * Construction builds defaults: input events for inputs 3, 5 and 6, and output events for outputs
 * 1 and 2. Load merges rather than replaces. Each entry read from the file overwrites the entry
 * with the same number or is added, so defaults absent from the file survive. When the section is
 * missing, Load leaves the defaults as they are.
 */
using System.Collections;
using System.Collections.Generic;
using Tsg.Core.Xml;
using Tsg.Utilities;
using System;
using TIPSSystem.Properties;

namespace TIPSSystem.Configuration
{
    public class IOEventsConfig : ISerializer
    {
        /// <summary>
        /// The key must equal the stored InputEventConfig.InputNumber; Load uses that number to
        /// match file entries against existing ones.
        /// </summary>
        Dictionary<int, InputEventConfig> m_inputEvents; //key = inputNumber
        Dictionary<int, OutputEventConfig> m_outputEvents; //key = OutputNumber

        /// <summary>
        /// Returns the live dictionary, so changes made through it are what Save writes.
        /// </summary>
        public Dictionary<int, InputEventConfig> InputEventConfigs
        {
            get { return m_inputEvents; }
        }

        public Dictionary<int, OutputEventConfig> OutputEventConfigs
        {
            get { return m_outputEvents; }
        }
        
        public IOEventsConfig()
        {
            Init();
        }

        private void Init()
        {
            // New dictionaries are created here, and the two setup methods below then fill them
            // with the defaults.
            m_inputEvents = new Dictionary<int, InputEventConfig>();
            m_outputEvents = new Dictionary<int, OutputEventConfig>();
            SetupDefaultInputEvents();
            SetupDefaultOutputEvents();
        }

        public void Save(Serializer serializer)
        {
            serializer.BeginSection("ioEventsConfig");
            // Only the values are written; each element carries its own number, so Load can
            // rebuild the keys without relying on write order.
            serializer.WriteCollection("inputEventsConfig", "inputEventConfig", m_inputEvents.Values.GetEnumerator());
            serializer.WriteCollection("outputEventsConfig", "outputEventConfig", m_outputEvents.Values.GetEnumerator());
            serializer.EndSection();
        }
        
        public void Load(Serializer serializer)
        {
            // With no saved section, the defaults from construction remain in place.
            if (serializer.IsSectionExists("ioEventsConfig")) {
                serializer.BeginSection("ioEventsConfig");
                // ReadCollection returns an untyped ArrayList, and the foreach casts each element
                // to InputEventConfig.
                ArrayList inputEvents = serializer.ReadCollection("inputEventsConfig", "inputEventConfig", typeof(InputEventConfig));
                foreach(InputEventConfig inputEvent in inputEvents)
                {
                    // If the file holds two entries with the same number, the later one wins,
                    // because each simply replaces the slot.
                    if(m_inputEvents.ContainsKey(inputEvent.InputNumber))
                    {
                        m_inputEvents[inputEvent.InputNumber] = inputEvent;
                    }
                    else
                    {
                        m_inputEvents.Add(inputEvent.InputNumber, inputEvent);
                    }
                }
                ArrayList outputEvents = serializer.ReadCollection("outputEventsConfig", "outputEventConfig", typeof(OutputEventConfig));
                foreach (OutputEventConfig outputEvent in outputEvents)
                {
                    if (m_outputEvents.ContainsKey(outputEvent.OutputNumber))
                    {
                        m_outputEvents[outputEvent.OutputNumber] = outputEvent;
                    }
                    else
                    {
                        m_outputEvents.Add(outputEvent.OutputNumber, outputEvent);
                    }
                }
                // EndSection sits inside the if so it pairs only with the BeginSection above.
                serializer.EndSection();
            }   
        }               

        private void SetupDefaultInputEvents()
        {
            m_inputEvents.Clear();

            //we will setup inner inputs and two external inputs only

            //input 3 = Sensor Input
            int inputNumber = 3;
            // The sensor input keeps a fixed name.
            m_inputEvents.Add(inputNumber, new InputEventConfig(inputNumber, "Sensor Input"));


            //input 5 = External Input 1
            inputNumber = 5;
            // The name uses number minus one, so input 5 becomes "Input 4" and input 6 becomes
            // "Input 5". This matches what InputEventConfig.GetInputName generates for these
            // inputs.
            string name = String.Format("Input {0}", inputNumber - 1);
            m_inputEvents.Add(inputNumber, new InputEventConfig(inputNumber, name));

            
            //input 6 = External Input 2
            inputNumber = 6;
            name = String.Format("Input {0}", inputNumber - 1);
            m_inputEvents.Add(inputNumber, new InputEventConfig(inputNumber, name));
        }

        private void SetupDefaultOutputEvents()
        {
            m_outputEvents.Clear();

            //we will setup two external outputs only

            //output 1 = External Output 1
            int outputNumber = 1;
            // Output names use the number directly, giving "Output 1" and "Output 2".
            string name = String.Format("Output {0}", outputNumber);
            m_outputEvents.Add(outputNumber, new OutputEventConfig(outputNumber, name));

            //output 2 = External Output 2
            outputNumber += 1;
            name = String.Format("Output {0}", outputNumber);
            m_outputEvents.Add(outputNumber, new OutputEventConfig(outputNumber, name));
        }
    }
}
