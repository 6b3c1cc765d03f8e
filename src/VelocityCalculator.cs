using System;
using UnityEngine;

/// <summary>
/// Lead and closing figures from a source (a gun or a ship) to a target. Set the inputs, call
/// Compute(), then read distance, time, relativeVelocity and interceptPosition.
/// </summary>
[Serializable]
public class VelocityCalculator : MonoBehaviour
{
	public Transform sourceTransform;
	public Rigidbody sourceRigidbody;
	public float sourceAcceleration; // speed gained per second along the way (homing ammo, a thrusting ship)
	public Transform targetTransform;
	public Rigidbody targetRigidbody;
	public float targetAcceleration; // taken along the target's velocity
	public float bulletVelocityMagnitude; // launch speed relative to the source; 0 for a ship

	public float distance;
	public float time; // seconds until the source (or its shot) meets the target
	public Vector3 relativeVelocity; // the source's velocity less the target's
	public Vector3 interceptPosition; // where to aim, seen from the moving source

	private const float maxTime = 3600;

	public virtual void ClearTarget()
	{
		targetTransform = null;
		targetRigidbody = null;
		targetAcceleration = 0;
		distance = 0;
		time = 0;
		relativeVelocity = Vector3.zero;
		interceptPosition = Vector3.zero;
	}

	/// <summary>
	/// Solves |P + V t + A t²/2| = s t + a t²/2 for the smallest positive t, where P and V are the
	/// target's position and velocity relative to the source, s the bullet speed and a the source
	/// acceleration. With no solution the time is distance / s, or for s = 0 the time of closest
	/// approach.
	/// </summary>
	public virtual void Compute()
	{
		if (!targetTransform)
		{
			ClearTarget();
			return;
		}
		Transform source = sourceTransform ? sourceTransform : transform;
		Vector3 sourceVelocity = sourceRigidbody ? sourceRigidbody.velocity : Vector3.zero;
		Vector3 targetVelocity = targetRigidbody ? targetRigidbody.velocity : Vector3.zero;
		Vector3 p = targetTransform.position - source.position;
		Vector3 v = targetVelocity - sourceVelocity;
		Vector3 a = targetVelocity.normalized * targetAcceleration;
		float s = bulletVelocityMagnitude;
		relativeVelocity = sourceVelocity - targetVelocity;
		distance = p.magnitude;

		// The gap left at time t; it starts at the distance and the first t where it reaches zero
		// is found on a growing time grid and then halved down.
		float t0 = 0, t1 = 0.001f, found = -1;
		while (t1 < maxTime)
		{
			if (Gap(p, v, a, s, t1) <= 0)
			{
				for (int i = 0; i < 30; i++)
				{
					float mid = (t0 + t1) * 0.5f;
					if (Gap(p, v, a, s, mid) <= 0) t1 = mid;
					else t0 = mid;
				}
				found = t1;
				break;
			}
			t0 = t1;
			t1 *= 1.25f;
		}
		if (distance == 0) found = 0;
		if (found >= 0) time = found;
		else if (s > 0) time = distance / s;
		else
		{
			float vv = v.sqrMagnitude;
			time = vv > 0 ? Mathf.Clamp(-(p.x * v.x + p.y * v.y + p.z * v.z) / vv, 0, maxTime) : maxTime;
		}
		interceptPosition = targetTransform.position + v * time + a * (0.5f * time * time);
	}

	private float Gap(Vector3 p, Vector3 v, Vector3 a, float s, float t)
	{
		return (p + v * t + a * (0.5f * t * t)).magnitude - (s * t + 0.5f * sourceAcceleration * t * t);
	}
}
