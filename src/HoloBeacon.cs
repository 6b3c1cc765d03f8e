/*
 * Launches spawned units from an item's owner in coroutine steps: it reads the owner, preorders
 * the unit type, waits three seconds, then deploys beaconCount units half a second apart. Each
 * unit copies the owner's position, velocity, faction and target, then either gets a backward
 * impulse or becomes a hologram of the owner. The beacon destroys itself when done.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class HoloBeacon : MonoBehaviour {
public 	int beaconCount = 8;
private 	Item item;
public 	string unitName = "Holoship";
private 	Transform owner;
private 	CombatUnit ownerUnit;
public 	int ttl = 60;
public 	Material[] holoMaterials;
private 	int targetIndex;
private 	List<Transform> targets;
public 	bool splitTargets;
	public bool divertTarget;
private 	CombatUnit unit;
public 	void Awake () {
	item = GetComponent<Item>();
}
public 	void OnEnable () {
	StartCoroutine(SlowUpdate());
}
private 	IEnumerator SlowUpdate () {
	yield return new WaitForSeconds(0.125f);
	if (item.owner) {
		owner = item.owner;
		ownerUnit = item.owner.GetComponent<CombatUnit>();
	}
	// Without an owner the coroutine ends here, before any unit is deployed.
	if (!owner) {
		yield break;
	}
	if (owner == Zigfrak.player) {
		string unitsString;
		// beaconCount 1 prints "Holoship", while 8 prints "Holoships".
		if (beaconCount <= 1) unitsString = unitName;
		else unitsString = unitName + "s";
		StatusConsole.Write("Preparing to launch " + unitsString + "...");
	}
	bool preordered = false;
	// Preorder runs only when the prespawner has no entry for this name, and preordered is set
	// only when Preorder reports it did not already have one.
	if (UnitPrespawner.current.units == null || !UnitPrespawner.current.units.ContainsKey(unitName)) {
		bool alreadyHad = UnitPrespawner.current.Preorder(unitName);
		if (!alreadyHad) preordered = true;
	}
	if (preordered) {
		// A fresh preorder pulls the next refill to at most 2.5 seconds from now and never pushes
		// it later.
		if (UnitPrespawner.current.nextRefillTime > Time.time + 2.5f) {
			UnitPrespawner.current.nextRefillTime = Time.time + 2.5f;
		}
	}
	yield return new WaitForSeconds(3);
	// Targets are gathered once, before the first deploy, so the round-robin list stays fixed for
	// the whole burst.
	if (splitTargets) FindTargets();
	for (int i = 0; i < beaconCount; i++) {
		yield return new WaitForSeconds(0.5f);
		Deploy();
	}

	if (divertTarget) {
		// unit holds the last deployed unit, so everything targeting the owner is pointed at it,
		// or cleared if it is gone or inactive.
		foreach (TargetAcquire ta in TargetAcquire.allTargets) {
			if (ta.combatTarget == item.owner) {
				if (unit && unit.gameObject.active) {
					ta.SetTarget(unit.transform);
				}
				else {
					ta.SetTarget(null);
				}
			}
		}
	}
	Destroy(transform.gameObject);
}
public void Deploy () {
	// Destroying the beacon also stops its running coroutine, so no further units deploy.
	if (!ownerUnit || !ownerUnit.gameObject.active) {
		Destroy(transform.gameObject);
		return;
	}
	int level = ownerUnit.kc.GetMetric(Metric.Level);
	unit = CombatUnit.Spawn(unitName, level, true);
	// Ignoring the owner's collider and making the unit a trigger lets it appear at the owner's
	// position without a collision.
	Physics.IgnoreCollision(unit.collider, owner.collider);
	DestroyOnEvent.Register(unit.gameObject, ZigEvent.UsedJumpDrive, DestroyMethod.RecycleUnit);
	unit.collider.isTrigger = true;
	TargetAcquire ta = unit.ta;
	TakeDamage td = unit.td;
	TargetAcquire dealerTA = ownerUnit.ta;
	dealerTA.combatTimer = Time.time;
	ta.targetType = dealerTA.targetType;
	ta.faction = dealerTA.faction;
	td.dealer = owner;
	td.dealerTA = dealerTA;
	if (splitTargets) {
		ta.useDealerTarget = false;
		if (targets.Count > 0) {
			
			// Round-robin from the owner's current target: with 3 targets and targetIndex 1, units
			// go to targets 1, 2, 0, 1 and so on.
			ta.SetTarget(targets[targetIndex]);
			targetIndex = (targetIndex+1)% targets.Count;
			
		}
		else {
			// With no eligible targets, every unit falls back to the owner's current target.
			ta.SetTarget(dealerTA.target);
		}
	}
	else if (ownerUnit) {
		ta.useDealerTarget = true;
		if (dealerTA.targetType == TargetType.Friendly) ta.SetTarget(dealerTA.target);
		else ta.SetTarget(dealerTA.combatTarget);
	}
	Transform unitTransform = unit.transform;
	unitTransform.position = owner.position;
	unitTransform.rotation = owner.rotation;
	unit.rigidbody.velocity = owner.rigidbody.velocity;
	unit.Recycle(ttl);
	// Without hologram materials the unit is pushed backward along its facing with a 25000
	// impulse.
	if (holoMaterials == null || holoMaterials.Length == 0) {
		unit.rigidbody.AddForce(unitTransform.forward*-25000, ForceMode.Impulse);
	}
	else {
		Destroy(unit.GetComponent<Dock>());
		unit.gameObject.AddComponent<TextureOffset>();
		unitTransform.name = "Hologram of " + owner.name;
		MeshFilter ownerMesh = owner.GetComponent<MeshFilter>();
		MeshFilter unitMesh = unit.GetComponent<MeshFilter>();
		if (ownerMesh && unitMesh) {
			unitMesh.mesh = ownerMesh.mesh;
		}
		unitTransform.localScale = owner.localScale;

		foreach (Renderer r in unitTransform.GetComponentsInChildren(typeof(Renderer))) r.materials = holoMaterials;
		Beam beam = unit.GetComponentInChildren<Beam>();
		// A child Beam, if present, is aimed back at the owner.
		if (beam) beam.target = owner;
	}
}
private 	void FindTargets () {
	// Keeps active, targetable entries that pass the dummy and imposter rules and have a
	// non-projectile TakeDamage; friendly-mode owners keep non-hated factions and others keep only
	// hated ones.
	targets = new List<Transform>();
	TargetAcquire dealerTA = ownerUnit.ta;
	int index = 0;
	foreach (TargetAcquire ta in TargetAcquire.allTargets) {
		if (ta == null) continue;
		if (!ta.gameObject.active) continue;
		if (!ta.targetable) continue;
		Transform test = ta.transform;
		if (test == transform) continue;
		if (dealerTA.isDummy && test != Zigfrak.player) continue;
		if (ta.isDummy && !dealerTA.isPlayer) continue;
		if (dealerTA.isImposter && test == Zigfrak.player) continue;
		if (ta.isImposter && dealerTA.isPlayer) continue;
		TakeDamage td = ta.GetTakeDamage();
		if (!td) continue;
		if (td.isProjectile) continue;
		Faction faction = ta.faction;
		if (dealerTA.targetType == TargetType.Friendly) {
			if (dealerTA.ReputationForFaction(faction) == Reputation.Hated) continue;
			// index counts only added entries, so targetIndex points at the owner's target inside
			// the list, and it stays at its previous value if that target is absent.
			if (test == dealerTA.target) targetIndex = index;
		}
		else {
			if (dealerTA.ReputationForFaction(faction) != Reputation.Hated) continue;
			if (test == dealerTA.combatTarget) targetIndex = index;
		}
		targets.Add(test);
		index++;
	}
}
}
