// Stand-in for the event aggregator of Microsoft.Practices.Composite (Composite Application
// Library), which no package registry serves: IEventAggregator and EventAggregator, written from
// the way the tool-control parts call them.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.Composite.Events
{
    /// <summary>
    /// Hands out the one shared event object of each event type.
    /// </summary>
    public interface IEventAggregator
    {
        TEventType GetEvent<TEventType>() where TEventType : class, new();
    }

    /// <summary>
    /// Creates each event type on its first request and returns that same instance afterwards, so
    /// every publisher and subscriber of a type meets on one object.
    /// </summary>
    public class EventAggregator : IEventAggregator
    {
        private readonly Dictionary<Type, object> mEvents = new Dictionary<Type, object>();

        public TEventType GetEvent<TEventType>() where TEventType : class, new()
        {
            lock (mEvents)
            {
                object existing;
                if (!mEvents.TryGetValue(typeof(TEventType), out existing))
                {
                    existing = new TEventType();
                    mEvents.Add(typeof(TEventType), existing);
                }

                return (TEventType)existing;
            }
        }
    }
}
