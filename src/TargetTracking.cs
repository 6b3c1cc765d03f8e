using UnityEngine;

/// <summary>
/// Estimates time to reach a target and where it will be, for leading shots.
/// </summary>
[System.Serializable]
public class TargetTracking : MonoBehaviour {

	public Transform target;

	public float inputForce;
	public float inputMass = 1;
	public float initialVelocity;
	
	// Outputs
	public float distance;
	public float acceleration;
	public float maxAcceleration;
	public float avgVelocity;
	public float finalVelocity;
	public float collisionTime;
	public float minCollisionTime;
	public int direction;
	public Vector3 relVelocity;
	public Vector3 interceptPos;
	public Vector3 minInterceptPos;
	
	// Locals
	public Rigidbody parentRigidbody;
	public Vector3 myPos;
	public Vector3 tarPos;
	public Vector3 myVel;
	public Vector3 tarVel;

	static string cameraControllerName = "CameraController";

	public virtual void Compute ()
	{
		if (!transform)
			return;

		// Grab a rigidbody if needed
		if (!parentRigidbody) {
			parentRigidbody = transform.rigidbody;
		}
		// Searches the object, then its parent, then its grandparent for a rigidbody; with none
		// found the velocity read below fails.
		if (!parentRigidbody && transform.parent) {
			parentRigidbody = transform.parent.rigidbody;
		}
		if (!parentRigidbody && transform.parent && transform.parent.parent) {
			parentRigidbody = transform.parent.parent.rigidbody;
		}
		// Locational
		myPos = transform.position;
		if (target) {
			tarPos = target.position;
		}
		// Velocity
		myVel = parentRigidbody.velocity;
		if (target && target.name == cameraControllerName) {
			// Special for the camera, which we use as a virtual target point
			tarVel = Camera.main.velocity;
		} else if (target && target.rigidbody) {
			tarVel = target.rigidbody.velocity;
		} else {
			tarVel = Vector3.zero;
		}
		// Acceleration
		acceleration = inputForce / inputMass;
		// Distance
		distance = Vector3.Distance(myPos, tarPos);
		// Calculate average velocity at the time of collision if accel is modeled
		if (acceleration != 0) {
			// Assumes steady acceleration from initialVelocity over the distance, e.g. v0=0, a=8,
			// d=100 gives sqrt(400)=20.
			avgVelocity = Mathf.Sqrt(initialVelocity * initialVelocity + 0.5f * acceleration * distance);
		} else {
			avgVelocity = initialVelocity;
		}
		// Time to run to target
		if (!(avgVelocity > 0)) {
			// Zero or negative speed falls back to one second so the division never runs.
			collisionTime = 1;
		} else {
			collisionTime = distance / avgVelocity;
		}
		
		// Relative velocity from my point of view
		relVelocity = myVel - tarVel;
		// Final velocity at impact
		finalVelocity = initialVelocity + acceleration * collisionTime;
		// Same stuff, for max accel
		float maxVelocity = 0;
		// A zero or negative maxAcceleration uses initialVelocity alone.
		if (!(maxAcceleration <= 0)) {
			maxVelocity = Mathf.Sqrt(initialVelocity * initialVelocity + 0.5f * maxAcceleration * distance);
		} else {
			maxVelocity = initialVelocity;
		}
		if (maxVelocity == 0) {
			minCollisionTime = 1;
		} else {
			minCollisionTime = distance / maxVelocity;
		}
		// Direction of approach
		float futureSeparation = Vector3.Distance(myPos - myVel, tarPos - tarVel);
		if (distance == futureSeparation) {
			// Either neutral
			direction = 0;
		} else if (!(futureSeparation <= distance)) {
			// Or getting closer
			direction = 1;
		} else {
			// Or moving away
			direction = -1;
		}
		
		// Intercept position
		interceptPos = tarPos - relVelocity * collisionTime;
		minInterceptPos = tarPos - relVelocity * minCollisionTime;
	}
	
	public virtual float DistanceAtTime (float time)
	{
		return initialVelocity * time + acceleration * time / 2 * time;
	}
	
	public virtual float VelocityAtTime (float time)
	{
		return initialVelocity + time * acceleration;
	}
}
