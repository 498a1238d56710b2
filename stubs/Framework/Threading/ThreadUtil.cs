// Stand-in for the maker's framework (Tsg.Threading), which cannot be had: written from its callers.
using System.Threading;

namespace Tsg.Threading
{
    /// <summary>
    /// WaitHandle.WaitAny returning -1 on timeout.
    /// </summary>
    public static class ThreadUtil
    {
        public static int WaitAny(WaitHandle[] waitHandles)
        {
            return WaitAny(waitHandles, Timeout.Infinite, false);
        }

        public static int WaitAny(WaitHandle[] waitHandles, int millisecondsTimeout, bool exitContext)
        {
            int index = WaitHandle.WaitAny(waitHandles, millisecondsTimeout, exitContext);
            return index == WaitHandle.WaitTimeout ? -1 : index;
        }
    }
}
