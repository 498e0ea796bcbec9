/*
 * Contract for string-keyed events: DelegatedEvent callbacks register under a name, and dispatch
 * passes them one parameter.
 */
using UnityEngine;

public interface IEventDispatcher {
    void addListener(string eventName, DelegatedEvent callback);
    void removeListener(string eventName, DelegatedEvent callback);
    void dispatch(string eventName, object eventParam);

}
