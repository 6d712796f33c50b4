/*
 * Minimal publish/subscribe events: each instance keeps a multicast delegate, Publish invokes its
 * handlers in subscription order, and the generic form passes one value to each.
 */
using System;

namespace EventSystem
{
    public class EventBase
    {
        private Action callQueue;

        public EventBase()
        {
            // Starting with an empty delegate keeps Publish from throwing when nobody has
            // subscribed.
            callQueue = delegate {  };
        }
        
        public void Publish()
        {
            callQueue();
        }
        
        public void Subscribe(Action handler)
        {
            callQueue += handler;
        }
        
        public void UnSubscribe(Action handler)
        {
            callQueue -= handler;
        }
        
    }


    public class EventBase<T>: EventBase
    {
        /// <summary>
        /// Separate from the base list: Publish(T) reaches only Action&lt;T&gt; handlers, and the
        /// parameterless Publish only base handlers.
        /// </summary>
        private Action<T> callQueue;
        
        public EventBase()
        {
            callQueue = delegate {  };
        }
        
        public void Publish(T value)
        {
            callQueue(value);
        }
        
        
        public void Subscribe(Action<T> handler)
        {
            callQueue += handler;
        }
        
        public void UnSubscribe(Action<T> handler)
        {
            callQueue -= handler;
        }
        
        
    }
}
