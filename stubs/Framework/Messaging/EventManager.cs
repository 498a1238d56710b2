// Stand-in for the maker's framework (Tsg.Messaging), which cannot be had: written from its callers.
using System;
using System.Collections.Generic;
using System.Threading;
using Tsg.Utilities;

namespace Tsg.Messaging
{
    /// <summary>
    /// Publish/subscribe bus. A subscription is keyed by source Guid (Guid.Empty hears every
    /// source), event type (the event or a subclass of it) and subscriber (an object or a Guid;
    /// an object registered with a Guid counts as that Guid). Events are delivered on background
    /// threads: each subscription gets its events in order, and a handler that waits holds up no
    /// other subscription. A handler's exception is logged.
    /// </summary>
    public static class EventManager
    {
        public delegate void ProcessEventHandler(object eventData);

        private class Subscription
        {
            public Guid Source;
            public Type EventType;
            public object Subscriber;
            public ProcessEventHandler Handler;
            public Queue<object> Pending = new Queue<object>();
            public bool Delivering;
            public bool Removed;
        }

        private static readonly object s_lock = new object();
        private static readonly List<Subscription> s_subscriptions = new List<Subscription>();
        private static readonly List<KeyValuePair<object, Guid>> s_registered = new List<KeyValuePair<object, Guid>>();

        public static void Register(object subscriber)
        {
            Register(subscriber, Guid.Empty);
        }

        /// <summary>
        /// Links the object to its Guid, so that subscriptions made under either are one.
        /// </summary>
        public static void Register(object subscriber, Guid id)
        {
            lock (s_lock)
            {
                s_registered.RemoveAll(r => ReferenceEquals(r.Key, subscriber));
                s_registered.Add(new KeyValuePair<object, Guid>(subscriber, id));
            }
        }

        /// <summary>
        /// Drops the subscriber's subscriptions and its registration; takes the object or its Guid.
        /// </summary>
        public static void Unregister(object subscriberOrId)
        {
            lock (s_lock)
            {
                RemoveWhere(s => SameSubscriber(s.Subscriber, subscriberOrId));
                s_registered.RemoveAll(r => ReferenceEquals(r.Key, subscriberOrId) || r.Value.Equals(subscriberOrId));
            }
        }

        public static void Subscribe(Guid source, Type eventType, object subscriber, ProcessEventHandler handler)
        {
            Subscription subscription = new Subscription();
            subscription.Source = source;
            subscription.EventType = eventType;
            subscription.Subscriber = subscriber;
            subscription.Handler = handler;
            lock (s_lock)
            {
                s_subscriptions.Add(subscription);
            }
        }

        /// <summary>
        /// Drops every handler of the subscriber for this source and event type; events not yet
        /// delivered to them are dropped too.
        /// </summary>
        public static void UnSubscribe(Guid source, Type eventType, object subscriber)
        {
            lock (s_lock)
            {
                RemoveWhere(s => s.Source == source && s.EventType == eventType && SameSubscriber(s.Subscriber, subscriber));
            }
        }

        public static void UnSubscribeAll(object subscriber)
        {
            lock (s_lock)
            {
                RemoveWhere(s => SameSubscriber(s.Subscriber, subscriber));
            }
        }

        public static bool IsSubscribed(Guid source, Type eventType, object subscriber)
        {
            lock (s_lock)
            {
                return s_subscriptions.Exists(s => s.Source == source && s.EventType == eventType && SameSubscriber(s.Subscriber, subscriber));
            }
        }

        /// <summary>
        /// Queues the event to every matching subscription and returns at once.
        /// </summary>
        public static void FireEvent(Guid source, object eventData)
        {
            lock (s_lock)
            {
                foreach (Subscription s in s_subscriptions)
                {
                    if ((s.Source == Guid.Empty || s.Source == source) && s.EventType.IsInstanceOfType(eventData))
                    {
                        s.Pending.Enqueue(eventData);
                        if (!s.Delivering)
                        {
                            s.Delivering = true;
                            Thread thread = new Thread(Deliver);
                            thread.IsBackground = true;
                            thread.Start(s);
                        }
                    }
                }
            }
        }

        private static void Deliver(object state)
        {
            Subscription s = (Subscription)state;
            while (true)
            {
                object eventData;
                lock (s_lock)
                {
                    if (s.Removed || s.Pending.Count == 0)
                    {
                        s.Delivering = false;
                        return;
                    }
                    eventData = s.Pending.Dequeue();
                }
                try
                {
                    s.Handler(eventData);
                }
                catch (Exception e)
                {
                    Logger.AddLog(e, "EventManager", "Handler {0} failed on {1}", s.Handler.Method.Name, eventData.GetType().Name);
                }
            }
        }

        private static void RemoveWhere(Predicate<Subscription> match)
        {
            foreach (Subscription s in s_subscriptions.FindAll(match))
            {
                s.Removed = true;
                s.Pending.Clear();
            }
            s_subscriptions.RemoveAll(match);
        }

        private static bool SameSubscriber(object a, object b)
        {
            return Key(a).Equals(Key(b));
        }

        /// <summary>
        /// A registered object stands for its Guid; anything else for itself.
        /// </summary>
        private static object Key(object subscriber)
        {
            foreach (KeyValuePair<object, Guid> r in s_registered)
            {
                if (ReferenceEquals(r.Key, subscriber) && r.Value != Guid.Empty)
                {
                    return r.Value;
                }
            }
            return subscriber;
        }
    }
}
