/*
 * Gives the inventory's combat unit a timed damage multiplier, using the sibling Item's time to
 * live and the effect source it returns. Does nothing without a combat unit.
 */
using UnityEngine;
using UnityScript.Lang;

[System.Serializable]
public class WeaponPowerup : MonoBehaviour
{
	public float multiplier;
	public bool berserk;
	
	public WeaponPowerup () {
		multiplier = 1.0f;
	}

	public virtual void Apply(Inventory inventory) {
		Item item = GetComponent (typeof(Item)) as Item;
		CombatUnit combatUnit = inventory.combatUnit;
		if (!combatUnit) {
			return;
		}
		Item source = item.ApplyEffect (inventory, item.timeToLive);
		combatUnit.SetDamageMultiplier (multiplier, item.timeToLive, berserk, source);
	}
	
	public virtual void Main () {
		
	}
	
}
