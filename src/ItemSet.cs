/*
 * Chooses an item array, either from one of Item's grab-bag loot sets or from its own items field.
 * When useLootLevel is set and a player exists, it keeps only the entries the player's level
 * allows.
 */
using System;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using System.Collections.Generic;

[Serializable]
public class ItemSet : MonoBehaviour {
	public GrabBagSet useGrabBagSet;
	public Item[] items;
	public bool useLootLevel;
	
	public Item[] Items()
	{
		Item[] its = null;
		if (useGrabBagSet == GrabBagSet.Standard) {
			its = Item.standardGrabBagLoot.items;
		} else if (useGrabBagSet == GrabBagSet.Superior) {
			its = Item.superiorGrabBagLoot.items;
		} else if (useGrabBagSet == GrabBagSet.Epic) {
			its = Item.epicGrabBagLoot.items;
		} else {
			its = items;
		}
		if (useLootLevel && Zigfrak.playerKC)
		{
			// Allows items up to two levels above the player. For example, at level 5, items
			// requiring 7 pass and items requiring 8 are dropped. Null entries are dropped too.
			int level = Zigfrak.playerKC.GetMetric(Metric.Level) + 2;
			List<Item> validItems = new List<Item>();
			foreach (Item i in its)
			{
				if (!i) continue;
				if (i.requireLevel > level) continue;
				validItems.Add(i);
			}
			its = validItems.ToArray();
		}
		return its;
	}
}
