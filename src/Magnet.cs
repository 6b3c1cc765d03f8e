/*
 * Applies explosion forces to this object's own rigidbody, one from each collider found within
 * radius. A negative force pulls it toward them.
 */
using UnityEngine;

[System.Serializable]
public class Magnet : MonoBehaviour {
	public int radius=5000;		// m
	public int force=-500;
	public bool ignoreSameFaction;
	
	private Collider[] colliders;
	private float rescanTime;
	
    public void FixedUpdate ()
    {
		if(Time.time > rescanTime)
		{
			// Rescanning once per second reuses possibly stale colliders between scans, which the
			// null check below skips.
			colliders = Physics.OverlapSphere (transform.position, radius, Zigfrak.game.mainCamera.cullingMask);
			rescanTime=Time.time+1;
		}
		
		if(colliders == null || colliders.Length == 0)return;
		
		foreach(var c in colliders)
		{
			if(!c)continue;
			
			if(ignoreSameFaction)
			{
				TakeDamage tDamage = transform.GetComponent<TakeDamage>();
				if(tDamage.dealer)
				{
					TargetAcquire tA1 = c.transform.GetComponent<TargetAcquire>();
					if(!tA1)continue;
					TargetAcquire tA2 = tDamage.dealer.GetComponent<TargetAcquire>();
					if(!tA2)continue;
					// With a dealer set, only colliders whose faction the dealer hates exert
					// force; without one, every collider does.
					if(tA2.ReputationForFaction(tA1.faction) != Reputation.Hated)continue;
				}
			}
			
			rigidbody.AddExplosionForce (force, c.transform.position, radius);
		}
	}
}
