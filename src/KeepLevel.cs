/*
 * Resets this object's world rotation to identity every LateUpdate, which undoes any rotation
 * applied earlier in that frame.
 */
using System;
using UnityEngine;

[Serializable]
public class KeepLevel : MonoBehaviour
{
	private Transform myTransform;

	public virtual void Start()
	{
		myTransform = ((Component)this).transform;
	}

	public virtual void LateUpdate()
	{
		myTransform.rotation = Quaternion.identity;
	}
}
