/*
 * Callback signature with one untyped argument, used by IEventDispatcher listeners.
 */
using UnityEngine;

public delegate void DelegatedEvent(object eventParam);
