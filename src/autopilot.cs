/*
 * Drives an AI ship, or the player ship when it is not under manual control. It picks a target,
 * chooses a behavior and an intercept mode, and writes a steering point into Guidance each
 * LateUpdate. A coroutine does the slower decisions at an interval between 0.125 and 1.25 seconds:
 * engagement, thrusters, target, obstacle probes, behavior, follow distances and intercept mode,
 * in that order. LateUpdate uses the results of the last slow pass to build nextPos from the
 * VelocityCalculator data. Avoidance state written by the raycast probes overrides normal steering
 * until it times out or clears.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Needs TakeDamage, TargetAcquire and Guidance on the same object, because Start caches them and
/// later code uses them without null checks; it adds its own VelocityCalculator in Start.
/// </summary>
[Serializable]
public class Autopilot : MonoBehaviour
{
	// states
	public bool engaged = true;
	/// <summary>
	/// Holds engaged as of the previous LateUpdate, so a switch from disengaged to engaged can be
	/// seen once.
	/// </summary>
	private bool wasEngaged;

	// properties
	public Transform target;
	/// <summary>
	/// Zero acts as a special mode: the dealer fallback, probe pass and follow-distance
	/// recalculation are skipped, and intercept aims straight at the intercept point.
	/// </summary>
	public float minFollowDistance = 1250.0f;
	public float maxFollowDistance = 2500.0f;

	// calculated
	private float brakingTime;
	/// <summary>
	/// Delay between slow passes, set from calculator.time; it is 0 until the first
	/// CalculateVelocity, so the first passes follow each other frame by frame.
	/// </summary>
	private float sleepTimer;

	// cached references
	private Rigidbody parentRigidbody;
	private Transform myTransform;
	private TakeDamage td;
	private TargetAcquire ta;
	private TargetAcquire targetTA;
	private VectorThrust targetThrust;
	private Guidance guidance;
	private VelocityCalculator calculator;
	private VectorThrust vectorThrust;

	// private
	private Vector3 followOffset;
	public bool useAvoidance = true;
	public bool avoiding;
	private Transform avoidanceTarget;
	private Vector3 nextPos;
	private Vector3 avoidancePosition;
	private float raycastTimer;
	/// <summary>
	/// Cycles 0, 1, 2 to choose which probe runs: line of sight, path and surroundings, or recovery
	/// ray.
	/// </summary>
	private int raycastIndex;
	/// <summary>
	/// Time of the last obstacle hit; avoidance counts as stuck 2.5 seconds later.
	/// </summary>
	private float hitTimer;
	/// <summary>
	/// Time after which avoidancePosition is chosen again; setting it to 0 forces a new choice on
	/// the next pass.
	/// </summary>
	private float avoidanceTimer;
	public static string berserkText = "Berserk!";

	// hold
	public float holdTimer;

	// behavior
	public AutopilotBehavior behavior;

	// intercept
	public InterceptFunction interceptFunction;

	/// <summary>
	/// Clears behavior and target only; avoidance and timers keep their values.
	/// </summary>
	public virtual void ResetStates ()
	{
		behavior = AutopilotBehavior.None;
		target = null;
	}

	public virtual void Start ()
	{
		myTransform = transform;
		followOffset = UnityEngine.Random.insideUnitSphere;

		// cache some references
		parentRigidbody = myTransform.rigidbody;
		td = myTransform.GetComponent<TakeDamage>();
		ta = myTransform.GetComponent<TargetAcquire>();
		guidance = myTransform.GetComponent<Guidance>();
		vectorThrust = myTransform.GetComponent<VectorThrust>();
		// A new VelocityCalculator is added on each Start, and its source fields are set once
		// here.
		calculator = gameObject.AddComponent<VelocityCalculator>();
		calculator.sourceTransform = myTransform;
		calculator.sourceRigidbody = parentRigidbody;
	}

	public virtual void  OnEnable ()
	{
		// Started on each enable; Unity stops the coroutine when the behaviour is disabled, so
		// only one loop runs at a time.
		StartCoroutine( SlowUpdate() );
	}

	private IEnumerator SlowUpdate()
	{
		while( true )
		{
			yield return new WaitForSeconds( sleepTimer );
			_SlowUpdate();
		}
	}

	/// <summary>
	/// The order matters. ToggleThrusters uses nextPos and interceptFunction from the previous
	/// cycle. CheckForCollisions runs before SelectBehavior, so its berserk check sees the old
	/// behavior. The intercept choice reads the follow distances just updated.
	/// </summary>
	private void _SlowUpdate()
	{
		ToggleEngaged();
		ToggleThrusters();

		if ( !engaged )
			return;
		
		SelectTarget();
		CheckForCollisions();
		SelectBehavior();
		UpdateFollowDistance();
		ChooseInterceptFunction();
	}

	public virtual void LateUpdate ()
	{
		
		// On the frame engagement turns on, the probe delay is reset and both probes run at once,
		// so avoidance is known before the first steering point.
		if ( useAvoidance && !wasEngaged && engaged ) // if we're useAvoidance and we've just become engaged...
		{
			raycastTimer = 0;
			CheckForLineOfSight();
			CheckForCollision();
		}
		
		wasEngaged = engaged;
		
		if ( !engaged )
			return;
		
		
		CalculateVelocity();
		Intercept();
		
		// Each frame while engaged, Guidance gets nextPos, which Intercept may have left
		// unchanged.
		guidance.targetPosition = nextPos;
	}

	private void ToggleEngaged ()
	{
		// This only turns engagement off; turning it back on is left to code outside this class.
		if ( Time.time < holdTimer ) // are we holding?
			engaged = false;

		// The player steers by input exactly while the autopilot is disengaged.
		if ( myTransform == Zigfrak.player ) // we're the player
			guidance.useInput = !engaged;

		ta.autoAcquire = engaged;
	}

	private void SelectTarget ()
	{
		// Priority order: docking target (only while already Docking), combat target, general
		// target, then whoever last dealt damage (not when minFollowDistance is 0). Inactive
		// objects are skipped.
		if ( behavior == AutopilotBehavior.Docking && ta.dockingTarget && ta.dockingTarget.gameObject.active )
			target = ta.dockingTarget;
		else if ( ta.combatTarget && ta.combatTarget.gameObject.active )
			target = ta.combatTarget;
		else if ( ta.target && ta.target.gameObject.active )
			target = ta.target;
		else if ( minFollowDistance != 0 && td.dealer && td.dealer.gameObject.active )
			target = td.dealer;
		else
			target = null;
		
		if ( target != null ) // valid target
		{
			// The target's components are looked up again only when the target changes, not on
			// every pass.
			if ( !targetTA || targetTA.transform != target ) // if this is the first time we target this, or the old target is invalid...
			{
				targetTA = target.GetComponent<TargetAcquire>(); // cache reference
				targetThrust = target.GetComponent<VectorThrust>(); // cache reference
			}
		} else
		{
			targetTA = null;
			targetThrust = null;
		}
	}

	private void SelectBehavior ()
	{
		// Berserk ends as soon as the chosen target is no longer the combat target. Docking lasts
		// only while the target is the docking target.
		if ( target == null || !target.gameObject.active || ( behavior == AutopilotBehavior.Berserk && target != ta.combatTarget ) )
			behavior = AutopilotBehavior.None;
		else if ( target == ta.dockingTarget )
			behavior = AutopilotBehavior.Docking;
		else if ( td.ShouldBerserk() )
			SetBehaviorToBerserk();
		else
			behavior = AutopilotBehavior.None;
	}

	private void SetBehaviorToBerserk ()
	{
		// The message is shown only on the change into Berserk and only when a main camera exists.
		if ( Camera.main && behavior != AutopilotBehavior.Berserk )
			CombatConsole.Write( berserkText, Zigfrak.game.orange, myTransform, TakeDamage.hitStyle );
		
		// Berserk drops any current avoidance, and Intercept then heads straight for the target.
		avoiding = false;
		behavior = AutopilotBehavior.Berserk;
	}

	private void CalculateVelocity ()
	{
		// While docking, the full thrust rating is used as acceleration, whether or not thrusters
		// fire. Otherwise the current output counts only while firing.
		if ( vectorThrust && behavior == AutopilotBehavior.Docking ) // differentiation required, as launching ships also report to dock
			calculator.sourceAcceleration = vectorThrust.thrust / parentRigidbody.mass;
		else if ( vectorThrust && vectorThrust.thrustersFiring )
			calculator.sourceAcceleration = vectorThrust.output / parentRigidbody.mass;
		else
			calculator.sourceAcceleration = 0;
		
		if ( target ) // valid target
		{
			calculator.targetTransform = target;
			calculator.targetRigidbody = target.rigidbody;
			if ( targetThrust && targetThrust.thrustersFiring ) // if target has vectorThrust component and it is engaged...
				calculator.targetAcceleration = targetThrust.output / calculator.targetRigidbody.mass;
			else
				calculator.targetAcceleration = 0;
			
			calculator.Compute();
		} else
			calculator.ClearTarget();
		
		if ( vectorThrust )
		{
			float brakingForce = vectorThrust.thrust / parentRigidbody.mass;
			// Speed divided by full-thrust deceleration, then divided by 4. Example: speed 10000
			// with thrust/mass 500 gives 20 s, so brakingTime is 5 s.
			brakingTime = ( parentRigidbody.velocity.magnitude / brakingForce ) / ( 1.0f / 0.25f ); // maximum time needed to reach full stop based on velocity and max braking force
		}
		
		// Sets the next slow-pass delay; a calculator.time of 0.05 gives 0.125, and 3 gives 1.25.
		sleepTimer = Mathf.Clamp( calculator.time, 0.125f, 1.25f );
	}

	private float UpdateFollowDistance ()
	{
		// Docking forces tight distances of 1 to 10 units. These remain after docking ends, and
		// the next non-docking pass recomputes them because minFollowDistance is still above 0.
		if ( behavior == AutopilotBehavior.Docking ) {
			maxFollowDistance = 10;
			minFollowDistance = 1;
		} else if ( minFollowDistance > 0 && target != null && target.collider ) { // targeting and not holding
			// Twice the summed bounding-box diagonals, at least 30000. Example: diagonals 4000 and
			// 3000 give 14000, which is raised to 30000, so minFollowDistance becomes 6000.
			maxFollowDistance = ( ( target.collider.bounds.size.magnitude ) * 2 ) + ( ( collider.bounds.size.magnitude ) * 2 );
			if ( maxFollowDistance < 30000 )
				maxFollowDistance = 30000;
			minFollowDistance = maxFollowDistance * 0.2f;
		}
		return 0;
	}

	private void ChooseInterceptFunction ()
	{
		// Checked top to bottom, first match wins. If none matches, because the distance sits
		// exactly on a bound and braking fits in time, the previous mode is kept.
		if ( target == null ) // no target
			interceptFunction = InterceptFunction.None;
		else if ( behavior == AutopilotBehavior.Berserk ) // berserk!
			interceptFunction = calculator.distance >= minFollowDistance ? InterceptFunction.Intercept : InterceptFunction.None;
		else if ( !avoiding && behavior == AutopilotBehavior.Docking && !( calculator.distance >= minFollowDistance ) ) // no stopping requirements
			interceptFunction = calculator.relativeVelocity.magnitude <= 2500 ? InterceptFunction.Intercept : InterceptFunction.None;
		else if ( avoiding || !( calculator.distance >= minFollowDistance ) ) // we're too close or avoiding
			interceptFunction = InterceptFunction.TooClose;
		else if ( minFollowDistance == 0 ) // no minFollowDistance, continue to intercept
			interceptFunction = InterceptFunction.Intercept;
		else if ( !( calculator.distance <= minFollowDistance ) && !( calculator.distance >= maxFollowDistance ) ) // we're about to be between minFollowDistance and maxFollowDistance
			interceptFunction = calculator.relativeVelocity.magnitude <= 10000 ? InterceptFunction.None : InterceptFunction.MatchVelocity;
		else if ( !( brakingTime <= calculator.time ) ) // won't slow to intercept position before we hit it, so start braking now
			interceptFunction = InterceptFunction.MatchVelocity;
		else if ( !( calculator.distance <= maxFollowDistance ) ) // intercept position behind us
			interceptFunction = InterceptFunction.Intercept;
	}

	private void CheckForCollisions ()
	{	
		if ( minFollowDistance == 0 ) // special case for dockingTarget
			return;
		
		// When avoidance has ended, this pass only forgets the obstacle; probing resumes on the
		// next pass.
		if ( !avoiding && avoidanceTarget )
		{
			avoidanceTarget = null;
		} else
		{
			if ( !useAvoidance || Time.time < raycastTimer ) // used by certain ai calls
				return;
			if ( behavior == AutopilotBehavior.Berserk ) // raycasts don't prevent bump and grind
				return;
			if ( avoiding && Time.time > avoidanceTimer )
			{
				// The avoidance point is the midpoint between the target and where the ship will
				// be in one second, moved by up to 50000 at random. It is kept for 90 s unless an
				// escape or recovery ray finds it blocked.
				Vector3 randomOffset = UnityEngine.Random.insideUnitSphere * 50000; // randomizer
				if ( target != null )
					avoidancePosition = ( ( ( myTransform.position + parentRigidbody.velocity ) + target.position ) * 0.5f ) + randomOffset; // between us and the target
				else
					avoidancePosition = myTransform.position + parentRigidbody.velocity + ( randomOffset * 50000 );
				avoidanceTimer = Time.time + 90.0f;
			}
			
			// Also true whenever the last hit is older than 2.5 s, so an avoidance that has run
			// too long is dropped and the probes run again.
			bool stuck = Time.time > hitTimer + 2.5f; // stuck?
			if ( avoiding ) // already avoiding something
				CheckEscapeVector();
			
			if ( !avoiding || stuck ) // not avoiding
			{
				if ( stuck ) // avoiding but timed out
					avoiding = false;
				if ( target && raycastIndex == 0 ) // check for line of sight
					CheckForLineOfSight();
				else if ( raycastIndex == 1 ) // check for in between
					CheckForCollision();
				else if ( target && raycastIndex == 2 ) // check recovery vector
					CheckRecoveryVector();
			}
			
			if ( !avoiding )
			{
				// The probe kind changes only while not avoiding; the next probe waits 0.75 to
				// 1.75 s.
				raycastTimer = ( Time.time + 0.75f ) + UnityEngine.Random.value;
				raycastIndex++;
				if ( raycastIndex > 2 )
					raycastIndex = 0;
				avoidanceTimer = 0;
			}
		}
	}

	/// <summary>
	/// Any solid hit other than the ship itself on the ray to avoidancePosition resets
	/// avoidanceTimer. The next pass then picks a new avoidance point.
	/// </summary>
	public virtual void  CheckEscapeVector ()
	{	
		Vector3 here = myTransform.position;
		Debug.DrawRay( here, avoidancePosition - here, Color.yellow );
		RaycastHit[] hit = null;
		hit = Physics.RaycastAll( here, avoidancePosition - here, Vector3.Distance( avoidancePosition, here ), Zigfrak.game.mainCamera.cullingMask );
		for( int c = 0; c < hit.Length; c++ )
		{
			if ( hit[c].collider.isTrigger )
				continue;
			if ( hit[c].transform == myTransform ) // hit ourselves
			{
				continue;
			}
			avoidanceTimer = 0;
		}
	}

	/// <summary>
	/// Same check from the target's side: a blocked path between target and avoidance point forces
	/// a new point.
	/// </summary>
	public virtual void CheckRecoveryVector ()
	{
		if ( target == null || !target.gameObject.active )
			return;
		Debug.DrawRay( target.position, avoidancePosition - target.position, Color.magenta );
		RaycastHit[] hit = null;
		hit = Physics.RaycastAll( target.position, avoidancePosition - target.position, Vector3.Distance( avoidancePosition, target.position ), Zigfrak.game.mainCamera.cullingMask );
		for( int c = 0; c < hit.Length; c++ )
		{
			if ( hit[c].collider.isTrigger )
				continue;
			if ( hit[c].transform == target ) // hit our target
			{
				continue;
			}
			avoidanceTimer = 0;
		}
	}

	/// <summary>
	/// Any solid object between the ship and its target starts avoidance. RaycastAll results are
	/// not sorted by distance, so the recorded obstacle is the first found, not always the nearest.
	/// </summary>
	public virtual void CheckForLineOfSight ()
	{
		if ( target == null || !target.gameObject.active ) // no distance check for targeting collisions, only follow
			return;
		Vector3 here = myTransform.position;
		Debug.DrawRay( here, target.position - here, !avoiding ? Color.green : Color.red );
		RaycastHit[] hit = null;
		hit = Physics.RaycastAll( here, target.position - here, Vector3.Distance( target.position, here ), Zigfrak.game.mainCamera.cullingMask );
		for( int c = 0; c < hit.Length; c++ )
		{
			if ( hit[c].collider.isTrigger )
				continue;
			if ( hit[c].transform == myTransform || hit[c].transform == ta.dockingTarget || hit[c].transform == target ) // hit ourselves, our dockingTarget or our target
				continue;
			avoiding = true;
			avoidanceTarget = hit[c].transform;
			hitTimer = Time.time;
			break;
		}
	}

	/// <summary>
	/// Casts along the velocity for minFollowDistance (10000 when it is 0), then checks a sphere of
	/// half that. Example: min 6000 gives a 6000-unit ray and a 3000-unit sphere.
	/// </summary>
	public virtual void CheckForCollision ()
	{
		int here = Zigfrak.game.mainCamera.cullingMask;
		Vector3 there = myTransform.position;
		float toDistance = ( minFollowDistance != 0 ? minFollowDistance : 10000 );
		if ( parentRigidbody.velocity != Vector3.zero ) {
			RaycastHit[] hit = null;
			hit = Physics.RaycastAll( there, parentRigidbody.velocity, toDistance, here );
			for( int c = 0; c < hit.Length; c++ )
			{
				if ( hit[c].collider.isTrigger )
					continue;
				if ( hit[c].transform == myTransform || hit[c].transform == ta.dockingTarget ) // hit ourselves or our dockingTarget blocker
					continue;
				avoiding = true;
				avoidanceTarget = hit[c].transform;
				hitTimer = Time.time;
				break;
			}
		}
		
		if ( avoiding )
			return;
		
		toDistance *= 0.5f;
		Collider[] hit2 = Physics.OverlapSphere( there, toDistance, here );
		for( int c = 0; c < hit2.Length; c++ )
		{
			if ( hit2[c].isTrigger )
				continue;
			if ( hit2[c].transform == myTransform || hit2[c].transform == ta.dockingTarget ) // hit ourselves or our dockingTarget blocker
				continue;
			
			// In the zero-distance mode the target itself does not count as an obstacle, so the
			// ship can close on it.
			if ( target != null && target.gameObject.active && minFollowDistance == 0 && hit2[c].transform == target ) // avoid hiding inside a wormhole
				continue;
			
			avoiding = true;
			avoidanceTarget = hit2[c].transform;
			hitTimer = Time.time;
			break;
		}
	}

	public virtual void CheckForwardVector ()
	{
		float toDistance = ( minFollowDistance != 0 ? minFollowDistance : 10000 );
		if ( parentRigidbody.velocity != Vector3.zero ) {
			RaycastHit[] hit = null;
			hit = Physics.RaycastAll( myTransform.position, myTransform.TransformDirection( myTransform.forward ), toDistance, Zigfrak.game.mainCamera.cullingMask );
			for( int c = 0; c < hit.Length; c++ )
			{
				if ( hit[c].collider.isTrigger )
					continue;
				if ( hit[c].transform == myTransform || hit[c].transform == ta.dockingTarget ) // hit ourselves or our dockingTarget blocker
					continue;
				avoiding = true;
				avoidanceTarget = hit[c].transform;
				hitTimer = Time.time;
				break;
			}
		}
	}

	/// <summary>
	/// Avoidance comes first, then Berserk. When there is no target and no avoidance, nextPos keeps
	/// its last value.
	/// </summary>
	public virtual void Intercept ()
	{
		if ( avoiding ) {
			nextPos = avoidancePosition;
			return;
		}
		
		if ( !target ) // not targeting
			return;
		
		if ( behavior == AutopilotBehavior.Berserk ) // ignore all collisions and intercept functions
		{
			nextPos = target.position;
			return;
		}
		
		Vector3 parentPosition = myTransform.position;
		switch( interceptFunction ) {
		case InterceptFunction.TooClose:
			// Points away from the intercept point. Example: at the origin with the intercept at
			// (0,0,100) and min 6000, nextPos is (0,0,-6000).
			Vector3 towardsTarget = parentPosition - calculator.interceptPosition;
			towardsTarget.Normalize(); // calculate this before further frame updates
			nextPos = parentPosition + ( towardsTarget * minFollowDistance );
			break;
		case InterceptFunction.None:
			nextPos = target.position + calculator.relativeVelocity; // interceptPosition isn't valid unless we're changing courses
			break;
		case InterceptFunction.MatchVelocity:
			// Steering against relative velocity brakes relative to the target. Outside docking
			// and zero-distance mode, the offset adds sideways motion.
			if ( behavior == AutopilotBehavior.Docking || minFollowDistance == 0 ) // we want to stop, so keep it simple - minFollowDistance 0 support
				nextPos = parentPosition - calculator.relativeVelocity;
			else
				nextPos = ( parentPosition - calculator.relativeVelocity ) + ( followOffset * minFollowDistance ); // in a star system, we need a bit of perpendicular motion to get there fast enough, without it, we end up coming to a dead stop, unpredictable
			break;
		case InterceptFunction.Intercept:
			if ( behavior == AutopilotBehavior.Docking ) // get closer
				nextPos = target.position;
			else if ( minFollowDistance == 0 ) // get dangerously close
				nextPos = calculator.interceptPosition;
			else // get pretty close, inside our follow offset
				nextPos = calculator.interceptPosition + ( followOffset * minFollowDistance );
			break;
		}
		
		return;
	}

	private void ToggleThrusters ()
	{
		if ( !vectorThrust )
			return;
		
		// Thrust is off when disengaged or when coasting without avoidance; otherwise it fires
		// only while Guidance reports the nose on nextPos.
		if ( !engaged || ( !avoiding && interceptFunction == InterceptFunction.None ) ) // wE dOnT n33D tHrUsT
			vectorThrust.thrustersFiring = false;
		else
			vectorThrust.thrustersFiring = guidance.IsLookingAt( nextPos );
	}

	public virtual void  OnDrawGizmos ()
	{
		if ( target && minFollowDistance == 0 ) // special case for wormholes
		{
			Color color = new Color();
			if ( vectorThrust && vectorThrust.thrustersFiring )
				color = ( Color.green + Color.white ) * 0.5f;
			else
				color = ( Color.red + Color.white ) * 0.5f;
			Debug.DrawRay( myTransform.position, nextPos - myTransform.position, color );
			Gizmos.color = color;
			Gizmos.DrawWireCube( nextPos, Vector3.one * 500 );
		}
		
		if ( !useAvoidance )
			return;
		
		if ( !myTransform ) // assigned but destroyed
			return;

		// Draws the same radius the overlap check in CheckForCollision uses, colored red for
		// Berserk, yellow for avoiding and green otherwise.
		float toDistance = ( minFollowDistance != 0 ? minFollowDistance : 10000 );
		toDistance *= 0.5f;
		if ( behavior == AutopilotBehavior.Berserk )
			Gizmos.color = Color.red;
		else if ( avoiding )
			Gizmos.color = Color.yellow;
		else
			Gizmos.color = Color.green;
		Gizmos.DrawWireSphere( myTransform.position, toDistance );
	}

	/// <summary>
	/// Lets other components read the distance, time and intercept data computed here.
	/// </summary>
	public virtual VelocityCalculator GetCalculator ()
	{
		return calculator;
	}
}
