/*
 * Each frame, moves this object to the target's position without changing its rotation; nothing
 * moves while target is unset.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

[Serializable]
public class KeepCentered : MonoBehaviour
{
	public Transform target;

	private Transform myTransform;

	public virtual void Start()
	{
		myTransform = ((Component)this).transform;
	}

	public virtual void Update()
	{
		if ((Object)(object)target != (Object)null)
		{
			myTransform.position = target.position;
		}
	}
}
