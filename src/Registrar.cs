using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The event bus. Objects subscribe once per event name and are sent "OnEvent" with the
/// RegistrarEvent, so every component on them that has OnEvent sees it and filters on its own.
/// Zigfrak queues subscriptions and events made before a registrar exists and forwards them.
/// </summary>
[Serializable]
public class Registrar : MonoBehaviour
{
	public static Registrar current;
	private Dictionary<ZigEvent, List<GameObject>> subscribers = new Dictionary<ZigEvent, List<GameObject>>();

	public virtual void Awake()
	{
		// The registrar of the newest scene takes over; the old subscriptions go with the old one.
		current = this;
	}

	public virtual bool Sub(RegistrarSubscription sub)
	{
		return Sub(sub.eventName, sub.target);
	}

	/// <summary>
	/// A second subscription of the same object to the same event is ignored, so it still gets
	/// each event once. Always done at once, so it returns true.
	/// </summary>
	public virtual bool Sub(ZigEvent eventName, GameObject target)
	{
		if (!target) return true;
		List<GameObject> list;
		if (!subscribers.TryGetValue(eventName, out list))
		{
			list = new List<GameObject>();
			subscribers[eventName] = list;
		}
		foreach (GameObject g in list) if (ReferenceEquals(g, target)) return true;
		list.Add(target);
		return true;
	}

	public virtual bool Throw(ZigEvent eventName, GameObject obj1, GameObject obj2)
	{
		return Throw(new RegistrarEvent(eventName, obj1, obj2));
	}

	/// <summary>
	/// Delivers the event now to every subscriber. Destroyed subscribers are dropped; inactive
	/// ones (pooled objects) stay subscribed but get nothing while inactive.
	/// </summary>
	public virtual bool Throw(RegistrarEvent e)
	{
		List<GameObject> list;
		if (!subscribers.TryGetValue(e.eventName, out list)) return true;
		list.RemoveAll(g => !g);
		// A copy, since receivers may subscribe or throw further events while this one is delivered.
		foreach (GameObject g in list.ToArray())
		{
			if (!g || !g.active) continue;
			g.SendMessage("OnEvent", e, SendMessageOptions.DontRequireReceiver);
		}
		return true;
	}
}

[Serializable]
public class RegistrarEvent
{
	public ZigEvent eventName;
	public GameObject obj1;
	public GameObject obj2;

	public RegistrarEvent(ZigEvent eventName, GameObject obj1, GameObject obj2)
	{
		this.eventName = eventName;
		this.obj1 = obj1;
		this.obj2 = obj2;
	}
}

[Serializable]
public class RegistrarSubscription
{
	public ZigEvent eventName;
	public GameObject target;

	public RegistrarSubscription(ZigEvent eventName, GameObject target)
	{
		this.eventName = eventName;
		this.target = target;
	}
}
