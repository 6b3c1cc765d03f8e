using UnityEngine;

// Regenerating shield that slows depletion of Hit Points.

[System.Serializable]
public class Shield:MonoBehaviour {
	private Item item;
	
	// Damage mitigation should be multiplied against total damage.
	public float mitigation = 1;
	private float originalMitigation;

	public DamageType resistanceType = DamageType.None;
	private DamageType originalResistanceType;

	// Percent of time active. Multiply against Time.deltaTime to have a sane value.
	// Positive value represents recharge rate. Negative value represents deplete rate.
	public float regeneration = 0.05f;
	private float originalRegeneration;
	
	// Flat rate of damage or healing per second.
	public float healthRegeneration;
	private float originalHealthRegeneration;
	
	// Item that is local to us when this shield is equipped.
	private Item originalPeriodicEffect;
	
	// Item that will be delivered when shield is depleted.
	public Item depletionEffect;
	private object originalDepletionEffect;

	public bool scaleWithLevel;

	public void Awake() {
		// Awake also snapshots the item's subItem, so an Item must sit on the same GameObject or
		// this line throws.
		item = GetComponent(typeof(Item)) as Item;
		
		// to temporarily change ourselves
		originalMitigation = mitigation;
		originalResistanceType = resistanceType;
		originalRegeneration = regeneration;
		originalHealthRegeneration = healthRegeneration;
		// Each original is captured once here so ResetStates can undo whatever ApplyEffect changes
		// at runtime.
		originalPeriodicEffect = item.subItem;
		originalDepletionEffect = depletionEffect;
		
		// to keep maxiumum health in sync
		Zigfrak.Sub(ZigEvent.EquippedItem, gameObject);
		Zigfrak.Sub(ZigEvent.UnequippedItem, gameObject);
	}

	public void ResetStates() {
		mitigation = originalMitigation;
		resistanceType = originalResistanceType;
		regeneration = originalRegeneration;
		healthRegeneration = originalHealthRegeneration;
		item.subItem = originalPeriodicEffect;
		depletionEffect = (originalDepletionEffect as Item);
	}

	public void OnEvent(RegistrarEvent ev) {
		// ignore if we don't know about a cargo hold / combat unit yet!
		if (!item.ownerInventory || ev.obj1 != gameObject) return;
		CombatUnit cu = item.ownerInventory.combatUnit;
		if(!cu) return;
		TakeDamage th = cu.td as TakeDamage;
		switch(ev.eventName) {
		case ZigEvent.EquippedItem:
			// The first parent assignment is overwritten by the next line, which mounts the shield
			// on the port it is used by.
			transform.parent = cu.transform;  // so we can see owner in shild properties
			transform.parent = item.inUseByPort;
			th.hasShield = this;
			// Capacity is computed before the shield value is set, because the non-player branch
			// fills the shield to it.
			th.maxShield = ShieldCapacity();
			// The player's shield starts empty and recharges; any other ship starts at full
			// capacity.
			if(th == Zigfrak.playerTD) th.shield = 0;
			else th.shield = th.maxShield;
			break;
		case ZigEvent.UnequippedItem:
			th.hasShield = null;
			th.maxShield = 0;
			th.shield = 0;
			break;
		}
	}

	// Adjust state of armor according to the power of the specified item.
	public void ApplyEffect(Item effect) { Armor.ApplyEffect(item, effect); }

	// How much damage can this item resist if being held as cargo?
	public int ShieldCapacity() {
		CombatUnit cu = null;
		if(item.ownerInventory) cu = item.ownerInventory.combatUnit;
		if(!cu) return 0;
		TakeDamage th = cu.td as TakeDamage;
		// With scaleWithLevel, capacity tracks the owner's current max health, e.g. 400 health at
		// 0.5 efficiency gives 200. Otherwise it uses the health for the item's required level.
		// Casting to int truncates.
		if(scaleWithLevel) {
			return (int)(th.maxHealth * item.EfficiencyMultiplier());
		} else {
			return (int)(KillCount.HealthForLevel((int)th.baseHealth, item.requireLevel, true) * item.EfficiencyMultiplier());
		}
	}
}
