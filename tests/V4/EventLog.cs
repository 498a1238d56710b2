using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using Tsg.Messaging;
using Xunit;

namespace Tests.V4
{
    /// <summary>
    /// Collects one event type from one source through the EventManager, for a test to wait on.
    /// </summary>
    internal class EventLog<T> : IDisposable where T : class
    {
        private const int TIMEOUT = 5000;
        private BlockingCollection<T> m_events = new BlockingCollection<T>();

        public EventLog(Guid source)
        {
            EventManager.Subscribe(source, typeof(T), this, e => m_events.Add((T)e));
        }

        /// <summary>
        /// The next event that matches, skipping the others; fails after TIMEOUT ms.
        /// </summary>
        public T Next(Predicate<T> match = null)
        {
            Stopwatch watch = Stopwatch.StartNew();
            T e;
            while (m_events.TryTake(out e, Math.Max(0, TIMEOUT - (int)watch.ElapsedMilliseconds)))
            {
                if (match == null || match(e))
                {
                    return e;
                }
            }
            Assert.Fail("No matching " + typeof(T).Name + " within " + TIMEOUT + " ms");
            return null;
        }

        public void Dispose()
        {
            EventManager.UnSubscribeAll(this);
        }
    }

    /// <summary>
    /// The stand-in listens on fixed ports (firmware 10003, discovery 4352), so its tests run one
    /// at a time.
    /// </summary>
    [CollectionDefinition("ImagerStandIn", DisableParallelization = true)]
    public class ImagerStandInCollection
    {
    }
}
