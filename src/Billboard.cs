/*
 * Each physics step, turns this object toward a target, by default the main camera, then tilts it
 * by adding 90 degrees to the X Euler angle.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Billboard : MonoBehaviour
{
	public Transform target;

	private Transform myTransform;

	public virtual void Awake()
	{
		myTransform = transform;
		if (!target)
			target = Zigfrak.game.mainCamera.transform;
	}

	public virtual void FixedUpdate()
	{
		if (!target)
			return;
		myTransform.LookAt(target, target.up);
		var tempEuler = myTransform.rotation.eulerAngles;
		tempEuler.x += 90;
		var tempRotation = myTransform.rotation;
		tempRotation.eulerAngles = tempEuler;
		myTransform.rotation = tempRotation;
	}

	public virtual void Main()
	{
	}
}
