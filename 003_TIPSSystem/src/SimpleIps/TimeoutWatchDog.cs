/*
 * Compares the wall-clock time elapsed since Start with a limit in milliseconds; Expired stays
 * false until Start is called. The class has no locking of its own, so callers lock SyncRoot
 * around its use.
 */
using System;

namespace TIPSSystem.SimpleIps {
    public class TimeoutWatchdog {
        private int _timeoutInMsec;
        private DateTime? _startTime = null;
        public Object SyncRoot = new Object();
        
        public TimeoutWatchdog(int timeoutInMsec) {
            _timeoutInMsec = timeoutInMsec;
        }

        public Boolean Started { get { return _startTime.HasValue; }}

        public void Start() { 
            _startTime = DateTime.Now;
        }
        public void Reset() {
            _startTime = null;
            // Reset also clears TimeoutReported, so the next timeout will be reported again.
            TimeoutReported = false;
        }

        public Boolean Expired {
            get {
                if (!Started) return false;
                // The test is strictly greater than. For example, with a 30000 ms limit, exactly
                // 30000 ms is not expired, but 30001 ms is.
                return (DateTime.Now.Subtract((DateTime)_startTime).TotalMilliseconds > _timeoutInMsec);
            }
        }
        public Boolean TimeoutReported {
            get;
            set;
        }

        public void SetTimeoutInMsec(int timeoutInMsec) {
            // The value logged is in milliseconds, even though the label names seconds.
            Tsg.Utilities.Logger.AddLog(Tsg.Utilities.LogType.CONFIG, "SimpleIpsSocketClient", "DataPushTimeoutInSeconds = {0}", timeoutInMsec);
            _timeoutInMsec = timeoutInMsec;
        }
    }
}
