using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable()]
public class Flocker : MonoBehaviour
{
	public float speed;

	public float minDistance;
	private float sqrMinDistance;
	public float maxDistance;
	private float sqrMaxDistance;
	
	private float cohesionRange;
	
	public float rotationSpeed;
	
	private Dictionary<Collider, bool> seen;
	
	private Dictionary<Transform, TargetAcquire> tas;
	private Dictionary<Transform, bool> thrust;
	private Dictionary<Transform, Transform> meshes;
	
	public Flocker()
	{
		speed = 12500;
		minDistance = 10000;
		maxDistance = 40000;
		rotationSpeed = 5;
		seen = new Dictionary<Collider, bool>();
		tas = new Dictionary<Transform, TargetAcquire>();
		thrust = new Dictionary<Transform, bool>();
		meshes = new Dictionary<Transform, Transform>();
	}
	
	public virtual void  Awake ()
	{
		// Squared thresholds let the distance checks compare sqrMagnitude without a square root.
		sqrMinDistance = minDistance * minDistance;
		sqrMaxDistance = maxDistance * maxDistance;
		
		// Neighbours are searched in twice the max spacing, which is 80000 by default.
		cohesionRange = maxDistance * 2;
	}
	
	public virtual void  OnEnable ()
	{
		StartCoroutine(SlowUpdate());
	}
	
	private IEnumerator SlowUpdate ()
	{
		while (true)
		{
			// The wait is three times the current frame time, so the flocking rate follows frame
			// rate.
			yield return new WaitForSeconds(Time.deltaTime * 3);
			// The next pass waits until this one has finished, so passes never overlap.
			yield return StartCoroutine(Flock());
		}
	}
	
	private IEnumerator Flock ()
	{
		// seen is shared across all leaders, so a collider is steered by the first leader whose
		// sphere contains it.
		seen.Clear();
		
		var iteration = 0;
		
		foreach (Transform l in transform)
		{
			// Every tenth leader or neighbour yields, which spreads one pass over several frames.
			if (++iteration % 10 == 0)
			{
				yield return null;
			}
			var leader = l;

			// A leader can be destroyed or disabled during the yields above.
			if (leader == null || !leader.gameObject.active)
			{
				continue;
			}
			
			//cache the mesh component if needed
			CacheComponents(leader);
			
			Transform target = null;
			
			//cache the target for the function below if we can
			//(collisions seem to be erratic about whether or not they contain
			//everything...)
			if (tas.ContainsKey(leader) && tas[leader])
			{
				target = tas[leader].target;
			}
			
			ModifyLeaderRotation(leader, target);
			
			foreach (Collider c in Physics.OverlapSphere(
				leader.position,
				cohesionRange,
				Zigfrak.game.mainCamera.cullingMask
			))
			{
				//don't repeat yourself
				if (seen.ContainsKey(c))
				{
					continue;
				}
				
				seen[c] = true;
				
				if (++iteration % 10 == 0)
				{
					yield return null;
				}
				
				if (leader == null || !leader.gameObject.active)
				{
					continue;
				}
				
				//only enemies you can hurt are fun to fly with
				//...well, or players
				if (c == null || !c.gameObject.active || !c.rigidbody)
				{
					continue;
				}
				
				var neighbor = c.transform;
				
				//only where cohesion is desired
				if (neighbor == leader || leader.parent != neighbor.parent)
				{
					continue;
				}
				
				CacheComponents(neighbor);
				
				//share the love
				if (tas.ContainsKey(neighbor) && tas[neighbor] && tas[neighbor].target != target)
					tas[neighbor].SetTarget(target);
				
				ModifyNeighborRotation(leader, neighbor, target);
			}
		}
	}
	
	public virtual void  FixedUpdate ()
	{
		foreach (Transform flockee in transform)
		{
			if (!flockee.rigidbody || !thrust.ContainsKey(flockee) || !thrust[flockee])
			{
				continue;
			}
			
			// Thrust is along -forward, because this setup treats -forward as facing the way of
			// travel.
			flockee.rigidbody.AddForce(flockee.forward * speed * -1);
		}
	}
	
	public virtual void  LateUpdate ()
	{
		foreach (Transform flockee in transform)
		{
			//only flock effectors have a valid mesh
			if (!meshes.ContainsKey(flockee))
			{
				continue;
			}
			
			Vector3 direct;
			
			//static objects (bullets, missiles, whatever) are moving in the
			//right direction right now
			if (!flockee.rigidbody || flockee.rigidbody.velocity.sqrMagnitude < 10000)
			{
				direct = flockee.forward;
			}
			//...but if they're not, well, we might as well attempt to smooth
			//them out a bit
			else
			{
				direct = flockee.rigidbody.velocity;
			}
			
			meshes[flockee].rotation = Quaternion.Lerp(meshes[flockee].rotation,
				Quaternion.LookRotation(direct * -1, flockee.up),
				Time.deltaTime * rotationSpeed);
		}
	}
	
	/******************/
	/* FUNCTION CODES */
	/******************/
	
	private FlockingFunction ChooseLeaderFlockingFunction (
		Transform leader, Transform target
	)
	{
		//no target = move w/ the group
		if (!target)
		{
			return FlockingFunction.MoveWithFlock;
		}
		
		// With the defaults, a distance under 10000 avoids, over 40000 intercepts, and anything
		// between moves with the flock.
		var sqrDist = (leader.position - target.position).sqrMagnitude;
		
		//too close: avoid
		if (sqrDist < sqrMinDistance)
		{
			return FlockingFunction.AvoidTarget;
		}
		
		//too far: approach
		else if (sqrDist > sqrMaxDistance)
		{
			return FlockingFunction.InterceptTarget;
		}
		
		//just right: move with the group
		else
		{
			return FlockingFunction.MoveWithFlock;
		}
	}
	
	private FlockingFunction ChooseNeighborFlockingFunction (
		Transform leader, Transform neighbor, Transform target
	)
	{
		var sqrDist = (neighbor.position - leader.position).sqrMagnitude;
		float sqrDistel = 0;
		
		if (target)
		{
			sqrDistel = (neighbor.position - target.position).sqrMagnitude;
		}
		
		//too close to the target: avoid the target
		if (target && sqrDistel < sqrMinDistance)
		{
			return FlockingFunction.AvoidTarget;
		}
		//too close to the leader: avoid the leader
		else if (sqrDist < sqrMinDistance)
		{
			return FlockingFunction.AvoidLeader;
		}
		
		//too far from the target: approach the target
		else if (target && sqrDistel > sqrMaxDistance)
		{
			return FlockingFunction.InterceptTarget;
		}
		//too far from your leader: approach the leader
		else if (sqrDist > sqrMaxDistance)
		{
			return FlockingFunction.InterceptLeader;
		}
		//just right: fly next to your leader
		else
		{
			return FlockingFunction.MoveWithFlock;
		}
	}
	
	//do flock-ish things with our leader
	private void ModifyLeaderRotation (
		Transform leader, Transform target
	)
	{
		//determine our approach
		var choiceFunction = ChooseLeaderFlockingFunction(leader, target);
		
		var dLook = Vector3.zero;
		
		//it's the edge of the universe and we need to turn around, but NOW
		if (choiceFunction == FlockingFunction.AvoidTarget)
		{
			// In this -forward setup, facing toward the target makes the ship thrust away from it.
			dLook = target.position - leader.position;
			
			// The thrust flag is read in FixedUpdate on the next physics step.
			thrust[leader] = true;
		}
		//...and those things over there are ours
		else if (choiceFunction == FlockingFunction.InterceptTarget)
		{
			dLook = leader.position - target.position;
			
			thrust[leader] = true;
		}
		//move with the group
		else
		{
			if (target)
			{
				dLook = leader.position - target.position;
			}
			
			thrust[leader] = false;
		}
		
		//nothing to look at
		if (dLook == Vector3.zero)
		{
			// LookRotation of a zero vector is undefined, so the turn is skipped.
			return;
		}
		
		//keep the mesh rotation while the leader turns
		var meshOld = default(Quaternion);
		
		if (meshes.ContainsKey(leader))
		{
			meshOld = meshes[leader].rotation;
		}

		//slow down really insane turning
		leader.rotation = Quaternion.Lerp(leader.rotation,
			Quaternion.LookRotation(dLook),
			Time.deltaTime * rotationSpeed);
		
		if (meshes.ContainsKey(leader))
		{
			meshes[leader].rotation = meshOld;
		}
	}
	
	//do flock-ish things with our neighbours
	private void ModifyNeighborRotation (
		Transform leader, Transform neighbor, Transform target
	)
	{
		var choiceFunction =
			ChooseNeighborFlockingFunction(leader, neighbor, target);
		
		var dLook = Vector3.zero;
		
		if (choiceFunction == FlockingFunction.AvoidTarget)
		{
			dLook = target.position - neighbor.position;
			
			thrust[neighbor] = true;
		}
		else if (choiceFunction == FlockingFunction.InterceptTarget)
		{
			dLook = neighbor.position - target.position;
			
			thrust[neighbor] = true;
		}
		else if (choiceFunction == FlockingFunction.AvoidLeader)
		{
			dLook = leader.position - neighbor.position;
			
			thrust[neighbor] = true;
		}
		else if (choiceFunction == FlockingFunction.InterceptLeader)
		{
			dLook = neighbor.position - leader.position;
			
			thrust[neighbor] = true;
		}
		//move with the group
		else
		{
			if (target)
			{
				dLook = neighbor.position - target.position;
			}
			
			thrust[neighbor] = false;
		}
		
		if (dLook == Vector3.zero)
		{
			return;
		}
		
		var meshOld = default(Quaternion);
		
		if (meshes.ContainsKey(neighbor))
		{
			meshOld = meshes[neighbor].rotation;
		}
		
		neighbor.rotation = Quaternion.Lerp(neighbor.rotation,
			Quaternion.LookRotation(dLook),
			Time.deltaTime * rotationSpeed);
		
		if (meshes.ContainsKey(neighbor))
		{
			meshes[neighbor].rotation = meshOld;
		}
	}
	
	//ask whatever needs to be asked once, save the answer
	private void CacheComponents ( Transform flockee )
	{
		if (!meshes.ContainsKey(flockee))
		{
			//take a child with a mesh renderer
			foreach (Transform c in flockee)
			{
				// If several children have a MeshRenderer, the last one found is kept.
				if (!c.GetComponent<MeshRenderer>())
				{
					continue;
				}
				
				meshes[flockee] = c;
			}
		}
		
		//there is a target... maybe.
		if (!tas.ContainsKey(flockee))
		{
			var ta = flockee.GetComponent<TargetAcquire>();
			if (ta)
			{
				tas[flockee] = ta;
			}
		}
	}
}
