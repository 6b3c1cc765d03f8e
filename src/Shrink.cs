/*
 * Shrinks the object linearly from its starting scale toward 0.01 over ttl seconds, then recycles
 * or destroys it; ResetStates restarts the shrink.
 */
using UnityEngine;

// Simple item that slowly shrinks until death (or deactivation) of parent.

[System.Serializable]
public class Shrink:MonoBehaviour {
	public float ttl = 10;
	public bool recycle = true;

	private Vector3 startScale;
	private Vector3 endScale = new Vector3(.01f, .01f, .01f);
	private float destroyTime;

	private Transform _transform;

	public void Start() {
		_transform = transform;
		startScale = _transform.localScale;
		destroyTime = Time.time + ttl;
	}

	public void ResetStates() {
		_transform.localScale = startScale;
		destroyTime = Time.time + ttl;
	}

	public void Update() {
		if(Time.time > destroyTime) {
			if(recycle) Recycler.Deactivate(gameObject);
			else Destroy(gameObject);
		} else {
			// This is the fraction of ttl already elapsed: with ttl 10 and 4 seconds left, 1 -
			// 4/10 = 0.6.
			float normalizedTime = 1 - (destroyTime - Time.time) / ttl;
			_transform.localScale = Vector3.Lerp(startScale, endScale, normalizedTime);
		}
	}
}
