/*
 * Subscribes its game object to one ZigEvent on Awake; when an event of that name reaches OnEvent,
 * it destroys the object with the configured DestroyMethod.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;

[Serializable]
public class DestroyOnSingleEvent : MonoBehaviour // Destroys self when eventName matches passed event
{
	public ZigEvent eventName;
	public DestroyMethod destroyMethod;
	public DestroyOnSingleEvent()
	{
	}

	public virtual void Awake()
	{
		Zigfrak.Sub(eventName, this.gameObject);
	}

	public virtual void OnEvent( RegistrarEvent @event )
	{
		if (@event.eventName == eventName)
		{
			Zigfrak.DestroyWithMethod(this.gameObject, destroyMethod);
		}
	}

	public virtual void Main()
	{
	}

}
