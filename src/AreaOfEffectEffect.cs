/*
 * Applies a one-shot area effect on its first Update. It gathers each active CombatUnit within
 * radius whose faction the hit's dealer hates, splits the hit amount evenly among them, and
 * applies the effect item to each victim's inventory. The item is recycled on every path.
 */
using System.Collections.Generic;
using UnityEngine;

public class AreaOfEffectEffect : MonoBehaviour {
	public float radius = 25000;
	public Item effect;
	public float chance = 1.0f;

	private Item item;

	public void Awake(){
		item = transform.GetComponent<Item>();
	}

	public void Update(){
		// Random.value lies in 0..1, so a chance of 1 always proceeds.
		if(Random.value > chance){
			item.Recycle();
			return;
		}

		DamageHitInfo info = GetComponent<DamageHitInfo>();
		float amount = info.amount;
		TakeDamage dealerTD = info.dealerTD;
		var dealerTA = dealerTD.ta;

		CombatUnit hurtVictim;
		var victims = new List<CombatUnit>();
		// Only colliders on layers the main camera renders are found.
		Collider[] collidersInRange = Physics.OverlapSphere(transform.position, radius, Zigfrak.game.mainCamera.cullingMask);

		foreach(Collider colliderInRange in collidersInRange){
			hurtVictim = colliderInRange.GetComponent<CombatUnit>();

			if(hurtVictim == null || !hurtVictim.gameObject.active)
				continue;

			if(dealerTA.ReputationForFaction(hurtVictim.ta.faction) != Reputation.Hated)
				continue;

			victims.Add(hurtVictim);
		}

		if(victims.Count == 0){
			victims = null;
			item.Recycle();
			return;
		}

		// For example, 300 damage across 3 victims gives 100 each. The share is truncated to an
		// int when it is handed to the effect.
		float proportionedDamage = amount / (victims.Count * 1.0f);

		foreach(CombatUnit victim in victims){
			Item deathEffect = effect.ApplyEffect(victim.inventory, effect.timeToLive);

			if(deathEffect){
				deathEffect.SetEffectInfo((int)proportionedDamage, dealerTD, victim.td);
			}
		}

		item.Recycle();
	}
}
