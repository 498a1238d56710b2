/*
 * Reads network adapter information from GetAdaptersInfo in iphlpapi.dll into managed copies of
 * its native structures. GetMyAdaptersInfo fetches the whole adapter list into one unmanaged
 * buffer and returns the first adapter together with that buffer. The public methods read through
 * the buffer, following native pointers into it, and then free it. IsAnyAdapterConnected checks
 * the first adapter's current address, while EnumerateIPAddresses walks the adapter chain.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;


namespace TIPSSystem.Utilities
{
    public class NetworkUtilities
    {
        /// <summary>
        /// Holds a dotted IPv4 address as text in 16 ANSI characters, enough for 15 digits and dots
        /// plus the terminator.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct IP_ADDRESS_STRING
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public string Address;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct IP_ADDR_STRING
        {
            public IntPtr Next;
            public IP_ADDRESS_STRING IpAddress;
            public IP_ADDRESS_STRING IpMask;
            public Int32 Context;
        }

        /// <summary>
        /// Field order, sizes and ANSI strings must match the native IP_ADAPTER_INFO so that
        /// PtrToStructure reads each field at the right offset. The +4 on the name and description
        /// lengths matches the native array sizes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct IP_ADAPTER_INFO
        {
            public IntPtr Next;
            public Int32 ComboIndex;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_NAME_LENGTH + 4)]
            public string AdapterName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_DESCRIPTION_LENGTH + 4)]
            public string AdapterDescription;
            public UInt32 AddressLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
            public Byte[] Address;
            public Int32 Index;
            public UInt32 Type;
            public UInt32 DhcpEnabled;
            public IntPtr CurrentIpAddress;
            public IP_ADDR_STRING IpAddressList;
            public IP_ADDR_STRING GatewayList;
            public IP_ADDR_STRING DhcpServer;
            public bool HaveWins;
            public IP_ADDR_STRING PrimaryWinsServer;
            public IP_ADDR_STRING SecondaryWinsServer;
            public Int32 LeaseObtained;
            public Int32 LeaseExpires;
        }

        const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
        const int ERROR_BUFFER_OVERFLOW = 111;
        const int MAX_ADAPTER_NAME_LENGTH = 256;
        const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
        const int MIB_IF_TYPE_OTHER = 1;
        const int MIB_IF_TYPE_ETHERNET = 6;
        const int MIB_IF_TYPE_TOKENRING = 9;
        const int MIB_IF_TYPE_FDDI = 15;
        const int MIB_IF_TYPE_PPP = 23;
        const int MIB_IF_TYPE_LOOPBACK = 24;
        const int MIB_IF_TYPE_SLIP = 28;


        [DllImport("iphlpapi.dll", CharSet = CharSet.Auto)]
        static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref Int32 OutBufferLen);

        private static bool GetMyAdaptersInfo(out IP_ADAPTER_INFO info, out IntPtr IpAdapterInfo)
        {
            int BufferSize = 0;
            IpAdapterInfo = IntPtr.Zero;
            int Ret = 0;

            try
            {
                // The first call passes no buffer, so the API reports the required size in
                // BufferSize, and the second call fills a buffer of that size. A nonzero result
                // from the second call means failure.
                Ret = GetAdaptersInfo(IpAdapterInfo, ref BufferSize);
                IpAdapterInfo = Marshal.AllocHGlobal(BufferSize);
                Ret = GetAdaptersInfo(IpAdapterInfo, ref BufferSize);

                if (Ret != 0)
                {
                    info = new IP_ADAPTER_INFO();
                    return false;
                }

                info = (IP_ADAPTER_INFO)Marshal.PtrToStructure(IpAdapterInfo, typeof(IP_ADAPTER_INFO));
            }
            finally
            {
                // On success the caller frees the buffer once it has walked the adapter list,
                // whose Next and CurrentIpAddress pointers point into it.
                if (Ret != 0)
                {
                    Marshal.FreeHGlobal(IpAdapterInfo);
                    IpAdapterInfo = IntPtr.Zero;
                }
            }
            return true;
        }

        public static bool IsAnyAdapterConnected()
        {
            IP_ADAPTER_INFO AdapterInfo;
            IntPtr buffer;
            bool ok = false;
            bool isAnyConnected = false;

            ok = GetMyAdaptersInfo(out AdapterInfo, out buffer);
            // Only the first adapter's CurrentIpAddress entry is examined; it counts as connected
            // when that entry holds a non-empty address string.
            if (ok && AdapterInfo.CurrentIpAddress != IntPtr.Zero)
            {
                IP_ADDR_STRING ipInfo = (IP_ADDR_STRING)Marshal.PtrToStructure(AdapterInfo.CurrentIpAddress, typeof(IP_ADDR_STRING));
                if (ipInfo.IpAddress.Address.Length > 0)
                    isAnyConnected = true;
            }
            // This is also reached when the lookup failed, where buffer is IntPtr.Zero and
            // FreeHGlobal does nothing.
            Marshal.FreeHGlobal(buffer);
            return isAnyConnected;
        }

        public static List<string> EnumerateIPAddresses()
        {
            IP_ADAPTER_INFO AdapterInfo;
            IntPtr buffer;
            List<string> ret = new List<string>();

            bool ok = GetMyAdaptersInfo(out AdapterInfo, out buffer);
            if (ok)
            {

                // Takes the first address of each adapter in turn by following Next. The walk
                // stops at the end of the chain, or at the first adapter whose first address is
                // empty, so adapters after that one are not listed. Further addresses in an
                // adapter's own IpAddressList chain are not followed.
                while (String.IsNullOrEmpty(AdapterInfo.IpAddressList.IpAddress.Address) == false)
                {
                    ret.Add(AdapterInfo.IpAddressList.IpAddress.Address);

                    if (AdapterInfo.Next == IntPtr.Zero)
                        break;

                    AdapterInfo =
                        (IP_ADAPTER_INFO)Marshal.PtrToStructure(
                            AdapterInfo.Next,
                            typeof(IP_ADAPTER_INFO)
                        );
                }
            }
            Marshal.FreeHGlobal(buffer);

            return ret;
        }
    }
}
