/*
 * Picks the loot table sets that apply to an item from four parallel inspector arrays, where each
 * index describes one set's quality, consumable flag and core type. LootTablesForItem filters
 * those entries and calls DeriveCoreType, which maps an ammo item's damage type, or a fuel or
 * component item's fuel type, onto a CoreType. The most recently awakened instance is kept in a
 * static field.
 */
using UnityEngine;

[System.Serializable()]
public class Discomb : MonoBehaviour
{
	public static Discomb current;
	
	/// <summary>
	/// Read at the same index as consumables, coreTypes and lootSets; the loop runs to
	/// qualityLevels.Length, so the other three arrays must be at least that long.
	/// </summary>
	public ItemQuality[] qualityLevels;
	public bool[] consumables;
	public CoreType[] coreTypes;
	public LootTableSet[] lootSets;
	
	public virtual void  Awake ()
	{
		if (current != null)
		{
			// A newer instance replaces the old one and destroys the old one's GameObject.
			Destroy(current.gameObject);
		}
		
		current = this;
	}
	
	public virtual System.Collections.Generic.List<LootTableSet>  LootTablesForItem ( Item  item  )
	{
		var l = new System.Collections.Generic.List<LootTableSet>();
		
		var q = item.quality;
		// Qualities above Epic match the Epic entries.
		if (q > ItemQuality.Epic) q = ItemQuality.Epic;
		
		for (var x = 0; x < qualityLevels.Length; x++)
		{
			if (!lootSets[x])
			{
				continue;
			}
			
			// Non-consumable entries need an exact quality match, while consumable entries skip
			// the quality check and accept only Fuel or Ammo items.
			if (!consumables[x] && qualityLevels[x] != q)
			{
				continue;
			}
			if (consumables[x] && item.type != ItemType.Fuel && item.type != ItemType.Ammo)
			{
				continue;
			}

			var coreType = DeriveCoreType(item);
			// An entry with CoreType.None accepts any core type.
			if (coreTypes[x] != CoreType.None && coreTypes[x] != coreType)
			{
				continue;
			}
			
			l.Add(lootSets[x]);
		}
		
		return l;
	}
	
	public virtual CoreType  DeriveCoreType ( Item  item  )
	{
		// Solid is the result for items with neither an ammo type nor a fuel type, and for items
		// whose ItemType does not match the branch they fall into.
		var coreType = CoreType.Solid;
		if (item.ammoType != AmmoType.None)
		{
			if (item.type == ItemType.Ammo)
			{
				var td = item.prefab.GetComponent<TakeDamage>();
				var damageType = td.damageType;

				if (damageType == DamageType.Thermal)
				{
					coreType = CoreType.Fusion;
				}
				else if (damageType == DamageType.Electro)
				{
					coreType = CoreType.Ion;
				}
				else if (damageType == DamageType.Nuclear)
				{
					coreType = CoreType.Fission;
				}
				else if (damageType == DamageType.Strange)
				{
					coreType = CoreType.Exotic;
				}
				else
				{
					coreType = CoreType.Solid;
				}
			}
		}
		else if (item.fuelType != FuelType.None)
		{
			if (item.type == ItemType.Fuel || item.type == ItemType.Component)
			{
				var fuelType = item.fuelType;
				if (fuelType == FuelType.Ion)
				{
					coreType = CoreType.Ion;
				}
				else if (fuelType == FuelType.Fusion)
				{
					coreType = CoreType.Fusion;
				}
				else if (fuelType == FuelType.Fission)
				{
					coreType = CoreType.Fission;
				}
				else if (fuelType == FuelType.Exotic)
				{
					coreType = CoreType.Exotic;
				}
				else
				{
					coreType = CoreType.Solid;
				}
			}
		}
		
		return coreType;
	}
}
