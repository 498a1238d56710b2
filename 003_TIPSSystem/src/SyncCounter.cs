/*
 * Holds a uint counter guarded by a private lock and raises Changed when it moves. Setting Value
 * raises Changed outside the lock, and only if the new value differs. Increment raises it every
 * time, even for zero, and does so while still holding the lock, so its handlers run under that
 * lock.
 */
using System;

namespace TIPSSystem
{
    public class SyncCounter
    {
        private object _syncRoot = new object();
        public event EventHandler Changed;

        private uint _value = 0;

        public uint Value
        {
            get
            {
                return _value;

            }
            set
            {
                bool changed = false;
                lock (_syncRoot)
                {
                    if (value != _value)
                    {
                        _value = value;
                        changed = true;
                    }
                }
                if (changed)
                {
                    if (Changed != null)
                    {
                        Changed(this, EventArgs.Empty);
                    }
                }
            }
        }
        public void Increment(uint value)
        {
            lock (_syncRoot)
            {
                _value += value;
                if (Changed != null)
                {
                    Changed(this, EventArgs.Empty);
                }
            }
        }

        public override string ToString()
        {
            return _value.ToString();
        }

    }
}
