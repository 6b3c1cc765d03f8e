/*
 * Steers a camera toward a randomly chosen nearby body carrying TargetAcquire, choosing again
 * every ten seconds or when the target is gone or inactive. Field of view narrows in steps as the
 * target gets farther away, and the aim leads the target along its velocity.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class ZoomWithTarget : MonoBehaviour
{
	public Transform target;
	public string ignoreTargetName;
	private float nextTargetSelection;

	public void FixedUpdate() 
	{
		if (target == null || !target.gameObject.active || Time.time > nextTargetSelection)
		{
			SelectTarget();
			nextTargetSelection = Time.time + 10;
		}
		if (!target) return;
		// Whole units are enough for the bands below; the checked cast throws OverflowException if
		// the distance exceeds the int range. At 30000, the third band eases the field of view
		// toward 15 at rate 3.
		int dist = checked((int)Vector3.Distance(target.position, transform.position));
		if (dist > 50000) camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, 5, Time.deltaTime * 1f);
		else if (dist > 35000) camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, 10, Time.deltaTime * 2f);
		else if (dist > 25000) camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, 15, Time.deltaTime * 3f);
		else if (dist > 12500) camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, 20, Time.deltaTime * 4f);
		else camera.fieldOfView = Mathf.Lerp(camera.fieldOfView, 30, Time.deltaTime * 5f);
		// Aims at where the target will be ten frames ahead, so the target needs a Rigidbody.
		Quaternion hitAtHalfPower = Quaternion.LookRotation((target.position + target.rigidbody.velocity*Time.deltaTime*10) - transform.position);
		transform.rotation = Quaternion.Slerp(transform.rotation, hitAtHalfPower, Time.deltaTime*4);
	}
	
	public void SelectTarget()
	{
		List<Transform> possibleTargets = new List<Transform>();
		// Searches 25000 units around the parent, so this object needs a parent, using the main
		// camera's culling mask as the layer filter.
		Collider[] colliders = Physics.OverlapSphere(transform.parent.position, 25000, Zigfrak.game.mainCamera.cullingMask);
		for (int i = 0; i < colliders.Length; i++)
		{
			if (colliders[i] == null) continue;
			if (!colliders[i].gameObject.active) continue;
			if (!colliders[i].rigidbody) continue;
			if (colliders[i].collider.isTrigger) continue;
			if (colliders[i].name == ignoreTargetName) continue;
			if (!colliders[i].GetComponent<TargetAcquire>()) continue;
			
			possibleTargets.Add(colliders[i].transform);
		}
		// With no candidates the previous target is kept, even if it is now null or inactive.
		if (possibleTargets.Count == 0) return;
		target = possibleTargets[UnityEngine.Random.Range(0, possibleTargets.Count)];
		transform.LookAt(target);
	}
}
