/*
 * Rolls a random amount of loot and either adds it to the player's inventory directly or scatters
 * pickups around origin that deactivate after 240 s. Nothing drops without a player inventory or
 * once the pickup cap is reached. Each drop slot rolls a random set and a random item, then
 * filters it by chance, level, rarity and duplicates.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[Serializable]
public partial class LazyLootTable : MonoBehaviour
{
	public ItemSet[] itemSets;
	public bool magicallyLoot;
	public int maxDrops = 2;
	public float chance = 1;
	public bool skipDuplicates = true;
	public bool exactLootCount;
	public bool respectRarity;

	public virtual void HandleLoot(Vector3 origin)
	{
		if(!Zigfrak.playerInventory) return;

		// don't clutter zig
		if(TargetAcquire.pickups.Count >= TakeDamage.maxPickups) return;

		// roll to determine number of items
		int drops;
		// The integer Range excludes its upper bound, so maxDrops 2 yields 0, 1 or 2 drops.
		if(exactLootCount) drops =  maxDrops;
		else drops = UnityEngine.Random.Range(0, maxDrops+1);

		if(drops == 0) return;

		Dictionary<Item, bool> itemLookup = new Dictionary<Item, bool>();

		// Items requiring more than the player's level plus 2 are skipped. For example, at level
		// 10 items up to level 12 can drop.
		int DOD = Zigfrak.playerKC.GetMetric(Metric.Level) + 2;

		for(int i = 0; i < drops; ++i)
		{
			// This same roll is reused by the rarity check, so an item drops only when the roll is
			// at most the lower of chance and its quality threshold. For example, a roll of 0.6
			// passes Superior (0.75) but rejects Epic (0.5).
			float roll = UnityEngine.Random.value;

			if(roll > chance)
				continue;

			// roll to determine item set
			int setRoll = UnityEngine.Random.Range(0, itemSets.Length);
			Item[] rolledItems = itemSets[setRoll].Items();

			if(rolledItems.Length == 0)
				continue;

			// roll to determine item
			int itemRoll = UnityEngine.Random.Range(0, rolledItems.Length);
			Item rolledItem = rolledItems[itemRoll];

			if(!rolledItem)
				continue;

			// check that they can use this
			if(rolledItem.requireLevel > DOD)
				continue;

			// respect rarity
			if(respectRarity)
			{
				bool rejected = false;

				switch(rolledItem.quality)
				{
					case ItemQuality.Standard: if(roll > 0.900f) rejected = true; break;
					case ItemQuality.Superior: if(roll > 0.750f) rejected = true; break;
					case ItemQuality.Epic:     if(roll > 0.500f) rejected = true; break;
					case ItemQuality.Legendary:if(roll > 0.250f) rejected = true; break;
					case ItemQuality.Opulent:  if(roll > 0.050f) rejected = true; break;
					case ItemQuality.Nightmare:if(roll > 0.005f) rejected = true; break;
				}

				if(rejected)
					continue;
			}

			// this item already dropped
			if(skipDuplicates)
			{
				if(itemLookup.ContainsKey(rolledItem))
					continue;
				itemLookup[rolledItem] = true;
			}

			// pick an amount to drop, use the item's index, but multiplier it
			int amount = rolledItem.stackIndex;
			// Stack indexes of 4 or less are used as they are. Larger ones become a quarter plus a
			// random extra quarter, clamped to 1..stackSize. For example, 20 gives 5 plus 0 to
			// 4.99, truncated to 5 through 9.
			if(amount > 4)
			{
				amount = (int)(amount * 0.25F);
				amount = (int)(amount + (UnityEngine.Random.value * amount));
				amount = Mathf.Clamp(amount, 1, rolledItem.stackSize);
			}

			if(magicallyLoot)
			{
				Item def = Item.Spawn(rolledItem.name);
				def.Mutate();

				// Currency keeps the amount it was spawned with.
				if(rolledItem.type != ItemType.Currency)
					def.stackIndex = amount;

				if(!Zigfrak.playerInventory.AddItem(def))
				{
					def.Recycle();
				}
			}

			else
			{
				// Pickups scatter within 500 units of origin.
				Transform t = Pickup.Spawn(rolledItem, origin + UnityEngine.Random.insideUnitSphere * 500f);
				if(!t)
				{
					Debug.LogError(rolledItem.name + " could not spawn its pickup container");
					continue;
				}

				if(rolledItem.type != ItemType.Currency)
				{
					Pickup p = t.GetComponent<Pickup>();
					if(p && p.item)
					{
						p.item.stackIndex = amount;
						p.item.Mutate();
					}
				}

				Recycler.Deactivate(t.gameObject, 240);
			}
		}

		itemLookup.Clear();
		itemLookup = null;
	}
}
