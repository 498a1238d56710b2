/*
 * Tracks printing progress for one print controller and collects per-head ink usage for a bulk
 * empty. PrintedPage records the last page reported as printed and, when page-sync checking is on,
 * queues that page's encoder count; HasEncoderCount and GetLastPageEncoderCount then take those
 * counts back out in the order they arrived. InitializeToStartJob has to run before a job for any
 * counts to be queued, because Reset and Startup drop the queue. Enqueue, dequeue and dump lock
 * the queue object itself. Reset leaves the bulk-empty volumes alone; ResetBulkEmptyVolumes clears
 * them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Tsg.Messaging;
using Tsg.Utilities;

namespace TIPSSystem.Hardware
{
    public class PrintMonitor
    {
        PrintController m_printController;
        uint m_lastPagePrinted = 0;

        /// <summary>
        /// Null means page-sync checking is off, and then encoder counts are not recorded; only
        /// InitializeToStartJob creates it.
        /// </summary>
        Queue<uint> m_pageSyncEncoderCountQueue = null;

        /// <summary>
        /// Stored through the property and zeroed by Reset; nothing else in this class reads it.
        /// </summary>
        int m_pageSyncDelta;

        //Holds the last page that was print and updated by the printing thread.
        public uint LastPagePrinted
        {
            get { return m_lastPagePrinted; }
        }

        public int PageSyncDelta
        {
            get { return m_pageSyncDelta; }
            set { m_pageSyncDelta = value; }
        }

        /// <summary>
        /// Holds the volume per head for a bulk empy.
        /// </summary>
        public List<double> BulkEmptyStartVolume { get; private set; }

        public PrintMonitor(PrintController pc)
        {
            m_printController = pc;
            Reset();
        }

        public void Startup()
        {
            Reset();
        }

        public void Shutdown()
        {
            EventManager.UnSubscribeAll(this);
            EventManager.Unregister(this);
        }

        public void Reset()
        {
            m_lastPagePrinted = 0;

            m_pageSyncEncoderCountQueue = null;
            m_pageSyncDelta = 0;
        }

        public void InitializeToStartJob()
        {
            Reset();
            if (m_printController.Configuration.LineConfig.IsPageSyncCheckingEnabled())
            {
                m_pageSyncEncoderCountQueue = new Queue<uint>();
            }
        }

        /// <summary>
        /// True when pageNumber is at or below the last printed page: with last page 5, page 5
        /// gives true and page 6 gives false; page 0 always gives true.
        /// </summary>
        public bool HasPrintedPage(uint pageNumber)
        {
            if( m_lastPagePrinted < pageNumber )
                return false;
            return true;
        }

        /// <summary>
        /// Every report is logged, but a report with pagePrinted false changes no state.
        /// </summary>
        public void PrintedPage(bool pagePrinted, uint pageNumber, uint encoderCount)
        {
            Logger.AddLog(LogType.Log, m_printController.Configuration.ShortName, string.Format("pageNumber {0}: encoderCount: {1}", pageNumber, encoderCount));

            if( !pagePrinted )
                return;

            // remeber the last page printed
            m_lastPagePrinted = pageNumber;

            if (m_pageSyncEncoderCountQueue != null)
            {
                lock (m_pageSyncEncoderCountQueue)
                {
                    m_pageSyncEncoderCountQueue.Enqueue( encoderCount );
                }
            }
        }

        public bool HasEncoderCount()
        {
            return (m_pageSyncEncoderCountQueue != null && m_pageSyncEncoderCountQueue.Count > 0);
        }

        /// <summary>
        /// Returns the oldest queued count, widened to 64 bits, and removes it; an empty or absent
        /// queue gives 0, which a real count of 0 also gives, so HasEncoderCount is what tells them
        /// apart.
        /// </summary>
        public UInt64 GetLastPageEncoderCount()
        {
            UInt64 result = 0;

            if (m_pageSyncEncoderCountQueue != null && m_pageSyncEncoderCountQueue.Count > 0)
            {
                lock (m_pageSyncEncoderCountQueue)
                {
                    result = m_pageSyncEncoderCountQueue.Dequeue();
                }
            }

            return result;
        }

        /// <summary>
        /// Logs the queue size and last page, then every queued count one per line, built under the
        /// lock so the snapshot is consistent; nothing is dequeued.
        /// </summary>
        internal void DumpQ()
        {
            Logger.AddLog(LogType.Log, "PrintMonitor", "Dumping PageSyncEncoderCountQueue, pcIndex({0}), size({1}), lastPagePrinted({2})", m_printController.Configuration.Number - 1, m_pageSyncEncoderCountQueue.Count, m_lastPagePrinted);

            StringBuilder builder = new StringBuilder();
            lock (m_pageSyncEncoderCountQueue)
            {
                foreach (var item in m_pageSyncEncoderCountQueue)
                {
                    builder.Append(item + "\n");
                }
            }
            Logger.AddLog(LogType.Log, "PrintMonitor", builder.ToString());
        }

        /// <summary>
        /// Zeroes each head's total but keeps the list length, so the next AddInkUsed still finds
        /// one entry per head.
        /// </summary>
        public void ResetBulkEmptyVolumes()
        {
            if (BulkEmptyStartVolume != null)
            {
                for (int head = 0; head < BulkEmptyStartVolume.Count; head++)
                {
                    BulkEmptyStartVolume[head] = 0;
                }
            }
        }

        /// <summary>
        /// The first call copies the per-head amounts; later calls add element-wise, and the lists
        /// must have the same length. Example: [1.0, 2.0] plus [0.5, 0.5] gives [1.5, 2.5].
        /// </summary>
        internal void AddInkUsed(List<double> inkUsedInML)
        {
            if (BulkEmptyStartVolume == null)
            {
                BulkEmptyStartVolume = new List<double>();
                BulkEmptyStartVolume.AddRange(inkUsedInML);
            }
            else
            {
                Trace.Assert(BulkEmptyStartVolume.Count == inkUsedInML.Count);
                for (int i = 0; i < BulkEmptyStartVolume.Count; i++)
                {
                    BulkEmptyStartVolume[i] += inkUsedInML[i];
                }
            }
        }

        /// <summary>
        /// Returns the largest per-head total, taken from an array copy of the list; [1.5, 2.5]
        /// gives 2.5, and an empty list or all-negative totals give 0.
        /// </summary>
        public double MostInkUsed()
        {
            double result = 0;
            foreach (double ink in BulkEmptyStartVolume.ToArray())
            {
                if (ink > result)
                {
                    result = ink;
                }
            }

            return result;
        }
    }
}
