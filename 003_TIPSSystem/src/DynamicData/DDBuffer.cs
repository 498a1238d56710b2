/*
 * Keeps an ordered queue of dynamic-data pages that every printer on one line must receive and
 * then print, plus a per-printer count of free print buffers. Activate sizes the per-printer
 * state, Add numbers each page from a running counter, SendNextPage pushes the oldest page a
 * printer has not yet received and takes one of its buffers, and MarkPrintedAndPurge drops a page
 * once every printer has printed it. Every change raises a DebugUpdateEvent on the line's Guid
 * while the buffer is activated. The list itself is the lock object, and C# locks are re-entrant,
 * so locked methods can call each other.
 */
using System;
using System.Collections.Generic;
using TIPSSystem.Hardware;
using Tsg.Messaging;
using System.Diagnostics;
using Tsg.Utilities;

namespace TIPSSystem.DynamicData
{
    public class DDBuffer : List<DDQueueItem>
    {
        /// <summary>
        /// Starts at 1 after Reset and goes up by one for each page added, so page numbers stay
        /// unique until the next Reset.
        /// </summary>
        public uint NextPageNumber { get; private set; }
        /// <summary>
        /// Indexed by printer number minus one; each entry starts at 1, goes down when a page is
        /// sent and up when the printer frees a buffer.
        /// </summary>
        public Int32[] NumBuffersRemaining { get; private set; }
        public bool IsActivated { get; private set; }
        public Int32 TotalPrinters { get; private set; }
        LineController _line;
        public DDBuffer(LineController lineController)
        {
            _line = lineController;
            // Deactivate sets TotalPrinters to 0, so the Reset that follows builds an empty count
            // array and fires no event, because the buffer is not activated yet.
            Deactivate();
            Reset();
        }
        internal void Activate(int totalPrinters)
        {
            // Queued items and NextPageNumber are kept; only the per-printer counts are rebuilt,
            // one entry per printer, each set to 1.
            TotalPrinters = totalPrinters;
            NumBuffersRemaining = new int[totalPrinters];
            for (int i = 0; i < NumBuffersRemaining.Length; i++)
                NumBuffersRemaining[i] = 1;
            IsActivated = true;
            FireChangedEvent(null);
        }
        internal void Deactivate()
        {
            // Queued pages and the count array are left in place; the next Reset would shrink the
            // array to zero entries.
            TotalPrinters = 0;
            IsActivated = false;
        }

        public void Reset()
        {
            lock (this)
            {
                // Numbering restarts, so page numbers from before the Reset can match new pages in
                // MarkPrintedAndPurge.
                NextPageNumber = 1;
                NumBuffersRemaining = new int[TotalPrinters];
                for (int i = 0; i < NumBuffersRemaining.Length; i++)
                    NumBuffersRemaining[i] = 1;
                Clear();
                FireChangedEvent(null);
            }
        }

        /// <summary>
        /// Has the same signature as List.Add, so it hides the base method: a call through a
        /// List&lt;DDQueueItem&gt; reference skips numbering and the event.
        /// </summary>
        public void Add(DDQueueItem item)
        {
            Trace.Assert(IsActivated);
            // Post-increment gives this item the current number and readies the next one; for
            // example, with NextPageNumber at 4 the item becomes page 4 and the counter moves to
            // 5.
            item.Init(TotalPrinters, NextPageNumber++);
            base.Add(item);
            FireChangedEvent(null);
        }
        public bool HasAvailablePage(PrintController printControler)
        {
            lock (this)
            {
                // Printer numbers are 1-based, so printer 1 uses slot 0 of each item's HasSent
                // array.
                int printControllerIndex = printControler.Configuration.Number - 1;
                bool result = Exists(item => item.HasSent[printControllerIndex] == false);
                return result;
            }
        }
        public bool HasAvailablePage()
        {
            lock (this)
            {
                // True when any page still has any printer that has not received it.
                bool result = Exists(item => Array.IndexOf<bool>(item.HasSent, false) != -1);
                return result;
            }
        }
        public int GetNumOfAvailablePages(PrintController printController)
        {
            lock (this)
            {
                int printControllerIndex = printController.Configuration.Number - 1;
                int result = FindAll(item => item.HasSent[printControllerIndex] == false).Count;
                return result;
            }
        }
        private Int32 GetNextPageToSend(PrintController printControler, ref byte[] data, ref uint pageNumber)
        {
            lock (this)
            {
                int printControllerIndex = printControler.Configuration.Number - 1;
                // Items are appended in page order and removed only when fully printed, so the
                // first unsent match is the oldest page this printer still needs.
                int i = FindIndex(item => item.HasSent[printControllerIndex] == false);
                // On -1 the ref arguments are left as the caller set them.
                if (i != -1)
                {
                    data = this[i].Data;
                    pageNumber = this[i].PageNumber;
                }
                return i;
            }
        }
        public void SendNextPage(PrintController printController)
        {
            lock (this)
            {
                byte[] data = null;
                UInt32 pageNumber = 0;
                // The nested locks in GetNextPageToSend and DecrementNumBuffersAvailable take the
                // same monitor again, so the find, send, decrement and mark happen as one step for
                // other threads.
                int itemIndex = GetNextPageToSend(printController, ref data, ref pageNumber);
                int printControllerIndex = printController.Configuration.Number - 1;
                if (itemIndex != -1)
                {
                    Logger.AddLog(LogType.Debug, printController.Configuration.ShortName, "Sending PRINT_RECORD for page({0}), buf({1})", pageNumber, 0);
                    // Buffer index 0 is always sent here, matching the buf(0) in the log line.
                    printController.SendPrintRecord(0, pageNumber, data);
                    DecrementNumBuffersAvailable(printControllerIndex);
                    this[itemIndex].MarkSent(printController);
                    FireChangedEvent(printController);
                }
            }
        }
        /// <summary>
        /// Returns true only when this call removed the page; an unknown page number, or a page
        /// some printer has not yet printed, gives false.
        /// </summary>
        public bool MarkPrintedAndPurge(int printControllerIndex, UInt32 pageNumber)
        {
            lock (this)
            {
                int i = FindIndex(item => item.PageNumber == pageNumber);
                if (i != -1)
                {
                    this[i].MarkPrinted(printControllerIndex);
                    if (this[i].IsPrintedByAll())
                    {
                        RemoveAt(i);
                        FireChangedEvent(_line.PrintControllers[printControllerIndex]);
                        return true;
                    }
                }
                return false;
            }
        }
        internal void IncrementNumBuffersAvailable(int printControllerIndex)
        {
            lock (this)
            {
                NumBuffersRemaining[printControllerIndex]++;
            }
            // The event fires after the lock is released.
            FireChangedEvent(_line.PrintControllers[printControllerIndex]);
        }
        internal void DecrementNumBuffersAvailable(int printControllerIndex)
        {
            lock (this)
            {
                NumBuffersRemaining[printControllerIndex]--;
            }
            FireChangedEvent(_line.PrintControllers[printControllerIndex]);
        }

        public Int32 GetNumBuffersAvailable(PrintController printController)
        {
            int printControllerIndex = printController.Configuration.Number - 1;
            // Before Activate the array has zero entries, so every printer reads 0 free buffers.
            if (NumBuffersRemaining == null || printControllerIndex >= NumBuffersRemaining.Length)
                return 0;
            return NumBuffersRemaining[printControllerIndex];
        }

        /// <summary>
        /// A null printer means the change is not tied to one printer, as on Activate, Reset and
        /// Add.
        /// </summary>
        public void FireChangedEvent(PrintController printController)
        {
            if (IsActivated == true)
                EventManager.FireEvent(_line.Configuration.Guid, new DebugUpdateEvent { Printer = printController });
        }

    }
    /// <summary>
    /// Event payload naming the printer whose buffer state changed, or null when the whole buffer
    /// changed.
    /// </summary>
    public class DebugUpdateEvent
    {
        public PrintController Printer { get; set; }
    }
}
