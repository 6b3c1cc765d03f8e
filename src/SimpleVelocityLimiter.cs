/*
 * Clamps the rigidbody's speed to maxVelocity each physics step, keeping its direction;
 * SetMaxVelocity keeps the cached square in step.
 */
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(Rigidbody))]
public class SimpleVelocityLimiter:MonoBehaviour {
	public float maxVelocity;
	
	private Rigidbody rb;
	private float sqrMaxVelocity;

	public void Awake() {
		rb = rigidbody as Rigidbody;
		SetMaxVelocity(maxVelocity);
	}
	
	public void SetMaxVelocity(float maxVelocity) {
		this.maxVelocity = maxVelocity;
		sqrMaxVelocity = maxVelocity * maxVelocity;
	}

	public void FixedUpdate() {
		Vector3 velocity = rb.velocity;
		// Comparing squared magnitudes avoids a square root.
		if(velocity.sqrMagnitude > sqrMaxVelocity) rb.velocity = velocity.normalized * maxVelocity;
	}
}
