/*
 * Pulls or pushes nearby non-kinematic rigidbodies relative to this object's position on every
 * physics step. It rescans an OverlapSphere of the given radius on the main camera's culling mask
 * every 1.25 seconds and reuses the cached colliders between scans. Optional name filters restrict
 * which bodies are affected, and it skips itself, its parent and the TakeDamage dealer.
 */
using UnityEngine;

[System.Serializable()]
public class ForceField : MonoBehaviour
{
	public float gravity;
	public float radius;
	public bool attenuate;
	
	private float falloff;
	
	private TakeDamage	td;
	
	public string requireParentName;
	public string requireObjectName;
	
	public bool playerOnly;
	
	private Collider[] colliders;
	
	private float rescanTime;
	
	public Vector3 torque;
	
	public ForceField()
	{
		gravity = 1;
		radius = 10000;
		attenuate = true;
		requireParentName = string.Empty;
		requireObjectName = string.Empty;
	}
	
	public virtual void  Awake ()
	{
		td = transform.GetComponent<TakeDamage>();
	}
	
	public virtual void  FixedUpdate ()
	{
		if (Time.time > rescanTime && Zigfrak.game)
		{
			colliders = Physics.OverlapSphere(
				transform.position,
				radius,
				Zigfrak.game.mainCamera.cullingMask
			);
			
			rescanTime = Time.time + 1.25f;
		}
		
		if (colliders == null || colliders.Length == 0)
		{
			return;
		}
		
		foreach (Collider c in colliders)
		{
			if (!c)
			{
				continue;
			}
			
			if (!c.rigidbody)
			{
				continue;
			}
			
			if (c.rigidbody.isKinematic)
			{
				continue;
			}
			
			if (requireParentName != string.Empty && (!c.transform.parent || c.transform.parent.name != requireParentName))
			{
				continue;
			}
			if (requireObjectName != string.Empty && c.transform.name != requireObjectName)
			{
				continue;
			}
			
			if (c.transform == transform)
			{
				continue;
			}
			// what if we are the parent?
			if (c.transform == transform.parent)
			{
				continue;
			}
			
			// don't push whoever fired us
			if (td && td.dealer == c.transform)
			{
				continue;
			}
			if (td && td.dealer == c.transform.parent)
			{
				continue;
			}
			
			float a;
			
			if (attenuate)
			{
				// Linear falloff scaled by mass: at a radius of 10000, a body 2500 away gets 1 -
				// 0.25 = 0.75 times its mass, and bodies beyond the radius clamp to 0.
				a = 1 - Vector3.Distance(transform.position, c.transform.position) / radius;
				if (a < 0)
					a = 0;
				a *= c.rigidbody.mass;
			}
			else
			{
				a = 1;
			}
			
			var d = transform.position - c.transform.position;
			d.Normalize();
			
			// With playerOnly set, every body except the player is pushed away instead of pulled.
			if (playerOnly && c.transform != Zigfrak.player)
				d *= -1;
			
			c.rigidbody.AddForce(d * a * gravity);
			
			// The torque is local, is not attenuated by distance, and applies whenever the body's
			// rotation is not frozen.
			if (!c.rigidbody.freezeRotation && torque != Vector3.zero)
				c.rigidbody.AddRelativeTorque(torque);
		}
	}
}
