/*
 * Stand-in for Prism.Events (Prism is not served here): an event aggregator whose events call
 * their subscribers on the publisher's thread, holding each subscriber strongly.
 */
using System;
using System.Collections.Generic;

namespace Prism.Events
{
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, EventBase> _events = new Dictionary<Type, EventBase>();

        public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
        {
            lock (_events)
            {
                if (!_events.TryGetValue(typeof(TEventType), out var found))
                {
                    found = new TEventType();
                    _events[typeof(TEventType)] = found;
                }
                return (TEventType)found;
            }
        }
    }

    public abstract class EventBase
    {
        private readonly List<Delegate> _subscribers = new List<Delegate>();

        protected void Add(Delegate subscriber)
        {
            lock (_subscribers) _subscribers.Add(subscriber);
        }

        protected IEnumerable<Delegate> Subscribers()
        {
            lock (_subscribers) return _subscribers.ToArray();
        }
    }

    public class PubSubEvent : EventBase
    {
        /// <summary>
        /// Prism's Subscribe returns a SubscriptionToken usable with Unsubscribe; both overloads
        /// here return nothing and there is no Unsubscribe, so a subscription lasts as long as its
        /// event.
        /// </summary>
        public void Subscribe(Action action) => Add(action);

        public void Publish()
        {
            foreach (Action action in Subscribers()) action();
        }
    }

    public class PubSubEvent<TPayload> : EventBase
    {
        public void Subscribe(Action<TPayload> action) => Add(action);

        public void Publish(TPayload payload)
        {
            foreach (Action<TPayload> action in Subscribers()) action(payload);
        }
    }
}
