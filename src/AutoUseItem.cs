using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class AutoUseItem : MonoBehaviour {
	public bool npcOnly;
	public AutoUseCase useCase;
	public float threshold;
	public AutoUseCase [] additionalUseCases;
	/// <summary>
	/// Must be at least as long as additionalUseCases, since it is indexed by the same position.
	/// </summary>
	public float [] additionalThresholds;
	Item item;
	Inventory inventory;
	TakeDamage td;
	Dock dock;
	public bool stationsCanUse;
	public virtual void Awake() {
		item = (Item)GetComponent(typeof(Item));
	}
	public virtual void OnEnable() {
		StartCoroutine(SlowUpdate());
	}
	IEnumerator SlowUpdate() {
		float sleepTime = 0;

		if ( item.type == ItemType.Armor || item.type == ItemType.Overshield || item.type == ItemType.Shield)
			sleepTime = item.timeToLive;
		else
			sleepTime = Mathf.Clamp( item.Cooldown() * 0.25f + Time.deltaTime * 2, 0.5f, 5 );

		while (true) {
			yield return new WaitForSeconds(sleepTime);
			_SlowUpdate();
		}
	}
	void _SlowUpdate() {
		if ( !item ) return;
		if ( !item.owner || !item.ownerInventory ) return;
		if ( npcOnly && item.owner == Zigfrak.player ) return; // Stop it if npc only and owner is player
		if ( !item.IsCooldownOver() || !item.InRequiredArea() ) return; // Stop it if outside cooldown or not in required area
		if ( item.type == ItemType.Armor || item.type == ItemType.Overshield || item.type == ItemType.Shield ) // Armor and shields only work while equipped
			if ( !item.inUseByPort ) return;
		inventory = item.ownerInventory;
		if ( !inventory.ItemMeetsLevelReq(item) ) return; // Stop it if item does not meet level requirement
		CombatUnit owner = inventory.combatUnit;
		if ( !owner ) return;
		dock = owner.dock;
		td = owner.td;
		// td is taken from the owner each pass and is assumed non-null here.
		if ( !item.canUseWhileDisabled && td.IsUnitDisabled() ) return; // Stop it if item can't be used while disabled
		if ( !stationsCanUse && owner.type == UnitType.Station ) return; // Don't consume on stations if not stationsCanUse
		if ( !EvaluateThreshold( threshold, useCase ) ) return; // Stop it if main threshold not met
		if ( additionalUseCases != null ) { // Check additional cases
			for ( int i = 0; i < additionalUseCases.Length; i++ ) {
				if ( !EvaluateThreshold( additionalThresholds[i], additionalUseCases[i] ) ) return; // Stop it
			} // This won't stop it as we want all thresholds to be true
		}

		// Consume the item. No more checks should be performed past here.
		if (item.type == ItemType.Armor || item.type == ItemType.Overshield) {
			Armor armor = GetComponent<Armor>();
			armor.ApplyEffect(item.subItem);
		} else if (item.type == ItemType.Shield) {
			Shield shield = GetComponent<Shield>();
			shield.ApplyEffect(item.subItem);
		} else
			item.ConsumeFromInventory(inventory);
	
	}
	public virtual bool EvaluateThreshold(float thisThreshold, AutoUseCase thisUseCase) {
		bool met = false;
		switch( thisUseCase ) {
		case AutoUseCase.Health:
			// Thresholds are fractions: 0.3 with maxHealth 200 fires at health 60 or less.
			if ( td.health <= td.maxHealth * 1.0f * thisThreshold )
				met = true;
			break;
		case AutoUseCase.Shield:
			if ( td.shield <= td.maxShield * 1.0f * thisThreshold )
				met = true;
			break;
		case AutoUseCase.HealthAndShield:
			if ( td.health + td.shield <= ( td.maxHealth + td.maxShield ) * 1.0f * thisThreshold )
				met = true;
			break;
		case AutoUseCase.InCombat:
			if ( td.InCombat() ) met = true;
			break;
		case AutoUseCase.OutOfCombat:
			if ( !td.InCombat() ) met = true;
			break;
		case AutoUseCase.Docking:
			if ( dock && dock.dockingState == DockingState.Docking ) met = true;
			break;
		// Random treats the threshold as a chance per check; 0.1 fires about one check in ten.
		case AutoUseCase.Random:
			if ( Random.value < thisThreshold )
				met = true;
			break;
		}
		return met;
	}
}
