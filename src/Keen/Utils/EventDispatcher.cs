/*
 * A lazily created singleton maps event names to ordered lists of callbacks. addListener registers
 * a callback under a name, removeListener takes it off, and dispatch calls every callback under a
 * name with one shared payload.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Keen.Utils
{
    public class EventDispatcher : IEventDispatcher
    {    
        private static EventDispatcher instance;
        
        /// <summary>
        /// A name's list is created on its first addListener and stays in the dictionary even after
        /// all its callbacks are removed.
        /// </summary>
        private Dictionary<string, List<DelegatedEvent>> _listeners = new Dictionary<string, List<DelegatedEvent>>();

        private EventDispatcher() { }

        public static EventDispatcher Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EventDispatcher();
                }
                return instance;
            }
        }
        
        public void addListener(string eventName, DelegatedEvent callback)
        {
            List<DelegatedEvent> m_Listeners = null;

            if (_listeners.TryGetValue(eventName, out m_Listeners))
            {
                // Removing before adding keeps each callback at most once per name and moves a
                // re-added callback to the end of the call order.
                m_Listeners.Remove(callback);
                m_Listeners.Add(callback);
            }
            else
            {
                m_Listeners = new List<DelegatedEvent>();
                m_Listeners.Add(callback);
                _listeners.Add(eventName, m_Listeners);
            }
        }

        public void removeListener(string eventName, DelegatedEvent callback)
        {
            List<DelegatedEvent> m_Listeners = null;

            if (_listeners.TryGetValue(eventName, out m_Listeners))
            {
                // Each callback is stored at most once, so the first Remove takes it out and any
                // later passes find nothing; unknown names are ignored.
                for(int i = 0; i < m_Listeners.Count; i++)
                {
                    m_Listeners.Remove(callback);
                }
            }
        }

        public void dispatch(string eventName, object eventParams)
        {
            List<DelegatedEvent> m_Listeners = null;

            // A name with no registered list dispatches nothing.
            if (_listeners.TryGetValue(eventName, out m_Listeners))
            {
                // Callbacks run in registration order, all with the same payload, over a copy so a
                // callback may remove itself.
                m_Listeners = new List<DelegatedEvent>(m_Listeners);
                for (int i = 0; i < m_Listeners.Count; i++)
                {
                    m_Listeners[i](eventParams);
                }
            }
        }
    }
}
