/*
 * Gives a GameObject a table of events that should destroy it, each paired with a destroy method.
 * Register reuses the object's existing component or adds one, then calls AddEvent. AddEvent
 * stores the method and subscribes the object through Zigfrak.Sub. OnEvent destroys the object
 * with the method stored for the incoming event's name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class DestroyOnEvent : MonoBehaviour
{
    Dictionary<ZigEvent, DestroyMethod> eventNames;

    public static void Register(GameObject gameObject, ZigEvent eventName, DestroyMethod destroyMethod)
    {
        DestroyOnEvent doe = (DestroyOnEvent)gameObject.GetComponent(typeof(DestroyOnEvent));
        if (!doe)
            doe = (DestroyOnEvent)gameObject.AddComponent(typeof(DestroyOnEvent));
        doe.AddEvent(eventName, destroyMethod);
    }

    public virtual void AddEvent(ZigEvent newEvent, DestroyMethod destroyMethod)
    {
        if (eventNames == null)
            eventNames = new Dictionary<ZigEvent, DestroyMethod>();
        // there might not be a need to add the same event twice, so don't...
        if (!eventNames.ContainsKey(newEvent))
        {
            // If the same event is registered again, the first destroy method is kept and no
            // second subscription is made.
            eventNames[newEvent] = destroyMethod;
            Zigfrak.Sub(newEvent, gameObject);
        }
    }

    public virtual void OnEvent(RegistrarEvent @event)
    {
        ZigEvent name = @event.eventName;
        foreach (ZigEvent key in eventNames.Keys)
        {
            if (name == key)
            {
                Zigfrak.DestroyWithMethod(gameObject, eventNames[key]);
                // no need to test for the rest of the names
                break;
            }
        }
    }

    public void Main() { }
}
