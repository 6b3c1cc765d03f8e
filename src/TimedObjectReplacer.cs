/*
 * After timeToLive seconds from each enable, spawns replaceWithPrefab through Recycler at this
 * object's position, rotation and parent, then deactivates this object through Recycler.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class TimedObjectReplacer : MonoBehaviour {
	public float timeToLive;
	public Transform replaceWithPrefab;
	
	public virtual void OnEnable ()
	{
		StartCoroutine(SlowUpdate());
	}

	IEnumerator SlowUpdate() {
		yield return new WaitForSeconds(timeToLive);
		Transform replacement = Recycler.Activate(replaceWithPrefab, transform.position, transform.rotation);
		replacement.parent = transform.parent;
		Recycler.Deactivate(gameObject);
	}
}
