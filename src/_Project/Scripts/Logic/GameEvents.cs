/*
 * Runs a static, queued publish/subscribe hub where each event goes both to handlers registered
 * under its receiver ID and to handlers registered under its event type. SendEvent only queues
 * events, and subscribe and unsubscribe requests are deferred as actions in m_actions.
 * SendAllEvents processes both: it swaps the double-buffered event lists, runs pending actions,
 * then delivers each queued event and runs actions again after each one. Subscribers are held
 * through weak references, so handlers whose subscriber was collected are skipped and pruned
 * during delivery or by RemoveDeadSubscribers. Events sent while a batch is being delivered land
 * in the other buffer and wait for the next SendAllEvents call.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace rpg.game
{
    public static class GameEvents
    {
        /// <summary>
        /// The subscriber itself is passed as the first argument, so a handler can act on it even
        /// though the subscription only holds it weakly.
        /// </summary>
        public delegate void EventHandler<T>(T me, IEvent e);
        
        /// <summary>
        /// Guards SendAllEvents against re-entry from a handler: a nested call returns at once and
        /// leaves the queue for the running call or a later one.
        /// </summary>
        private static bool m_onEventsSending;

        /// <summary>
        /// Queues the event only, and nothing is delivered until SendAllEvents runs. Invalid event
        /// types are dropped without a log.
        /// </summary>
        public static void SendEvent(string receiver, QHEventType eventType, object eventData = null)
        {
            if (eventType == QHEventType.Invalid)
            {
                return;
            }

            m_events.Add(new Event(receiver, eventType, eventData));
        }

        public static void SendEvent(Event e)
        {
            if (e == null)
                return;
            
            m_events.Add(e);
        }

        /// <summary>
        /// Deferred into m_actions, so it takes effect at the next DoActions run; during delivery
        /// that happens before the next queued event, so a handler subscribing here sees later
        /// events of the same batch.
        /// </summary>
        public static void SubscribeForReceiver<T>(string receiverID, T receiver, EventHandler<T> handler)
        {
            if (string.IsNullOrEmpty(receiverID))
            {
                pellavel.LOG.ErrorF("SubscribeForReceiver: empty receiverID. type={0}", typeof(T).FullName);
                return;
            }

            m_actions.Add(() =>
            {
                Subscribe(receiverID, receiver, handler, m_receiverSubscribers);
            });
        }

        public static void SubscribeForEvent<T>(QHEventType eventType, T receiver, EventHandler<T> handler)
        {
            if (eventType == QHEventType.Invalid)
            {
                pellavel.LOG.ErrorF("SubscribeForEvent: invalid event type. type={0}", typeof(T).FullName);
                return;
            }

            m_actions.Add(() =>
            {
                Subscribe(eventType, receiver, handler, m_eventSubscribers);
            });
        }

        /// <summary>
        /// A null array is ignored. Each type becomes its own deferred action, and invalid entries
        /// are logged and skipped individually.
        /// </summary>
        public static void SubscribeForEvent<T>(QHEventType[] eventTypes, T receiver, EventHandler<T> handler)
        {
            if (eventTypes == null)
            {
                return;
            }

            for (int i = 0; i < eventTypes.Length; i++)
            {
                SubscribeForEvent(eventTypes[i], receiver, handler);
            }
        }

        /// <summary>
        /// Removes the receiver only from the list under this ID, and like subscription it is
        /// deferred until actions run.
        /// </summary>
        public static void UnsubscribeReceiver(string receiverID, object receiver)
        {
            if (string.IsNullOrEmpty(receiverID))
            {
                pellavel.LOG.ErrorF("UnsubscribeReceiver: empty receiverID. type={0}", receiver.GetType().FullName);
                return;
            }

            m_actions.Add(() =>
            {
                Unsubscribe(receiver, m_receiverSubscribers, receiverID);
            });
        }

        public static void UnsubscribeEvent(QHEventType eventType, object receiver)
        {
            if (eventType == QHEventType.Invalid)
            {
                pellavel.LOG.ErrorF("UnsubscribeEvent: invalid event type. type={0}", receiver.GetType().FullName);
                return;
            }

            m_actions.Add(() =>
            {
                Unsubscribe(receiver, m_eventSubscribers, eventType);
            });
        }

        /// <summary>
        /// Once pending actions run, removes the receiver from every list in both maps, whatever ID
        /// or event type it was registered under.
        /// </summary>
        public static void Unsubscribe(object receiver)
        {
            if (receiver == null)
            {
                pellavel.LOG.Error("Unsubscribe: receiver == null");
                return;
            }

            m_actions.Add(() =>
            {
                Unsubscribe(receiver, m_eventSubscribers);
                Unsubscribe(receiver, m_receiverSubscribers);
            });
        }

        /// <summary>
        /// Delivers all queued events in the order they were sent.
        /// </summary>
        public static void SendAllEvents()
        {
            if (m_onEventsSending)
                return;

            m_onEventsSending = true;

            // Swapping lets handlers queue new events into the fresh list while e is enumerated,
            // so the collection being iterated is never modified; those new events wait for the
            // next call.
            var e = m_events;

            // swap event lists
            m_events = m_events2;
            m_events2 = e;

            // Applies subscription changes requested since the last run before any event of this
            // batch is delivered.
            DoActions();

            foreach (var it in e)
            {
                // Receiver-addressed handlers run before type handlers for the same event. An
                // event with a null receiver skips the receiver map because the generic SendEvent
                // returns on a null key.
                SendEvent(it, m_receiverSubscribers, it.receiver);
                SendEvent(it, m_eventSubscribers, it.eventType);

                // Subscription changes made by handlers of this event take effect before the next
                // event in the batch.
                DoActions();
            }

            // Leaves this list empty for when it is swapped back in as the incoming queue next
            // time.
            e.Clear();

            m_onEventsSending = false;
        }

        /// <summary>
        /// Sweeps every key of both maps for handlers whose subscriber is gone. This includes keys
        /// that receive no events, which delivery alone would never prune.
        /// </summary>
        public static void RemoveDeadSubscribers()
        {
            RemoveDeadSubscribers(m_receiverSubscribers);
            RemoveDeadSubscribers(m_eventSubscribers); 
        }

        /// <summary>
        /// Takes effect immediately, unlike the unsubscribe methods: it drops all subscriptions,
        /// pending actions and queued events from both buffers.
        /// </summary>
        public static void Clear()
        {
            m_receiverSubscribers.Clear();
            m_eventSubscribers.Clear();
            m_actions.Clear();
            m_events.Clear();
            m_events2.Clear();
        }
        
        /// <summary>
        /// Gives one non-generic view of WeakHandler&lt;T&gt; so handlers for different subscriber
        /// types can share one list.
        /// </summary>
        private abstract class WeakHandlerBase
        {
            public abstract object target { get; }
            public abstract void Fire(IEvent e);
            public abstract bool Is(object o);
        }

        private class WeakHandler<T> : WeakHandlerBase
        {
            /// <summary>
            /// Holds the subscriber weakly, so a subscription alone does not keep it alive; the
            /// handler delegate is held normally.
            /// </summary>
            private WeakReference m_subscriber;
            private EventHandler<T> m_handler;

            public override object target
            {
                get { return m_subscriber.Target; }
            }

            public WeakHandler(T subscriber, EventHandler<T> handler)
            {
                m_subscriber = new WeakReference(subscriber);
                m_handler = handler;
            }

            /// <summary>
            /// Compares by reference with the current target, which is used both for the duplicate
            /// check in Subscribe and for unsubscription.
            /// </summary>
            public override bool Is(object o)
            {
                return m_subscriber.Target == o;
            }

            /// <summary>
            /// Casts the live target back to T; SendEvent checks that the target is not null before
            /// calling this.
            /// </summary>
            public override void Fire(IEvent e)
            {
                m_handler((T)m_subscriber.Target, e);
            }
        }
        
        /// <summary>
        /// Maps event types and receiver IDs to their handler lists. Keys are created on first
        /// subscription and removed only by Clear, so lists can remain empty.
        /// </summary>
        private static Dictionary<QHEventType, List<WeakHandlerBase>> m_eventSubscribers = new Dictionary<QHEventType, List<WeakHandlerBase>>();
        private static Dictionary<string, List<WeakHandlerBase>> m_receiverSubscribers = new Dictionary<string, List<WeakHandlerBase>>();
        /// <summary>
        /// Deferred subscribe and unsubscribe requests, executed in insertion order by DoActions.
        /// </summary>
        private static List<Action> m_actions = new List<Action>();
        /// <summary>
        /// Double buffer: m_events collects newly sent events, while m_events2 holds the spare list
        /// that SendAllEvents swaps in.
        /// </summary>
        private static List<Event> m_events = new List<Event>();
        private static List<Event> m_events2 = new List<Event>();

        /// <summary>
        /// Runs the deferred actions in the order they were added, then empties the queue.
        /// </summary>
        private static void DoActions()
        {
            if (m_actions.Count == 0)
                return;

            foreach (var it in m_actions)
            {
                it();
            }

            m_actions.Clear();
        }

        /// <summary>
        /// Walks each list backwards so RemoveAt does not shift entries that have not been visited
        /// yet.
        /// </summary>
        private static void Unsubscribe<ID>(object receiver, Dictionary<ID, List<WeakHandlerBase>> eventSubscribers)
        {
            foreach (var kvp in eventSubscribers)
            {
                var handlers = kvp.Value;

                for (int i = handlers.Count - 1; i >= 0; i--)
                {
                    var handler = handlers[i];

                    if (handler.Is(receiver))
                    {
                        handlers.RemoveAt(i);
                    }
                }
            }
        }

        private static void Unsubscribe<ID>(object receiver, Dictionary<ID, List<WeakHandlerBase>> eventSubscribers, ID forKey)
        {
            List<WeakHandlerBase> handlers;

            if (!eventSubscribers.TryGetValue(forKey, out handlers))
            {
                return;
            }
            
            for (int i = handlers.Count - 1; i >= 0; i--)
            {
                var handler = handlers[i];

                if (handler.Is(receiver))
                {
                    handlers.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Creates the list on first use for an ID. A receiver already present is logged and keeps
        /// its first handler, so a second subscription for the same receiver and ID is ignored.
        /// </summary>
        private static void Subscribe<T, ID>(ID id, T receiver, EventHandler<T> handler, Dictionary<ID, List<WeakHandlerBase>> subscribers)
        {
            List<WeakHandlerBase> handlers;

            if (!subscribers.TryGetValue(id, out handlers))
            {
                handlers = new List<WeakHandlerBase>();
                subscribers.Add(id, handlers);
            }

            foreach (var it in handlers)
            {
                if (it.Is(receiver))
                {
                    pellavel.LOG.Error("handler ", receiver, " has already subscribed for id ", id);
                    return;
                }
            }

            handlers.Add(new WeakHandler<T>(receiver, handler));
        }

        /// <summary>
        /// Dead handlers are only flagged inside the foreach, because removing from the list there
        /// would break the enumeration. They are removed in a backwards pass afterwards.
        /// </summary>
        private static void SendEvent<ID>(Event e, Dictionary<ID, List<WeakHandlerBase>> subscribers, ID forKey)
        {
            if (forKey == null)
            {
                return;
            }

            List<WeakHandlerBase> handlers;

            if (!subscribers.TryGetValue(forKey, out handlers))
            {
                return;
            }

            bool needRemove = false;

            foreach (var it in handlers)
            {
                if (pellavel.extension.Object.IsNull(it.target))
                {
                    needRemove = true;
                    continue;
                }

                try
                {
                    it.Fire(e);
                }
                catch (Exception exc)
                {
                    // A throwing handler is logged and does not stop delivery to the remaining
                    // handlers.
                    pellavel.LOG.ExceptionF(exc, "GameEvents.SendEvent: eventName={0}", e.eventType);
                }
            }
                
                
            // The removal pass runs only when at least one dead target was seen in this delivery.
            if (!needRemove)
            {
                return;
            }
                
            for (int i = handlers.Count - 1; i >= 0; i--)
            {
                if (pellavel.extension.Object.IsNull(handlers[i].target))
                {
                    handlers.RemoveAt(i);
                }
            }
        }

        private static void RemoveDeadSubscribers<ID>(Dictionary<ID, List<WeakHandlerBase>> subscribers)
        {
            foreach (var kvp in subscribers)
            {
                var handlers = kvp.Value;

                for (int i = handlers.Count - 1; i >= 0; i--)
                {
                    var handler = handlers[i];

                    if (pellavel.extension.Object.IsNull(handler.target))
                    {
                        handlers.RemoveAt(i);
                    }
                }
            }
        }
        
        /// <summary>
        /// Holds one queued event, serializable through DataContract. Its properties have private
        /// setters, so an event is fixed once constructed.
        /// </summary>
        [DataContract]
        public class Event : IEvent
        {
            [DataMember]
            public QHEventType eventType { get; private set; }

            [DataMember]
            public string receiver { get; private set; }

            [DataMember]
            public object data { get; private set; }

            /// <summary>
            /// Returns an empty string rather than null when data is not a string.
            /// </summary>
            public string asString
            {
                get { return data is string ? (string)data : ""; }
            }

            public bool asBool
            {
                get { return data is bool ? (bool)data : false; }
            }

            public int asInt
            {
                get { return GetAsInt(); }
            }

            public float asFloat
            {
                get { return GetAsFloat(); }
            }

            public Event(string receiver, QHEventType eventType, object data)
            {
                this.receiver = receiver;
                this.eventType = eventType;
                this.data = data;
            }

            /// <summary>
            /// For enum types, falls back to the int that Serializer.GetSerializedParam extracts
            /// from data and unboxes it as T. Any other mismatch yields default(T).
            /// </summary>
            public T As<T>()
            {
                if (data is T)
                {
                    return (T)data;
                }
                
                if (pellavel.Reflection.IsEnum(typeof(T)))
                {
                    return (T)(object)asInt;
                }

                return default(T);
            }

            /// <summary>
            /// Named parameters exist only when data is an EventParams; otherwise the lookup
            /// reports not found.
            /// </summary>
            public bool Get<T>(string paramName, out T param)
            {
                if (data is EventParams)
                {
                    return ((EventParams)data).Get<T>(paramName, out param);
                }

                param = default(T);

                return false;
            }

            public T Get<T>(string paramName, T _default)
            {
                if (!(data is EventParams))
                {
                    return _default;
                }
                
                return ((EventParams)data).Get<T>(paramName, _default);
            }

            private int GetAsInt()
            {
                int value;
                Serializer.GetSerializedParam(data, out value);

                return value;
            }

            private float GetAsFloat()
            {
                float value;
                Serializer.GetSerializedParam(data, out value);

                return value;
            }
        }
    }
}
