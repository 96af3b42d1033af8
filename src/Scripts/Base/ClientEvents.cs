/*
 * Buffers named events per subscriber: SendEvent only appends data to a pending list for the event
 * name, and PopEvents first fans all pending data out to the queue of every subscriber registered
 * for that name, then runs the handler over the caller's queue and empties it. A subscription
 * receives only events distributed after it exists, and pending data for a name with no
 * subscribers is discarded at the next PopEvents. One Event instance is shared by every queue it
 * lands in.
 */
using System;
using System.Collections.Generic;
using pellavel;
using Object = UnityEngine.Object;
using UnityEngine;

namespace rpg
{
  //===============================================================================================================
  /// <summary>
  /// A system of event stack (FIFO) devoted mostly to save events triggered from Unity's threads.
  /// </summary>
  public static class ClientEvents
  {
    public delegate void EventHandler(object EventData);

    private class Event
    {
      public string name;
      public object data;
    }

    private const int MAX_EVENTS = 32;
    /// <summary>
    /// Subscriber name, then event name, then that subscriber's queue.
    /// </summary>
    private static Dictionary<string, Dictionary<string, List<Event>>> m_subscribers = new Dictionary<string, Dictionary<string, List<Event>>>();
    /// <summary>
    /// Event name to every subscriber queue for it; these are the same list objects held in
    /// m_subscribers, so appending here fills each subscriber's queue.
    /// </summary>
    private static Dictionary<string, List<List<Event>>> m_events = new Dictionary<string, List<List<Event>>>();
    private static Dictionary<string, List<object>> m_newEvents = new Dictionary<string, List<object>>();

    public static void Subscribe(string subscriber, params string[] events)
    {
      if (String.IsNullOrEmpty(subscriber) || events == null || events.Length == 0) return;

      Dictionary<string, List<Event>> subEvents;
      if (!m_subscribers.TryGetValue(subscriber, out subEvents))
      {
        subEvents = new Dictionary<string, List<Event>>(4);
        m_subscribers.Add(subscriber, subEvents);
      }

      foreach (var eventName in events)
      {
        // Empty names and repeated subscriptions are skipped, so a subscriber never gets two
        // queues for one name.
        if (!String.IsNullOrEmpty(eventName) && !subEvents.ContainsKey(eventName))
        {
          var subscriberQueue = new List<Event>(4);
          subEvents.Add(eventName, subscriberQueue);

          List<List<Event>> eventQueues;
          if (!m_events.TryGetValue(eventName, out eventQueues))
          {
            eventQueues = new List<List<Event>>(4);
            m_events.Add(eventName, eventQueues);
          }
          eventQueues.Add(subscriberQueue);
        }
      }
    }

    public static void SendEvent(string eventName, object data = null)
    {
      if (String.IsNullOrEmpty(eventName)) return;

      List<object> pendingData;
      if (!m_newEvents.TryGetValue(eventName, out pendingData))
      {
        pendingData = new List<object>(4);
        m_newEvents.Add(eventName, pendingData);
      }
      pendingData.Add(data);
    }

    public static void PopEvents(string subscriber, string eventName, EventHandler handler)
    {
      if (String.IsNullOrEmpty(eventName)) return;

      // Distribution runs on every pop and for all event names, even when this subscriber or name
      // is not registered.
      ProcessNewEvents();

      Dictionary<string, List<Event>> subEvents;
      if (!m_subscribers.TryGetValue(subscriber, out subEvents)) return;

      List<Event> events;
      if (!subEvents.TryGetValue(eventName, out events)) return;

      foreach (var evt in events)
      {
        try
        {
          handler(evt.data);
        }
        catch (Exception e)
        {
          // A failing handler is logged and the remaining events still run; the queue is cleared
          // afterwards either way.
          LOG.ExceptionF(e, "ClientEvents.PopEvent: subscriber={0} eventName={1}", subscriber, eventName);
        }
      }

      events.Clear();
    }

    public static void ClearEvents()
    {
      // Subscriptions are dropped too, so Subscribe must be called again before events are
      // delivered.
      m_subscribers.Clear();
      m_events.Clear();
      m_newEvents.Clear();
    }

    private static void ProcessNewEvents()
    {
      foreach (var newEvent in m_newEvents)
      {
        var eventName = newEvent.Key;
        List<List<Event>> events;
        if (m_events.TryGetValue(eventName, out events))
        {
          foreach (var o in newEvent.Value)
          {
            var eventData = new Event();
            eventData.name = eventName;
            eventData.data = o;

            foreach (var subEvent in events)
            {
              subEvent.Add(eventData);
            }
          }
        }
      }
      m_newEvents.Clear();
    }
  }

}
