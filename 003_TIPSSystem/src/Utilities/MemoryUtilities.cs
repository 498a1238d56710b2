/*
 * Reads memory figures from the Windows CE core library through P/Invoke. ShowMemory formats every
 * MEMORYSTATUS value except dwLength as one labelled line each. GetAvailVirtualMemory returns only
 * the available virtual memory.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

namespace TIPSSystem.Utilities
{
    public class MemoryUtilities
    {
        /// <summary>
        /// Fields must keep this order and their 32-bit size to match the native MEMORYSTATUS
        /// layout. dwMemoryLoad is a percentage and the other values are byte counts.
        /// </summary>
        public struct MEMORYSTATUS
        {
            public uint dwLength;
            public uint dwMemoryLoad;
            public uint dwTotalPhys;
            public uint dwAvailPhys;
            public uint dwTotalPageFile;
            public uint dwAvailPageFile;
            public uint dwTotalVirtual;
            public uint dwAvailVirtual;
        };

        [DllImport("CoreDll.dll")]
        public static extern void GlobalMemoryStatus(ref MEMORYSTATUS lpBuffer);

        /// <summary>
        /// Fills the store page count, RAM page count and page size through its three ref
        /// arguments.
        /// </summary>
        [DllImport("CoreDll.dll")]
        public static extern int GetSystemMemoryDivision(ref UInt32 lpdwStorePages, ref UInt32 lpdwRamPages, ref UInt32 lpdwPageSize);

        public static string ShowMemory()
        {
            uint storePages = 0;	//The ROM store memory blocks
            uint ramPages = 0;	//RAM store memory blocks
            uint pagesize = 0;	//Size per memory block (by bytes)

            //Get the physical sizes of ROM and RAM
            GetSystemMemoryDivision(ref storePages, ref ramPages, ref pagesize);

            //Get the physical memory available now
            MEMORYSTATUS lpBuffer = new MEMORYSTATUS();
            lpBuffer = new MEMORYSTATUS();
            GlobalMemoryStatus(ref lpBuffer);

            // Each value ends with "\n", giving seven lines such as "Memory Load: 42".
            StringBuilder memory = new StringBuilder();
            memory.Append("Memory Load: " + lpBuffer.dwMemoryLoad.ToString() + "\n");
            memory.Append("Total Physical: " + lpBuffer.dwTotalPhys.ToString() + "\n");
            memory.Append("Avail Physical: " + lpBuffer.dwAvailPhys.ToString() + "\n");
            memory.Append("Total Page File: " + lpBuffer.dwTotalPageFile.ToString() + "\n");
            memory.Append("Avail Page File: " + lpBuffer.dwAvailPageFile.ToString() + "\n");
            memory.Append("Total Virtual: " + lpBuffer.dwTotalVirtual.ToString() + "\n");
            memory.Append("Avail Virtual: " + lpBuffer.dwAvailVirtual.ToString() + "\n");

            return memory.ToString();
        }
        public static long GetAvailVirtualMemory()
        {
            MEMORYSTATUS lpBuffer = new MEMORYSTATUS();
            lpBuffer = new MEMORYSTATUS();
            GlobalMemoryStatus(ref lpBuffer);
            // The uint is widened to long, so the result is never negative.
            return lpBuffer.dwAvailVirtual;
        }

    }
}
