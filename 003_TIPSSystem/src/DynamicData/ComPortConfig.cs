/*
 * Holds the serial settings for one port and saves or loads them by key through Serializer. Parity
 * and StopBits are written as enum names and read back with the typed Read overload.
 */
using System;
using System.IO.Ports;
using Tsg.Utilities;

namespace TIPSSystem.DynamicData
{
    [Serializable]
    public class ComPortConfig : ISerializer
    {
        #region Public properties

        public string PortName { get; set; }

        public int BaudRate { get; set; }

        public Parity Parity { get; set; }

        public int DataBits { get; set; }

        public StopBits StopBits { get; set; }

        #endregion

        #region ISerializer implementation

        public void Save(Serializer serializer)
        {
            serializer.Write("PortName", PortName);
            serializer.Write("BaudRate", BaudRate);
            serializer.Write("Parity", Parity.ToString());
            serializer.Write("DataBits", DataBits);
            serializer.Write("StopBits", StopBits.ToString());
        }

        /// <summary>
        /// Missing keys fall back to an empty port name, 128000 baud, no parity, 8 data bits and
        /// one stop bit; ComPortManager creates no client for an empty port name.
        /// </summary>
        public void Load(Serializer serializer)
        {
            PortName = serializer.Read("PortName", String.Empty);
            BaudRate = serializer.Read("BaudRate", 128000);
            Parity = (Parity)serializer.Read("Parity", Parity.None, typeof(Parity));
            DataBits = serializer.Read("DataBits", 8);
            StopBits = (StopBits)serializer.Read("StopBits", StopBits.One, typeof(StopBits));

        }

        #endregion
    }
}
