/*
 * After delay seconds from enable, splits into missileCount projectiles and then deactivates
 * itself. With a TargetAcquire and splitTargets set, Detonate collects the hated, targetable
 * non-projectile objects, applying the dummy and imposter rules. LaunchProjectile then hands those
 * targets out round-robin, starting with the current combat target. Without splitTargets, every
 * projectile aims at the combat target. Each projectile gets the dealer, the crit and debuff
 * chances, the explosion stats, an equal share of damage, this object's velocity and a random
 * push.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class MultiMissile : MonoBehaviour
{

	public Transform missilePrefab;
	public int missileCount = 4;
	public float delay = 0.5f;
	
	public bool splitTargets = true;
	public float separationForce = 2500.0f;
	
	TargetAcquire ta;
	TakeDamage td;
	int targetIndex;
	List<Transform> targets;
	
	
	public virtual void Awake ()
	{
		ta = GetComponent<TargetAcquire>();
		td = GetComponent<TakeDamage>();
	}
	

	public virtual void OnEnable ()
	{
		StartCoroutine(Detonate());
	}
	
	IEnumerator  Detonate ()
	{
		yield return new WaitForSeconds( delay );
		
		// The list is rebuilt on each detonation because the object is recycled and enabled again.
		targets = new List<Transform>();
		targetIndex = 0;
		
		// The counter i rises only for accepted targets, so it matches list positions and lets
		// targetIndex point at the combat target.
		int i = 0;
		if( ta && splitTargets ) 
		{
			foreach( TargetAcquire t in TargetAcquire.allTargets)
			{
				if(t == null) continue;
				if(!t.gameObject.active) continue;
				if(!t.targetable) continue;
				
				Transform thisTransform = t.transform;
				
				if( thisTransform == transform ) continue;
				
				
				if(ta.ReputationForFaction(t.faction) != Reputation.Hated) continue;
				
				//dummies target player
				if( ta.isDummy && thisTransform != Zigfrak.player) continue;
				//player doesn't target dummies
				if( t.isDummy && !ta.isPlayer) continue;

				
				//imposters don't target player
				if( ta.isImposter && thisTransform == Zigfrak.player) continue;
				//player doesn't target imposters
				if( t.isImposter && ta.isPlayer) continue;
				
				
				TakeDamage thisTD = t.GetTakeDamage();
				
				if( !thisTD ) continue;
				// Other projectiles are never chosen as targets.
				if( thisTD.isProjectile ) continue;
				
				targets.Add( thisTransform );
				if( thisTransform == ta.combatTarget ) targetIndex = i;
				i++;
			}
		}
		
		// The counter i is reused here only as a missile counter.
		for( i = 0; i < missileCount; i++ )
		{
			Transform projectile = Recycler.Activate(missilePrefab, transform.position, transform.rotation);
			LaunchProjectile(projectile);
		}
		
		Recycler.Deactivate( gameObject );
		// Health is zeroed after deactivation.
		td.health = 0;
	}
	
	void  LaunchProjectile (Transform projectile)
	{
		// The projectile's collider is made a trigger.
		projectile.collider.isTrigger = true;
		
		TakeDamage projectileTD = projectile.GetComponent<TakeDamage>();
		// State left from the projectile's last use is reset before the values are copied over.
		projectileTD.ResetStates();
		projectileTD.dealer = td.dealer;
		projectileTD.dealerTA = td.dealerTA;
		projectileTD.dealerTD = td.dealerTD;
		projectileTD.debuffChance = td.debuffChance;
		projectileTD.critChance = td.critChance;
		
		if( ta )
		{
			TargetAcquire projectileTA = projectile.GetComponent<TargetAcquire>();
			if(projectileTA)
			{
				projectileTA.ResetStates();
				projectileTA.faction = ta.faction;
				projectileTA.isPlayer = ta.isPlayer;
				if( splitTargets )
				{
					// With an empty list no target is set, so the projectile keeps whatever
					// ResetStates left.
					if( targets != null && targets.Count > targetIndex ) 
					{
						projectileTA.SetTarget(targets[targetIndex]);
						// With 3 targets and a starting index of 1, four missiles go to 1, 2, 0
						// and 1.
						targetIndex = (targetIndex + 1) % targets.Count;
					}
				}
				else projectileTA.SetTarget(ta.combatTarget);
			}
		}
		
		// For example, 100 damage split over 4 missiles gives 25 each.
		projectileTD.damageValue = td.damageValue / missileCount;
		projectileTD.explosionDamage = td.explosionDamage;
		projectileTD.explosionRange = td.explosionRange;
		projectileTD.explosionForce = td.explosionForce;
		
		projectile.parent = transform.parent;
		projectile.localScale = transform.localScale;
		projectile.name = missilePrefab.name;
		
		Rigidbody rb = projectile.rigidbody;
		if(rb)
		{
			// Each projectile starts with this object's velocity and is then pushed in a random
			// direction to spread them apart.
			rb.velocity = rigidbody.velocity;
			rb.AddForce( UnityEngine.Random.insideUnitSphere * separationForce );
		}
		projectileTD.isProjectile = true;
		Recycler.Deactivate( projectile.gameObject, 20 );
	}

	public virtual void Main()
	{
	}
	
}
