/*
 * Tracks one page of data bytes and, for each printer, whether it was sent and printed; Init must
 * run first to size both arrays.
 */
using System;
using Tsg.Utilities;
using TIPSSystem.Configuration;
using TIPSSystem.Hardware;

namespace TIPSSystem.DynamicData
{
    public class DDQueueItem
    {
        public bool[] HasPrinted { get; private set; }

        public bool[] HasSent { get; private set; }

        public byte[] Data { get; set; }

        public uint PageNumber { get; set; }

        public void Init(int numPrinters, uint pageNumber)
        {
            HasPrinted = new bool[numPrinters];
            HasSent = new bool[numPrinters];
            // Talks to one dynamic-data device over a serial port: the constructor opens the port
            // and starts a background writer thread, SendMessage queues commands for that thread,
            // and Port_DataReceived frames incoming bytes and passes each frame to
            // OnReceivedMessage. The writer and receive paths share the acknowledgement events.
            // The writer blocks on them after sending a print or IToDirector command, and the
            // receive path sets them when the device answers. The message queue and semaphore move
            // in step, with one release per queued command. Acknowledgements this client owes the
            // device are written straight from the receive path, outside the queue.
            PageNumber = pageNumber;
        }

        public void MarkPrinted(int index)
        {
            HasPrinted[index] = true;
        }

        public void MarkSent(PrintController printController)
        {
            // Printer numbers are 1-based here, so printer 1 sets slot 0, while MarkPrinted takes
            // a 0-based index.
            HasSent[printController.Configuration.Number - 1] = true;
        }

        public bool IsPrintedByAll()
        {
            // True when no slot is false, which includes the zero-printer case.
            return Array.IndexOf(HasPrinted, false) == -1;
        }

    }
}
